// Galmevo.CommonDesign: a point of the firing network (hole or connection point) with its ties and firing times.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.Utils;

namespace Galmevo.CommonDesign
{
	[XSerializable]
	public abstract class BaseNode : BaseEntity, ICoordinate
	{
		/// <summary>Firing time of a node nothing initiates (times at or above it mean "no time").</summary>
		public const double MAX_FIRING_TIME = 1.0e9;

		protected T3DVector _Coords = new T3DVector();
		protected Guid _Guid = Guid.NewGuid();
		protected double _NominalTime = MAX_FIRING_TIME;
		protected double _MeanTime = MAX_FIRING_TIME;
		protected double _Variance;
		protected List<BaseTie> _ForwardTies = new List<BaseTie>();
		protected List<BaseTie> _BackwardTies = new List<BaseTie>();
		protected BaseLeadin _Leadin;
		protected BaseRow _Row;
		private object _ReportData;

		protected BaseNode() { }

		protected BaseNode( T3DVector coords, ILayer layer ) : base( layer )
		{
			_Coords.AssignData( coords );
		}

		#region Properties

		public virtual T3DVector Coords
		{
			get { return _Coords; }
			set { _Coords.AssignData( value ); }
		}

		public Guid Guid
		{
			get { return _Guid; }
			set { _Guid = value; }
		}

		/// <summary>Nominal surface firing time (ms).</summary>
		public double NominalTime
		{
			get { return _NominalTime; }
			set { _NominalTime = value; }
		}

		/// <summary>Mean surface firing time (ms), with the scatter of the delays.</summary>
		public double MeanTime
		{
			get { return _MeanTime; }
			set { _MeanTime = value; }
		}

		/// <summary>Variance of the surface firing time (ms²).</summary>
		public double Variance
		{
			get { return _Variance; }
			set { _Variance = value; }
		}

		/// <summary>Ties leaving this node.</summary>
		public List<BaseTie> ForwardTies => _ForwardTies;

		/// <summary>Ties arriving at this node.</summary>
		public List<BaseTie> BackwardTies => _BackwardTies;

		public BaseLeadin Leadin
		{
			get { return _Leadin; }
			set { _Leadin = value; }
		}

		public BaseRow Row
		{
			get { return _Row; }
			set { _Row = value; }
		}

		/// <summary>Place of the node in its row (-1 when in no row).</summary>
		public int RowIndex => _Row == null ? -1 : _Row.Holes.IndexOf( this );

		/// <summary>1-based number given to the node when the firing network is written out.</summary>
		public int IndexValue { get; set; }

		/// <summary>1-based number of the next node in an electronic firing list (0 for none).</summary>
		public int NextValue { get; set; }

		/// <summary>The entity the node is a part of (e.g. the harness of a harness point), or null.</summary>
		public BaseEntity Group { get; set; }

		/// <summary>Report row of the node, built on first use.</summary>
		public object ReportData
		{
			get
			{
				if ( _ReportData == null )
					MakeReportItem();
				return _ReportData;
			}
			set { _ReportData = value; }
		}

		#endregion

		protected virtual void MakeReportItem()
		{
		}

		#region Firing

		/// <summary>True when something initiates the node: a lead-in or an incoming tie.</summary>
		public virtual bool HasFiringEvent()
		{
			return _Leadin != null || _BackwardTies.Count > 0;
		}

		public virtual bool HasFiringEvent( DesignStateType designState )
		{
			return HasFiringEvent();
		}

		/// <summary>True when the node's in-hole initiation is complete; a surface node has none to miss.</summary>
		public virtual bool HasInHoleFiringEvent()
		{
			return true;
		}

		public virtual bool HasInHoleFiringEvent( DesignStateType designState )
		{
			return HasInHoleFiringEvent();
		}

		/// <summary>The node the firing reaching this node starts from: followed back along the incoming ties.</summary>
		public BaseNode OriginNode
		{
			get
			{
				BaseNode node = this;
				var seen = new HashSet<BaseNode>();
				while ( seen.Add( node ) )
				{
					BaseTie tie = node._BackwardTies.FirstOrDefault( t => t.Node1 != null );
					if ( tie == null )
						break;
					node = tie.Node1;
				}
				return node;
			}
		}

		/// <summary>Clears the firing times (before the network is timed again).</summary>
		public virtual void ClearTimes()
		{
			_NominalTime = MAX_FIRING_TIME;
			_MeanTime = MAX_FIRING_TIME;
			_Variance = 0;
		}

		/// <summary>Refreshes the ties after the node moved.</summary>
		public void UpdateTies()
		{
			foreach ( BaseTie tie in _ForwardTies.Concat( _BackwardTies ).ToList() )
				tie.InvalidateDisplay();
			_Leadin?.InvalidateDisplay();
		}

		/// <summary>Hole type the node is shown with: that of the first hole of its row (blasthole when none).</summary>
		public virtual int GetHoleType()
		{
			BaseHole h = _Row?.Holes.OfType<BaseHole>().FirstOrDefault();
			return h?.HoleType ?? BaseHole.HoleTypes.BLASTHOLE;
		}

		/// <summary>Material type the node is shown with: that of the first hole of its row (0 when none).</summary>
		public virtual int GetMaterialType()
		{
			BaseHole h = _Row?.Holes.OfType<BaseHole>().FirstOrDefault();
			return h?.MaterialType ?? 0;
		}

		/// <summary>True when the node is fired by electronic detonators; a surface node holds none.</summary>
		public virtual bool ContainsEBS()
		{
			return false;
		}

		/// <summary>True when the node's loading of the design state is fired by electronic detonators.</summary>
		public virtual bool ContainsEBS( DesignStateType designState )
		{
			return ContainsEBS();
		}

		/// <summary>Picks the lead lengths of the node's products; a surface node holds none of its own.</summary>
		public virtual void UpdateProductLength()
		{
		}

		/// <summary>Removes the uses of a product from the node; a plain node holds none.</summary>
		public virtual void DeleteSelector( RMISSelector selector )
		{
		}

		#endregion

		#region Entity overrides

		public override T3DVector GetOrigin()
		{
			return new T3DVector( _Coords );
		}

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			yield return _Coords;
		}

		public override int GripCount()
		{
			return 1;
		}

		public override void Move( T3DVector offset, int grip )
		{
			_Coords.AddVector( offset );
			base.Move( offset, grip );
		}

		public override void AfterMove()
		{
			UpdateTies();
			base.AfterMove();
		}

		public override void TransformMove( T3DTransform aMoveTrans, double scale, double angle, T3DTransform rotation, bool provUndo )
		{
			base.TransformMove( aMoveTrans, scale, angle, rotation, provUndo );
			aMoveTrans.ApplyTransform( _Coords );
			UpdateTies();
		}

		public override bool Delete( bool withUndo, bool massive = false )
		{
			// Ties and the lead-in cannot exist without the node.
			foreach ( BaseTie tie in _ForwardTies.Concat( _BackwardTies ).ToList() )
				tie.Delete( withUndo, massive );
			_Leadin?.Delete( withUndo, massive );
			return base.Delete( withUndo, massive );
		}

		public override void Unlink()
		{
			_ForwardTies.Clear();
			_BackwardTies.Clear();
			_Leadin = null;
			_Row = null;
			base.Unlink();
		}

		public override void AssignData( object anObj, UndoManager.AssignDataType assignType )
		{
			base.AssignData( anObj, assignType );
			BaseNode src = anObj as BaseNode;
			if ( src == null )
				throw new ArgumentException( "BaseNode.AssignData anObj is not a node" );
			_Coords.AssignData( src._Coords );
			_Guid = src._Guid;
			_NominalTime = src._NominalTime;
			_MeanTime = src._MeanTime;
			_Variance = src._Variance;
		}

		public override void ReadXml( XmlReader reader )
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml( reader );
			T3DVector coords = rdr.ReadObjectValue( "Coords" ) as T3DVector;
			if ( coords != null )
				_Coords.AssignData( coords );
		}

		public override void WriteXml( XmlWriter writer )
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml( writer );
			wrt.WriteValue( "Coords", _Coords );
		}

		#endregion
	}
}

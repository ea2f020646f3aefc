// Galmevo.CommonDesign: a delay tie between two nodes, and a lead-in that starts the firing at a node.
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
	public abstract class BaseTie : BaseEntity
	{
		/// <summary>Role of a tie: a surface signal line, or the input/output leg of a hole's in-hole link.</summary>
		public enum InholeTieType { Signal = 0, Input = 1, Output = 2 }

		protected BaseNode _Node1;
		protected BaseNode _Node2;
		protected RMISSelector _Selector;
		protected InholeTieType _TieType = InholeTieType.Signal;
		/// <summary>Programmed delay of an electronic tie (ms); unused for fixed-delay products.</summary>
		protected double _ProgramDelay;

		/// <summary>Node the signal comes from.</summary>
		public BaseNode Node1
		{
			get { return _Node1; }
			set { Connect( value, _Node2 ); }
		}

		/// <summary>Node the signal goes to.</summary>
		public BaseNode Node2
		{
			get { return _Node2; }
			set { Connect( _Node1, value ); }
		}

		public RMISSelector Selector
		{
			get { return _Selector; }
			set { _Selector = value; }
		}

		public InholeTieType TieType
		{
			get { return _TieType; }
			set { _TieType = value; }
		}

		public double ProgramDelay
		{
			get { return _ProgramDelay; }
			set { _ProgramDelay = value; }
		}

		/// <summary>Links the tie from node1 to node2, keeping the nodes' tie lists in step.</summary>
		public void Connect( BaseNode node1, BaseNode node2 )
		{
			_Node1?.ForwardTies.Remove( this );
			_Node2?.BackwardTies.Remove( this );
			_Node1 = node1;
			_Node2 = node2;
			if ( _Node1 != null && !_Node1.ForwardTies.Contains( this ) )
				_Node1.ForwardTies.Add( this );
			if ( _Node2 != null && !_Node2.BackwardTies.Contains( this ) )
				_Node2.BackwardTies.Add( this );
		}

		public bool IsEBS()
		{
			return _Selector != null && _Selector.IsEBS();
		}

		/// <summary>Mean delay the tie adds (ms): the programmed delay for electronics, else the product's nominal delay.</summary>
		public double MeanDelay()
		{
			if ( IsEBS() )
				return _ProgramDelay;
			return _Selector?.NomDelay ?? 0.0;
		}

		/// <summary>Variance of the tie's delay (ms²).</summary>
		public double Variance()
		{
			if ( IsEBS() )
				return 0.0;
			return _Selector?.Variance ?? 0.0;
		}

		/// <summary>Length of the tie between its nodes (plan distance).</summary>
		public double TieLength()
		{
			if ( _Node1 == null || _Node2 == null )
				return 0.0;
			return T3DVector.Distance2D( _Node1.Coords, _Node2.Coords );
		}

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			if ( _Node1 != null )
				yield return _Node1.Coords;
			if ( _Node2 != null )
				yield return _Node2.Coords;
		}

		public override bool IsVisible()
		{
			return base.IsVisible() && ( _Node1 == null || _Node1.IsVisible() ) && ( _Node2 == null || _Node2.IsVisible() );
		}

		/// <summary>Deletes the tie, recording it for undo.</summary>
		public bool Delete()
		{
			return Delete( true );
		}

		public override bool Delete( bool withUndo, bool massive = false )
		{
			bool res = base.Delete( withUndo, massive );
			_Node1?.ForwardTies.Remove( this );
			_Node2?.BackwardTies.Remove( this );
			return res;
		}

		public override void Unlink()
		{
			Connect( null, null );
			base.Unlink();
		}

		/// <summary>Undo of an add: the tie also leaves its nodes' tie lists (it keeps its nodes for a redo).</summary>
		public override void UndoRemove()
		{
			_Node1?.ForwardTies.Remove( this );
			_Node2?.BackwardTies.Remove( this );
			base.UndoRemove();
		}

		/// <summary>Undo of a delete: the tie goes back into its nodes' tie lists.</summary>
		public override void UndoRestore()
		{
			base.UndoRestore();
			Connect( _Node1, _Node2 );
		}

		public override void AssignData( object anObj, UndoManager.AssignDataType assignType )
		{
			base.AssignData( anObj, assignType );
			BaseTie src = anObj as BaseTie;
			if ( src == null )
				throw new ArgumentException( "BaseTie.AssignData anObj is not a tie" );
			_Node1 = src._Node1;
			_Node2 = src._Node2;
			_Selector = src._Selector;
			_TieType = src._TieType;
			_ProgramDelay = src._ProgramDelay;
		}

		public override void ReadXml( XmlReader reader )
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml( reader );
			_TieType = (InholeTieType)rdr.ReadInt( "TieType" );
			_ProgramDelay = rdr.ReadDouble( "ProgramDelay" );
			_Node1Guid = rdr.ReadGuid( "Node1" );
			_Node2Guid = rdr.ReadGuid( "Node2" );
		}

		private Guid _Node1Guid, _Node2Guid;

		/// <summary>Reconnects the nodes read from a file (saved by their Guid), or those of a copy, to the owner's nodes of the same Guid.</summary>
		public override void AfterLoad()
		{
			base.AfterLoad();
			Guid g1 = _Node1Guid != Guid.Empty ? _Node1Guid : _Node1?.Guid ?? Guid.Empty, g2 = _Node2Guid != Guid.Empty ? _Node2Guid : _Node2?.Guid ?? Guid.Empty;
			if ( _Owner == null || ( g1 == Guid.Empty && g2 == Guid.Empty ) )
				return;
			BaseNode n1 = null, n2 = null;
			foreach ( BaseNode n in _Owner.Entities().OfType<BaseNode>() )
			{
				if ( n.Guid == g1 ) n1 = n;
				if ( n.Guid == g2 ) n2 = n;
			}
			Connect( n1, n2 );
		}

		public override void WriteXml( XmlWriter writer )
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml( writer );
			wrt.WriteValue( "TieType", (int)_TieType );
			wrt.WriteValue( "ProgramDelay", _ProgramDelay );
			wrt.WriteValue( "Node1", _Node1?.Guid ?? Guid.Empty );
			wrt.WriteValue( "Node2", _Node2?.Guid ?? Guid.Empty );
		}
	}

	/// <summary>The start of the firing: a lead-in line to a node, with the delay it fires at.</summary>
	[XSerializable]
	public abstract class BaseLeadin : BaseEntity
	{
		protected BaseNode _Node;
		protected T3DVector _StartCoords = new T3DVector();

		/// <summary>The node the lead-in fires.</summary>
		public BaseNode Node
		{
			get { return _Node; }
			set { _Node = value; }
		}

		/// <summary>Where the lead-in line starts (the firing point).</summary>
		public T3DVector StartCoords
		{
			get { return _StartCoords; }
			set { _StartCoords.AssignData( value ); }
		}

		/// <summary>Attaches the lead-in to a node (and detaches it from the previous one).</summary>
		public virtual void Link( BaseNode node )
		{
			if ( _Node != null && _Node != node && _Node.Leadin == this )
				_Node.Leadin = null;
			_Node = node;
			if ( _Node != null )
				_Node.Leadin = this;
		}

		/// <summary>Attaches the lead-in to its node (after the node was set).</summary>
		public void Link()
		{
			Link( _Node );
		}

		public override void Unlink()
		{
			Link( null );
			base.Unlink();
		}

		/// <summary>The node it fires; the start point only while it is unlinked (the start is often never set).</summary>
		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			yield return _Node != null ? _Node.Coords : _StartCoords;
		}

		public override void Move( T3DVector offset, int grip )
		{
			_StartCoords.AddVector( offset );
			base.Move( offset, grip );
		}

		public override bool Delete( bool withUndo, bool massive = false )
		{
			bool res = base.Delete( withUndo, massive );
			if ( _Node != null && _Node.Leadin == this )
				_Node.Leadin = null;
			return res;
		}

		/// <summary>Undo of an add: the node loses the lead-in (which keeps its node for a redo).</summary>
		public override void UndoRemove()
		{
			if ( _Node != null && _Node.Leadin == this )
				_Node.Leadin = null;
			base.UndoRemove();
		}

		/// <summary>Undo of a delete: the lead-in fires its node again.</summary>
		public override void UndoRestore()
		{
			base.UndoRestore();
			if ( _Node != null )
				_Node.Leadin = this;
		}

		public override void AssignData( object anObj, UndoManager.AssignDataType assignType )
		{
			base.AssignData( anObj, assignType );
			BaseLeadin src = anObj as BaseLeadin;
			if ( src == null )
				throw new ArgumentException( "BaseLeadin.AssignData anObj is not a lead-in" );
			_Node = src._Node;
			_StartCoords.AssignData( src._StartCoords );
		}

		public override void ReadXml( XmlReader reader )
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml( reader );
			T3DVector start = rdr.ReadObjectValue( "Start" ) as T3DVector;
			if ( start != null )
				_StartCoords.AssignData( start );
			_NodeGuid = rdr.ReadGuid( "Node" );
		}

		private Guid _NodeGuid;

		/// <summary>Reattaches the node read from a file (saved by its Guid), or a copy's, to the owner's node of the same Guid.</summary>
		public override void AfterLoad()
		{
			base.AfterLoad();
			Guid g = _NodeGuid != Guid.Empty ? _NodeGuid : _Node?.Guid ?? Guid.Empty;
			if ( _Owner == null || g == Guid.Empty )
				return;
			Link( _Owner.Entities().OfType<BaseNode>().FirstOrDefault( n => n.Guid == g ) );
		}

		public override void WriteXml( XmlWriter writer )
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml( writer );
			wrt.WriteValue( "Start", _StartCoords );
			wrt.WriteValue( "Node", _Node?.Guid ?? Guid.Empty );
		}
	}
}

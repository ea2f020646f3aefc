// Galmevo.CommonDesign: a row of holes and the baseline that rows are laid out from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.CommonDesign
{
	/// <summary>Shared geometry of rows and baselines: a line from a start to an end point.</summary>
	public abstract class BaseDesignLine : BaseEntity, ICoordinateList
	{
		protected T3DVector _StartCoords = new T3DVector();
		protected T3DVector _EndCoords = new T3DVector();
		protected string _ID = "";
		private object _ReportData;

		public T3DVector StartCoords
		{
			get { return _StartCoords; }
			set { _StartCoords.AssignData( value ); }
		}

		public T3DVector EndCoords
		{
			get { return _EndCoords; }
			set { _EndCoords.AssignData( value ); }
		}

		public List<T3DVector> CoordsList => new List<T3DVector> { _StartCoords, _EndCoords };

		/// <summary>Bearing of the line from start to end (radians clockwise from north, 0..2π).</summary>
		public double HorizontalAngle
		{
			get { return EVVectorLib.LimitAngleRange2PI( Math.Atan2( _EndCoords.X - _StartCoords.X, _EndCoords.Y - _StartCoords.Y ) ); }
		}

		/// <summary>Bearing square to the line, a quarter turn clockwise from it (0..2π).</summary>
		public double HorizontalAnglePlus90()
		{
			return EVVectorLib.LimitAngleRange2PI( HorizontalAngle + Math.PI / 2 );
		}

		/// <summary>Angles of the line: dX its direction in plan (radians from the X axis), dY its dip from horizontal, dZ its bearing from north.</summary>
		public void GetAngles( out double dX, out double dY, out double dZ )
		{
			double dx = _EndCoords.X - _StartCoords.X, dy = _EndCoords.Y - _StartCoords.Y, dz = _EndCoords.Z - _StartCoords.Z;
			dX = Math.Atan2( dy, dx );
			dY = Math.Atan2( dz, Math.Sqrt( dx * dx + dy * dy ) );
			dZ = HorizontalAngle;
		}

		/// <summary>Plan length of the line.</summary>
		public double Length => T3DVector.Distance2D( _StartCoords, _EndCoords );

		/// <summary>Distance of a point along the line from the start, and its offset square to it (positive to the right).</summary>
		public void GetLocalMeasures( T3DVector coords, out double distance, out double offset )
		{
			double b = HorizontalAngle;
			double dx = coords.X - _StartCoords.X, dy = coords.Y - _StartCoords.Y;
			distance = dx * Math.Sin( b ) + dy * Math.Cos( b );
			offset = dx * Math.Cos( b ) - dy * Math.Sin( b );
		}

		/// <summary>A point in the line's frame: x along the line, y square to it, z above the start.</summary>
		public void GetLocalCoords( T3DVector coords, out double x, out double y, out double z )
		{
			GetLocalMeasures( coords, out x, out y );
			z = coords.Z - _StartCoords.Z;
		}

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

		protected virtual void MakeReportItem()
		{
		}

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			yield return _StartCoords;
			yield return _EndCoords;
		}

		public override int GripCount()
		{
			return 2;
		}

		public override T3DVector GetGrip( int grip )
		{
			return new T3DVector( grip == 1 ? _EndCoords : _StartCoords );
		}

		/// <summary>Moves the whole line (grip -1) or one end (grip 0 or 1).</summary>
		public override void Move( T3DVector offset, int grip )
		{
			if ( grip != 1 )
				_StartCoords.AddVector( offset );
			if ( grip != 0 )
				_EndCoords.AddVector( offset );
			base.Move( offset, grip );
		}

		public override void TransformMove( T3DTransform aMoveTrans, double scale, double angle, T3DTransform rotation, bool provUndo )
		{
			base.TransformMove( aMoveTrans, scale, angle, rotation, provUndo );
			aMoveTrans.ApplyTransform( _StartCoords );
			aMoveTrans.ApplyTransform( _EndCoords );
		}

		public override void AssignData( object anObj, UndoManager.AssignDataType assignType )
		{
			base.AssignData( anObj, assignType );
			BaseDesignLine src = anObj as BaseDesignLine;
			if ( src == null )
				throw new ArgumentException( "AssignData from an object that is not a row or baseline" );
			_StartCoords.AssignData( src._StartCoords );
			_EndCoords.AssignData( src._EndCoords );
			_ID = src._ID;
		}

		public override void ReadXml( XmlReader reader )
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml( reader );
			T3DVector s = rdr.ReadObjectValue( "Start" ) as T3DVector;
			T3DVector e = rdr.ReadObjectValue( "End" ) as T3DVector;
			if ( s != null ) _StartCoords.AssignData( s );
			if ( e != null ) _EndCoords.AssignData( e );
		}

		public override void WriteXml( XmlWriter writer )
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml( writer );
			wrt.WriteValue( "Start", _StartCoords );
			wrt.WriteValue( "End", _EndCoords );
		}
	}

	/// <summary>A row of holes, usually one of the rows of a baseline.</summary>
	[XSerializable]
	public abstract class BaseRow : BaseDesignLine
	{
		protected List<BaseNode> _Holes = new List<BaseNode>();
		protected BaseBaseline _Baseline;

		public List<BaseNode> Holes => _Holes;

		public BaseBaseline Baseline
		{
			get { return _Baseline; }
			set { _Baseline = value; }
		}

		public string ID
		{
			get { return _ID; }
			set { _ID = value; }
		}

		/// <summary>1-based number of the row in its baseline (1 is the front row); 0 when it has no baseline.</summary>
		public int GetRowNum()
		{
			return _Baseline == null ? 0 : _Baseline.Rows.IndexOf( this ) + 1;
		}

		/// <summary>Row number counted from the back row (1 is the last row); 0 when it has no baseline.</summary>
		public int GetReverseRowNum()
		{
			return _Baseline == null ? 0 : _Baseline.Rows.Count - _Baseline.Rows.IndexOf( this );
		}

		/// <summary>True when a hole of the row is selected.</summary>
		public bool HasSelected()
		{
			return _Holes.Any( h => h.Selected );
		}

		/// <summary>Adds a node at the end of the row (or at index) and makes the row its row.</summary>
		public void AddHole( BaseNode node, int index = -1 )
		{
			if ( node.Row != null && node.Row != this )
				node.Row.Holes.Remove( node );
			_Holes.Remove( node );
			if ( index < 0 || index > _Holes.Count )
				_Holes.Add( node );
			else
				_Holes.Insert( index, node );
			node.Row = this;
		}

		public void RemoveHole( BaseNode node )
		{
			if ( _Holes.Remove( node ) && node.Row == this )
				node.Row = null;
		}

		public override bool Delete( bool withUndo, bool massive = false )
		{
			bool res = base.Delete( withUndo, massive );
			foreach ( BaseNode n in _Holes )
				if ( n.Row == this )
					n.Row = null;
			_Baseline?.Rows.Remove( this );
			return res;
		}

		private int _UndoRowIndex = -1;

		/// <summary>Undo of an add: the row also leaves its baseline (it keeps its baseline and place for a redo).</summary>
		public override void UndoRemove()
		{
			_UndoRowIndex = _Baseline?.Rows.IndexOf( this ) ?? -1;
			_Baseline?.Rows.Remove( this );
			base.UndoRemove();
		}

		/// <summary>Undo of a delete: the row goes back into its baseline, at its old place when known.</summary>
		public override void UndoRestore()
		{
			base.UndoRestore();
			if ( _Baseline != null && !_Baseline.Rows.Contains( this ) )
				_Baseline.Rows.Insert( _UndoRowIndex < 0 ? _Baseline.Rows.Count : Math.Min( _UndoRowIndex, _Baseline.Rows.Count ), this );
		}

		public override void ReadXml( XmlReader reader )
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml( reader );
			_ID = rdr.ReadString( "ID" );
			_HoleGuids.Clear();
			rdr.ReadList( "Holes", _HoleGuids );
			_BaselineGuid = rdr.ReadGuid( "Baseline" );
			// The blast reads its nodes before its rows, so the row takes its holes back here.
			LinkLoaded();
		}

		public override void WriteXml( XmlWriter writer )
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml( writer );
			wrt.WriteValue( "ID", _ID );
			wrt.WriteList( "Holes", _Holes.Select( h => h.Guid ).ToList() );
			wrt.WriteValue( "Baseline", _Baseline?.Guid ?? Guid.Empty );
		}

		private readonly List<Guid> _HoleGuids = new List<Guid>();
		private Guid _BaselineGuid;

		/// <summary>Relinks the holes and baseline read from a file (saved by Guid).</summary>
		public override void AfterLoad()
		{
			base.AfterLoad();
			// A copy from another owner (a merge) takes this owner's holes and baseline of the same Guids.
			if ( _Owner != null && ( _Holes.Any( h => h.Owner != _Owner ) || ( _Baseline != null && _Baseline.Owner != _Owner ) ) )
			{
				_HoleGuids.AddRange( _Holes.Select( h => h.Guid ) );
				_Holes.Clear();
				_BaselineGuid = _Baseline?.Guid ?? Guid.Empty;
				_Baseline = null;
			}
			LinkLoaded();
		}

		/// <summary>Links the holes read from a file that the owner holds, and the baseline once the owner holds it.</summary>
		private void LinkLoaded()
		{
			if ( _Owner == null )
				return;
			if ( _HoleGuids.Count > 0 )
			{
				var nodes = _Owner.Entities().OfType<BaseNode>().GroupBy( n => n.Guid ).ToDictionary( g => g.Key, g => g.First() );
				foreach ( Guid g in _HoleGuids )
					if ( nodes.TryGetValue( g, out BaseNode n ) )
						AddHole( n );
				_HoleGuids.Clear();
			}
			LinkBaseline( _Owner.Entities().OfType<BaseBaseline>().FirstOrDefault( b => b.Guid == _BaselineGuid ) );
		}

		/// <summary>Joins the baseline when it is the one the row was saved with.</summary>
		internal void LinkBaseline( BaseBaseline bl )
		{
			if ( bl == null || _BaselineGuid == Guid.Empty || bl.Guid != _BaselineGuid )
				return;
			bl.AddRow( this );
			_BaselineGuid = Guid.Empty;
		}
	}

	/// <summary>The line rows are laid out from, at set burdens behind it.</summary>
	[XSerializable]
	public abstract class BaseBaseline : BaseDesignLine
	{
		protected List<BaseRow> _Rows = new List<BaseRow>();
		protected Guid _Guid = Guid.NewGuid();

		public List<BaseRow> Rows => _Rows;

		public int Count => _Rows.Count;

		public Guid Guid
		{
			get { return _Guid; }
			set { _Guid = value; }
		}

		/// <summary>Adds a row behind the existing ones and makes this its baseline.</summary>
		public void AddRow( BaseRow row )
		{
			if ( !_Rows.Contains( row ) )
				_Rows.Add( row );
			row.Baseline = this;
		}

		/// <summary>Places the rows from irow on, at their burdens behind the baseline.</summary>
		public abstract bool UpdateRowPositions( int irow, bool provUndo, bool allowAdjust );

		public override bool Delete( bool withUndo, bool massive = false )
		{
			foreach ( BaseRow row in _Rows )
				row.Baseline = null;
			return base.Delete( withUndo, massive );
		}

		public override void AssignData( object anObj, UndoManager.AssignDataType assignType )
		{
			base.AssignData( anObj, assignType );
			if ( anObj is BaseBaseline src )
				_Guid = src._Guid;
		}

		public override void ReadXml( XmlReader reader )
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml( reader );
			Guid g = rdr.ReadGuid( "Guid" );
			if ( g != Guid.Empty )
				_Guid = g;
			// The blast reads its rows before its baselines, so the baseline takes its rows back here.
			if ( _Owner != null )
				foreach ( BaseRow row in _Owner.Entities().OfType<BaseRow>().ToList() )
					row.LinkBaseline( this );
		}

		public override void WriteXml( XmlWriter writer )
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml( writer );
			wrt.WriteValue( "Guid", _Guid );
		}
	}
}

/*
 * Wraps an optional BaseHole as an editable point entity that the merge-zone calculator can move.
 * It keeps its own working coordinates apart from the hole's, so moves and transforms change only
 * the working point, and ResetPosition can restore it from the hole. The lock state stops the
 * calculator from moving it. The Voronoi fields are written by the calculator's Metrics and read
 * by the view object and the info strings.
 */
using System;
using System.Collections.Generic;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;
using Galmevo.SPCommon.Properties;

namespace Galmevo.SPCommon.MergeZone
{
	/// <summary>
	/// Wrapper for BaseHole
	/// </summary>
	public class SPMergeZoneHole : BaseEntity, ICoordinate
	{
		/// <summary>
		/// Floating is the default value, so new instances start unlocked.
		/// </summary>
		private enum StatusType { Floating, Locked };

		BaseHole _Hole;
		StatusType _Status;
		bool _HasMoved;
		bool _Neighbour;

		// Voronoi Support
		T3DVector _Coords = new T3DVector();
		List<T3DVector> _Voronoi = new List<T3DVector>();
		System.Drawing.Color _VoronoiColor = System.Drawing.Color.Empty;
		/// <summary>
		/// A value of zero means no cell was measured; the info, status and selection drawing code
		/// all test for this.
		/// </summary>
		double _VoronoiArea;
		bool _VoronoiBorder;

		/// <summary>
		/// Constructor for reading from DB
		/// </summary>
		public SPMergeZoneHole()
		{ }

		/// <summary>
		/// Constructor for MergeZoneHoleTool pick
		/// </summary>
		public SPMergeZoneHole(T3DVector coords, ILayer layer)
		{
			_Hole = null;
			_Coords.AssignData(coords);
			_Layer = layer as BaseLayer;
		}

		/// <summary>
		/// Constructor for adding to MergeZoneTool
		/// </summary>
		public SPMergeZoneHole(BaseHole hole)
		{
			_Hole = hole;
			_Coords.AssignData(hole.Coords);
		}

		/// <summary>
		/// The underlying hole (can be null)
		/// </summary>
		public BaseHole Hole
		{
			get { return _Hole; }
		}

		/// <summary>
		/// The location of the underlying hole
		/// </summary>
		public T3DVector OriginalCoords
		{
			// Returns the wrapped hole's own vector, or null for points picked with the tool; the
			// view object draws the original marker and the connecting line only when this is
			// non-null.
			get { return _Hole == null ? null : _Hole.Coords; }
		}

		#region ICoordinate

		/// <summary>
		/// The working location of the point
		/// </summary>
		public T3DVector Coords
		{ 
			// Returns the live vector, which CalculateOneIteration and Move change in place.
			get { return _Coords; }
		}

		#endregion

		public bool IsLocked
		{
			get { return _Status == StatusType.Locked; }
		}

		public bool HasMoved
		{
			get { return _HasMoved; }
			set { _HasMoved = value; }
		}

		public bool Neighbour
		{
			get { return _Neighbour; }
			set { _Neighbour = value; }
		}

		#region Voronoi Support

		public List<T3DVector> Voronoi
		{
			get { return _Voronoi; }
		}

		public System.Drawing.Color VoronoiColor
		{
			get { return _VoronoiColor; }
			set { _VoronoiColor = value; }
		}

		public double VoronoiArea
		{
			get { return _VoronoiArea; }
			set { _VoronoiArea = value; }
		}

		public bool VoronoiBorder
		{
			get { return _VoronoiBorder; }
			set { _VoronoiBorder = value; }
		}

		#endregion

		public void SetLock(bool b)
		{
			_Status = (b ? StatusType.Locked : StatusType.Floating);
		}

		/// <summary>
		/// A picked point with no hole keeps its current position but still loses its Voronoi data
		/// and moved flag.
		/// </summary>
		public void ResetPosition()
		{
			if (_Hole != null)
				_Coords.AssignData(_Hole.Coords);
			_Voronoi.Clear();
			_VoronoiColor = System.Drawing.Color.Empty;
			_VoronoiArea = 0.0;
			_HasMoved = false;
		}

		#region BaseEntity

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPMergeZoneHoleViewObject(this, viewer);
			return null;
		}

		public override T3DVector GetOrigin()
		{
			// Returns a new vector, so callers cannot move the entity through the result.
			return new T3DVector(_Coords);
		}

		/// <summary>
		/// Yields the original location too, so extents cover both markers and the line between
		/// them.
		/// </summary>
		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			yield return _Coords;
			if (_Hole != null)
			yield return _Hole.Coords;
		}

		public override int GripCount()
		{
			return 1;
		}

		public override IEnumerable<T3DVector> Grips()
		{
			yield return _Coords;
		}

		/// <summary>
		/// There is a single grip, so every index returns the working point.
		/// </summary>
		public override T3DVector GetGrip(int grip)
		{	
			return _Coords;
		}

		#region --- Utilities ---

		public override object Clone()
		{
			SPMergeZoneHole sp = new SPMergeZoneHole();

			// The clone receives the hole reference, a copy of the coordinates and the lock state;
			// its Voronoi data, moved flag and neighbour flag start at their defaults.
			sp.AssignData(this);
			return sp;
		}

		/// <summary>
		/// Assigns data from anObj to this object
		/// </summary>
		/// <param name="anObj"></param>
		public override void AssignData(Object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);

			SPMergeZoneHole pt = anObj as SPMergeZoneHole;
			if (pt == null)
				throw new ArgumentException("Attempted AssignData from non SPMergeZoneHole object");

			_Hole = pt._Hole;
			// The coordinates are cloned while the hole is shared, so the copy can move without
			// moving the source.
			_Coords = (T3DVector)pt._Coords.Clone();
            _Status = pt._Status;
		}

		public override void PrintRender(System.Drawing.Graphics gr, System.Drawing.Rectangle rect,
			IScalePrintViewport viewport, float screenPrint)
		{
            return;
		}

		public override void TransformMove(T3DTransform aMoveTrans, 
			double scale, double angle, T3DTransform rotation, bool provUndo)
		{
			base.TransformMove(aMoveTrans, scale, angle, rotation, provUndo);

			// Only the working point is transformed; the hole's original coordinates stay put.
			aMoveTrans.ApplyTransform(_Coords);

			base.MovedFlag = true;
		}

		public override void Move(T3DVector offset, int grip)
		{
			base.Move(offset, grip);

			// Grip 0, the only grip, and any negative index move the working point; higher indices
			// leave it in place.
			if (grip < 1)
				_Coords.AddVector(offset);

			AfterMove();

			// The old cell no longer fits the new position, so it is cleared until Metrics runs
			// again.
			_Voronoi.Clear();
			_VoronoiColor = System.Drawing.Color.Empty;
			_VoronoiArea = 0.0;
		}

		#endregion

		#region Graphics

		public TextBlock GetLeftTextBlock(System.Drawing.Color foreColor, System.Drawing.Color backColor)
		{
			// Only wrapped holes have an ID to label.
			if (_Hole == null)
				return null;
			TextBlock tb = TextBlock.CreateLeftBlock();
			tb.Add(_Hole.HoleID, foreColor, backColor);
			return tb;
		}

		#endregion

		public override void AddInformation(List<string> info, int grip)
		{
			base.AddInformation(info, grip);

			//	Update Area info
			if (VoronoiArea != 0)
				info.Add(string.Format(StrResources.stMergeHoleInfo1, UnitsMgr.DisplayStrWithUnits(VoronoiArea, UnitType.Area, "f1")));
		}

		public override string GetStatusString()
		{
			//	Update Area info
			if (VoronoiArea != 0)
				return string.Format(StrResources.stMergeHoleInfo1, UnitsMgr.DisplayStrWithUnits(VoronoiArea, UnitType.Area, "f1"));

			return StrResources.stMergeHoleInfo2;
		}

		#endregion
	}
}

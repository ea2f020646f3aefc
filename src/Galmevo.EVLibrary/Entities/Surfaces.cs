// Galmevo.EVLibrary: surfaces (triangulated entities), the registered surface kinds and the surfaces manager interface.
using System.Collections.Generic;
using Galmevo.Utils;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// The kinds a surface can be registered as. SURF_STRATA1 to 12 are consecutive, and so are
	/// SURF_STRATA13 to 24, three places after SURF_STRATA12 (callers index strata by that layout).
	/// </summary>
	public enum SPSurfaceType
	{
		SURFACE_NOT_REGISTERED = -1,
		SURFACE = 0,
		BENCH = 1,
		FLOOR = 2,
		DrillPlatform = 3,
		stDesign = 4,
		SLOPE_GUESS = 5,
		SURFACE_PROPOSED_FACE_DXF = 6,
		SURF_STRATA1 = 7, SURF_STRATA2, SURF_STRATA3, SURF_STRATA4, SURF_STRATA5, SURF_STRATA6,
		SURF_STRATA7, SURF_STRATA8, SURF_STRATA9, SURF_STRATA10, SURF_STRATA11, SURF_STRATA12,
		SURF_STRATA13 = 22, SURF_STRATA14, SURF_STRATA15, SURF_STRATA16, SURF_STRATA17, SURF_STRATA18,
		SURF_STRATA19, SURF_STRATA20, SURF_STRATA21, SURF_STRATA22, SURF_STRATA23, SURF_STRATA24
	}

	/// <summary>
	/// Something points and lines can be draped on and lines intersected with.
	/// </summary>
	public interface ISurface
	{
		/// <summary>Where the line meets the surface; 0 when found. tri seeds and returns the triangle searched.</summary>
		int FindLineIntercept(PolarVector line, bool bothDirections, out T3DVector result, ref int tri);
		/// <summary>The line from start to end draped on the surface, with a vertex at each triangle edge crossed.</summary>
		void CreateSegment(T3DVector start, T3DVector end, out List<T3DVector> segment);
		/// <summary>Every edge of the polyline draped on the surface.</summary>
		void CreatePolySegment(List<T3DVector> points, out List<T3DVector> result, bool closed);
		/// <summary>Sets the point's elevation to the surface's; false when the point is off the surface.</summary>
		bool DrapePointOnSurface(T3DVector point);
	}

	/// <summary>
	/// Keeps the surfaces registered as the blast's surface, bench, floor, strata...
	/// </summary>
	public interface ISurfaceMgr
	{
		BaseSurface SurfaceByID(SPSurfaceType id);
		/// <summary>Registers the surface as id (SURFACE_NOT_REGISTERED unregisters it), with undo.</summary>
		void RegisterSurface(SPSurfaceType id, BaseSurface surface, UndoManager undoManager);
		/// <summary>Drapes the point, offset by dx and dy, on the floor surface drillSurface; false when it misses.</summary>
		bool DrapePointOnFloor(T3DVector point, double dx, double dy, out T3DVector result, int drillSurface);
		/// <summary>Sets the point's elevation from the bench surface; false when there is none or it misses.</summary>
		bool DrapePointOnBench(T3DVector point);
		bool BenchSurfaceAvailable { get; }
		/// <summary>The registration kind of stratum index strata (0 based): SURF_STRATA1 for 0 and so on.</summary>
		SPSurfaceType GetStrataSurfaceID(int strata);
	}

	/// <summary>
	/// A triangulated surface entity. Its triangulation answers the draping and intersection
	/// questions of ISurface.
	/// </summary>
	public abstract class BaseSurface : BaseEntity, ISurface
	{
		protected EVDelaunay _Delaunay = new EVDelaunay(new List<T3DVector>(), false);

		protected BaseSurface() { }

		protected BaseSurface(ILayer layer) : base(layer) { }

		public EVDelaunay Delaunay
		{
			get { return _Delaunay; }
			set { _Delaunay = value; }
		}

		/// <summary>Surfaces print under everything else.</summary>
		public override bool PrintFirst()
		{
			return true;
		}

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			return _Delaunay.WorldPoints();
		}

		public override void GetExtents(T3DRectPrism rect)
		{
			_Delaunay.GetExtents(rect);
		}

		public int FindLineIntercept(PolarVector line, bool bothDirections, out T3DVector result, ref int tri)
		{
			return _Delaunay.FindLineIntercept(line, bothDirections, out result, ref tri);
		}

		public void CreateSegment(T3DVector start, T3DVector end, out List<T3DVector> segment)
		{
			_Delaunay.CreatePolySegment(new List<T3DVector> { start, end }, out segment, false);
		}

		public void CreatePolySegment(List<T3DVector> points, out List<T3DVector> result, bool closed)
		{
			_Delaunay.CreatePolySegment(points, out result, closed);
		}

		public bool DrapePointOnSurface(T3DVector point)
		{
			int tri = 0;
			return _Delaunay.CalcElevation(point, ref tri);
		}
	}
}

// Galmevo.SPCommon: the blast's volume calculation: each hole's Voronoi cell at collar and toe, and the rock volume it breaks.
using System;
using System.Collections.Generic;
using System.Linq;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// The plan areas (and cell outlines) of the holes' Voronoi cells at collar and toe level.
	/// A hole on the outline of the pattern has an open cell: no area and no outline.
	/// </summary>
	public class SPHoleAreas
	{
		internal readonly Dictionary<SPHole, double> CollarAreas = new Dictionary<SPHole, double>();
		internal readonly Dictionary<SPHole, double> ToeAreas = new Dictionary<SPHole, double>();
		internal readonly Dictionary<SPHole, List<T3DVector>> CollarPolygons = new Dictionary<SPHole, List<T3DVector>>();
		internal readonly Dictionary<SPHole, List<T3DVector>> ToePolygons = new Dictionary<SPHole, List<T3DVector>>();

		internal void Clear()
		{
			CollarAreas.Clear();
			ToeAreas.Clear();
			CollarPolygons.Clear();
			ToePolygons.Clear();
		}

		/// <summary>
		/// Mean of the hole's collar and toe cell areas; the one known when only one is closed; 0
		/// when neither is (the caller then uses burden times spacing).
		/// </summary>
		public double GetMeanArea(SPHole hole)
		{
			double c, t;
			CollarAreas.TryGetValue(hole, out c);
			ToeAreas.TryGetValue(hole, out t);
			if (c > 0 && t > 0)
				return (c + t) / 2.0;
			return Math.Max(c, t);
		}
	}

	/// <summary>Volumes of one set of hole positions (design or actual).</summary>
	public class SPVolumeResult
	{
		internal readonly Dictionary<SPHole, double> ToGrade = new Dictionary<SPHole, double>();
		internal readonly Dictionary<SPHole, double> ToToe = new Dictionary<SPHole, double>();

		/// <summary>Sum of the holes' volumes down to grade.</summary>
		public double BlastVolume { get; internal set; }

		public SPHoleAreas AreaInstance { get; } = new SPHoleAreas();
	}

	/// <summary>
	/// Works out, for the design and the actual hole positions, each hole's Voronoi cell at collar
	/// and toe. A hole's volume is its mean cell area (design burden times spacing when the hole
	/// is on the outline) times its vertical height from collar to grade (excavated) or to toe
	/// (blasted); the grade is taken on the floor surface when the blast has one.
	/// </summary>
	public class SPVolumeCalc : BaseCalculation
	{
		const int RECALC_MASK = SPInvalidationSet.INVLD_ADDDELETE | SPInvalidationSet.INVLD_HOLEDATA | SPInvalidationSet.INVLD_VOLUME_CALC | SPInvalidationSet.INVLD_MARKOUT;

		readonly SPVolumeResult _Design = new SPVolumeResult();
		readonly SPVolumeResult _Actual = new SPVolumeResult();
		bool _Dirty = true;

		private class HolePoint : ICoordinate
		{
			public SPHole Hole;
			public T3DVector Coords { get; set; }
		}

		public SPVolumeResult DesignVolume
		{
			get { Ensure(); return _Design; }
		}

		public SPVolumeResult ActualVolume
		{
			get { Ensure(); return _Actual; }
		}

		public override void Update(IInvalidationSet mask, List<string> problems)
		{
			if (mask.IsInvalid(RECALC_MASK))
			{
				_Dirty = true;
				StartCalculation(problems);
			}
		}

		protected override void DoCalculation(List<string> problems)
		{
			Calculate();
		}

		private void Ensure()
		{
			if (_Dirty)
				Calculate();
		}

		private void Calculate()
		{
			_Dirty = false;
			SPBlast blast = Owner as SPBlast;
			List<SPHole> holes = blast?.GetHoleList() ?? new List<SPHole>();
			ISurface floor = blast?.SurfaceMgr?.SurfaceByID(SPSurfaceType.FLOOR);
			Fill(_Design, holes, true, floor);
			Fill(_Actual, holes, false, floor);
		}

		private static void Fill(SPVolumeResult result, List<SPHole> holes, bool design, ISurface floor)
		{
			result.ToGrade.Clear();
			result.ToToe.Clear();
			result.AreaInstance.Clear();
			result.BlastVolume = 0;

			Cells(holes, h => design ? h.GetDesignPointDownHole(0, false) : h.GetPointDownHole(0, false),
				result.AreaInstance.CollarAreas, result.AreaInstance.CollarPolygons);
			Cells(holes, h => design ? h.GetDesignPointDownHole(h.GetHoleDepth(true), false) : new T3DVector(h.ToePt),
				result.AreaInstance.ToeAreas, result.AreaInstance.ToePolygons);

			foreach (SPHole hole in holes)
			{
				double area = result.AreaInstance.GetMeanArea(hole);
				if (area <= 0)
				{
					double b, s;
					hole.GetDesignBurdenAndSpacing(out b, out s);
					area = b * s;
				}
				double length = hole.GetHoleDepth(design);
				double subdrill = design ? (hole.DesignSubDrill ?? 0) : hole.SubDrill;
				T3DVector collar = design ? hole.GetDesignPointDownHole(0, false) : hole.GetPointDownHole(0, false);
				T3DVector grade = design ? hole.GetDesignPointDownHole(Math.Max(0, length - subdrill), false) : hole.GetPointDownHole(Math.Max(0, length - subdrill), false);
				// The grade lies on the floor surface where there is one under the hole.
				T3DVector onFloor = new T3DVector(grade);
				if (floor != null && floor.DrapePointOnSurface(onFloor))
					grade = onFloor;
				T3DVector toe = design ? hole.GetDesignPointDownHole(length, false) : hole.GetPointDownHole(length, false);
				double toGrade = area * Math.Max(0, collar.Z - grade.Z);
				result.ToGrade[hole] = toGrade;
				result.ToToe[hole] = area * Math.Max(0, collar.Z - toe.Z);
				result.BlastVolume += toGrade;
			}
		}

		// Voronoi cells of the holes' points at one level; open cells (outline holes) get no entry.
		private static void Cells(List<SPHole> holes, Func<SPHole, T3DVector> point, Dictionary<SPHole, double> areas, Dictionary<SPHole, List<T3DVector>> polygons)
		{
			if (holes.Count < 3)
				return;
			var items = holes.Select(h => new HolePoint { Hole = h, Coords = point(h) }).Where(p => p.Coords != null).Cast<ICoordinate>();
			EVDelaunay del = new EVDelaunay(items, null, 0.001);
			for (int i = 0; i < del.NumPoints; i++)
			{
				HolePoint hp = (del.GetPt(i) as Tagged3DVectorPayload)?._Payload as HolePoint;
				if (hp == null)
					continue;
				bool open;
				double area = del.VoronoiArea(i, out open);
				if (open || area <= 0)
					continue;
				areas[hp.Hole] = area;
				polygons[hp.Hole] = del.GetVoronoiPolygon(i);
			}
		}

		private static double Lookup(Dictionary<SPHole, double> values, SPHole hole)
		{
			double v;
			return values.TryGetValue(hole, out v) ? v : 0.0;
		}

		/// <summary>Design volume of the hole down to grade.</summary>
		public double DesignHoleVolume(SPHole hole)
		{
			return Lookup(DesignVolume.ToGrade, hole);
		}

		/// <summary>Actual (as-drilled) volume of the hole down to grade.</summary>
		public double ActualHoleVolume(SPHole hole)
		{
			return Lookup(ActualVolume.ToGrade, hole);
		}

		/// <summary>Design volume broken by the hole: down to its toe, subdrill included.</summary>
		public double DesignBlastedHoleVolume(SPHole hole)
		{
			return Lookup(DesignVolume.ToToe, hole);
		}

		/// <summary>Design volume dug out for the hole: down to grade.</summary>
		public double DesignExcavatedHoleVolume(SPHole hole)
		{
			return Lookup(DesignVolume.ToGrade, hole);
		}

		/// <summary>The hole's design cell at the collar; null when the hole is on the outline.</summary>
		public IEnumerable<T3DVector> GetCollarPolygon(SPHole hole)
		{
			List<T3DVector> pts;
			return DesignVolume.AreaInstance.CollarPolygons.TryGetValue(hole, out pts) ? pts : null;
		}

		/// <summary>The hole's cell at its actual collar; null when the hole is on the outline.</summary>
		public IEnumerable<T3DVector> GetActualCollarPolygon(SPHole hole)
		{
			List<T3DVector> pts;
			return ActualVolume.AreaInstance.CollarPolygons.TryGetValue(hole, out pts) ? pts : null;
		}

		/// <summary>The hole's cell at its actual toe; null when the hole is on the outline.</summary>
		public IEnumerable<T3DVector> GetActualToePolygon(SPHole hole)
		{
			List<T3DVector> pts;
			return ActualVolume.AreaInstance.ToePolygons.TryGetValue(hole, out pts) ? pts : null;
		}
	}
}

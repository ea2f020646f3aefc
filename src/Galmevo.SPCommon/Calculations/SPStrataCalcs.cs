// Galmevo.SPCommon: the strata calculations: strata surfaces from logged intercepts, and each hole's intercepts with the strata surfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// Keeps the registered strata surfaces on the intercepts logged in the holes: a stratum with
	/// a surface and at least three holes holding a logged (manual) intercept for it is
	/// triangulated again through those intercept points.
	/// </summary>
	public class SPStrataSurfaceCalc : BaseCalculation
	{
		const int RECALC_MASK = SPInvalidationSet.INVLD_ADDDELETE | SPInvalidationSet.INVLD_HOLEDATA;

		// The points each stratum was last built from, so an unchanged stratum is left alone.
		readonly Dictionary<int, List<T3DVector>> _Last = new Dictionary<int, List<T3DVector>>();

		public override void Update(IInvalidationSet mask, List<string> problems)
		{
			if (mask.IsInvalid(RECALC_MASK))
				StartCalculation(problems);
		}

		/// <summary>The point where the hole's logged intercept for stratum id lies; null when it has none.</summary>
		public static T3DVector InterceptPoint(SPHole hole, int id)
		{
			if (!hole.UseManualIntercepts || !hole.ActualIntercepts[id])
				return null;
			double intercept = hole.Intercepts[id];
			if (intercept >= 999.9 || intercept <= -999.9)
				return null;
			// Above the collar the point is straight above it; otherwise it lies along the hole line.
			if (intercept < 0)
				return new T3DVector(hole.Coords.X, hole.Coords.Y, hole.Coords.Z - intercept);
			return hole.GetPointDownHole(intercept, false);
		}

		protected override void DoCalculation(List<string> problems)
		{
			SPBlast blast = Owner as SPBlast;
			ISurfaceMgr mgr = blast?.SurfaceMgr;
			if (mgr == null)
				return;
			List<SPHole> holes = blast.GetHoleList();
			bool changed = false;
			for (int id = 0; id < CDDefinitions.MAX_STRATA; id++)
			{
				BaseSurface surface = mgr.SurfaceByID(mgr.GetStrataSurfaceID(id));
				if (surface == null)
					continue;
				List<T3DVector> pts = holes.Select(h => InterceptPoint(h, id)).Where(p => p != null).ToList();
				List<T3DVector> last;
				if (pts.Count < 3 || (_Last.TryGetValue(id, out last) && last.Count == pts.Count
					&& last.Zip(pts, (a, b) => T3DVector.Distance3D(a, b)).All(d => d < 1e-6)))
					continue;
				_Last[id] = pts.Select(p => new T3DVector(p)).ToList();
				surface.Delaunay = new EVDelaunay(pts, true);
				surface.InvalidateDisplay();
				changed = true;
			}
			if (changed)
				blast.Invalidate(SPInvalidationSet.INVLD_DRILLSURFACES);
		}
	}

	/// <summary>
	/// Works out where each hole meets each strata surface (SPHole.CalcIntercepts); holes whose
	/// line could not be intercepted cleanly are reported as problems.
	/// </summary>
	public class SPStrataInterceptCalc : BaseCalculation
	{
		const int RECALC_MASK = SPInvalidationSet.INVLD_ADDDELETE | SPInvalidationSet.INVLD_HOLEDATA | SPInvalidationSet.INVLD_DRILLSURFACES;

		public override void Update(IInvalidationSet mask, List<string> problems)
		{
			if (mask.IsInvalid(RECALC_MASK))
				StartCalculation(problems);
		}

		protected override void DoCalculation(List<string> problems)
		{
			SPBlast blast = Owner as SPBlast;
			if (blast == null)
				return;
			foreach (SPHole hole in blast.GetHoleList())
			{
				if (!hole.CalcIntercepts())
					problems.Add(string.Format("Hole {0}: a strata surface could not be intercepted.", hole.HoleID));
				hole.CheckIntercepts();
			}
			blast.Invalidate(SPInvalidationSet.INVLD_QUANTITIES);
		}
	}

	/// <summary>
	/// Drills the holes again when the drilling surfaces change: holes drilled from the bench get
	/// their collars draped on the new bench, and their toe and grade points follow.
	/// </summary>
	public class SPDrillingCalc : BaseCalculation
	{
		public override void Update(IInvalidationSet mask, List<string> problems)
		{
			if (mask.IsInvalid(SPInvalidationSet.INVLD_DRILLSURFACES))
				StartCalculation(problems);
		}

		protected override void DoCalculation(List<string> problems)
		{
			SPBlast blast = Owner as SPBlast;
			if (blast == null)
				return;
			bool changed = false;
			foreach (SPHole hole in blast.GetHoleList().Where(h => h.DrillFromBench))
			{
				hole.DrillHole();
				changed = true;
			}
			if (changed)
				blast.Invalidate(SPInvalidationSet.INVLD_HOLEDATA);
		}
	}
}

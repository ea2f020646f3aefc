// Galmevo.SPCommon: distances from each hole to the points of the drill platform surface, for the burden colouring of the face.
using System;
using System.Collections.Generic;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// For each hole, the perpendicular distances from the hole line (collar to toe) to the
	/// vertices of the drill platform surface that lie within twice the hole's maximum burden.
	/// </summary>
	public class SPBurdenDistanceCalc : BaseCalculation
	{
		const int RECALC_MASK = SPInvalidationSet.INVLD_ADDDELETE | SPInvalidationSet.INVLD_HOLEDATA | SPInvalidationSet.INVLD_DRILLSURFACES | SPInvalidationSet.INVLD_PROFILEDIST_CALC;

		readonly Dictionary<Guid, List<DistanceLineToVertexResultVal>> _DistLineToVertex = new Dictionary<Guid, List<DistanceLineToVertexResultVal>>();

		/// <summary>The distances of the last calculation, by hole Guid.</summary>
		public Dictionary<Guid, List<DistanceLineToVertexResultVal>> DistLineToVertex
		{
			get { return _DistLineToVertex; }
		}

		public override void Update(IInvalidationSet mask, List<string> problems)
		{
			if (mask.IsInvalid(RECALC_MASK))
				StartCalculation(problems);
		}

		private EVDelaunay Platform()
		{
			return (Owner as SPBlast)?.SurfaceMgr?.SurfaceByID(SPSurfaceType.DrillPlatform)?.Delaunay;
		}

		protected override void DoCalculation(List<string> problems)
		{
			_DistLineToVertex.Clear();
			SPBlast blast = Owner as SPBlast;
			EVDelaunay platform = Platform();
			if (blast == null || platform == null)
				return;
			foreach (SPHole hole in blast.GetHoleList())
				_DistLineToVertex[hole.Guid] = Distances(platform, hole);
		}

		private static List<DistanceLineToVertexResultVal> Distances(EVDelaunay platform, SPHole hole)
		{
			List<DistanceLineToVertexResultVal> points;
			platform.DistanceFromLineToVertex(hole.Coords, hole.ToePt, hole.GetDesignData().MaxBurden * 2, out points);
			return points;
		}

		/// <summary>The hole's distances: those of the last calculation, else worked out now (null without a drill platform).</summary>
		public List<DistanceLineToVertexResultVal> GetDistanceFromLineToVertex(SPHole hole)
		{
			List<DistanceLineToVertexResultVal> points;
			if (_DistLineToVertex.TryGetValue(hole.Guid, out points))
				return points;
			EVDelaunay platform = Platform();
			if (platform == null)
				return null;
			points = Distances(platform, hole);
			_DistLineToVertex[hole.Guid] = points;
			return points;
		}
	}
}

// Galmevo.SPCommon: per-hole results of the burden and spacing analyses (averages down the hole, profile burdens, hole-to-hole distances).
using System;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>Burdens and spacings of a hole averaged (and their minimums) down its length.</summary>
	public class SPHoleAverageData
	{
		public double FrontBurden { get; set; }
		public double BackBurden { get; set; }
		/// <summary>True when no hole stands in front of this one.</summary>
		public bool FrontRow { get; set; }
		public double MinBurden { get; set; }
		public double MinBurdenDepth { get; set; }
		public double MinLeftSpacing { get; set; }
		public double MinLeftSpacingDepth { get; set; }
		public double MinRightSpacing { get; set; }
		public double MinRightSpacingDepth { get; set; }
	}

	/// <summary>
	/// One row of a profile's burden table: at a distance (depth) down the hole, the burden to the
	/// face and the vertical distances to it; a statistics row holds the average, minimum and
	/// maximum burdens and their depths.
	/// </summary>
	public class BurdenValRec
	{
		/// <summary>How burdens are measured from the hole to the face.</summary>
		public enum BurdenType { Perpendicular, ThreeD }

		public double Dist { get; set; }
		public double Burden { get; set; }
		public double VertMinDist { get; set; }
		public double AbsVertMinDist { get; set; }
		public double AvgBurden { get; set; }
		public double MinPBurden { get; set; }
		public double MinPBDepth { get; set; }
		public double MaxPBurden { get; set; }
		public double MaxPBDepth { get; set; }
	}

	/// <summary>A point of the face closer to the hole than the allowed burden: where, how close, at what depth.</summary>
	public class BurdenExceedanceRec
	{
		public T3DVector BurdenPoint { get; set; }
		public double BurdenX { get; set; }
		public double DepthX { get; set; }
	}

	/// <summary>
	/// Distance from a point down one hole to the nearest point of the next hole's track. The
	/// holes are reported in their given order (reversed swaps them back).
	/// </summary>
	public class DistanceDetail
	{
		public SPHole FromHole { get; private set; }
		public SPHole ToHole { get; private set; }
		public T3DVector From { get; private set; }
		public T3DVector To { get; private set; }
		/// <summary>Depth of the measured point down FromHole.</summary>
		public double Depth { get; private set; }
		public double Distance { get; private set; } = double.MaxValue;

		/// <summary>An empty detail, farther than any real one.</summary>
		public DistanceDetail() { }

		/// <summary>
		/// Measures from the point at depth down from (along its design track when designTrack,
		/// else its working track) to the closest point of to's track between collar and toe.
		/// </summary>
		public DistanceDetail(SPHole from, SPHole to, double depth, bool reversed, bool designTrack)
		{
			T3DVector p = designTrack ? from.GetDesignPointDownHole(depth, true) : from.GetPointDownHole(depth, true);
			if (p == null)
				return;
			double toLength = to.GetHoleDepth(designTrack);
			T3DVector a = designTrack ? to.GetDesignPointDownHole(0, false) : to.GetPointDownHole(0, false);
			T3DVector b = designTrack ? to.GetDesignPointDownHole(toLength, false) : to.GetPointDownHole(toLength, false);
			T3DVector q = new T3DVector();
			double t;
			Distance = EVGeometricAlgor.FindClosestApproachSegment(p, a, b, q, out t);
			if (reversed)
			{
				FromHole = to; ToHole = from; From = q; To = p;
				Depth = t * T3DVector.Distance3D(a, b);
			}
			else
			{
				FromHole = from; ToHole = to; From = p; To = q;
				Depth = depth;
			}
		}

		public bool IsValid()
		{
			return FromHole != null && ToHole != null && From != null && To != null && !double.IsNaN(Distance) && Distance < double.MaxValue;
		}
	}
}

namespace Galmevo.SPCommon.MergeZone
{
	/// <summary>Which holes of the merge zone the calculator shows and measures.</summary>
	public enum CalculatorDisplayMode
	{
		AllHoles,
		WithinPolygon,
		UnlockedHoles,
		UnlockedPlusOne
	}
}

// Galmevo.SPCommon: SPBlast piece: the average hole spacing written in the vibration (firing time) export headers.
using System;
using System.Collections.Generic;

namespace Galmevo.SPCommon
{
	public partial class SPBlast
	{
		/// <summary>
		/// Mean, over the holes, of the plan distance from each collar to its nearest neighbour's;
		/// 0 with fewer than two holes.
		/// </summary>
		public double VibrationCalculateAverageSpacing()
		{
			List<SPHole> holes = GetHoleList();
			if (holes.Count < 2)
				return 0.0;
			double sum = 0.0;
			foreach (SPHole hole in holes)
			{
				double nearest = double.MaxValue;
				foreach (SPHole other in holes)
					if (other != hole)
						nearest = Math.Min(nearest, EVLibrary.T3DVector.Distance2D(hole.Coords, other.Coords));
				sum += nearest;
			}
			return sum / holes.Count;
		}
	}
}

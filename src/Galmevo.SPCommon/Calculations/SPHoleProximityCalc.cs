// Galmevo.SPCommon: the distance from each hole to its nearest neighbour, for the collar proximity check.
using System;
using System.Collections.Generic;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// For each hole, the nearest other hole and the distance between them at the blast's
	/// ExceptionCollarAccuracyAtDepth down both holes (the hole's end when shorter). It runs only
	/// while enabled (the analytics view enables it), and catches up when enabled again.
	/// </summary>
	public class SPHoleProximityCalc : BaseCalculation
	{
		const int RECALC_MASK = SPInvalidationSet.INVLD_ADDDELETE | SPInvalidationSet.INVLD_HOLEDATA;

		readonly Dictionary<SPHole, double> _NearestDistances = new Dictionary<SPHole, double>();
		readonly Dictionary<SPHole, SPHole> _NearestHoles = new Dictionary<SPHole, SPHole>();

		public SPHoleProximityCalc()
		{
			base.Enabled = false;
		}

		/// <summary>Switching the calculation on recalculates at once, as changes made while it was off were not followed.</summary>
		public new bool Enabled
		{
			get { return base.Enabled; }
			set
			{
				bool start = value && !base.Enabled;
				base.Enabled = value;
				if (start)
					StartCalculation((Owner as BaseEntityOwner)?.CalculationProblems ?? new List<string>());
			}
		}

		public Dictionary<SPHole, double> NearestDistances
		{
			get { return _NearestDistances; }
		}

		public Dictionary<SPHole, SPHole> NearestHoles
		{
			get { return _NearestHoles; }
		}

		public override void Update(IInvalidationSet mask, List<string> problems)
		{
			if (mask.IsInvalid(RECALC_MASK))
				StartCalculation(problems);
		}

		protected override void DoCalculation(List<string> problems)
		{
			_NearestDistances.Clear();
			_NearestHoles.Clear();
			SPBlast blast = Owner as SPBlast;
			if (blast == null)
				return;
			List<SPHole> holes = blast.GetHoleList();
			double depth = Math.Max(0, blast.ExceptionCollarAccuracyAtDepth);
			var pts = holes.ConvertAll(h => h.GetPointDownHole(Math.Min(depth, h.Length), false));
			for (int i = 0; i < holes.Count; i++)
			{
				for (int j = i + 1; j < holes.Count; j++)
				{
					double d = T3DVector.Distance3D(pts[i], pts[j]);
					Keep(holes[i], holes[j], d);
					Keep(holes[j], holes[i], d);
				}
			}
		}

		private void Keep(SPHole hole, SPHole other, double d)
		{
			double cur;
			if (!_NearestDistances.TryGetValue(hole, out cur) || d < cur)
			{
				_NearestDistances[hole] = d;
				_NearestHoles[hole] = other;
			}
		}
	}
}

// Galmevo.SPCommon: flyrock throw and clearance distances of the holes (face burst, cratering and rifling).
using System;
using System.Collections.Generic;
using System.Linq;
using Adapa.Utils.IO;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// Maximum flyrock throw L = k²/g · (√m / x)^2.6, with m the charge mass per metre (kg/m), k the
	/// site constant and x the burden (face burst) or the stemming height (cratering; rifling is
	/// cratering times sin 2θ, θ the hole's angle from horizontal). The clearance distance is the
	/// largest throw times the safety factor.
	/// </summary>
	[XSerializable]
	public class FlyrockCalculator
	{
		const double GRAVITY = 9.81;

		SPUserSettings _UserSettings;

		public double SiteConstant { get; set; } = 13.5;
		public double SafetyFactor { get; set; } = 2.0;

		private FlyrockCalculator() { }

		public FlyrockCalculator(SPUserSettings userSettings)
		{
			_UserSettings = userSettings;
		}

		private double Throw(double chargePerMetre, double distance)
		{
			if (chargePerMetre <= 0 || distance <= 0)
				return 0.0;
			return SiteConstant * SiteConstant / GRAVITY * Math.Pow(Math.Sqrt(chargePerMetre) / distance, 2.6);
		}

		/// <summary>Largest throw (m) of the hole's face burst, cratering and rifling, from its design loading.</summary>
		public double MaxThrow(SPHole hole)
		{
			double stemming = hole.StemmingDepth();
			double chargeLength = hole.Length - stemming;
			if (chargeLength <= 0)
				return 0.0;
			double m = hole.DesignLoading.ExplosiveWeight / chargeLength;
			double burden, spacing;
			hole.GetDesignBurdenAndSpacing(out burden, out spacing);
			// Measured front burdens replace the design one unless the settings keep to the design.
			if (_UserSettings != null && !_UserSettings.UseDesignBurdenSpacing && hole.AverageData != null && hole.AverageData.FrontBurden > 0)
				burden = hole.AverageData.FrontBurden;
			double faceBurst = Throw(m, burden);
			double cratering = Throw(m, stemming);
			double rifling = cratering * Math.Abs(Math.Sin(2 * hole.Angle));
			return Math.Max(faceBurst, Math.Max(cratering, rifling));
		}

		/// <summary>Clearance distance (m) of the holes: their largest throw times the safety factor.</summary>
		public double ClearanceDistance(IEnumerable<SPHole> holes)
		{
			return holes.Select(MaxThrow).DefaultIfEmpty(0.0).Max() * SafetyFactor;
		}
	}
}

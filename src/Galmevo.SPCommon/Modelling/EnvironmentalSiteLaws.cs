// Galmevo.SPCommon: the site laws of the environmental model: ground vibration (square-root scaling) and airblast (cube-root scaling).
using System;
using Adapa.Utils.IO;

namespace Galmevo.SPCommon.Vibration
{
	/// <summary>
	/// Ground vibration site law: PPV (mm/s) = K · (D / √W)^-B, with D the distance (m) and W the
	/// charge mass firing per delay (kg). The defaults are the usual average-site constants.
	/// </summary>
	[XSerializable]
	public class VibrationModelling : ICloneable
	{
		public double SiteConstantK { get; set; } = 1140.0;
		public double SiteExponentB { get; set; } = 1.6;

		/// <summary>Predicted peak particle velocity (mm/s); 0 without charge, infinite at no distance.</summary>
		public double PeakParticleVelocity(double distance, double chargePerDelay)
		{
			if (chargePerDelay <= 0)
				return 0.0;
			if (distance <= 0)
				return double.PositiveInfinity;
			return SiteConstantK * Math.Pow(distance / Math.Sqrt(chargePerDelay), -SiteExponentB);
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	/// <summary>
	/// Airblast site law: P (kPa) = K · (D / ∛W)^-B, with D the distance (m) and W the charge
	/// mass firing per delay (kg), given as a linear sound level dB(L) = 20·log10(P / 20 µPa).
	/// The defaults are a mid-range site constant for confined blastholes (10 to 100).
	/// </summary>
	[XSerializable]
	public class AirblastModelling : ICloneable
	{
		public double SiteConstantK { get; set; } = 30.0;
		public double SiteExponentB { get; set; } = 1.45;

		/// <summary>Predicted peak airblast level (dBL); 0 without charge, infinite at no distance.</summary>
		public double PeakLevel(double distance, double chargePerDelay)
		{
			if (chargePerDelay <= 0)
				return 0.0;
			if (distance <= 0)
				return double.PositiveInfinity;
			double kPa = SiteConstantK * Math.Pow(distance / Math.Pow(chargePerDelay, 1.0 / 3.0), -SiteExponentB);
			return 20.0 * Math.Log10(kPa * 1000.0 / 20e-6);
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}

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

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}

// Galmevo.SPCommon: seed waveforms of the vibration service: template seeds, modelling-point seeds and their unpacking.
using System;
using System.Linq;

namespace Galmevo.SPCommon.Vibration
{
	/// <summary>A template point's vibration seed: a time step (s) and one "radial,transverse,vertical" line per sample.</summary>
	public class VIBTEMPLATEPOINTSEED
	{
		public double TIMESTEP;
		public string[] VAL;
	}

	/// <summary>A template point's airblast seed: a time step (s) and one pressure per sample.</summary>
	public class VIBTEMPLATEPOINTABSEED
	{
		public double TIMESTEP;
		public double[] VAL;
	}

	/// <summary>A packed seed waveform as the service sends it (see VibSeedFunction and AirSeedFunction for the layouts).</summary>
	public class BlisSeedFile
	{
		public double[] seedField;
	}

	/// <summary>The seed waveforms of one modelling point (point of interest).</summary>
	public class AVMPOIDataDetailItem
	{
		public BlisSeedFile _VibSeed;
		public BlisSeedFile _AirSeed;
	}
}

namespace MonteCarloLib
{
	/// <summary>
	/// A vibration seed waveform. Packed as the time step followed by the longitudinal (radial),
	/// transverse and vertical samples, one block of equal length after the other.
	/// </summary>
	public class VibSeedFunction
	{
		public double _DT;
		public double[] _SL = new double[0];
		public double[] _ST = new double[0];
		public double[] _SV = new double[0];

		public static VibSeedFunction FromArray(double[] packed)
		{
			var f = new VibSeedFunction();
			if (packed == null || packed.Length == 0)
				return f;
			f._DT = packed[0];
			int n = (packed.Length - 1) / 3;
			f._SL = packed.Skip(1).Take(n).ToArray();
			f._ST = packed.Skip(1 + n).Take(n).ToArray();
			f._SV = packed.Skip(1 + 2 * n).Take(n).ToArray();
			return f;
		}
	}

	/// <summary>An airblast seed waveform. Packed as the time step followed by the pressure samples.</summary>
	public class AirSeedFunction
	{
		public double _DT;
		public double[] _SA = new double[0];

		public static AirSeedFunction FromArray(double[] packed)
		{
			var f = new AirSeedFunction();
			if (packed == null || packed.Length == 0)
				return f;
			f._DT = packed[0];
			f._SA = packed.Skip(1).ToArray();
			return f;
		}
	}
}

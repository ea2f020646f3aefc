// Galmevo.SPCommon: the recorded outcomes of a fired blast (weather, fragmentation, throw, KPIs, actual pattern, monitor readings).
using System.Collections.Generic;
using Adapa.Utils.IO;
using Galmevo.RMLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>A monitor's reading of the blast.</summary>
	public class SPEnvironmentReading
	{
		public string Location { get; set; } = "";
		/// <summary>Peak particle velocity (mm/s).</summary>
		public double PPV { get; set; }
		/// <summary>Airblast (dBL).</summary>
		public double Airblast { get; set; }
		/// <summary>Distance from the blast (m).</summary>
		public double Distance { get; set; }
		/// <summary>True when the monitor did not trigger.</summary>
		public bool NoTrigger { get; set; }
	}

	/// <summary>
	/// What was recorded after the blast fired, with the designed and actual pattern values side
	/// by side (the "Act" members). Lengths in metres, diameters in mm, energy in MJ, volume m³.
	/// </summary>
	[XSerializable]
	public class SPBlastOutcomes
	{
		// Weather
		public string CloudCover { get; set; } = "";
		public double WindSpeed { get; set; }
		public string Direction { get; set; } = "";
		/// <summary>Maximum instantaneous charge (per delay).</summary>
		public double MIC { get; set; }
		public double MICAct { get; set; }

		// Fragmentation: oversize limits and their constraints
		public double MaxDimLT { get; set; }
		public double MaxDimBetween { get; set; }
		public double MaxDimGT { get; set; }
		public double MaxDimLTConstraint { get; set; }
		public double MaxDimGTConstraint { get; set; }
		public string CustomerComment { get; set; } = "";
		public string IntComment { get; set; } = "";

		// Muckpile profile and overbreak
		public double Throw { get; set; }
		public double RockPileHeight { get; set; }
		public double PowerTroughWidth { get; set; }
		public double PowerTroughHeight { get; set; }
		public string ProfileComment { get; set; } = "";
		public double SideBreak { get; set; }
		public double BackBreak { get; set; }
		public string OverBreakComment { get; set; } = "";

		// Ratings (KPIs) and their comments
		public int KPIThrow { get; set; }
		public int KPIFragmentation { get; set; }
		public int KPIDigability { get; set; }
		public int KPIEnviromentals { get; set; }
		public int KPIScheduleFiring { get; set; }
		public string KPIThrowComment { get; set; } = "";
		public string KPIFragmentationComment { get; set; } = "";
		public string KPIDigabilityComment { get; set; } = "";
		public string KPIEnviromentalsComment { get; set; } = "";
		public string KPIScheduleFiringComment { get; set; } = "";

		// Pattern: design and actual
		public int NoBlastholes { get; set; }
		public int NoBlastholesAct { get; set; }
		public double Diameter { get; set; }
		public double DiameterAct { get; set; }
		public double BenchHeight { get; set; }
		public double BenchHeightAct { get; set; }
		public double Burden { get; set; }
		public double BurdenAct { get; set; }
		public double Spacing { get; set; }
		public double SpacingAct { get; set; }
		public double Stemming { get; set; }
		public double StemmingAct { get; set; }
		public double Subdrill { get; set; }
		public double SubdrillAct { get; set; }
		public double PowderFactor { get; set; }
		public double PowderFactorAct { get; set; }
		public double BlastVolume { get; set; }
		public double BlastVolumeAct { get; set; }
		public double DrillMetres { get; set; }
		public double DrillMetresAct { get; set; }
		public double HoleAngle { get; set; }
		public double HoleAngleAct { get; set; }

		// Evaluation
		public string BlastClass { get; set; } = "";
		public int FumeLevel { get; set; }
		public string FumeExtent { get; set; } = "";
		public string EvaluationComment { get; set; } = "";
		public string CustomerEvaluationComment { get; set; } = "";
		public bool ProductNotReconcile { get; set; }
		public string ProductNotReconcileReason { get; set; } = "";

		/// <summary>Products used, design against actual quantities.</summary>
		public List<ResourceUsage> Resources { get; set; } = new List<ResourceUsage>();
		public List<SPEnvironmentReading> EnvironmentReadings { get; set; } = new List<SPEnvironmentReading>();
	}
}

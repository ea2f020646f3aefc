// Galmevo.CommonDesign: design constants and the enums of the hole design model.
using System;

namespace Galmevo.CommonDesign
{
	public static class CDDefinitions
	{
		public const int MAX_STRATA = 24;
		/// <summary>
		/// Strata and intercepts share one limit, 24.
		/// </summary>
		public const int MAX_INTERCEPTS = MAX_STRATA;
		/// <summary>
		/// There is one more horizon than strata, so 24 strata give 25 horizons.
		/// </summary>
		public const int MAX_HORIZONS = MAX_STRATA + 1;
		/// <summary>
		/// One bit per horizon, bits 0 to 24: (1 &lt;&lt; 25) - 1 = 33554431. The shift stays below
		/// 31, so the mask fits in an int.
		/// </summary>
		public const int ALL_HORIZONS_MASK = ( 1 << MAX_HORIZONS ) - 1;
		public const int MAX_HOLE_TYPES = 20;
		public const int MAX_MATERIAL_TYPES = 20;
		/// <summary>
		/// Index of the last hole type, 19, since hole types run from 0 to MAX_HOLE_TYPES - 1.
		/// </summary>
		public const int HOLE_TYPE_TEMPSHIFT = MAX_HOLE_TYPES - 1;
		public const double MAX_ROW_OFFSET = 1000.0;
		/// <summary>Charge index that stands for all charges of a hole (encoder override).</summary>
		public const int HOLE_ENCODER_OVERRIDE = -2;

		public enum EBSBlasterType
		{
			SURFACE, ENHANCED, QUANTUM, MID_ENERGY, HIGH_ENERGY, EBS_MODEL1, EBS_CGMS, Cortex_Noal,
			B2400, B2400SLA, B3000, BlasterBAno, BlasterT0
		}

		public enum EBSLoggerType
		{
			eBSLogger, eDev, S2, EBS1, EBS2, Harness
		}
	}

	public enum ItemSelection { All, Selected, Visible }

	/// <summary>Design state of a hole: designed (label), updated from measurements, or loaded.</summary>
	public enum DesignModeType
	{
		/// <summary>
		/// Design, Automatic and Label are aliases of DesignModeNormal (0), so they compare equal,
		/// and a switch can hold only one of them as a case label.
		/// </summary>
		DesignModeNormal = 0, Design = DesignModeNormal, Automatic = DesignModeNormal, Label = DesignModeNormal,
		Updated = 1, Update = Updated,
		Loading = 2
	}

	public enum DesignStateType { Clear = 0, Design = 1, Label = 2, Updated = 3, Final = 4 }

	public enum DrillingMethodType
	{
		/// <summary>
		/// Each alias takes its number's value, so Production, DMT_VERT and Grade are one value;
		/// the same holds on the next two lines.
		/// </summary>
		Production = 0, DMT_VERT = Production, Grade = Production,
		DrillToSurface = 1, DMT_SURFACE = DrillToSurface,
		TrackDrill = 2, DMT_FORWARD = TrackDrill, FOB = TrackDrill,
		StepDrilled = 3,
		MarkCollarDipSurvey = 4,
		dmAccessDrilling = 5
	}


	public enum WetStateType { Unknown = 0, Dry = 1, Wet = 2 }

	[Flags]
	public enum ClearActualsOptions
	{
		/// <summary>
		/// All is 3, both bits, so HasFlag(All) is true only when both flags are set.
		/// </summary>
		None = 0, LoadingData = 1, MeasuredData = 2, All = LoadingData | MeasuredData
	}

	/// <summary>
	/// Backed by a byte; the three flags combine to values from 0 to 7.
	/// </summary>
	[Flags]
	public enum DrillingAccuracyModes : byte { Spot = 1, CloseBefore = 2, CloseAfter = 4 }

	[Flags]
	public enum HoleParamChangeMask : long
	{
		None = 0,
		Collar = 1L << 0, Toe = 1L << 1, HoleLength = 1L << 2, Diameter = 1L << 3, DesignLength = 1L << 4,
		DippedLength = 1L << 5, DrillLength = 1L << 6, FirstLength = 1L << 7, Angle = 1L << 8, Bearing = 1L << 9,
		HoleType = 1L << 10, MaterialType = 1L << 11, Amount = 1L << 12, WetSides = 1L << 13, WetState = 1L << 14,
		Temperature = 1L << 15, SpecificEnergy = 1L << 16, Comments = 1L << 17, SubDrill = 1L << 18, GradeRL = 1L << 19,
		IsNotDrilled = 1L << 20, IsAbandoned = 1L << 21, IsPotentialMisfire = 1L << 22, AdjustedDesignLength = 1L << 23,
		ActualCollar = 1L << 24, Name = 1L << 25, UserAssigned = 1L << 26, Loading = 1L << 27
	}

	public enum HoleParamType
	{
		MeasuredLength, DepthToWater, WaterReduction, Temperature, NotDrilled, IsAbandoned
	}

	/// <summary>How electronic delays step between decks: none, with the detonation (VOD) or against it (industrial).</summary>
	public enum DelayFiringMethod { DELAY_EBS_NONE = 0, DELAY_EBS_VOD = 1, DELAY_EBS_INDUSTRIAL = 2 }

	public enum HoleModeQuery { Current, SaveChanges }

	public enum HoleFiringType
	{
		NoInit, ShockTube, Detonator, Delay, Cord, ShockTubeCord, EBS, NonEL, ELNoCharges
	}
}

namespace Galmevo.CommonDesign.Classes
{
	public enum HoleUpdateSource
	{
		/// <summary>
		/// Members after the first take 1 to 6 in order, so inserting a member renumbers every
		/// member after it.
		/// </summary>
		HoleUpdateSourceDesign = 0, AddPattern, ApplyRules, Edited, UpdateData, ConvertDummyHole, IKonPlanImport
	}
}

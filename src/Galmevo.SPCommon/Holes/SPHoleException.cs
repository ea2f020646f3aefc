// Galmevo.SPCommon: the hole exception (analytics) kinds, the counts shown in their legend, and the logging exception flags.
using System;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// The checks the exception view sorts holes by (SPHole.SetHoleException). The hole state modes
	/// and the drill phase modes use the hole's category as a bitmap index; the drill phase modes
	/// must stay consecutive from DrillPhaseHoleStatus to DrillPhaseHolesPerHour.
	/// </summary>
	public enum SPHoleException
	{
		CollarProximity = 0,
		TemperatureAll,
		WaterDepth,
		WaterRecharge,
		HoleType,
		MaterialType,
		StrataDefinition,
		DrillingAccuracy,
		DrillingHoleDepth,
		DrillingBearing,
		DrillingDiameter,
		DrillingDrillToMethod,
		DrillingVarianceXY,
		DrillingVarianceZ,
		LoadingAccuracy,
		LoadingAccuracyMass,
		StemmingAccuracy,
		PowderFactor,
		EnergyFactor,
		MwdValue,
		ToeBurden,
		HoleState,
		HoleStateDrillHole,
		HoleStateRedrill,
		HoleStateBackfill,
		HoleStateDesignLoading,
		HoleStateActualLoading,
		DrillPhaseHoleStatus,
		DrillPhaseHolesPerHour,
	}

	/// <summary>One line of the exception view's hole count legend: a category and its number of holes.</summary>
	public class HoleExceptionCount
	{
		public string Caption { get; set; }
		public int Count { get; set; }

		public HoleExceptionCount(string caption, int count)
		{
			Caption = caption;
			Count = count;
		}
	}

	/// <summary>One entry of the drill-to legend: a drill surface index (negative for RL, length, bench height) and its names.</summary>
	public class Exception_DrillTo_Name
	{
		public int SurfaceIndex { get; set; }
		public string ShortName { get; set; }
		public string Name { get; set; }
	}

	/// <summary>The rows of the hole count table of the quantities report.</summary>
	public enum CountHoleTypes
	{
		EBS,
		NONEBS,
		DUMMY,
		MISFIRE,
		NOTCONNECTED,
		REDRILL,
		ABANDONED,
		NOTDRILLED,
		TOTAL,
	}

	/// <summary>The bits of a hole's LoggingException: what the electronic blasting logger reported for it.</summary>
	[Flags]
	public enum LoggedExceptions
	{
		None = 0,
		Blocked = 1,
		ExtraDet = 2,
		ExtraHole = 4,
		MissingDet = 8,
		NoLogged = 16,
		NotDrilled = 32,
		Deleted = 64,
	}

	/// <summary>The hole logging service's validation of logged holes against the design.</summary>
	public static class CSCm000EntriesHoleLoggingService
	{
		/// <summary>The same bits as LoggedExceptions, under the service's names.</summary>
		[Flags]
		public enum EBSValidationErrorType
		{
			None = LoggedExceptions.None,
			BlockedDetonator = LoggedExceptions.Blocked,
			ExtraDetonator = LoggedExceptions.ExtraDet,
			ExtraHole = LoggedExceptions.ExtraHole,
			MissingDetonator = LoggedExceptions.MissingDet,
			Unlogged = LoggedExceptions.NoLogged,
			NotDrilled = LoggedExceptions.NotDrilled,
			Deleted = LoggedExceptions.Deleted,
		}
	}
}

// Galmevo.Utils: unit kinds and the metric/imperial conversion and display of values (internal values are metric).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Galmevo.Utils
{
	/// <summary>
	/// The kind of a value. Several names mean the same kind; they share a value.
	/// Internal units: lengths in metres, diameters and mesh sizes in millimetres, angles in radians,
	/// masses in kilograms, areas m², volumes m³, temperatures °C, powder factor kg/m³, energy MJ,
	/// energy factor MJ/t, density g/cc.
	/// </summary>
	public enum UnitType
	{
		NONE = 0, Absolute = NONE,
		Distance = 1, LENGTH = Distance, Length = Distance, utLength = Distance, Metre = Distance, Meter = Distance,
		Metres = Distance, Depth = Distance, HOLE_DEPTH = Distance, Sp_HoleDepth = Distance, distanceRL = Distance,
		Default = Distance, Metric = Distance, SPACING = Distance, BURDEN = Distance, ENGINEERING = Distance,
		Distance_cm = 2,
		Diameter = 3, DIA = Diameter, HOLE_DIAMETER = Diameter, HoleDiameterMM = Diameter, Millimetre = Diameter,
		Small = Diameter, MeshSize = Diameter,
		Angle = 4, ANGLE = Angle, Degree = Angle, Degrees = Angle, Bearing = Angle, HoleAngle = Angle, ROTATION = Angle,
		HALF_ANGLE = Angle, utHorzAngle = Angle, EighthDegrees = Angle,
		Mass = 5, MASS = Mass, WEIGHT = Mass, Weight = Mass, Kilogram = Mass, Kg = Mass, HOLE_MASS = Mass, ChargeMass = Mass,
		Tonnage = 6,
		Area = 7, AREA = Area,
		Volume = 8, VOLUME = Volume,
		HOLE_VOLUME = 9,
		PowderFactor = 10, POWDERFACTOR = PowderFactor,
		Energy = 11, ENERGY = Energy,
		EnergyFactor = 12,
		Density = 13, DENSITY = Density, DensityMass = Density,
		Temperature = 14,
		VELOCITY = 15,
		POWER = 16,
		ROCKHARDNESS = 17,
	}

	/// <summary>
	/// Converts internal (metric) values to the display system and back, and gives the unit strings.
	/// </summary>
	public static class UnitsMgr
	{
		private const double FEET_PER_METRE = 1.0 / 0.3048;
		private const double INCH_PER_MM = 1.0 / 25.4;
		private const double LB_PER_KG = 2.2046226218;

		/// <summary>True when values are shown in metric units (the default).</summary>
		public static bool IsMetric { get; set; } = true;

		// factor and offset from internal to metric display, and to imperial display
		private struct Scale
		{
			public double Metric, Imperial, ImperialOffset;
			public string MetricUnit, ImperialUnit;
			public Scale(double metric, string metricUnit, double imperial, string imperialUnit, double offset = 0)
			{
				Metric = metric; MetricUnit = metricUnit; Imperial = imperial; ImperialUnit = imperialUnit; ImperialOffset = offset;
			}
		}

		private static readonly Dictionary<UnitType, Scale> _Scales = new Dictionary<UnitType, Scale>
		{
			{ UnitType.NONE, new Scale(1, "", 1, "") },
			{ UnitType.Distance, new Scale(1, "m", FEET_PER_METRE, "ft") },
			{ UnitType.Distance_cm, new Scale(100, "cm", 1000 * INCH_PER_MM, "in") },
			{ UnitType.Diameter, new Scale(1, "mm", INCH_PER_MM, "in") },
			{ UnitType.Angle, new Scale(180 / Math.PI, "°", 180 / Math.PI, "°") },
			{ UnitType.Mass, new Scale(1, "kg", LB_PER_KG, "lb") },
			{ UnitType.Tonnage, new Scale(0.001, "t", LB_PER_KG / 2000, "st") },
			{ UnitType.Area, new Scale(1, "m²", FEET_PER_METRE * FEET_PER_METRE, "ft²") },
			{ UnitType.Volume, new Scale(1, "m³", 1.3079506193, "yd³") },
			{ UnitType.HOLE_VOLUME, new Scale(1, "m³", 35.314666721, "ft³") },
			{ UnitType.PowderFactor, new Scale(1, "kg/m³", LB_PER_KG / 1.3079506193, "lb/yd³") },
			{ UnitType.Energy, new Scale(1, "MJ", 238.84589663, "kcal") },
			{ UnitType.EnergyFactor, new Scale(1, "MJ/t", 238.84589663 * 0.90718474, "kcal/st") },
			{ UnitType.Density, new Scale(1, "g/cc", 1, "g/cc") },
			{ UnitType.Temperature, new Scale(1, "°C", 1.8, "°F", 32) },
			{ UnitType.VELOCITY, new Scale(1, "m/s", FEET_PER_METRE, "ft/s") },
			{ UnitType.POWER, new Scale(1, "kW", 1.3410220896, "hp") },
			{ UnitType.ROCKHARDNESS, new Scale(1, "MPa", 145.03773773, "psi") },
		};

		private static Scale ScaleOf(UnitType type)
		{
			Scale s;
			return _Scales.TryGetValue(type, out s) ? s : _Scales[UnitType.NONE];
		}

		/// <summary>Internal value to the current display system.</summary>
		public static double Convert(double value, UnitType type)
		{
			return Convert(value, type, IsMetric);
		}

		/// <summary>Internal value to the current display system; null stays null.</summary>
		public static double? Convert(double? value, UnitType type)
		{
			return value.HasValue ? Convert(value.Value, type, IsMetric) : (double?)null;
		}

		/// <summary>Internal value to the metric (metric = true) or imperial display system.</summary>
		public static double Convert(double value, UnitType type, bool metric)
		{
			Scale s = ScaleOf(type);
			return metric ? value * s.Metric : value * s.Imperial + s.ImperialOffset;
		}

		/// <summary>A value in the current display system back to the internal unit.</summary>
		public static double ConvertExternal(double value, UnitType type)
		{
			Scale s = ScaleOf(type);
			return IsMetric ? value / s.Metric : (value - s.ImperialOffset) / s.Imperial;
		}

		/// <summary>The unit string of the current display system.</summary>
		public static string UnitStr(UnitType type)
		{
			Scale s = ScaleOf(type);
			return IsMetric ? s.MetricUnit : s.ImperialUnit;
		}

		/// <summary>The converted value formatted, without unit.</summary>
		public static string DisplayStr(double value, UnitType type, string format)
		{
			return Convert(value, type).ToString(format, CultureInfo.CurrentCulture);
		}

		/// <summary>The converted value formatted, followed by its unit; empty when there is no value.</summary>
		public static string DisplayStrWithUnits(this double? value, UnitType type, string format)
		{
			return value.HasValue ? DisplayStrWithUnits(value.Value, type, format) : "";
		}

		/// <summary>The converted value formatted, followed by its unit.</summary>
		public static string DisplayStrWithUnits(this double value, UnitType type, string format)
		{
			string unit = UnitStr(type);
			string str = DisplayStr(value, type, format);
			if (unit.Length == 0)
				return str;
			return unit.StartsWith("°") ? str + unit : str + " " + unit;
		}
	}
}

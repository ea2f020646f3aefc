// Galmevo.WinForms: the number formats of the user interface, keyed by the kind of value, and their use in text and editors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Galmevo.Utils;

namespace Galmevo.WinForms
{
	/// <summary>
	/// Number formats ("F2" style) by key (COORD, HOLE_LENGTH, DIAMETER...). The defaults may be
	/// replaced through Formats; imperial diameters get two more decimals than metric ones.
	/// </summary>
	public static class UIEditControlsMgr
	{
		private const string DEFAULT_FORMAT = "F2";

		public static Dictionary<string, string> Formats { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "COORD", "F3" },
			{ "MEASURE", "F2" },
			{ "HOLE_MEASURE", "F2" },
			{ "HOLE_LENGTH", "F1" },
			{ "DECK_LENGTH", "F1" },
			{ "DECK_WEIGHT", "F1" },
			{ "HOLE_ANGLE", "F1" },
			{ "BEARING", "F1" },
			{ "DIAMETER", "F0" },
			{ "TEMPERATURE", "F1" },
			{ "POWDER_FACTOR", "F2" },
			{ "ENERGY_FACTOR", "F2" },
			{ "WATER_RECHARGE", "F2" },
		};

		/// <summary>The format string of the key.</summary>
		public static string DecimalFormatStr(string key)
		{
			string format;
			if (!Formats.TryGetValue(key, out format))
				format = DEFAULT_FORMAT;
			if (!UnitsMgr.IsMetric && key.Equals("DIAMETER", StringComparison.OrdinalIgnoreCase))
				format = "F" + (Decimals(format) + 2);
			return format;
		}

		/// <summary>The internal value converted to the display units and formatted by the key.</summary>
		public static string DecimalFormatStr(string key, double value, UnitType unit)
		{
			return UnitsMgr.Convert(value, unit).ToString(DecimalFormatStr(key), CultureInfo.CurrentCulture);
		}

		/// <summary>The format string of the key, for use with UnitsMgr display strings.</summary>
		public static string UINumberFormat(string key)
		{
			return DecimalFormatStr(key);
		}

		public static string DisplayLengthValue(double value, string key)
		{
			return DecimalFormatStr(key, value, UnitType.Distance);
		}

		/// <summary>An angle held in radians, shown in degrees.</summary>
		public static string DisplayAngleValue(double value, string key)
		{
			return DecimalFormatStr(key, value, UnitType.Angle);
		}

		/// <summary>"X, Y, Z" in display units; format null uses the COORD format.</summary>
		public static string ShowCoords(string format, double x, double y, double z)
		{
			string f = format ?? DecimalFormatStr("COORD");
			Func<double, string> s = v => UnitsMgr.Convert(v, UnitType.Distance).ToString(f, CultureInfo.CurrentCulture);
			return string.Format("X: {0}, Y: {1}, Z: {2}", s(x), s(y), s(z));
		}

		private static int Decimals(string format)
		{
			int d;
			return format.Length > 1 && int.TryParse(format.Substring(1), out d) ? d : 2;
		}

		/// <summary>Number editors of the control (and its children) whose Tag names a format key get that format's decimals.</summary>
		public static void SetUIEditors(Control control)
		{
			foreach (Control child in control.Controls)
				SetUIEditors(child);
			if (control is NumericUpDown spin && control.Tag is string key && Formats.ContainsKey(key))
				spin.DecimalPlaces = Decimals(DecimalFormatStr(key));
		}
	}
}

// Galmevo.SPCommon: the blast's user settings (exception view thresholds, indicator sizes, summary block, volumes); saved with the blast and offered as a settings page.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Adapa.Utils.IO;
using Adapa.WinForms;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// Settings kept with each blast. Lengths are in metres, masses in kg, temperatures in
	/// degrees Celsius, densities in g/cc; tolerances named Pc are fractions (0.1 = 10 %).
	/// </summary>
	[XSerializable]
	public class SPUserSettings : IModuleAppSettings
	{
		public const string SETTINGS_PAGE = "Blast settings";

		/// <summary>The hole type columns the summary block shows.</summary>
		[Flags]
		public enum SummaryBlockHoleTypeDataType
		{
			None = 0,
			Diameter = 1,
			Burden = 2,
			Spacing = 4,
			Subdrill = 8,
			Stemming = 16,
			Angle = 32,
			NumHoles = 64,
			DrillMetres = 128,
			All = 255,
		}

		// Volumes and markout
		public double RockDensity { get; set; } = 2.6;
		public double ManualBlastVolume { get; set; }
		public bool UseSubDrillInVolumes { get; set; }
		/// <summary>Step down the hole between markout records.</summary>
		public double StepDownHole { get; set; } = 0.5;
		/// <summary>Fraction of the spacing within which a hole counts as reaching its bottom for markout.</summary>
		public double MarkoutBlastHoleBottom { get; set; } = 0.5;
		public bool UseDesignBurdenSpacing { get; set; } = true;

		// Dip temperature bands
		public double DipTemperatureWarm { get; set; } = 50;
		public double DipTemperatureHot { get; set; } = 80;
		public double DipTemperatureExtreme { get; set; } = 120;
		public Color DipTemperatureColdColor { get; set; } = Color.DodgerBlue;
		public Color DipTemperatureWarmColor { get; set; } = Color.Yellow;
		public Color DipTemperatureHotColor { get; set; } = Color.Orange;
		public Color DipTemperatureExtremeColor { get; set; } = Color.Red;

		// Loading accuracy
		public double ExceptionLoadingTolerancePc { get; set; } = 0.1;
		public double ExceptionLoadingToleranceKg { get; set; } = 5;
		public bool ExceptionLoadingUserTolerances { get; set; }
		public bool ExceptionLoadingShowTols { get; set; }
		public bool ExceptionLoadingShowHorzTols { get; set; }
		/// <summary>Compare actual loading with the design (true) or with the updated loading.</summary>
		public bool ExceptionLoadingIsDesign { get; set; } = true;
		public bool ExceptionHorizonIsDesign { get; set; } = true;

		// Powder and energy factor: mode 0 design, 1 actual, 2 both (zone of influence)
		public double ExceptionPowderFactorMin { get; set; } = 0.5;
		public double ExceptionPowderFactorMax { get; set; } = 1.5;
		public int ExceptionPowderFactorMode { get; set; }
		public double ExceptionEnergyFactorMin { get; set; } = 1.0;
		public double ExceptionEnergyFactorMax { get; set; } = 5.0;
		public int ExceptionEnergyFactorMode { get; set; }

		// Water recharge
		public double ExceptionRechargeMin { get; set; }
		public double ExceptionRechargeMax { get; set; } = 1.0;
		public bool ExceptionRechargeInDays { get; set; }

		// Drilling
		/// <summary>Drilled minus compared length limits (exclusive) of the hole depth check.</summary>
		public double ExceptionDrillDepthMin { get; set; } = -0.5;
		public double ExceptionDrillDepthMax { get; set; } = 0.5;
		/// <summary>Which lengths the hole depth check compares (0 drilled with design ... 5 measured with first).</summary>
		public int ExceptionDrillDepthCompareIndex { get; set; }
		public double ExceptionDrillingVariance { get; set; } = 0.5;
		/// <summary>Compare collars (true) or toes.</summary>
		public bool ExceptionDrillingVarianceCollar { get; set; } = true;
		public bool ExceptionDrillingVarianceUseTolerances { get; set; }
		/// <summary>The length the drilling accuracy check uses (-1 none picked).</summary>
		public int ExceptionDrillingAccuracyMode { get; set; }
		/// <summary>0 over/underdrill tolerances, otherwise backfill/redrill tolerances.</summary>
		public int ExceptionDrillingAccuracyType { get; set; }
		/// <summary>Bit mask of the accuracy bands shown (1 under, 2 within, 4 over; 0 all).</summary>
		public int ExceptionDrillingAccuracyShow { get; set; } = 7;

		// Indicator sizes
		public double ExceptionIndicatorSize { get; set; } = 1.0;
		public float HoleFlagsIndicatorSize { get; set; } = 1.0f;
		public double FragmentationIndicatorSize { get; set; } = 1.0;

		// Summary block: position 0 none, 1 top, 2 bottom
		public int SummaryBlockPosition { get; set; }
		public bool SummaryBlockShowVolumes { get; set; } = true;
		public bool SummaryBlockVolumeManualEntry { get; set; }
		public bool SummaryBlockShowTonnage { get; set; } = true;
		public bool SummaryBlockShowHoleTypeData { get; set; } = true;
		public bool SummaryBlockShowDesignChargeWeight { get; set; } = true;
		public bool SummaryBlockShowAverageBenchHeight { get; set; } = true;
		public bool SummaryBlockShowAverageDesignHoleLength { get; set; } = true;
		public bool SummaryBlockShowAverageActualHoleLength { get; set; } = true;
		public bool SummaryBlockShowNumHoles { get; set; } = true;
		public bool SummaryBlockShowDrilledMetres { get; set; } = true;
		public SummaryBlockHoleTypeDataType SummaryBlockHoleTypeData { get; set; } = SummaryBlockHoleTypeDataType.All;

		#region IModuleAppSettings

		public ModuleAppSettingsItem[] GetSettingPageNames()
		{
			return new[] { new ModuleAppSettingsItem { PageName = SETTINGS_PAGE, DataContainer = this } };
		}

		public IModuleAppSettingsPage CreateSettingsPage(string name)
		{
			return name == SETTINGS_PAGE ? new SettingsPage(this) : null;
		}

		/// <summary>The settings page: a property grid editing these settings.</summary>
		private class SettingsPage : UserControl, IModuleAppSettingsPage
		{
			public SettingsPage(SPUserSettings settings)
			{
				Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = settings, ToolbarVisible = false });
			}
		}

		#endregion

		#region XML

		public void ReadXml(XmlReader reader)
		{
			var rd = (XmlExtendedReader)reader;
			// Every public read/write property is stored under its own name; absent values keep
			// their defaults.
			foreach (var p in GetType().GetProperties())
			{
				if (!p.CanWrite || p.GetIndexParameters().Length != 0)
					continue;
				object v = rd.ReadObjectValue(p.Name);
				if (!rd.Found || v == null)
					continue;
				if (p.PropertyType == typeof(Color))
					p.SetValue(this, Color.FromArgb(Convert.ToInt32(v)));
				else if (p.PropertyType.IsEnum)
					p.SetValue(this, Enum.ToObject(p.PropertyType, Convert.ToInt32(v)));
				else
					p.SetValue(this, Convert.ChangeType(v, p.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			var wr = (XmlExtendedWriter)writer;
			foreach (var p in GetType().GetProperties())
			{
				if (!p.CanWrite || p.GetIndexParameters().Length != 0)
					continue;
				object v = p.GetValue(this);
				if (v is Color c)
					v = c.ToArgb();
				else if (v is Enum)
					v = Convert.ToInt32(v);
				wr.WriteValue(p.Name, v);
			}
		}

		#endregion
	}
}

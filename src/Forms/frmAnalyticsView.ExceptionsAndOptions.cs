// Galmevo.SPCommon: the analytics window's view objects, exception refresh, option handlers and tolerance dialogs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SPCosmos.Services;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Forms
{
	public partial class frmAnalyticsView
	{
		/// <summary>
		/// The view objects of the window: each shown hole as an exception view object and, unless
		/// only collars are shown, the other visible entities of the blast drawn below them.
		/// </summary>
		private IEnumerable<IViewObject> GetViewObjects(EVOpenGLControl openGLControl)
		{
			var result = new List<IViewObject>();
			if (_DataOwner == null)
				return result;
			if (!_ShowCollarsOnly)
			{
				foreach (BaseEntity entity in _DataOwner.Entities().Where(x => x.Layer != null && x.Layer.Visible && !(x is BaseHole)))
					result.Add(entity.GetViewObject(openGLControl));
			}
			string strata = listboxGammaTraceNames.SelectedItem as string;
			foreach (SPHole hole in _DataOwner.Holes().OfType<SPHole>().Where(x => x.IsVisible() && (_ShowAbandoned || !x.IsAbandoned) && (_ShowNotDrilled || !x.NotDrilled)))
			{
				// Labels are drawn after rendering (AfterRender), above everything else.
				result.Add(new SPExceptionViewObj(hole, openGLControl, _ExceptionType, GetSubMode(), _ZoneOfInfluence, _ShowAbandoned, _ShowNotDrilled,
					SPExceptionViewObj.DrawElements.All & ~SPExceptionViewObj.DrawElements.Label, strata, false));
			}
			return result;
		}

		/// <summary>
		/// Sorts every hole of the blast into its category for the current check. The deck (horizon
		/// check) or charge (mass check per charge) chosen in the selectors is handed to the holes
		/// through the blast.
		/// </summary>
		private void SetHoleExceptions()
		{
			if (_DataOwner == null)
				return;
			// The blast also lists the drill-to surfaces the drill-to check's legend names.
			int deck = _ExceptionType == SPHoleException.LoadingAccuracy ? _SelectedDeck
				: _ExceptionType == SPHoleException.LoadingAccuracyMass ? _SelectedCharge : _DataOwner.ExceptionLoadingDeckIndex;
			_DataOwner.SetHoleExceptions(_ExceptionType, deck, GetSubMode());
		}

		/// <summary>Redraws the window at once (the labels and legend follow the new exceptions).</summary>
		private void RefreshView()
		{
			glControl.InvalidateView();
			glControl.Refresh();
		}

		/// <summary>Lists the gamma trace names of the blast's holes, keeping the chosen one when it is still there.</summary>
		private void PopulateGammaData()
		{
			if (_DataOwner == null)
				return;
			string selected = listboxGammaTraceNames.SelectedItem as string;
			List<string> names = _DataOwner.GammaTraceNames;
			listboxGammaTraceNames.Items.Clear();
			foreach (string name in names)
				listboxGammaTraceNames.Items.Add(name);
			int index = selected == null ? -1 : names.IndexOf(selected);
			listboxGammaTraceNames.SelectedIndex = index >= 0 ? index : (names.Count > 0 ? 0 : -1);
		}

		/// <summary>The lengths compared by the hole depth check and their difference (compared minus reference).</summary>
		private string GetHoleDepthVarianceToolTip(SPHole hole)
		{
			string Show(double? value) => value.HasValue ? UnitsMgr.DisplayStrWithUnits(value.Value, UnitType.Length, "F1") : "-";
			// The pairs follow the compare list: design/drilled, design/first, design/dipped,
			// drilled/first, drilled/dipped, first/dipped.
			Tuple<string, double?>[] lengths =
			{
				Tuple.Create(Properties.StrResources.stDesignDepth, hole.DesignLength),
				Tuple.Create(Properties.StrResources.stDrilledDepth, hole.DrilledLength),
				Tuple.Create(Properties.StrResources.stFirstLength, hole.FirstLength),
				Tuple.Create(Properties.StrResources.stDippedLength, hole.MeasuredLength),
			};
			int[,] pairs = { { 0, 1 }, { 0, 2 }, { 0, 3 }, { 1, 2 }, { 1, 3 }, { 2, 3 } };
			int index = _DataOwner.UserSettings.ExceptionDrillDepthCompareIndex;
			if (index < 0 || index > 5)
				index = 0;
			var reference = lengths[pairs[index, 0]];
			var compared = lengths[pairs[index, 1]];
			var toolTip = new StringBuilder();
			toolTip.AppendLine(reference.Item1 + " " + Show(reference.Item2));
			toolTip.AppendLine(compared.Item1 + " " + Show(compared.Item2));
			if (reference.Item2.HasValue && compared.Item2.HasValue)
				toolTip.AppendLine(Properties.StrResources.stVariance + " " + Show(compared.Item2.Value - reference.Item2.Value));
			return toolTip.ToString();
		}

		#region Option handlers

		/// <summary>Settings change, then the exceptions and view follow.</summary>
		private void ApplyOptionChange()
		{
			if (_Loading || _DataOwner == null)
				return;
			GetControls();
			SetHoleExceptions();
			UpdateEnableState();
			RefreshView();
		}

		private void ucToleranceRangeEditor1_OnUpdate(object sender, EventArgs e)
		{
			ApplyOptionChange();
		}

		private void checkLoadingAccuracyUserDefinedTolerances_CheckedChanged(object sender, EventArgs e)
		{
			ApplyOptionChange();
		}

		private void comboLoadingAccuracyCompareTo_SelectedIndexChanged(object sender, EventArgs e)
		{
			ApplyOptionChange();
		}

		private void comboHorizonAccuracyCompareTo_SelectedIndexChanged(object sender, EventArgs e)
		{
			ApplyOptionChange();
		}

		private void listboxGammaTraceNames_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_Loading || _DataOwner == null)
				return;
			SetHoleExceptions();
			RefreshView();
		}

		/// <summary>
		/// Mass check modes 0 and 1 compare the whole hole, 2 and 3 one charge, chosen in the
		/// charge selector (which only then is enabled). Also called directly with null arguments.
		/// </summary>
		private void radioGroupLoadingAccuracyType_SelectedIndexChanged(object sender, EventArgs e)
		{
			bool perCharge = radioGroupLoadingAccuracyType.SelectedIndex >= 2;
			ucChargeSelector.Enabled = perCharge;
			if (_DataOwner != null && perCharge)
			{
				_MaxDecks = _DataOwner.GetMaxCharges();
				ucChargeSelector.DeckCount = _MaxDecks;
				_SelectedCharge = _MaxDecks - ucChargeSelector.SelectedDeck - 1;
			}
			ApplyOptionChange();
		}

		private void radioGroupHorizonAccuracyType_SelectedIndexChanged(object sender, EventArgs e)
		{
			cbxHorizonLoadingMode_SelectedIndexChanged(sender, e);
		}

		/// <summary>
		/// Horizon check mode 0 looks at the end of the first deck, mode 1 at the deck chosen in the
		/// deck selector (which only then is enabled). Also called directly with null arguments.
		/// </summary>
		private void cbxHorizonLoadingMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			bool perDeck = radioGroupHorizonAccuracyType.SelectedIndex == 1;
			ucDeckSelector.Enabled = perDeck;
			if (_DataOwner != null && perDeck)
				_SelectedDeck = _MaxDecks - ucDeckSelector.SelectedDeck - 1;
			ApplyOptionChange();
		}

		/// <summary>The temperature bands and colours go back to the program's defaults.</summary>
		private void btnTemperatureResetToDefault_Click(object sender, EventArgs e)
		{
			if (_DataOwner == null)
				return;
			var defaults = new SPUserSettings();
			var settings = _DataOwner.UserSettings;
			settings.DipTemperatureWarm = defaults.DipTemperatureWarm;
			settings.DipTemperatureHot = defaults.DipTemperatureHot;
			settings.DipTemperatureExtreme = defaults.DipTemperatureExtreme;
			settings.DipTemperatureColdColor = defaults.DipTemperatureColdColor;
			settings.DipTemperatureWarmColor = defaults.DipTemperatureWarmColor;
			settings.DipTemperatureHotColor = defaults.DipTemperatureHotColor;
			settings.DipTemperatureExtremeColor = defaults.DipTemperatureExtremeColor;
			SetControls();
			SetHoleExceptions();
			RefreshView();
		}

		/// <summary>
		/// The bands set for the site on the cloud service need an active cloud licence; without one
		/// the user is told the service cannot be reached and the settings stay as they are.
		/// </summary>
		private void mnuTemperatureResetFromBlastIq_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			if (!CosmosLicenceMgr.SilentRenewActivation())
			{
				XtraMessageBox.Show(this, Properties.StrResources.stCosmosUnreachable, Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			btnTemperatureResetToDefault_Click(sender, EventArgs.Empty);
		}

		/// <summary>Colours each point of the history chart by the band of its value (temperature bands for temperature).</summary>
		private void chartControl1_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
		{
			if (_DataOwner == null || e.SeriesPoint == null || e.SeriesPoint.Values.Length == 0 || e.SeriesDrawOptions == null)
				return;
			double value = e.SeriesPoint.Values[0];
			var settings = _DataOwner.UserSettings;
			if (_ExceptionType == SPHoleException.TemperatureAll)
			{
				e.SeriesDrawOptions.Color = value < settings.DipTemperatureWarm ? settings.DipTemperatureColdColor
					: value < settings.DipTemperatureHot ? settings.DipTemperatureWarmColor
					: value < settings.DipTemperatureExtreme ? settings.DipTemperatureHotColor
					: settings.DipTemperatureExtremeColor;
			}
			e.LabelText = _ExceptionType == SPHoleException.TemperatureAll
				? UnitsMgr.DisplayStrWithUnits(value, UnitType.Temperature, "F0")
				: UnitsMgr.DisplayStrWithUnits(value, UnitType.Length, "F1");
		}

		#endregion

		#region Tolerances

		private void btnDrillingVarianceSetTolerances_Click(object sender, EventArgs e)
		{
			EditTolerances(((Control)sender).Text, Tuple.Create(Properties.StrResources.stExceptDrillingVarianceXY, UnitType.Length,
				(Func<HoleDesignData, double?>)(h => h.CollarXYTolerance), (Action<HoleDesignData, double?>)((h, v) => h.CollarXYTolerance = v)));
		}

		/// <summary>Under/overdrill tolerances, or redrill/backfill ones, following the accuracy type chosen.</summary>
		private void btnDrillingAccuracySetTolerances_Click(object sender, EventArgs e)
		{
			if (comboDrillingAccuracyMode.SelectedIndex == 0)
				EditTolerances(((Control)sender).Text,
					Tuple.Create(Properties.StrResources.stUnderdrillTolerance, UnitType.Length, (Func<HoleDesignData, double?>)(h => h.UnderdrillTolerance), (Action<HoleDesignData, double?>)((h, v) => h.UnderdrillTolerance = v)),
					Tuple.Create(Properties.StrResources.stOverdrillTolerance, UnitType.Length, (Func<HoleDesignData, double?>)(h => h.OverdrillTolerance), (Action<HoleDesignData, double?>)((h, v) => h.OverdrillTolerance = v)));
			else
				EditTolerances(((Control)sender).Text,
					Tuple.Create(Properties.StrResources.stRedrillTolerance, UnitType.Length, (Func<HoleDesignData, double?>)(h => h.RedrillTolerance), (Action<HoleDesignData, double?>)((h, v) => h.RedrillTolerance = v)),
					Tuple.Create(Properties.StrResources.stBackfillTolerance, UnitType.Length, (Func<HoleDesignData, double?>)(h => h.BackfillTolerance), (Action<HoleDesignData, double?>)((h, v) => h.BackfillTolerance = v)));
		}

		/// <summary>The horizon check's limits: how far the first deck may end deeper (under) or shallower (over).</summary>
		private void btnHorizonAccuracySetTolerances_Click(object sender, EventArgs e)
		{
			EditTolerances(((Control)sender).Text,
				Tuple.Create(Properties.StrResources.stUnderdrill, UnitType.Length, (Func<HoleDesignData, double?>)(h => h.UnderstemmedTolerance), (Action<HoleDesignData, double?>)((h, v) => h.UnderstemmedTolerance = v)),
				Tuple.Create(Properties.StrResources.stOverdrill, UnitType.Length, (Func<HoleDesignData, double?>)(h => h.OverstemmedTolerance), (Action<HoleDesignData, double?>)((h, v) => h.OverstemmedTolerance = v)));
		}

		/// <summary>The mass check's limits per hole type, in percent and in mass.</summary>
		private void btnLoadingAccuracySetTolerances_Click(object sender, EventArgs e)
		{
			EditTolerances(((Control)sender).Text,
				Tuple.Create("%", UnitType.NONE, (Func<HoleDesignData, double?>)(h => h.UnderweightPCTolerance), (Action<HoleDesignData, double?>)((h, v) => h.UnderweightPCTolerance = v)),
				Tuple.Create(UnitsMgr.UnitStr(UnitType.Mass), UnitType.Mass, (Func<HoleDesignData, double?>)(h => h.UnderweightKgTolerance), (Action<HoleDesignData, double?>)((h, v) => h.UnderweightKgTolerance = v)));
		}

		/// <summary>Edits the given tolerances of every hole type of the blast, then rechecks the holes.</summary>
		private void EditTolerances(string caption, params Tuple<string, UnitType, Func<HoleDesignData, double?>, Action<HoleDesignData, double?>>[] tolerances)
		{
			if (_DataOwner == null)
				return;
			if (!ToleranceDialog.Execute(this, caption, _DataOwner.SPDesignData.HoleDefaults.HoleTypes.ToList(), tolerances))
				return;
			SetHoleExceptions();
			RefreshView();
		}

		/// <summary>One row per hole type and tolerance; an empty tolerance (unchecked) is not tested.</summary>
		private class ToleranceDialog : SimpleDialog
		{
			public static bool Execute(IWin32Window owner, string caption, List<HoleDesignData> holeTypes, Tuple<string, UnitType, Func<HoleDesignData, double?>, Action<HoleDesignData, double?>>[] tolerances)
			{
				using (var dlg = new ToleranceDialog { Text = caption })
				{
					var edits = new List<Tuple<HoleDesignData, int, CheckEdit, SpinEdit>>();
					foreach (HoleDesignData holeType in holeTypes)
					{
						for (int i = 0; i < tolerances.Length; i++)
						{
							double? value = tolerances[i].Item3(holeType);
							CheckEdit used = dlg.AddCheck(holeType.Name + ": " + tolerances[i].Item1, value.HasValue);
							SpinEdit edit = dlg.AddNumber(tolerances[i].Item1, value ?? 0, tolerances[i].Item2, 2);
							edits.Add(Tuple.Create(holeType, i, used, edit));
						}
					}
					if (!dlg.ShowOK(owner))
						return false;
					foreach (var edit in edits)
						tolerances[edit.Item2].Item4(edit.Item1, edit.Item3.Checked ? ValueOf(edit.Item4) : (double?)null);
					return true;
				}
			}
		}

		#endregion

		#region Strata rules

		/// <summary>Edits the blast's strata rules (each a band of the trace's value range in percent and its colour), then redraws.</summary>
		private void btnStrataRules_Click(object sender, EventArgs e)
		{
			if (_DataOwner == null || !StrataRulesDialog.Execute(this, ((Control)sender).Text, _DataOwner.RockStrataDefinition))
				return;
			SetHoleExceptions();
			RefreshView();
		}

		private class StrataRulesDialog : SimpleDialog
		{
			public static bool Execute(IWin32Window owner, string caption, MwdRockStrataDefinition definition)
			{
				using (var dlg = new StrataRulesDialog { Text = caption })
				{
					var rows = new List<Tuple<MwdRockStrataDefinition.MwdStrataRule, SpinEdit, SpinEdit, ColorPickEdit>>();
					foreach (var rule in definition.Rules)
					{
						SpinEdit min = dlg.AddNumber(rule.Name + " min %", rule.MinPercent, UnitType.NONE, 1);
						SpinEdit max = dlg.AddNumber(rule.Name + " max %", rule.MaxPercent, UnitType.NONE, 1);
						ColorPickEdit colour = dlg.AddRow(rule.Name, new ColorPickEdit { Color = Color.FromArgb(rule.Color) });
						rows.Add(Tuple.Create(rule, min, max, colour));
					}
					if (!dlg.ShowOK(owner))
						return false;
					foreach (var row in rows)
					{
						row.Item1.MinPercent = Math.Min(ValueOf(row.Item2), ValueOf(row.Item3));
						row.Item1.MaxPercent = Math.Max(ValueOf(row.Item2), ValueOf(row.Item3));
						row.Item1.Color = row.Item4.Color.ToArgb();
					}
					return true;
				}
			}
		}

		#endregion
	}
}

namespace Blasting.Contracts.Domain.SP
{
	/// <summary>
	/// How the powder factor check shows holes (the int setting ExceptionPowderFactorMode, set from
	/// the option's radio index): by design, by actual, or design and actual side by side. The last
	/// is drawn as circles even in zone-of-influence mode, so it keeps the indicator size.
	/// </summary>
	public enum SPPowderFactorRule
	{
		Design = 0,
		Actual = 1,
		ZoneOfInfluence = 2,
	}

	/// <summary>The energy factor counterpart of SPPowderFactorRule (ExceptionEnergyFactorMode).</summary>
	public enum SPEnergyFactorRule
	{
		Design = 0,
		Actual = 1,
		ZoneOfInfluence = 2,
	}
}

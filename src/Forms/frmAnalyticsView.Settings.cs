/*
 * Loads the analytics view's exception and temperature settings into the editor controls, writes
 * edits back to them, and shows hover hints over the 3D view. SetControls fills every editor from
 * _DataOwner while _Loading is set. The change handlers then call GetControls to write all editors
 * back before refreshing units, hole exceptions and the view. Entering glControl starts timer1 and
 * hooks a mouse-move handler that restarts the timer and hides any hint when the cursor moves.
 * Each tick calls ShowHint, which picks the hole under the cursor and shows either a text tooltip
 * or a chart image of its exception history.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraCharts;

using OpenTK.Graphics.OpenGL;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;
using Adapa.WinForms;
using Galmevo.SPReporting;

namespace Galmevo.SPCommon.Forms
{
	public partial class frmAnalyticsView : XtraForm, IFloatingWindow, IDataView, INotifyObserver, IFormTranslationCheck, IScalePrint
	{
		private void SetControls()
		{
			// Control properties must be set on the UI thread, so a call from another thread is
			// re-run there through a blocking Invoke and the original call returns.
			if (InvokeRequired)
			{
				Invoke(new Action(SetControls));
				return;
			}

            // While _Loading is true the change handlers return at once, so the assignments below
            // don't write half-loaded values back through GetControls.
            _Loading = true;
			spinLoadingAccuracyTolerancePC.Value = (decimal)_DataOwner.UserSettings.ExceptionLoadingTolerancePc;
            // Stored values are converted to display units with UnitsMgr.Convert here, and
            // GetControls reverses each one with ConvertExternal. The percentage tolerance has no
            // unit and is copied directly.
            spinLoadingAccuracyToleranceKg.Value = (decimal)UnitsMgr.Convert(_DataOwner.UserSettings.ExceptionLoadingToleranceKg, UnitType.Kg);
			chkShowTolerance.Checked = _DataOwner.UserSettings.ExceptionLoadingShowTols;
            chkShowHorizonTolerances.Checked = _DataOwner.UserSettings.ExceptionLoadingShowHorzTols;

			spinPowderFactorMin.Value = (decimal)UnitsMgr.Convert(_DataOwner.UserSettings.ExceptionPowderFactorMin, UnitType.PowderFactor);
			spinPowderFactorMax.Value = (decimal)UnitsMgr.Convert(_DataOwner.UserSettings.ExceptionPowderFactorMax, UnitType.PowderFactor);
			// A negative stored mode is clamped to 0, so the first option is selected instead of
			// an invalid index.
			radioGroupPowderFactorMode.SelectedIndex = Math.Max(0, _DataOwner.UserSettings.ExceptionPowderFactorMode);

			spinEnergyFactorMin.Value = (decimal)UnitsMgr.Convert(_DataOwner.UserSettings.ExceptionEnergyFactorMin, UnitType.EnergyFactor);
			spinEnergyFactorMax.Value = (decimal)UnitsMgr.Convert(_DataOwner.UserSettings.ExceptionEnergyFactorMax, UnitType.EnergyFactor);
			radioGroupEnergyFactorMode.SelectedIndex = Math.Max(0, _DataOwner.UserSettings.ExceptionEnergyFactorMode);

			// If _DataOwner is null the threshold falls back to 5. This value is converted
			// through UnitsMgr, matching the ConvertExternal in GetControls.
			spinThreshold.Value = (decimal)UnitsMgr.Convert(_DataOwner?.ExceptionCollarAccuracyThreshold ?? 5, UnitType.Length);

			spinRechargeMin.Value = (decimal)UnitsMgr.Convert(_DataOwner.UserSettings.ExceptionRechargeMin, UnitType.Length);
			spinRechargeMax.Value = (decimal)UnitsMgr.Convert(_DataOwner.UserSettings.ExceptionRechargeMax, UnitType.Length);
			// A true ExceptionRechargeInDays selects index 1 (days), and false selects index 0
			// (hours). GetControls maps the index back the same way.
			radioRechargeUnit.SelectedIndex = _DataOwner.UserSettings.ExceptionRechargeInDays ? 1 : 0;

			SetIndicatorSize(_DataOwner.UserSettings.ExceptionIndicatorSize);

			spinWarmTemperature.EditValue = UnitsMgr.Convert(_DataOwner.UserSettings.DipTemperatureWarm, UnitType.Temperature);
			spinHotTemperature.EditValue = UnitsMgr.Convert(_DataOwner.UserSettings.DipTemperatureHot, UnitType.Temperature);
			spinExtremeTemperature.EditValue = UnitsMgr.Convert(_DataOwner.UserSettings.DipTemperatureExtreme, UnitType.Temperature);
			colorPickCold.Color = _DataOwner.UserSettings.DipTemperatureColdColor;
			colorPickWarm.Color = _DataOwner.UserSettings.DipTemperatureWarmColor;
			colorPickHot.Color = _DataOwner.UserSettings.DipTemperatureHotColor;
			colorPickExtreme.Color = _DataOwner.UserSettings.DipTemperatureExtremeColor;

			// Builds the recharge rate label from the length unit and the time unit, for example
			// length unit + "/" + the day string when index 1 is selected. The second label copies
			// the first.
			labelUnitStr1.Text = UnitsMgr.UnitStr(UnitType.Length) + "/" + (radioRechargeUnit.SelectedIndex == 0 ? Properties.StrResources.stHour : Properties.StrResources.stDay);
			labelUnitStr2.Text = labelUnitStr1.Text;

			double min = _DataOwner.UserSettings.ExceptionDrillDepthMin;
			double max = _DataOwner.UserSettings.ExceptionDrillDepthMax;

			// Any gap under 0.1 counts as equal, not only an exact match. For example, min 2.0 and
			// max 2.05 become min 2.0 and max 2.2, so the range editor never gets an empty or
			// near-empty range.
			if (Math.Abs(max - min) < 0.1)
			{
				max = min + 0.2; //set max as min plus 0.2m if they are the same.
			}

			ucToleranceRangeEditor1.MinTolerance = min;
			ucToleranceRangeEditor1.MaxTolerance = max;

			comboDrillDepthCompare.SelectedIndex = _DataOwner.UserSettings.ExceptionDrillDepthCompareIndex;
			spinDrillingVarianceThreshold.Value = (decimal)UnitsMgr.Convert(_DataOwner.UserSettings.ExceptionDrillingVariance, UnitType.Length);
			// The checkbox shows the inverse of the stored Collar flag, and GetControls inverts it
			// back.
			checkDrillingVarianceAtToe.Checked = !_DataOwner.UserSettings.ExceptionDrillingVarianceCollar;
			checkUseHoleTypeTolerances.Checked = _DataOwner.UserSettings.ExceptionDrillingVarianceUseTolerances;

			// A stored mode of -1 selects the third option (index 2). Any other value is used
			// directly as the index.
			radioGroupDrillingAccuracyMode.SelectedIndex = (_DataOwner.UserSettings.ExceptionDrillingAccuracyMode == -1 ? 2 : _DataOwner.UserSettings.ExceptionDrillingAccuracyMode);
			comboDrillingAccuracyMode.SelectedIndex = _DataOwner.UserSettings.ExceptionDrillingAccuracyType;

            // Runs before _Loading is cleared, so any editor changes it causes are also ignored by
            // the change handlers.
            PopulateGammaData();
            _Loading = false;
        }

		/// <summary>
		/// Copies the current state of every editor into _DataOwner and its UserSettings. Each
		/// handler calls this before refreshing, so the refresh sees the new values.
		/// </summary>
		private void GetControls()
		{
            _DataOwner.UserSettings.ExceptionLoadingToleranceKg = UnitsMgr.ConvertExternal((double)spinLoadingAccuracyToleranceKg.Value, UnitType.Kg);
            _DataOwner.UserSettings.ExceptionLoadingTolerancePc = (double)spinLoadingAccuracyTolerancePC.Value;
            _DataOwner.UserSettings.ExceptionLoadingUserTolerances = checkLoadingAccuracyUserDefinedTolerances.Checked;
            _DataOwner.UserSettings.ExceptionLoadingShowTols = chkShowTolerance.Checked;
            // Only the first combo entry means compare to design. Any other index, including -1,
            // stores false.
            _DataOwner.UserSettings.ExceptionLoadingIsDesign = comboLoadingAccuracyCompareTo.SelectedIndex == 0;
            _DataOwner.UserSettings.ExceptionLoadingShowHorzTols = chkShowHorizonTolerances.Checked;
            _DataOwner.UserSettings.ExceptionHorizonIsDesign = comboHorizonAccuracyCompareTo.SelectedIndex == 0;

			_DataOwner.UserSettings.ExceptionPowderFactorMin = UnitsMgr.ConvertExternal((double)spinPowderFactorMin.Value, UnitType.PowderFactor);
			_DataOwner.UserSettings.ExceptionPowderFactorMax = UnitsMgr.ConvertExternal((double)spinPowderFactorMax.Value, UnitType.PowderFactor);
			_DataOwner.UserSettings.ExceptionPowderFactorMode = radioGroupPowderFactorMode.SelectedIndex;

			_DataOwner.UserSettings.ExceptionEnergyFactorMin = UnitsMgr.ConvertExternal((double)spinEnergyFactorMin.Value, UnitType.EnergyFactor);
			_DataOwner.UserSettings.ExceptionEnergyFactorMax = UnitsMgr.ConvertExternal((double)spinEnergyFactorMax.Value, UnitType.EnergyFactor);
			_DataOwner.UserSettings.ExceptionEnergyFactorMode = radioGroupEnergyFactorMode.SelectedIndex;

			_DataOwner.ExceptionCollarAccuracyThreshold = UnitsMgr.ConvertExternal((double)spinThreshold.Value, UnitType.Length);
			// The threshold is a minimum unless the second option is selected, so index 0 and -1
			// both store true.
			_DataOwner.ExceptionCollarAccuracyIsMinimum = radioCollarProximityThresholdType.SelectedIndex != 1;

			_DataOwner.UserSettings.ExceptionRechargeMin = UnitsMgr.ConvertExternal((double)spinRechargeMin.Value, UnitType.Length);
			_DataOwner.UserSettings.ExceptionRechargeMax = UnitsMgr.ConvertExternal((double)spinRechargeMax.Value, UnitType.Length);
			_DataOwner.UserSettings.ExceptionRechargeInDays = (radioRechargeUnit.SelectedIndex == 1);
			_DataOwner.UserSettings.ExceptionIndicatorSize = GetIndicatorSize();

			_DataOwner.UserSettings.ExceptionDrillDepthMin = ucToleranceRangeEditor1.MinTolerance;
			_DataOwner.UserSettings.ExceptionDrillDepthMax = ucToleranceRangeEditor1.MaxTolerance;
			_DataOwner.UserSettings.ExceptionDrillDepthCompareIndex = comboDrillDepthCompare.SelectedIndex;

			_DataOwner.UserSettings.DipTemperatureWarm = UnitsMgr.ConvertExternal(Convert.ToDouble(spinWarmTemperature.Value), UnitType.Temperature);
			_DataOwner.UserSettings.DipTemperatureHot = UnitsMgr.ConvertExternal(Convert.ToDouble(spinHotTemperature.Value), UnitType.Temperature);
			_DataOwner.UserSettings.DipTemperatureExtreme = UnitsMgr.ConvertExternal(Convert.ToDouble(spinExtremeTemperature.Value), UnitType.Temperature);
			_DataOwner.UserSettings.DipTemperatureColdColor = colorPickCold.Color;
			_DataOwner.UserSettings.DipTemperatureWarmColor = colorPickWarm.Color;
			_DataOwner.UserSettings.DipTemperatureHotColor = colorPickHot.Color;
			_DataOwner.UserSettings.DipTemperatureExtremeColor = colorPickExtreme.Color;

			_DataOwner.UserSettings.ExceptionDrillingVariance = UnitsMgr.ConvertExternal(Convert.ToDouble(spinDrillingVarianceThreshold.Value), UnitType.Length);
			_DataOwner.UserSettings.ExceptionDrillingVarianceCollar = !checkDrillingVarianceAtToe.Checked;
			_DataOwner.UserSettings.ExceptionDrillingVarianceUseTolerances = checkUseHoleTypeTolerances.Checked;

			_DataOwner.UserSettings.ExceptionDrillingAccuracyMode = radioGroupDrillingAccuracyMode.SelectedIndex;
			_DataOwner.UserSettings.ExceptionDrillingAccuracyType = comboDrillingAccuracyMode.SelectedIndex;
			// Packs the three checkboxes into bit flags: underdrill 1, within tolerance 2,
			// overdrill 4. For example, underdrill and overdrill checked gives 1 + 4 = 5.
			_DataOwner.UserSettings.ExceptionDrillingAccuracyShow = (checkDrillingAccuracyUnderdrill.Checked ? 1 : 0) + (checkDrillingAccuracyWithinTolerance.Checked ? 2 : 0) + (checkDrillingAccuracyOverdrill.Checked ? 4 : 0);
			_DataOwner.ExceptionDrillingAccuracyShowVariance = checkDrillingAccuracyShowVariance.Checked;
		}

		/// <summary>
		/// Shared change handler for the settings editors. It ignores changes made during
		/// SetControls, writes all editors back, and then refreshes units, exceptions, the 3D view
		/// and the enabled state, in that order.
		/// </summary>
		private void editor_EditValueChanged(object sender, EventArgs e)
		{
			if (_Loading)
			{
				return;
			}

			// Changing the accuracy type also relabels the underdrill and overdrill checkboxes to
			// match it.
			if (sender == comboDrillingAccuracyMode)
			{
				SetDrillingAccuracyShow();
			}

			GetControls();
			SetUnits();
			SetHoleExceptions();
			glControl.InvalidateView();
            UpdateEnableState();
		}

		/// <summary>
		/// Index 0 uses underdrill/overdrill captions, and any other index uses redrill/backfill.
		/// This matches the tolerance pair that GetDrillingAccuracyToolTip shows for
		/// ExceptionDrillingAccuracyType.
		/// </summary>
		private void SetDrillingAccuracyShow()
		{
			if (comboDrillingAccuracyMode.SelectedIndex == 0)
			{
				checkDrillingAccuracyUnderdrill.Text = Properties.StrResources.stUnderdrill;
				checkDrillingAccuracyOverdrill.Text = Properties.StrResources.stOverdrill;
			}
			else
			{
				checkDrillingAccuracyUnderdrill.Text = Properties.StrResources.stRedrill;
				checkDrillingAccuracyOverdrill.Text = Properties.StrResources.stBackfill;
			}
		}

        /// <summary>
        /// Same sequence as editor_EditValueChanged, except that UpdateEnableState runs before the
        /// redraw and the view is refreshed through RefreshView.
        /// </summary>
        private void chkShowTolerance_CheckedChanged(object sender, EventArgs e)
        {
            if (_Loading)
            {
                return;
            }

            GetControls();
            SetUnits();
            SetHoleExceptions();
            UpdateEnableState();
            RefreshView();
        }

        private void chkShowHorizonTolerances_CheckedChanged(object sender, EventArgs e)
        {
            if (_Loading)
            {
                return;
            }

            GetControls();
            SetUnits();
            SetHoleExceptions();
            UpdateEnableState();
            RefreshView();
        }

		private void radioGroupCategory_SelectedIndexChanged(object sender, EventArgs e)
		{
			PopulateListboxSelection();
		}

		/// <summary>
		/// Fires while the track bar is still being dragged, so only the indicator size is stored
		/// and the view redrawn. The other editors are not read back here.
		/// </summary>
		private void repositoryItemTrackBar1_EditValueChanging(object sender, ChangingEventArgs e)
		{
			_DataOwner.UserSettings.ExceptionIndicatorSize = GetIndicatorSize(Convert.ToDouble(e.NewValue));
			glControl.InvalidateView();
		}

		private void glControl_MouseHover(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The timer is restarted on every noticeable mouse move, so a tick happens only after the
		/// cursor rests. A hint that is already visible is not rebuilt.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			if (!_HintVisible)
			{
				ShowHint();
			}
		}

		private void glControl_MouseEnter(object sender, EventArgs e)
		{
			// Subscribes the move handler only while the cursor is over glControl. MouseLeave
			// removes it with an equal delegate (same target and method), which keeps enter and
			// leave paired so the handler never runs twice per move.
			timer1.Start();
			this.glControl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelEditView_HintMouseMove);
			glControl.Focus();
		}

		private void glControl_MouseLeave(object sender, EventArgs e)
		{
			timer1.Stop();
			this.glControl.MouseMove -= new System.Windows.Forms.MouseEventHandler(this.panelEditView_HintMouseMove);
		}

		/// <summary>
		/// Tracks cursor movement over glControl to restart the hint delay and hide a stale hint.
		/// Moves made with a mouse button held are ignored.
		/// </summary>
		private void panelEditView_HintMouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.None)
			{
				Point mousePos = glControl.PointToClient(Cursor.Position);
				// A 3x3 box centred on the cursor allows one pixel of jitter. For example, with
				// the last position (10,10), a move to (11,11) gives the box (10,10,3,3), which
				// still contains it, so nothing changes. A move to (12,12) gives (11,11,3,3),
				// which does not, so the timer restarts.
				Rectangle screenRectangle = new Rectangle(mousePos.X - 1, mousePos.Y - 1, 3, 3);

				if (!screenRectangle.Contains(_HintLastPos))
				{
					timer1.Stop();
					timer1.Start();
					_HintLastPos = mousePos;

					if (_HintVisible)
					{
						HideHint();
					}
				}
			}
		}

		/// <summary>
		/// Chooses the chart title from the current exception type. For hole depth, compare indexes
		/// 0 and 3 give the drilled title and any other index gives the dipped title. Unlisted
		/// types get an empty title.
		/// </summary>
		private string ChartTitle()
		{
			switch (_ExceptionType)
			{
				case SPHoleException.TemperatureAll: return Properties.StrResources.stExceptionHoleTemperature;
				case SPHoleException.WaterDepth: return Properties.StrResources.stExceptionAmountWater;
				case SPHoleException.DrillingHoleDepth: switch (_DataOwner.UserSettings.ExceptionDrillDepthCompareIndex)
					{
						case 0:
						case 3:
							return Properties.StrResources.stExceptionDrilledHoleDepth;
						default:
							return Properties.StrResources.stExceptionDippedHoleDepth;
					}
				default: return "";
			}
		}

		private void ShowHint()
		{
			// Picks at _LastMouseLocation, not at _HintLastPos. Nothing is shown when nothing is
			// picked or the picked object is not an SPExceptionViewObj.
			if (glControl.TestPickObject(_LastMouseLocation.X, _LastMouseLocation.Y, out object selectedData, out _, false))
			{
				if (!(selectedData is SPExceptionViewObj view))
                {
					return;
                }

                ToolTipItem item;
                // Drilling accuracy and hole depth get text tooltips. Every other exception type
                // gets a chart of the hole's history.
                if (_ExceptionType == SPHoleException.DrillingAccuracy)
                {
                    item = new ToolTipItem { Text = GetDrillingAccuracyToolTip(view._Hole) };
                }
                else if (_ExceptionType == SPHoleException.DrillingHoleDepth)
                {
                    item = new ToolTipItem { Text = GetHoleDepthVarianceToolTip(view._Hole) };
                }
                else
                {
                    List<SPHole.ExceptionHistoryItem> history = view._Hole.HasHistory(_ExceptionType);
                    if (history == null || history.Count == 0)
                    {
                        // With no history the method returns without setting _HintVisible, so the
                        // next timer tick tries again.
                        return;
                    }

                    Bitmap bitmap = GetChartImage(view._Hole, history);
                    item = new ToolTipItem { Image = bitmap };
                }

				ToolTipControllerShowEventArgs args = new ToolTipControllerShowEventArgs()
				{
					AutoHide = false
				};

				SuperToolTip sTip = new SuperToolTip();
				sTip.Items.Add(item);
				args.SuperTip = sTip;

				args.ToolTipType = ToolTipType.SuperTip;
				args.ShowBeak = true;
				args.Rounded = true;

				// The four conditions below are exclusive and together cover every point, so
				// exactly one location is set. They compare the screen point with half the form's
				// Width and Height. For example, a point right of and below that middle opens the
				// tip to the top left.
				Point screenPoint = PointToScreen(_LastMouseLocation);
				Point middle = new Point(Width / 2, Height / 2);

				if ((screenPoint.X > middle.X) && (screenPoint.Y > middle.Y))
				{
					args.ToolTipLocation = ToolTipLocation.TopLeft;
				}

				if ((screenPoint.X > middle.X) && (screenPoint.Y <= middle.Y))
				{
					args.ToolTipLocation = ToolTipLocation.BottomLeft;
				}

				if ((screenPoint.X <= middle.X) && (screenPoint.Y > middle.Y))
				{
					args.ToolTipLocation = ToolTipLocation.TopRight;
				}

				if ((screenPoint.X <= middle.X) && (screenPoint.Y <= middle.Y))
				{
					args.ToolTipLocation = ToolTipLocation.BottomRight;
				}

				toolTipController1.ShowHint(args, screenPoint);
				_HintVisible = true;
			}
		}

		private void HideHint()
		{
			toolTipController1.HideHint();
			_HintVisible = false;
		}

		/// <summary>
		/// Binds the history to the first series, using _Timestamp as the argument and _Value as
		/// the value. It chooses an X-axis unit from the time span, renders the chart off-screen,
		/// and returns a new bitmap that the caller places in the tooltip.
		/// </summary>
		private Bitmap GetChartImage(SPHole selectedHole, List<SPHole.ExceptionHistoryItem> chartHistory)
		{
			chartControl1.Titles[0].Text = "[" + selectedHole.HoleID + "] " + ChartTitle();

			Series series = chartControl1.Series[0];
			series.DataSource = chartHistory;
			series.ArgumentDataMember = "_Timestamp";
			series.ValueDataMembers.AddRange(new[] { "_Value" });
			series.DateTimeSummaryOptions.MeasureUnit = DateTimeMeasureUnit.Minute;
			series.DateTimeSummaryOptions.MeasureUnitMultiplier = 1;

			XYDiagram diagram = (XYDiagram)chartControl1.Diagram;
			diagram.AxisX.DateTimeScaleOptions.MeasureUnit = DateTimeMeasureUnit.Day;
			diagram.AxisX.DateTimeScaleOptions.MeasureUnitMultiplier = 1;

			// One point has no span, so it uses days.
			if (chartHistory.Count == 1)
			{
				diagram.AxisX.DateTimeScaleOptions.MeasureUnit = DateTimeMeasureUnit.Day;
				diagram.AxisX.DateTimeScaleOptions.MeasureUnitMultiplier = 1;
			}
			else
			{
				// The span runs from the first item to the last, so the list is taken to be in
				// time order. More than a day uses days and more than an hour uses hours;
				// otherwise minutes are used. For example, 08:00 to 10:30 gives 2.5 hours, which
				// means Hour. Exactly one day is not greater than a day, so it also uses Hour.
				TimeSpan deltaT = chartHistory[chartHistory.Count - 1]._Timestamp - chartHistory[0]._Timestamp;
				if (deltaT > new TimeSpan(1, 0, 0, 0))
				{
					diagram.AxisX.DateTimeScaleOptions.MeasureUnit = DateTimeMeasureUnit.Day;
					diagram.AxisX.DateTimeScaleOptions.MeasureUnitMultiplier = 1;
				}
				else
				{
					if (deltaT > new TimeSpan(0, 1, 0, 0))
					{
						diagram.AxisX.DateTimeScaleOptions.MeasureUnit = DateTimeMeasureUnit.Hour;
						diagram.AxisX.DateTimeScaleOptions.MeasureUnitMultiplier = 1;
					}
					else
					{
						diagram.AxisX.DateTimeScaleOptions.MeasureUnit = DateTimeMeasureUnit.Minute;
						diagram.AxisX.DateTimeScaleOptions.MeasureUnitMultiplier = 1;
					}
				}
			}

			// The bitmap matches the chart's size, and the chart is drawn into it without being
			// shown.
			Bitmap imageChart = new Bitmap(chartControl1.Width, chartControl1.Height);
			chartControl1.DrawToBitmap(imageChart, chartControl1.Bounds);

			return imageChart;
		}

		/// <summary>
		/// Builds a multi-line text of the design depth, the measured depth for the current mode,
		/// the variance and the two tolerances for the hole's type. Lengths are shown in display
		/// units with one decimal, and a missing value is shown as "-".
		/// </summary>
		private string GetDrillingAccuracyToolTip(SPHole hole)
		{
			string GetNullableTooltip(double? value)
			{
				return value.HasValue ? UnitsMgr.DisplayStrWithUnits(value.Value, UnitType.Length, "F1") : "-";
			}

			// The adjusted design length is used only when the design data asks for it and the
			// hole has one. Otherwise DesignLength is used.
			double designLength = BlastContext.Context.SPDesignData.CalcTolerancesUsingAdjDesignLength && hole.AdjustedDesignLength != null ? hole.AdjustedDesignLength.Value : hole.DesignLength.Value;

			string drilledLength = hole.DrilledLength.HasValue ? UnitsMgr.DisplayStrWithUnits(hole.DrilledLength.Value, UnitType.Length, "F1") : "-";
			string firstLength = hole.FirstLength.HasValue ? UnitsMgr.DisplayStrWithUnits(hole.FirstLength.Value, UnitType.Length, "F1") : "-";
			string measuredLength = hole.MeasuredLength.HasValue ? UnitsMgr.DisplayStrWithUnits(hole.MeasuredLength.Value, UnitType.Length, "F1") : "-";

			StringBuilder toolTip = new StringBuilder();
			toolTip.AppendLine(Properties.StrResources.stDesignDepth + " " + UnitsMgr.DisplayStrWithUnits(designLength, UnitType.Length, "F1"));

			// Mode 0 compares the drilled length, 1 the first length and 2 the dipped length.
			// Variance is measured minus design, so design 10.0 and drilled 9.4 gives -0.6. Other
			// modes show only the design depth.
			switch (_DataOwner.UserSettings.ExceptionDrillingAccuracyMode)
			{
				case 0:
					toolTip.AppendLine(Properties.StrResources.stDrilledDepth + " " + drilledLength);
					if (hole.DrilledLength.HasValue)
					{
						toolTip.AppendLine(Properties.StrResources.stVariance + " " + UnitsMgr.DisplayStrWithUnits(hole.DrilledLength.Value - designLength, UnitType.Length, "F1"));
					}

					break;
				case 1:
					toolTip.AppendLine(Properties.StrResources.stFirstLength + " " + firstLength);
					if (hole.FirstLength.HasValue)
					{
						toolTip.AppendLine(Properties.StrResources.stVariance + " " + UnitsMgr.DisplayStrWithUnits(hole.FirstLength.Value - designLength, UnitType.Length, "F1"));
					}

					break;
				case 2:
					toolTip.AppendLine(Properties.StrResources.stDippedLength + " " + measuredLength);
					if (hole.MeasuredLength.HasValue)
					{
						toolTip.AppendLine(Properties.StrResources.stVariance + " " + UnitsMgr.DisplayStrWithUnits(hole.MeasuredLength.Value - designLength, UnitType.Length, "F1"));
					}

					break;
			}

			// Type 0 shows underdrill and overdrill tolerances, and any other type shows redrill
			// and backfill. The captions from SetDrillingAccuracyShow follow the same split.
			if (_DataOwner.UserSettings.ExceptionDrillingAccuracyType == 0)
			{
				toolTip.AppendLine(Properties.StrResources.stUnderdrillTolerance + " " + GetNullableTooltip(_DataOwner.SPDesignData.HoleDefaults.HoleTypes[hole.HoleType].UnderdrillTolerance));
				toolTip.AppendLine(Properties.StrResources.stOverdrillTolerance + " " + GetNullableTooltip(_DataOwner.SPDesignData.HoleDefaults.HoleTypes[hole.HoleType].OverdrillTolerance));
			}
			else
			{
				toolTip.AppendLine(Properties.StrResources.stRedrillTolerance + " " + GetNullableTooltip(_DataOwner.SPDesignData.HoleDefaults.HoleTypes[hole.HoleType].RedrillTolerance));
				toolTip.AppendLine(Properties.StrResources.stBackfillTolerance + " " + GetNullableTooltip(_DataOwner.SPDesignData.HoleDefaults.HoleTypes[hole.HoleType].BackfillTolerance));
			}

			return toolTip.ToString();
		}
	}
}

/*
 * Drives an exception view of blast holes. Picking a category fills the selection list, and
 * picking an item sets the exception type. That choice shows the matching options tab, switches
 * proximity calculation and the MWD heatmap on or off, and redraws. Render callbacks draw the
 * heatmap before the scene and the labels, legends and counts after it. Menu and checkbox handlers
 * change shared fields such as _ShowLabels, _ZoneOfInfluence, _ShowAbandoned and _ShowNotDrilled,
 * then invalidate the GL view. UpdateEnableState works out control states again from those fields,
 * so handlers call it after changing them.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Galmevo.EVLibrary;
using Galmevo.WinForms;
using Galmevo.Utils;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Controls;
using DevExpress.XtraEditors;
using Adapa.WinForms;

namespace Galmevo.SPCommon.Forms
{
    public partial class frmAnalyticsView : DevExpress.XtraEditors.XtraForm, IFloatingWindow, IDataView,
        INotifyObserver, IFormTranslationCheck, IScalePrint
    {
        /// <summary>
        /// Works out enabled and visible states from _ExceptionType, _ZoneOfInfluence, the user
        /// settings and checkbox values; it only reads state, so call it after those values change.
        /// </summary>
        private void UpdateEnableState()
        {
            // Zooming is turned off on every call, whatever the current state.
            glControl.Zoomable = ZoomMode.NoZoom;

            // Threshold controls are on when hole-type tolerances are off, or when the type is
            // DrillingVarianceZ, where that checkbox is hidden and its stale checked state must
            // not disable them. Example: XY with the box checked gives false; Z with the box
            // checked gives true.
            bool enablePowderFactor = !checkUseHoleTypeTolerances.Checked || _ExceptionType == SPHoleException.DrillingVarianceZ;
            labelControl15.Enabled = enablePowderFactor;
            spinDrillingVarianceThreshold.Enabled = enablePowderFactor;
            labelUnitStr12.Enabled = enablePowderFactor;
            checkDrillingVarianceAtToe.Enabled = enablePowderFactor;
            // The hole-type tolerance checkbox can be changed only for DrillingVarianceXY.
            checkUseHoleTypeTolerances.Enabled = _ExceptionType == SPHoleException.DrillingVarianceXY;
            // The tolerances button needs both the XY type and the checkbox checked.
            btnDrillingVarianceSetTolerances.Enabled = _ExceptionType == SPHoleException.DrillingVarianceXY && checkUseHoleTypeTolerances.Checked;

            // The indicator-size menu shows when zone of influence is off. With it on, it shows
            // only for PowderFactor or EnergyFactor, and only when that factor's user setting mode
            // equals the ZoneOfInfluence rule. Example: zone of influence on with HoleType
            // selected hides it.
            bool enableCategoryAccuracyMode = !_ZoneOfInfluence ||
                (_ExceptionType == SPHoleException.PowderFactor && _DataOwner.UserSettings.ExceptionPowderFactorMode == (int)Blasting.Contracts.Domain.SP.SPPowderFactorRule.ZoneOfInfluence) ||
                (_ExceptionType == SPHoleException.EnergyFactor && _DataOwner.UserSettings.ExceptionEnergyFactorMode == (int)Blasting.Contracts.Domain.SP.SPEnergyFactorRule.ZoneOfInfluence);
            mnuMainIndicatorSize.Visibility = enableCategoryAccuracyMode
                ? DevExpress.XtraBars.BarItemVisibility.Always
                : DevExpress.XtraBars.BarItemVisibility.Never;

            // The user-defined loading accuracy tolerance fields and their unit label follow the
            // checkbox together.
            labelControl8.Enabled = checkLoadingAccuracyUserDefinedTolerances.Checked;
            spinLoadingAccuracyTolerancePC.Enabled = checkLoadingAccuracyUserDefinedTolerances.Checked;
            spinLoadingAccuracyToleranceKg.Enabled = checkLoadingAccuracyUserDefinedTolerances.Checked;
            labelUnitStr15.Enabled = checkLoadingAccuracyUserDefinedTolerances.Checked;
        }

        /// <summary>
        /// Stores the new exception type and shows its options tab, setting up deck selectors where
        /// the type needs them.
        /// </summary>
        private void SetExceptionType(SPHoleException exceptionType)
        {
            // Only leaving MwdValue for another type resets the camera to plan-down, and only if
            // it is not already there; entering or staying in MwdValue leaves the view alone.
            if (_ExceptionType == (SPHoleException.MwdValue) && exceptionType != (SPHoleException.MwdValue) && glControl.AxisAlignment() != ViewAlignmentType.ViewPlanDown)
            {
                glControl.SetViewPlanDown();
            }

            // Assigned before the switch so the handlers called inside it already see the new
            // type.
            _ExceptionType = exceptionType;

            switch (_ExceptionType)
            {
                // Types without a case here, such as HoleType or WaterDepth, fall to default and
                // hide the options tab control.
                case SPHoleException.LoadingAccuracyMass:
                    tabControlOptions.SelectedTabPage = (TSLoadingAccuracy);
                    tabControlOptions.Visible = true;
                    // Mass accuracy counts charges, not decks. An unselected deck (-1) defaults to
                    // the first, and the handler is then invoked directly with null event args to
                    // refresh its dependent state.
                    _MaxDecks = _DataOwner.GetMaxCharges();
                    if (ucChargeSelector.SelectedDeck == -1)
                    {
                        ucChargeSelector.SelectedDeck = 0;
                    }
                    radioGroupLoadingAccuracyType_SelectedIndexChanged(this, null);
                    break;
                case SPHoleException.LoadingAccuracy:
                    tabControlOptions.SelectedTabPage = (TSHorizonAccuracy);
                    tabControlOptions.Visible = true;
                    // Horizon accuracy counts decks and includes non-charge decks; DeckCount is
                    // set after the default selection, then the mode handler runs with null args.
                    _MaxDecks = _DataOwner.GetMaxDecks();
                    ucDeckSelector.ChargesOnly = false;
                    if (ucDeckSelector.SelectedDeck == -1)
                    {
                        ucDeckSelector.SelectedDeck = 0;
                    }
                    ucDeckSelector.DeckCount = _MaxDecks;
                    cbxHorizonLoadingMode_SelectedIndexChanged(this, null);
                    break;
                case SPHoleException.PowderFactor:
                    tabControlOptions.SelectedTabPage = (TSPowderFactor);
                    tabControlOptions.Visible = true;
                    break;
                case SPHoleException.EnergyFactor:
                    tabControlOptions.SelectedTabPage = (TSEnergyFactor);
                    tabControlOptions.Visible = true;
                    break;
                case SPHoleException.WaterRecharge:
                    tabControlOptions.SelectedTabPage = (TSWaterRecharge);
                    tabControlOptions.Visible = true;
                    break;
                case SPHoleException.CollarProximity:
                    tabControlOptions.SelectedTabPage = (TSProximity);
                    tabControlOptions.Visible = true;
                    break;
                case SPHoleException.MwdValue:
                    tabControlOptions.SelectedTabPage = (TSProfileMap);
                    tabControlOptions.Visible = true;
                    break;
                case SPHoleException.TemperatureAll:
                    tabControlOptions.SelectedTabPage = (TSTemperature);
                    tabControlOptions.Visible = true;
                    break;
                case SPHoleException.DrillingHoleDepth:
                    tabControlOptions.SelectedTabPage = (TSDrillDepth);
                    tabControlOptions.Visible = true;
                    break;
                case SPHoleException.DrillingVarianceXY:
                    // XY and Z share one tab; only XY shows the hole-type tolerance checkbox and
                    // button.
                    checkUseHoleTypeTolerances.Visible = true;
                    btnDrillingVarianceSetTolerances.Visible = true;
                    tabControlOptions.SelectedTabPage = (TSDrillingVariance);
                    tabControlOptions.Visible = true;
                    break;
                case SPHoleException.DrillingVarianceZ:
                    checkUseHoleTypeTolerances.Visible = false;
                    btnDrillingVarianceSetTolerances.Visible = false;
                    tabControlOptions.SelectedTabPage = TSDrillingVariance;
                    tabControlOptions.Visible = true;
                    break;
                case SPHoleException.DrillingAccuracy:
                    tabControlOptions.SelectedTabPage = TSDrillingAccruacy;
                    tabControlOptions.Visible = true;
                    break;
                case SPHoleException.StrataDefinition:
                    tabControlOptions.SelectedTabPage = TSStrataDefinition;
                    tabControlOptions.Visible = true;
                    break;
                default:
                    tabControlOptions.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Print callback passed to BlastPrintManager; the data argument is ignored and the current
        /// form state is forwarded. It reads _BlastPrintManager, which mnuMainPrint_ItemClick
        /// assigns before the print dialog opens.
        /// </summary>
        public void AfterPrintRender(Graphics gr, RectangleF rect, object data)
        {
            AfterPrintRender(gr, rect, _ExceptionType, GetSubMode(), _DataOwner.UserSettings, _ZoneOfInfluence, _ShowNotDrilled, _ShowAbandoned, _BlastPrintManager.BlackAndWhite, _BlastPrintManager.TextSize);
        }

        /// <summary>
        /// Static, so the legend can be printed from the given values without a form instance; h
        /// starts at 0 and is passed by ref so the legend printer can advance it.
        /// </summary>
        public static void AfterPrintRender(Graphics gr, RectangleF rect, SPHoleException _ExceptionType, int _SubMode, SPUserSettings settings, bool _ZoneOfInfluence, bool _ShowNotDrilled, bool _ShowAbandoned, bool _BlackAndWhite, int TextSize)
        {
            int h = 0;
            SPExceptionViewObj.PrintRenderLegend(gr, rect, ref h, _ExceptionType, _SubMode, 
                settings,
                _ZoneOfInfluence,
                _ShowNotDrilled,
                _ShowAbandoned, 
                _BlackAndWhite,
                TextSize, 
                false);
        }

        /// <summary>
        /// Draws overlays after the scene: optional per-hole labels, then the legend blocks, then
        /// hole counts. Nothing is drawn while there is no data owner.
        /// </summary>
        private void AfterRender(EVOpenGLControl openGLControl)
        {
            if (_DataOwner == null) return;

            if (_ShowLabels)
            {
                // Labels go only on visible holes; abandoned and not-drilled holes are skipped
                // unless their show flags are set. The selected gamma trace name is null when
                // nothing is selected.
                foreach (var sPHole in _DataOwner.Holes().OfType<SPHole>().Where(hole => hole.IsVisible()
                    && (_ShowAbandoned || !hole.IsAbandoned)
                    && (_ShowNotDrilled || !hole.NotDrilled)))
                {
                    (sPHole.GetExceptionViewObject(openGLControl,
                        (int)_ExceptionType,
                        GetSubMode(),
                        _ZoneOfInfluence,
                        _ShowAbandoned,
                        _ShowNotDrilled, 
                        SPExceptionViewObj.DrawElements.Label, listboxGammaTraceNames.SelectedItem as string, false) as SPExceptionViewObj).DrawLabel();
                }
            }
            // h is a running offset shared by the legend calls; each call advances it by ref, so
            // their order sets the stacking.
            int h = 0;
            SPExceptionViewObj.RenderLegend(openGLControl, ref h, _ExceptionType, GetSubMode(), _DataOwner.UserSettings, _ZoneOfInfluence, _ShowNotDrilled, _ShowAbandoned, false);
            // Moves the offset back by one legend line height before the hole legend and indicator
            // blocks.
            h -= SPExceptionViewObj.LEGEND_LINE_HEIGHT;
            if (_ShowLabels)
            {
                SPExceptionViewObj.RenderHoleLegend(openGLControl, ref h, _ExceptionType);
            }
            SPExceptionViewObj.RenderHoleIndicator(openGLControl, ref h, _ExceptionType);
            // Hole counts restart from the control height and ignore the offset left by the legend
            // blocks.
            h = openGLControl.Height;
            SPExceptionViewObj.RenderHoleCounts(openGLControl, ref h, _DataOwner.HoleExceptionHoleCount);

        }

        /// <summary>
        /// Draws the MWD heatmap before the scene when one exists, so later drawing lands over it.
        /// </summary>
        private void BeforeRender(EVOpenGLControl openGLControl)
        {
            if (_DataOwner == null) return;

            if (_mwdValueHeatmap != null)
            {
                _mwdValueHeatmap.Draw();
            }
        }

        /// <summary>
        /// Fills the selection list with the exception types for the chosen category (0, 1 or 2).
        /// Any other index leaves the list empty. Each item pairs a caption with the enum payload
        /// read back on selection and searched when printing.
        /// </summary>
        private void PopulateListboxSelection()
        {
            listBoxSelection.Items.Clear();

            switch (radioGroupCategory.SelectedIndex)
            {
                case 0:
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptHoleType, SPHoleException.HoleType));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptMaterialType, SPHoleException.MaterialType));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptTemperature, SPHoleException.TemperatureAll));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptWaterDepth, SPHoleException.WaterDepth));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptWaterRecharge, SPHoleException.WaterRecharge));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptStrataDefinition, SPHoleException.StrataDefinition));
                    break;
                case 1:
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptDrillAccuracy, SPHoleException.DrillingAccuracy));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptCollarProximity, SPHoleException.CollarProximity));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptDrillingHoleDepth, SPHoleException.DrillingHoleDepth));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptDrillingBearing, SPHoleException.DrillingBearing));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptDrillingDiameter, SPHoleException.DrillingDiameter));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptDrillingDrillToMethod, SPHoleException.DrillingDrillToMethod));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptDrillingVarianceXY, SPHoleException.DrillingVarianceXY));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptDrillingVarianceZ, SPHoleException.DrillingVarianceZ));
                    break;
                case 2:
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptLoadAccuracyHorizon, SPHoleException.LoadingAccuracy));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptLoadAccuracyMass, SPHoleException.LoadingAccuracyMass));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptPowderFactor, SPHoleException.PowderFactor));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptEnergyFactor, SPHoleException.EnergyFactor));
                    listBoxSelection.Items.Add(new ListItemHelper<SPHoleException>(Properties.StrResources.stExceptProfileLog, SPHoleException.MwdValue));
                    break;
            }
        }

        /// <summary>
        /// Sets the elevation spinner range from the lowest hole toe Z to the highest collar Z
        /// across all holes.
        /// </summary>
        private void SetMwdLimits()
        {
            double min = double.MaxValue;
            double max = double.MinValue;

            foreach (BaseHole hole in _DataOwner.Holes())
            {
                min = Math.Min(min, hole.ToePt.Z);
                max = Math.Max(max, hole.Coords.Z);
            }

            // With no holes, min stays at MaxValue and the spinner limits are left unchanged.
            if (min == double.MaxValue)
            {
                return;
            }

            // Converted to display units and widened to whole numbers. Example: a toe at 101.3 and
            // a collar at 120.2 give a range of 101 to 121.
            min = Math.Floor(UnitsMgr.Convert(min, UnitType.Distance));
            max = Math.Ceiling(UnitsMgr.Convert(max, UnitType.Distance));

            spinElevation.Properties.MinValue = (decimal)min;
            spinElevation.Properties.MaxValue = (decimal)max;
        }

        #region Event Handlers ***********************************************

        private void mnuMainCopy_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            glControl.CopyToClipboard();
        }

        /// <summary>
        /// Builds a fresh print manager for each print. The title adds the caption of the list item
        /// matching the current type, or stays plain when the current list has no such item, for
        /// example after the category changes.
        /// </summary>
        private void mnuMainPrint_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ListItemHelper<SPHoleException> ex = ListItemHelperBase<string, SPHoleException>.FindHelperInList(listBoxSelection.Items, _ExceptionType) as ListItemHelper<SPHoleException>;
            string title = ex == null ? Properties.StrResources.stExceptionView : Properties.StrResources.stExceptionView + ": " + ex.Data;
            // Landscape comes from user data under "PrintPlanLandscape" and defaults to true.
            printingSystem1.PageSettings.Landscape = AppUtils.UserData.asBool("PrintPlanLandscape", true);
            _BlastPrintManager = new BlastPrintManager(printingSystem1, _DataOwner, this, glControl, AfterPrintRender, title);

            frmScalePrintingDlg.Execute(this, _BlastPrintManager);
        }

        /// <summary>
        /// Stores the collars-only flag, saves it to user data for later sessions, and redraws.
        /// </summary>
        private void repositoryItemCheckEdit1_EditValueChanged(object sender, EventArgs e)
        {
            CheckEdit edit = sender as CheckEdit;
            _ShowCollarsOnly = edit.Checked;
            AppUtils.UserData.SetValue("ExceptionView/ShowCollarsOnly", _ShowCollarsOnly);
            glControl.InvalidateView();
        }

        /// <summary>
        /// Stores the label flag and saves it to user data; AfterRender reads it for both the
        /// labels and the hole legend.
        /// </summary>
        private void repositoryItemCheckEdit3_EditValueChanged(object sender, EventArgs e)
        {
            CheckEdit edit = sender as CheckEdit;
            _ShowLabels = edit.Checked;
            AppUtils.UserData.SetValue("ExceptionView/ShowLabels", _ShowLabels);
            glControl.InvalidateView();
        }

        /// <summary>
        /// Turning zone of influence on forces abandoned and not-drilled holes off and locks their
        /// menus. EditValue is updated too so the menus show unchecked. This flag is not saved.
        /// </summary>
        private void repositoryItemCheckEdit2_EditValueChanged(object sender, EventArgs e)
        {
            CheckEdit edit = sender as CheckEdit;
            _ZoneOfInfluence = edit.Checked;
            mnuShowAbandoned.Enabled = !_ZoneOfInfluence;
            mnuShowNotDrilled.Enabled = !_ZoneOfInfluence;
            if (_ZoneOfInfluence)
            {
                _ShowAbandoned = false;
                mnuShowAbandoned.EditValue = _ShowAbandoned;
                _ShowNotDrilled = false;
                mnuShowNotDrilled.EditValue = _ShowNotDrilled;
            }
            glControl.InvalidateView();
            // Needed because indicator-size menu visibility depends on _ZoneOfInfluence.
            UpdateEnableState();
        }


        /// <summary>
        /// Unlike the labels and collars flags, the not-drilled flag is not saved to user data.
        /// </summary>
        private void repositoryItemCheckEdit4_EditValueChanged(object sender, EventArgs e)
        {
            CheckEdit edit = sender as CheckEdit;
            _ShowNotDrilled = edit.Checked;
            glControl.InvalidateView();
            UpdateEnableState();
        }

        /// <summary>
        /// The abandoned flag is not saved to user data either.
        /// </summary>
        private void repositoryItemCheckEdit5_EditValueChanged(object sender, EventArgs e)
        {
            CheckEdit edit = sender as CheckEdit;
            _ShowAbandoned = edit.Checked;
            glControl.InvalidateView();
            UpdateEnableState();
        }

        /// <summary>
        /// Without data, resets to plan-down and zooms to fit. Otherwise it orients the plan view
        /// by the blast bearing if used, else by a baseline, else by bearing 0. Each of those three
        /// paths pushes the transformer first and refreshes immediately.
        /// </summary>
        private void mnuViewResetOrientation_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (_DataOwner == null)
            {
                glControl.SetViewPlanDown();
                glControl.ZoomAll();
            }
            else if (_DataOwner.UseBlastBearing)
            {
                glControl.PushTransformer();
                glControl.SetViewPlanSliceDir(_DataOwner.BlastBearing);
                glControl.RefreshViewImmediate(null);
            }
            else if (_DataOwner.Baselines.Count > 0)
            {
                // Takes the selected baseline, or the first when none is selected; a quarter turn
                // (π/2 radians) is added to its horizontal angle.
                SPBaseline baseline = (_DataOwner.Baselines.FirstOrDefault(x => x.Selected) ?? _DataOwner.Baselines[0]) as SPBaseline;
                glControl.PushTransformer();
                glControl.SetViewPlanSliceDir(baseline.HorizontalAngle + (Math.PI / 2.0));
                glControl.RefreshViewImmediate(null);
            }
            else
            {
                glControl.PushTransformer();
                glControl.SetViewPlanSliceDir(0);
                glControl.RefreshViewImmediate(null);
            }
        }

        /// <summary>
        /// Copies the viewport from the parent window; does nothing when there is none.
        /// </summary>
        private void mnuMainCopyViewSetting_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (_ParentWindow == null) return;

            glControl.SetViewportFromOther(_ParentWindow);
            glControl.InvalidateView();
        }

        private void mnuSynchroniseViews_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // The toggle button's Down state is the new synchronise setting.
            SetSynchroniseViews(mnuSynchroniseViews.Down);
        }

        private void mnuTextBigger_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            glControl.IncreaseFontSize();
        }

        private void mnuTextSmaller_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            glControl.DecreaseFontSize();
        }

        private void mnuViewPlanView_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            glControl.SetViewPlanDown();
        }

        /// <summary>
        /// Remembers the cursor position. In MWD mode with a heatmap it shows the value under the
        /// cursor to one decimal, or blank for negative values. It also keeps a visible hole
        /// measurement workbox in front.
        /// </summary>
        private void glControl_MouseMove(object sender, MouseEventArgs e)
        {
            _LastMouseLocation = e.Location;

            if (_ExceptionType == SPHoleException.MwdValue && _mwdValueHeatmap != null)
            {
                T3DVector pt = glControl.ScreenToWorld(e.Location);
                double value = _mwdValueHeatmap.GetValue(pt);
                mnuStatusMouseCoords.Caption = value >= 0 ? value.ToString("f1") : "";
            }

            if (AppUtils.MainForm is Classes.IHasToolManager winform && winform.GetToolManager()?.CurrentTool is SPHoleMeasurementTool work && work.Workbox.Visible)
            {
                work.Workbox.BringToFront();
            }
        }

        /// <summary>
        /// Applies a new list selection; -1, which occurs after the list is cleared, is ignored.
        /// </summary>
        private void listBoxSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBoxSelection.SelectedIndex == -1)
            {
                return;
            }
            // GetControls runs before SetExceptionType, while _ExceptionType still holds the
            // previous type.
            GetControls();
            SetExceptionType((listBoxSelection.Items[listBoxSelection.SelectedIndex] as ListItemHelper<SPHoleException>).Payload);

            // Proximity calculation runs only while CollarProximity is selected; the checks avoid
            // setting Enabled when it already matches.
            if (_ExceptionType == SPHoleException.CollarProximity)
            {
                if (!_DataOwner.ProximityCalc.Enabled)
                {
                    _DataOwner.ProximityCalc.Enabled = true;
                }
            }
            else
            {
                if (_DataOwner.ProximityCalc.Enabled)
                {
                    _DataOwner.ProximityCalc.Enabled = false;
                }
            }

            // MWD only sets the elevation limits here; the heatmap itself is built when the
            // elevation changes. Leaving MWD disposes any existing heatmap.
            if (_ExceptionType == SPHoleException.MwdValue)
            {
                SetMwdLimits();
            }
            else if (_mwdValueHeatmap != null)
            {
                _mwdValueHeatmap.Dispose();
                _mwdValueHeatmap = null;
            }
            // Exceptions are recalculated before the redraw, and enable states are updated last.
            SetHoleExceptions();
            InvalidateView();
            RefreshView();
            UpdateEnableState();
        }

        /// <summary>
        /// Asks for the hole measurement tool by posting a notification rather than selecting it
        /// directly.
        /// </summary>
        private void btnHoleMeasurementTool_Click(object sender, EventArgs e)
        {
            NotificationSelectTool note = new NotificationSelectTool();
            note._Tool = typeof(SPHoleMeasurementTool);
            NotificationMgr.PostNotification(note);
        }

        /// <summary>
        /// Enable states are worked out again whenever the options tab changes.
        /// </summary>
        private void tabControlOptions_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
        {
            UpdateEnableState();
        }

        /// <summary>
        /// Ignored while _Loading. It converts the displayed elevation back to internal units,
        /// stores it on the data owner, and swaps in a new heatmap at that elevation after
        /// disposing the old one.
        /// </summary>
        private void spinElevation_EditValueChanged(object sender, EventArgs e)
        {
            if (_Loading) return;

            double el = UnitsMgr.ConvertExternal(Convert.ToDouble(spinElevation.Value), UnitType.Distance);
            _DataOwner.ExceptionMwdElevation = el;
            if (_mwdValueHeatmap != null)
            {
                _mwdValueHeatmap.Dispose();
            }

            _mwdValueHeatmap = Classes.MwdValueHeatmap.FromBlast(glControl, _DataOwner, el);

            glControl.InvalidateView();
            UpdateEnableState();
        }

        /// <summary>
        /// Refreshes unit captions from the current unit settings. The recharge rate uses distance
        /// per hour for radio index 0 and per day otherwise.
        /// </summary>
        private void SetUnits()
        {
            labelUnitStr1.Text = UnitsMgr.UnitStr(UnitType.Distance) + "/" + (radioRechargeUnit.SelectedIndex == 0 ? Properties.StrResources.stHour : Properties.StrResources.stDay);
            // Copies labelUnitStr1, so that label must be set first.
            labelUnitStr2.Text = labelUnitStr1.Text;

            labelUnitStr3.Text = UnitsMgr.UnitStr(UnitType.DensityMass);
            labelUnitStr4.Text = UnitsMgr.UnitStr(UnitType.DensityMass);

            labelUnitStr5.Text = UnitsMgr.UnitStr(UnitType.Distance);
            labelUnitStr6.Text = UnitsMgr.UnitStr(UnitType.Distance);

            labelUnitStr7.Text = UnitsMgr.UnitStr(UnitType.Temperature);
            labelUnitStr8.Text = UnitsMgr.UnitStr(UnitType.Temperature);
            labelUnitStr9.Text = UnitsMgr.UnitStr(UnitType.Temperature);

            labelUnitStr12.Text = UnitsMgr.UnitStr(UnitType.Distance);

            labelUnitStr13.Text = UnitsMgr.UnitStr(UnitType.Energy);
            labelUnitStr14.Text = UnitsMgr.UnitStr(UnitType.Energy);

            labelUnitStr15.Text = UnitsMgr.UnitStr(UnitType.Mass);

            UIEditControlsMgr.SetUIEditors(this);
        }

        /// <summary>
        /// Converts a size to a trackbar position as (size - 0.5) * 2; size 2.0 gives 3.
        /// Convert.ToInt32 rounds halves to even, so 0.75 gives 0 and 1.25 gives 2.
        /// </summary>
        private void SetIndicatorSize(double size)
        {
            mnuMainIndicatorSize.EditValue = Convert.ToInt32((size - 0.5) * 2);
        }

        /// <summary>
        /// Reads the current trackbar value and maps it back to a size.
        /// </summary>
        private double GetIndicatorSize()
        {
            return GetIndicatorSize(Convert.ToDouble(mnuMainIndicatorSize.EditValue));
        }

        /// <summary>
        /// Inverse of SetIndicatorSize: a trackbar value of 3 gives 3 / 2 + 0.5 = 2.0.
        /// </summary>
        private double GetIndicatorSize(double trackbarValue)
        {
            return (trackbarValue / 2.0) + 0.5;
        }

        #endregion      // Event Handlers

    }
}

/*
 * Copies edited values from the hole-editing dialog back onto hole objects and handles the
 * dialog's loading, intercept and validation buttons. UpdateHole is the central write-back: it
 * copies every enabled field whose editor is not flagged Mixed onto the hole. It then lets the
 * hole recalculate its drilling and loading, and reads the results back into the display editors.
 * The button handlers change loading through the hole's own methods, then refresh the template
 * label and the loading chart. The fields _AvoidRules, _MaintainGradeRL and _ManualChange are
 * shared between these handlers and UpdateHole, which clears the first two and _ManualChange at
 * its end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Adapa.WinForms;
using Galmevo.Utils;
using Galmevo.WinForms;
using Galmevo.EVLibrary;
using Galmevo.CommonDesign;
using Galmevo.SPCosmos;
using Galmevo.CommonDesign.Classes;
using Galmevo.SPCommon.Properties;


namespace Galmevo.SPCommon.Forms
{
    /// <summary>
    /// Summary description for frmEditHoleDlg.
    /// </summary>
    public partial class frmEditHoleDlg : DevExpress.XtraEditors.XtraForm, IFormTranslationCheck
    {
        #region Update Hole
        /// <summary>
        /// Update the hole from the dialog values.
        /// </summary>
        /// <param name="hole"></param>
        private void UpdateHole(SPHole hole)
        {
            // While _Setup is set, the dialog is still filling its editors, so writing them back
            // would push half-loaded values onto the hole.
            if ( _Setup ) return ;

            // A read-only dialog never changes the hole, and a null hole has nothing to receive
            // the values.
            if ( hole == null || _ReadOnly ) return;

            // _ManualChange stays true for the whole write-back and is cleared at the end of this
            // method.
            _ManualChange = true;

            // A disabled ID editor leaves the hole's ID alone.
            if (this.editID.Enabled)
                hole.HoleID = this.editID.Text;

            // While the button for null design coordinates is visible, none of the three
            // coordinates are written.
            if (!this.btnDesignCoordsNull.Visible)
            {
                // Each axis is written separately, so an axis whose editor is Mixed or disabled
                // keeps the hole's own value.
                if (this.designCoordsEdit.editX.Enabled && !this.designCoordsEdit.editX.Mixed)
                    hole.DesignCoords.X = designCoordsEdit.X;
                if (this.designCoordsEdit.editY.Enabled && !this.designCoordsEdit.editY.Mixed)
                    hole.DesignCoords.Y = designCoordsEdit.Y;
                if (this.designCoordsEdit.editZ.Enabled && !this.designCoordsEdit.editZ.Mixed)
                    hole.DesignCoords.Z = designCoordsEdit.Z;
            }

            // The angle and bearing are written as nullable values, so an empty editor clears them
            // on the hole. Unlike most other fields, these two are checked only for Mixed and not
            // for Enabled.
            if (!this.editDesignAngle.Mixed)
                hole.DesignAngle = editDesignAngle.NullableDrillAngleValue;

            if (!editDesignBearing.Mixed)
                hole.DesignBearing = this.editDesignBearing.NullableBearingValue;

            // Design length is read from Value, not a nullable property, so this path never writes
            // null.
            if (!this.editDesignLength.Mixed && this.editDesignLength.Enabled)
                hole.DesignLength = this.editDesignLength.Value;

            if (!this.editDesignDiameter.Mixed && this.editDesignDiameter.Enabled)
                hole.DesignDiameter = this.editDesignDiameter.DiaValue;

            // This block runs only when _MaintainGradeRL is set and the hole's Z lies above its
            // design grade RL. The flag is cleared at the end of this method, so it applies to one
            // update only.
            if ( this._MaintainGradeRL && hole.DesignGradeRL.HasValue && ((hole.Coords.Z) > hole.DesignGradeRL.Value))
            {
                // Only production holes in Design mode get the grade RL recomputed from the
                // subdrill.
                if ( hole.DrillMethod == DrillingMethodType.Production && hole.DesignMode == DesignModeType.Design )
                {
                    // need to resmooth subdrill
                    if (!this.editDesignSubdrill.Mixed && this.editDesignSubdrill.Enabled )
                    {
                    // The subdrill is written here first so the grade RL below can be computed
                    // from it.
                    hole.DesignSubDrill = this.editDesignSubdrill.NullableValue;

                    // Fix toeRL from GradeRL and SubDrill
                    if ( hole.DesignSubDrill.HasValue )
                        hole.DesignGradeRL = hole.Coords.Z - (((hole.Length - hole.DesignSubDrill) ?? 0) * Math.Cos(hole.Angle));
                    // The computed grade RL is pushed into editDesignRL, so the write-back from
                    // that editor further down stores this new value instead of the stale one.
                    this.editDesignRL.NullableValue = hole.DesignGradeRL;
                    }
                }
            }

            // Bench height, subdrill and grade RL are written in this order. When the
            // maintain-grade branch ran, the subdrill and grade RL written here repeat the values
            // it already set.
            if (!this.editDesignBench.Mixed && this.editDesignBench.Enabled)
                hole.DesignBenchHeight = this.editDesignBench.NullableValue;

            if (!this.editDesignSubdrill.Mixed && this.editDesignSubdrill.Enabled)
                hole.DesignSubDrill = this.editDesignSubdrill.NullableValue;

            // This write also picks up the value that the maintain-grade branch placed in the
            // editor.
            if (!this.editDesignRL.Mixed && this.editDesignRL.Enabled)
                hole.DesignGradeRL = this.editDesignRL.NullableValue;

            // An indeterminate checkbox means the selected holes differ, so the flag is left as it
            // is.
            if ( chkFixBench.CheckState != CheckState.Indeterminate)
                hole.DrillFromBench = chkFixBench.Checked;

            if (chkMaintainPlane.CheckState != CheckState.Indeterminate)
                hole.MaintainTrack = chkMaintainPlane.Checked;

            // Measured coordinates are written only as a full set of three. If any of X, Y or Z is
            // empty, or the multiple-values button is showing, the stored coordinates stay
            // unchanged.
            if (!this.btnMeasuresMultiple.Visible && !editMeasuredX.IsNull && !editMeasuredY.IsNull && !editMeasuredZ.IsNull)
            {
                // With no measured vector yet, one is created. Otherwise the existing vector is
                // updated in place.
                if (hole.MeasuredCoords == null)
                    hole.MeasuredCoords = new EVLibrary.T3DVector(editMeasuredX.NullableValue.Value, editMeasuredY.NullableValue.Value, editMeasuredZ.NullableValue.Value);
                else
                {
                    hole.MeasuredCoords.X = editMeasuredX.NullableValue.Value;
                    hole.MeasuredCoords.Y = editMeasuredY.NullableValue.Value;
                    hole.MeasuredCoords.Z = editMeasuredZ.NullableValue.Value;
                }
            }

            // The measured length, diameter and temperature editors give nullable values, so
            // clearing an editor clears the stored value.
            if (!this.editMeasuredLength.Mixed && this.editMeasuredLength.Enabled)
                hole.MeasuredLength = this.editMeasuredLength.NullableValue;

            if (!this.editMeasuredDia.Mixed && this.editMeasuredDia.Enabled)
                hole.MeasuredDiameter = this.editMeasuredDia.NullableDiaValue;

            if (!this.editTemp.Mixed && this.editTemp.Enabled)
                hole.Temperature = this.editTemp.NullableTempValue;

            // The not-drilled and abandoned flags follow the same Mixed and Enabled rule as the
            // numeric fields.
            if (!this.ucCheckNotDrilled.Mixed && this.ucCheckNotDrilled.Enabled)
                hole.NotDrilled = this.ucCheckNotDrilled.Value;

            if (!this.ucCheckAbandoned.Mixed && this.ucCheckAbandoned.Enabled)
                hole.IsAbandoned = this.ucCheckAbandoned.Value;

            // Depth to water and wet sides exclude each other. Setting a depth clears wet sides.
            if (this.editWater.Enabled && !this.editWater.Mixed)
            {
                hole.DepthToWaterEx = this.editWater.NullableValue;
                if (hole.DepthToWaterEx.HasValue)
                    hole.WetSidesEx = null;
            }

            if (this.editWetSides.Enabled && !this.editWetSides.Mixed)
            {
                // This block runs after the water block, so when both editors hold values, wet
                // sides wins and the depth is cleared. For example, depth 3 and wet sides 2 leave
                // WetSidesEx 2 and DepthToWaterEx null.
                hole.WetSidesEx = this.editWetSides.NullableValue;
                if (hole.WetSidesEx.HasValue)
                    hole.DepthToWaterEx = null;
            }

            // The wet flag is written only after _IsWetEditted shows the user touched the
            // checkbox, so an untouched box never overrides the stored assumption.
            if (this.chkIsWet.Enabled && this.chkIsWet.CheckState != CheckState.Indeterminate && this._IsWetEditted)
                hole.AssumeWetEx = this.chkIsWet.Checked;

            if (this.editSpecificEnergy.Enabled && !this.editSpecificEnergy.Mixed)
                hole.SpecificEnergy = this.editSpecificEnergy.NullableEnergyValue;

            if (!this.btnDrillMethodMixed.Visible)
                hole.DrillMethod = (DrillingMethodType)(int)(decimal)this.rgbDrillMethod.EditValue;

            // A SelectedIndex above −1 guarantees an item is selected, so the item's int Payload
            // can be read.
            if (this.cbxDrillFloor.Visible && !this.cbxDrillFloor.Mixed && this.cbxDrillFloor.comboBoxEdit.SelectedIndex > -1)
                hole.DrillSurface = (this.cbxDrillFloor.comboBoxEdit.SelectedItem as ListItemHelper<int>).Payload;

            // The hole is recalculated only after all of its fields are written, so the
            // calculation sees the complete new state.
            hole.DrillHole();

            // Loading rules rerun after the length change unless _AvoidRules is set, for instance
            // just after btnEmpty_Click emptied the hole. The flag is reset below, so only this
            // one update skips the rules.
            if (!this._AvoidRules)
                hole.AfterLengthChange(true, true);

            // The state label shows Design, Update or, for any other mode, Actual.
            if ( hole.DesignMode == DesignModeType.Design)
                this.labDesignState.Text = StrResources.stHoleStateDesignState;
            else if ( hole.DesignMode == DesignModeType.Update)
                this.labDesignState.Text = StrResources.stHoleStateUpdateState;
            else
                this.labDesignState.Text = StrResources.stHoleStateActualState;

            // Values may be updated in base class

            this.designCoordsEdit.X = hole.DesignCoords?.X ?? 0;
            this.designCoordsEdit.Y = hole.DesignCoords?.Y ?? 0;
            this.designCoordsEdit.Z = hole.DesignCoords?.Z ?? 0;

            // When DesignCoords is null, designCoordsEdit above shows 0 on each axis, while these
            // text fields show empty.
            measTextDesignX.NullableValue = hole.DesignCoords?.X;
            measTextDesignY.NullableValue = hole.DesignCoords?.Y;
            measTextDesignZ.NullableValue = hole.DesignCoords?.Z;
            textDrillDesignX.NullableValue = hole.DesignCoords?.X;
            textDrillDesignY.NullableValue = hole.DesignCoords?.Y;
            textDrillDesignZ.NullableValue = hole.DesignCoords?.Z;
            textDrillDesignToeX.NullableValue = hole.DesignToe?.X;
            textDrillDesignToeY.NullableValue = hole.DesignToe?.Y;
            textDrillDesignToeZ.NullableValue = hole.DesignToe?.Z;

            // The design values are read back because DrillHole and the loading rules may have
            // changed them.
            this.editDesignLength.NullableValue = hole.DesignLength;
            this.editDesignAdjustedLength.NullableValue = hole.AdjustedDesignLength;
            this.editDesignBench.NullableValue = hole.DesignBenchHeight;
            this.editDesignSubdrill.NullableValue = hole.DesignSubDrill;
            this.editDesignRL.NullableValue = hole.DesignGradeRL;

            this.editDrillToeX.NullableValue = hole.DrilledToe?.X;
            this.editDrillToeY.NullableValue = hole.DrilledToe?.Y;
            this.editDrillToeZ.NullableValue = hole.DrilledToe?.Z;

            // The chart is refreshed after the hole has been recalculated so it shows the new
            // loading.
            this.loadingChart.Refresh();

            this.labTemplateName.Text = hole.Loading.TemplateName;
            this.labTemplateName.Font = this.Font;

            // The "not updated" suffix in bold italic marks a named template whose rule is no
            // longer valid and which was not manually edited. btnEditLoading_Click and
            // btnApplyRules_Click use the same test.
            if (!hole.Loading.ManuallyEditted && !hole.LoadingRuleValid && !string.IsNullOrEmpty(hole.Loading.TemplateName))
            {
                this.labTemplateName.Text = hole.Loading.TemplateName+" "+StrResources.stNotUpdated;
                this.labTemplateName.Font = new Font(this.Font, FontStyle.Bold | FontStyle.Italic);
            }


            // These flags are cleared only when the method reaches its end; the early returns at
            // the top leave them unchanged.
            this._ManualChange = false;
            this._MaintainGradeRL = false;
            this._AvoidRules = false;
        }
        #endregion

        private void chkIsWet_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void chkManual_CheckedChanged(object sender, EventArgs e)
        {
            // Only the first entity decides which editors lock. If it is not an SPHole, hole is
            // null and every editor follows chkManual alone.
            var hole = _Entities[0] as SPHole;

            // Editors A to X map to CosmosIntercepts indices 0 to 23. Each editor is enabled only
            // while chkManual is checked and its flag is false; for example, a true flag at index
            // 2 keeps editInterceptC disabled.
            this.editInterceptA.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[0]);
            this.editInterceptB.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[1]);
            this.editInterceptC.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[2]);
            this.editInterceptD.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[3]);
            this.editInterceptE.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[4]);
            this.editInterceptF.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[5]);
            this.editInterceptG.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[6]);
            this.editInterceptH.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[7]);
            this.editInterceptI.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[8]);
            this.editInterceptJ.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[9]);
            this.editInterceptK.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[10]);
            this.editInterceptL.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[11]);
            this.editInterceptM.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[12]);
            this.editInterceptN.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[13]);
            this.editInterceptO.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[14]);
            this.editInterceptP.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[15]);
            this.editInterceptQ.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[16]);
            this.editInterceptR.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[17]);
            this.editInterceptS.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[18]);
            this.editInterceptT.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[19]);
            this.editInterceptU.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[20]);
            this.editInterceptV.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[21]);
            this.editInterceptW.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[22]);
            this.editInterceptX.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[23]);


            // Like the lines above, a null hole leaves these editable.
            this.chkImported1.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[0]);
            // chkImported1 to chkImported24 use the same indices 0 to 23 as editors A to X.
            this.chkImported2.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[1]);
            this.chkImported3.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[2]);
            this.chkImported4.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[3]);
            this.chkImported5.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[4]);
            this.chkImported6.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[5]);
            this.chkImported7.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[6]);
            this.chkImported8.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[7]);
            this.chkImported9.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[8]);
            this.chkImported10.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[9]);
            this.chkImported11.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[10]);
            this.chkImported12.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[11]);
            this.chkImported13.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[12]);
            this.chkImported14.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[13]);
            this.chkImported15.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[14]);
            this.chkImported16.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[15]);
            this.chkImported17.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[16]);
            this.chkImported18.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[17]);
            this.chkImported19.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[18]);
            this.chkImported20.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[19]);
            this.chkImported21.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[20]);
            this.chkImported22.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[21]);
            this.chkImported23.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[22]);
            this.chkImported24.Enabled = chkManual.Checked && ((hole == null) || !hole.CosmosIntercepts[23]);
        }

        /// <summary>
        /// Nothing is validated or applied unless there is at least one entity and the first one
        /// has an Owner.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            if ((this._Entities.Count > 0)&& (_Entities[0].Owner != null) )
            {
                // A depth to water or wet sides value needs a measured length. Each failed check
                // shows an error and stops before anything is written.
                if ( !this.editWater.IsNull && this.editMeasuredLength.IsNull)
                {
                    XtraMessageBox.Show(StrResources.stInvalidWaterDesc, StrResources.stInvalidWater, MessageBoxButtons.OK,MessageBoxIcon.Error);
                    return;
                }

                if (!this.editWetSides.IsNull && this.editMeasuredLength.IsNull)
                {
                    XtraMessageBox.Show(StrResources.stInvalidWetSidesDesc, StrResources.stInvalidWetSides, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                BaseHole hole = this._Entities[0] as BaseHole;
                // Grade RL may not lie above the collar Z. For example, a grade RL of 105 on a
                // hole with Z 100 is refused. The check is skipped when the hole has no design
                // coordinates.
                if (!this.editDesignRL.IsNull && hole.DesignCoords != null && (this.editDesignRL.Value > hole.DesignCoords.Z ))
                {
                    XtraMessageBox.Show(StrResources.stInvalidGradeRL2, StrResources.stInvalidGradeRL, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                
                // Entities are updated before the views refresh, so the views redraw from the new
                // values.
                UpdateEntities(true);
                this._Entities[0].Owner.RefreshViews(false); // Don't want to force open, to avoid popups
                this.loadingChart.Refresh();
            }
        }

        /// <summary>
        /// The actual-loading toggle works only when exactly one SPHole is being edited.
        /// </summary>
        private void chkShowActualLoading_CheckedChanged(object sender, EventArgs e)
        {
            if ( this._Entities.Count == 1)
            {
                var hole = _Entities[0] as SPHole;
                if (hole != null)
                {
                    if (!this.chkShowActualLoading.Checked)
                    {
                        // With design loading shown, editing is allowed only when the hole has no
                        // actual charging.
                        this.loadingChart.ShowActual = false;
                        this.btnEditLoading.Enabled = !this._HasActualCharging;
                    }
                    else
                    {
                        this.loadingChart.ShowActual = true;
                        // Actual loading is shown read-only from here, so the edit button is off.
                        this.btnEditLoading.Enabled = false;
                    }

                    this.loadingChart.Refresh();
                }
            }
        }

        private void btnEditLoading_Click(object sender, EventArgs e)
        {
            // Only the first entity's loading is edited, even when several holes are selected.
            SPHole hole = _Entities[0] as SPHole;
            if (hole == null)
                return;

            // Holes with logged detonators cannot have their loading edited as a group.
            if (this._HasLoggedDets && this._Entities.Count > 1)
            {
                XtraMessageBox.Show(this, StrResources.stCantEditLoggedDets, StrResources.stError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (_Entities.Count > 1)
            {
                //Give user a chance to cancel if in a group
                if (XtraMessageBox.Show(this, StrResources.stEditingHoleGroup, StrResources.stWarning, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                    return;
            }

            // Initiator times are saved before the loading dialog and restored after an accepted
            // edit, so the new loading keeps the existing timing.
            hole.SaveInitiatorTimes();

            List<EVLibrary.BaseEntity> editingHoles = new List<EVLibrary.BaseEntity>();
            editingHoles.Add(hole);
            // Restrictions to charging decks/products to lob sets
            int lobHoleTypeLoadingLimitations = 96;
            if (SPFeatures.AdvLoadingRules)
                lobHoleTypeLoadingLimitations |= 256;

            if (SPFeatures.UseHorizons)
                lobHoleTypeLoadingLimitations |= 2 | 128 | 256;

            if (SPFeatures.UseBML)
                lobHoleTypeLoadingLimitations |= 1024;

            // Actual loading goes straight to the dialog with the edit-actual argument true, and
            // its result is not used afterwards.
            if (this.chkShowActualLoading.Checked)
            {
                // editing actual loading
                frmEditLoadingDlg.Execute(this, hole, true, lobHoleTypeLoadingLimitations, editingHoles, string.Format(StrResources.stLoadingForHole, hole.HoleID), hole);
            }
            else
            {
                string captiontext = string.Format(StrResources.stLoadingForHole, hole.HoleID);
                // For a group, the caption names no single hole.
                if (this._Entities.Count > 1)
                {
                    captiontext = StrResources.stLoadingForHoles;
                }
                // The follow-up steps run only when the loading dialog returns true.
                if (frmEditLoadingDlg.Execute(this, hole, false, lobHoleTypeLoadingLimitations, editingHoles, captiontext, hole))
                {
                    hole.RestoreInitiatorTimes();
                    hole.SetUnassignedTimes();
                    this._WasManuallyEditted = true;
                    // Decks below the 0.01 threshold are removed before the loading is copied into
                    // the hole's template.
                    hole.Loading.DeleteZeroDecks(0.01);
                    hole.LoadingTemplate.AssignData(hole.Loading); //Only required if user edited in this dlg
                }
            }

            // The template label is rebuilt with the same "not updated" test used in UpdateHole.
            this.labTemplateName.Text = hole.Loading.TemplateName;
            this.labTemplateName.Font = this.Font;

            if (!hole.Loading.ManuallyEditted && !hole.LoadingRuleValid && !string.IsNullOrEmpty(hole.Loading.TemplateName))
            {
                this.labTemplateName.Text = hole.Loading.TemplateName + " " + StrResources.stNotUpdated;
                this.labTemplateName.Font = new Font(this.Font, FontStyle.Bold | FontStyle.Italic);
            }

            // After an edit, the chart replaces labelControl34.
            this.labelControl34.Visible = false;
            this.loadingChart.Visible = true;
            this.loadingChart.Refresh();
        }

        private void btnEmpty_Click(object sender, EventArgs e)
        {
            foreach (BaseEntity entity in this._Entities)
            {
                SPHole hole = entity as SPHole;
                if (hole != null)
                {
                    // If the logging check fails for a hole, the whole loop returns. Holes emptied
                    // earlier stay empty, and the label and chart below are not refreshed.
                    if (!SPHole.ContinueAfterEBSLoggingCheck(new BaseNode[] { hole}))
                        return;

                    // The snapshot is marked before emptying and recorded after it, so the empty
                    // step is captured as one user snapshot.
                    hole.MarkForSnapshot();
                    hole.EmptyHole(true, true);
                    hole.AddUserSnapShot(StrResources.stEmptyhole);
                    // _AvoidRules stops the next UpdateHole from rerunning the loading rules on
                    // the emptied hole.
                    this._AvoidRules = true;
                }
            }

            this.labTemplateName.Text = "";
            this.loadingChart.Refresh();
        }

        private void btnApplyRules_Click(object sender, EventArgs e)
        {
            foreach ( var hole in _Entities.OfType<SPHole>())
            {
                hole.SaveInitiatorTimes();

                // ApplyRules runs for each SPHole. The two out results are discarded, and only its
                // bool return decides whether the cleanup below runs.
                if (BlastContext.Context.SPDesignData.LoadingRules.ApplyRules(hole.Loading, hole, true, true, out _, out _))
                {
                    // After a successful rule application, the template is emptied, the loading is
                    // checked, and backfill beyond the hole type's tolerance is trimmed.
                    hole.LoadingTemplate.EmptyHole();
                    hole.CheckForValidLoadingElseClear(false); //Check manual
                    if (hole.UseBackfill)
                    {
                        hole.Loading.RemoveExcessBackfill(BlastContext.Context.SPDesignData.GetBackfillTolerance(hole.HoleType));
                    }
                    // With several holes, the label ends up showing the last hole that applied
                    // rules successfully.
                    this.labTemplateName.Text = hole.Loading.TemplateName;
                    this.labTemplateName.Font = this.Font;

                    if (!hole.Loading.ManuallyEditted && !hole.LoadingRuleValid && !string.IsNullOrEmpty(hole.Loading.TemplateName))
                    {
                        this.labTemplateName.Text = hole.Loading.TemplateName + " " + StrResources.stNotUpdated;
                        this.labTemplateName.Font = new Font(this.Font, FontStyle.Bold | FontStyle.Italic);
                    }
                    // A snapshot is taken only for holes whose rules applied.
                    hole.MakeSnapshot(HoleUpdateSource.UpdateData);
                }
                
                // Initiator times are restored and unassigned ones set whether or not the rules
                // applied.
                hole.RestoreInitiatorTimes();
                hole.SetUnassignedTimes();
            }

            this.loadingChart.Refresh();
        }


        private void btnLoadingFactor_Click(object sender, EventArgs e)
        {
            // The prompt is prefilled from the first deck of the first entity, formatted to two
            // decimals. For example, 1 is shown as "1.00".
            double loadingFactor = (_Entities[0] as SPHole).Loading.Decks[0].LoadingFactor;
            string editResult;
            if (InputBoxEnh.Show(StrResources.stEnterLoadingFactor, StrResources.stLoading, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, out editResult, loadingFactor.ToString("f2")) != System.Windows.Forms.DialogResult.OK )
                return;

            // Input is parsed with double.TryParse and must lie strictly between 0.1 and 10. For
            // example, "1.25" is accepted, while "0.1" or "10" shows the error message.
            if (double.TryParse(editResult, out loadingFactor) && (loadingFactor > 0.1) && (loadingFactor < 10))
            {
                foreach (var entity in this._Entities)
                {
                    SPHole hole = entity as SPHole;
                    if (hole != null)
                    {
                        // The new factor is written to every SPHole in the selection, and each
                        // hole's loading is forced into the manually edited state.
                        hole.Loading.LoadingFactor = loadingFactor;
                        hole.Loading.ForceManualEditted();
                    }
                }
                this.loadingChart.Refresh();
            }
            else
                XtraMessageBox.Show(string.Format(StrResources.stInvalidLoadingFactor, editResult));
        }
    }
}

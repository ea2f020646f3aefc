/*
 * Recomputes which hole-editing controls are visible and enabled, and validates the edit when the
 * dialog closes with OK. UpdateEnableState looks only at the first entity in _Entities. It
 * combines that entity with the feature flags, the design lock, the drilling method and the
 * not-drilled state, and ends with ApplyReadOnlyOverlay so that read-only mode wins. On an OK
 * close the checks run in a fixed order: hole name against the eBS logger type, water and wet
 * sides against measured length, then grade RL against design Z. Only then are the edits written
 * back, and the loading is verified after that.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using Newtonsoft.Json;
using Galmevo.CommonDesign;
using static Galmevo.CommonDesign.CDDefinitions;
using Galmevo.CommonDesign.Controls;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Properties;
using Galmevo.Utils;
using System;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Adapa.WinForms;

namespace Galmevo.SPCommon.Forms
{
	public partial class frmEditHoleDlg : XtraForm, IFormTranslationCheck
	{
		private void frmEditHoleDlg_Shown(object sender, EventArgs e)
		{
			// Runs on Shown, which fires once when the form is first displayed rather than when it
			// is constructed.
			AnalyticsService.Instance.TrackFormView(this);
		}

		/// <summary>
		/// Update state of fields using logic
		/// </summary>
		private void UpdateEnableState()
		{
			// For a multi-selection, the first entity decides the state for all of them. If it is
			// not an SPHole, _DesignLocked keeps whatever value it had before.
			var SPH = _Entities[0] as SPHole;
			if (SPH != null)
			{
				// The lock applies only when the blast-wide LockDesign flag is set and the hole is
				// not in Automatic design mode. An Automatic hole stays editable even when
				// LockDesign is true.
				_DesignLocked = SPH.DesignMode != DesignModeType.Automatic && BlastContext.Context.SPDesignData.LockDesign;
			}

			// This is made visible first so that the AdvDrilling block below can hide it again.
			// Reordering these steps would leave it showing without that feature.
			cbxDrillFloor.Visible = true;

			if (!Galmevo.Utils.SPFeatures.UseHorizons)
			{
				loadingChart.InterceptPosition = LoadDiaShowPosition.None;
				xtraTabStrata.PageVisible = false;
			}

			if (!Galmevo.Utils.SPFeatures.UseMaterialType)
			{
				cbxMaterialType.Visible = false;
				labelControl3.Visible = false;
			}

			if (!Galmevo.Utils.SPFeatures.UseHoleStates)
			{
				chkShowActualLoading.Visible = false;
				chkShowActualLoading.Enabled = false;
				labelControl8.Visible = false;
				labTempUnit.Visible = false;
				editTemp.Visible = false;
			}

			// chkShowActualLoading is hidden when either UseHoleStates or AdvLoadingRules is off.
			if (!SPFeatures.AdvLoadingRules)
			{
				chkShowActualLoading.Visible = false;
				labelControl4.Visible = false;
				labelControl5.Visible = false;
				editWater.Visible = false;
				editWetSides.Visible = false;
				labWaterUnit.Visible = false;
				labWetSideUnit.Visible = false;
				chkIsWet.Visible = false;
				loadingChart.ShowWater = false;
			}

			if (!SPFeatures.AdvDrilling)
			{
				labelControl23.Visible = false;
				labelControl27.Visible = false;
				labelControl28.Visible = false;
				labelControl29.Visible = false;
				labDesignBenchUnit.Visible = false;
				labDesignSubdrillUnit.Visible = false;
				labDesignGradeRLUnit.Visible = false;
				editDesignRL.Visible = false;
				editDesignBench.Visible = false;
				editDesignSubdrill.Visible = false;
				rgbDrillMethod.Visible = false;
				btnDrillMethodMixed.Visible = false;
				chkFixBench.Visible = false;
				loadingChart.ShowGrade = false;
				chkMaintainPlane.Visible = false;
				cbxDrillFloor.Visible = false;
				panelControl2.Visible = false;
			}

			if (!Galmevo.Utils.SPFeatures.UseMWD)
			{
				btnGamma.Enabled = false;
				btnClearGamma.Enabled = false;
				labelControl22.Visible = false;
			}

			// Clearing Fix Bench here, when no bench surface exists, must happen before the
			// coordinate edits below read its checked state.
			if (chkFixBench.Checked && !BlastContext.Context.SurfaceMgr.BenchSurfaceAvailable)
			{
				chkFixBench.Checked = false;
			}

			// With advanced layout, Maintain Plane locks X, Y and Z, while Fix Bench locks only Z.
			if (SPFeatures.AdvHoleLayout)
			{
				designCoordsEdit.editX.Enabled = !chkMaintainPlane.Checked;
				designCoordsEdit.editY.Enabled = !chkMaintainPlane.Checked;
				designCoordsEdit.editZ.Enabled = !chkFixBench.Checked && !chkMaintainPlane.Checked;
			}
			else
			{
				designCoordsEdit.editX.Enabled = true;
				designCoordsEdit.editY.Enabled = true;
				designCoordsEdit.editZ.Enabled = true;
				chkMaintainPlane.Enabled = false;
			}

			// Charging actions are disabled once the hole has actual charging, but Edit Loading
			// stays available.
			if (_Entities[0] is SPHole)
			{
				btnEditLoading.Enabled = true;
				btnApplyRules.Enabled = !_HasActualCharging;
				btnLoadingFactor.Enabled = !_HasActualCharging;
				btnEmpty.Enabled = !_HasActualCharging;
				// The design lock overrides every other rule below: all design inputs and both
				// checkboxes are disabled and shown in italics.
				if (_DesignLocked)
				{
					editDesignRL.Enabled = false;
					editDesignBench.Enabled = false;
					editDesignSubdrill.Enabled = false;
					rgbDrillMethod.Enabled = false;

					editDesignLength.Enabled = false;
					editDesignAngle.Enabled = false;
					editDesignBearing.Enabled = false;

					editDesignDiameter.Enabled = false;
					chkFixBench.Enabled = false;
					chkMaintainPlane.Enabled = false;

					chkMaintainPlane.Font = _ItalicFont;
					chkFixBench.Font = _ItalicFont;

					designCoordsEdit.editX.Enabled = false;
					designCoordsEdit.editY.Enabled = false;
					designCoordsEdit.editZ.Enabled = false;
				}
				else
				{
					rgbDrillMethod.Enabled = true;
					chkFixBench.Enabled = BlastContext.Context.SurfaceMgr.BenchSurfaceAvailable;
					if (chkFixBench.Enabled)
					{
						chkFixBench.Font = Font;
					}
					else
					{
						chkFixBench.Font = _ItalicFont;
					}

					chkMaintainPlane.Enabled = true;
					chkMaintainPlane.Font = Font;

					// The drilling method index decides which inputs are editable. Index 0 enables
					// length and RL, index 1 enables bench, index 2 enables RL only, and any other
					// index enables none of these. Subdrill is editable in every case. When the
					// mixed-method button is visible, the index is ignored.
					if (SPFeatures.AdvDrilling)
					{
						if (btnDrillMethodMixed.Visible)
						{
							editDesignLength.Enabled = false;
							editDesignRL.Enabled = false;
							editDesignBench.Enabled = false;
							editDesignSubdrill.Enabled = false;
							chkMaintainPlane.Enabled = true;
							loadingChart.Refresh();
						}
						else if (rgbDrillMethod.SelectedIndex == 0)
						{
							editDesignLength.Enabled = true;
							editDesignRL.Enabled = true;
							editDesignBench.Enabled = false;
							editDesignSubdrill.Enabled = true;
							chkMaintainPlane.Enabled = true;
							loadingChart.Refresh();
						}
						else if (rgbDrillMethod.SelectedIndex == 1)
						{
							editDesignLength.Enabled = false;
							editDesignRL.Enabled = false;
							editDesignBench.Enabled = true;
							editDesignSubdrill.Enabled = true;
							chkMaintainPlane.Enabled = true;
							loadingChart.Refresh();
						}
						else if (rgbDrillMethod.SelectedIndex == 2)
						{
							editDesignLength.Enabled = false;
							editDesignRL.Enabled = true;
							editDesignBench.Enabled = false;
							editDesignSubdrill.Enabled = true;
							chkMaintainPlane.Enabled = true;
						}
						else // = 3
						{
							editDesignLength.Enabled = false;
							editDesignRL.Enabled = false;
							editDesignBench.Enabled = false;
							editDesignSubdrill.Enabled = true;
							chkMaintainPlane.Enabled = true;
						}
					}
				}

				// This runs after the lock branch. When a bench surface exists, Fix Bench
				// therefore ends up in the normal font even while the design is locked.
				if (!BlastContext.Context.SurfaceMgr.BenchSurfaceAvailable)
				{
					chkFixBench.Font = _ItalicFont;
				}
				else
				{
					chkFixBench.Font = Font;
				}

				// Intercept histories can be opened only for a single selected entity, and only
				// when BML is enabled.
				btnInterceptHistories.Enabled = (_Entities.Count == 1) && SPFeatures.UseBML;
			}

			// Since drill floor can be change when drilling method changes
			cbxDrillFloor.Enabled = rgbDrillMethod.SelectedIndex == 3;

			// Measured fields are locked only for a hole marked Not Drilled whose checkbox is
			// enabled. Every other case, including non-hole entities, goes to the else branch and
			// re-enables them.
			if (_Entities[0] is SPHole && ucCheckNotDrilled.Enabled && ucCheckNotDrilled.Value)
			{
				editMeasuredDia.Enabled = false;
				editMeasuredLength.Enabled = false;
				editMeasuredX.Enabled = false;
				editMeasuredY.Enabled = false;
				editMeasuredZ.Enabled = false;
				editWater.Enabled = false;
				editWetSides.Enabled = false;
				editTemp.Enabled = false;
				groupControl3.Enabled = false;
				ucCheckAbandoned.Enabled = false;
				chkRedrill.Enabled = false;
			}
			else
			{
				editWater.Enabled = true;
				editWetSides.Enabled = true;
				editMeasuredDia.Enabled = true;
				editMeasuredLength.Enabled = true;
				editMeasuredX.Enabled = true;
				editMeasuredY.Enabled = true;
				editMeasuredZ.Enabled = true;
				editTemp.Enabled = true;
				groupControl3.Enabled = true;
				ucCheckAbandoned.Enabled = true;
				chkRedrill.Enabled = true;
			}

			// Runs last so that read-only mode overrides every enable set above.
			ApplyReadOnlyOverlay();
		}

		/// <summary>
		/// Disable all action/editing controls when _ReadOnly is set.
		/// Called last in UpdateEnableState so it cannot be overridden.
		/// </summary>
		private void ApplyReadOnlyOverlay()
		{
			// When the form is not read-only this returns at once, leaving the states computed
			// above unchanged.
			if (!_ReadOnly)
				return;

			// Disable GroupControls — grays labels + inner edits
			groupControl1.Enabled = false;
			groupControl2.Enabled = false;

			// Disable read-only panels — grays labels + inner edits
			panelControl3.Enabled = false;
			panelControl4.Enabled = false;
			panelControl5.Enabled = false;

			// Disable remaining touch-mode controls that aren't in the above groups
			btnEditLoading.Enabled = false;
			btnEBSOffsets.Enabled = false;
			btnDesignHistory.Enabled = false;

			// Disable action buttons
			btnOK.Enabled = false;
			btnApply.Enabled = false;
		}

		/// <summary>
		/// Disables every direct child of the strata tab, then re-enables the ignore-intercepts
		/// combo and its two labels. Nested controls follow their disabled parent.
		/// </summary>
		void SetStrataDisabled()
		{
			// Disable all form fields except charge fields - should be stored in charges and ignored when ignoring intercepts
			foreach (Control item in xtraTabStrata.Controls)
			{
				item.Enabled = false;
			}
			cbxIgnoreIntercepts.Enabled = true;
			labIgnoreMixed.Enabled = true;
			labelControl51.Enabled = true;
		}

		private void SetGammaEnabled()
		{
			// True only when MWD is on and at least one SPHole in the selection has a gamma log.
			// Non-hole entities are ignored, and an empty selection gives false.
			var enableGamma = Galmevo.Utils.SPFeatures.UseMWD && _Entities.OfType<SPHole>().Where(x => x.GammaLog != null).Any();
			btnClearGamma.Enabled = enableGamma;
			labelControl22.Visible = enableGamma;
		}

		private void frmEditHoleDlg_FormClosing(object sender, FormClosingEventArgs e)
		{
			// With no entities loaded there is nothing to validate or write back.
			if (_Entities == null)
			{
				return;
			}

			// Validation happens only on OK. Preferences are saved before the checks, so they
			// persist even if the close is cancelled below.
			if (DialogResult == DialogResult.OK)
			{
				_UIPrefs.Save();

				// Validate hole name based on firing system
				SPHole hole = _Entities[0] as SPHole;

                if (hole != null) { 

                // The logger type comes from the hole's own eBS leadin if it has one. Otherwise
                // every eBS leadin's detonator data is searched for this hole's Guid, and the
                // first match wins.
                SPEBSLeadin leadin = hole.Leadin as SPEBSLeadin;
				// ReSharper disable once PossibleInvalidOperationException
				EBSLoggerType? loggerType = null;

				if (leadin == null)
				{
					// Check all eBS Leadins to see if this hole is assigned to one
					foreach (BaseLeadin bl in _SPBlast.Leadins)
					{
						// This is an exact type match, so subclasses of SPEBSLeadin are skipped.
						if (bl.GetType() != typeof(SPEBSLeadin))
							continue;

						foreach (IkonDetUpData currHoleData in (bl as SPEBSLeadin).DetData)
						{
							if (currHoleData.HoleGuid != null && currHoleData.HoleGuid == hole.Guid)
							{
								loggerType = (bl as SPEBSLeadin).LoggerType;
								break;
							}
						}
						if (loggerType != null)
							break;
					}
				}
				else
				{
					loggerType = leadin.LoggerType;
				}

				// The name check is skipped for eBSLogger, eDev and S2, and when no logger was
				// found. A bad name sets Cancel without returning, so the checks that follow can
				// still show their own messages.
				if (loggerType != null && loggerType != EBSLoggerType.eBSLogger && loggerType != EBSLoggerType.eDev && loggerType != EBSLoggerType.S2 )
				{
					var holeNameValid = hole.IsValidHoleName(editID.Text, loggerType.Value);

					if (DialogResult == DialogResult.OK && !holeNameValid)
					{
						XtraMessageBox.Show(StrResources.stIkonInvlHoleID, StrResources.stIkonRetimingMode, MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
					}
				}
                
                }

                // A water or wet-sides value is meaningless without a measured length. Only the
                // first failing check is reported before the close is cancelled.
                if (!editWater.IsNull && editMeasuredLength.IsNull)
				{
					XtraMessageBox.Show(StrResources.stInvalidWaterDesc, StrResources.stInvalidWater, MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Cancel = true;
					return;
				}
				else if (!editWetSides.IsNull && editMeasuredLength.IsNull)
				{
					XtraMessageBox.Show(StrResources.stInvalidWetSidesDesc, StrResources.stInvalidWetSides, MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Cancel = true;
					return;
				}

				// Grade RL may not exceed the first hole's design Z. For example, with Z 100, an
				// RL of 101 is rejected and 100 is accepted.
				if (!editDesignRL.IsNull && hole?.DesignCoords != null && editDesignRL.Value > hole.DesignCoords.Z)
				{
					XtraMessageBox.Show(StrResources.stInvalidGradeRL2, StrResources.stInvalidGradeRL, MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Cancel = true;
					return;
				}

				// Catches the cancellation left by the hole-name check, which did not return.
				if (e.Cancel)
				{
					return;
				}
				// Edits are written back to the entities only after every check has passed.
				UpdateEntities(true);

				if (hole != null)
				{
					// A loading verification failure only warns; the dialog still closes.
					if (!hole.VerifyLoading(out string message))
					{
						XtraMessageBox.Show(this, StrResources.stWarning + " " + message, StrResources.stWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
			}
		}
	}
}

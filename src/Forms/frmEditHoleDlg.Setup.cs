// Galmevo.SPCommon: the edit-hole dialog's state: the holes edited, filling the controls from them (blank where they differ) and writing the values back as one undo step.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Adapa.WinForms;
using DevExpress.XtraEditors;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.WinForms;

namespace Galmevo.SPCommon.Forms
{
	public partial class frmEditHoleDlg
	{
		/// <summary>
		/// Intercept depths at or above this value count as no intercept. They show as blank
		/// editors, and a blank editor writes this value back.
		/// </summary>
		private const double NO_INTERCEPT = 1000.0;

		private readonly SPBlast _SPBlast;
		private readonly List<BaseEntity> _Entities;
		private readonly UserInterfacePrefsMgr _UIPrefs;
		private readonly Font _ItalicFont;
		private readonly bool _ReadOnly;
		private bool _DesignLocked;
		private bool _HasActualCharging;
		private bool _HasLoggedDets;
		/// <summary>True while the controls are being filled from the holes.</summary>
		private bool _Setup;
		private bool _ManualChange;
		/// <summary>Set when the subdrill is edited, so the grade RL is worked out again from it.</summary>
		private bool _MaintainGradeRL;
		/// <summary>Set after emptying, so the next write-back does not reload the holes by the rules.</summary>
		private bool _AvoidRules;
		private bool _IsWetEditted;
		private bool _WasManuallyEditted;
		/// <summary>
		/// There are 24 editors, one per stratum, and the array index is the stratum index.
		/// _ImportedChecks uses the same indexes, so entry i of each array refers to the same
		/// stratum.
		/// </summary>
		private ucUnitEdit[] _InterceptEdits;
		private CheckEdit[] _ImportedChecks;

		public frmEditHoleDlg()
		{
			InitializeComponent();
			// The italic font is derived from the form's own font, so it keeps the same family and
			// size.
			_ItalicFont = new Font(Font, FontStyle.Italic);
			_UIPrefs = new UserInterfacePrefsMgr(this);
		}

		/// <summary>Edits the holes among the entities; a read-only dialog only shows them.</summary>
		public frmEditHoleDlg(SPBlast blast, IEnumerable<BaseEntity> entities, bool readOnly = false) : this()
		{
			_SPBlast = blast;
			// The entities are copied into a list so the caller's sequence is read only once. The
			// same list is filtered for holes in SetupDialog, UpdateEntities and the history
			// button.
			_Entities = entities.ToList();
			_ReadOnly = readOnly;
			// Order A to X maps to strata 0 to 23. The ignore combo box uses the same letters,
			// with A at item 1.
			_InterceptEdits = new[] { editInterceptA, editInterceptB, editInterceptC, editInterceptD, editInterceptE, editInterceptF, editInterceptG, editInterceptH,
				editInterceptI, editInterceptJ, editInterceptK, editInterceptL, editInterceptM, editInterceptN, editInterceptO, editInterceptP,
				editInterceptQ, editInterceptR, editInterceptS, editInterceptT, editInterceptU, editInterceptV, editInterceptW, editInterceptX };
			_ImportedChecks = new[] { chkImported1, chkImported2, chkImported3, chkImported4, chkImported5, chkImported6, chkImported7, chkImported8,
				chkImported9, chkImported10, chkImported11, chkImported12, chkImported13, chkImported14, chkImported15, chkImported16,
				chkImported17, chkImported18, chkImported19, chkImported20, chkImported21, chkImported22, chkImported23, chkImported24 };

			// The controls are filled on Load, not in the constructor, so the form and its
			// controls exist first.
			Load += (s, e) => SetupDialog();
			// Each handler here checks _Setup so that filling the controls in SetupDialog is not
			// taken as a user edit or an enable-state change.
			chkIsWet.CheckedChanged += (s, e) => { if (!_Setup) _IsWetEditted = true; };
			editDesignSubdrill.EditValueChanged += (s, e) => { if (!_Setup) _MaintainGradeRL = true; };
			rgbDrillMethod.SelectedIndexChanged += (s, e) => { if (!_Setup) UpdateEnableState(); };
			chkFixBench.CheckedChanged += (s, e) => { if (!_Setup) UpdateEnableState(); };
			chkMaintainPlane.CheckedChanged += (s, e) => { if (!_Setup) UpdateEnableState(); };
			ucCheckNotDrilled.CheckedChanged += (s, e) => { if (!_Setup) UpdateEnableState(); };
			// History is shown only for the first entity, and only when it is a hole.
			btnDesignHistory.Click += (s, e) => { if (_Entities.FirstOrDefault() is SPHole h) frmHoleHistoryDlg.Execute(this, h, _SPBlast); };
		}

		/// <summary>Shows the dialog for the entities; true when it was closed with OK.</summary>
		public static bool Execute(IWin32Window owner, SPBlast blast, IEnumerable<BaseEntity> entities, bool readOnly = false)
		{
			// The using block disposes the dialog after ShowDialog returns.
			using (var dlg = new frmEditHoleDlg(blast, entities, readOnly))
				return dlg.ShowDialog(owner) == DialogResult.OK;
		}

		/// <summary>Shows the first value in an editor, marking it mixed when the holes differ.</summary>
		private static void Show(ucUnitEdit edit, IEnumerable<double?> values)
		{
			// The values are listed once because they are read twice. For 2.5, 2.5 and 3.0 the
			// editor shows 2.5 and is marked mixed. A null mixed with a number also counts as
			// mixed, and an empty sequence shows null and is not mixed.
			List<double?> list = values.ToList();
			edit.NullableValue = list.FirstOrDefault();
			edit.Mixed = list.Distinct().Count() > 1;
		}

		private static CheckState Tri(IEnumerable<bool> values)
		{
			List<bool> list = values.Distinct().ToList();
			// The result is Checked or Unchecked only when all values agree. For {true, true} it
			// gives Checked, for {true, false} Indeterminate, and for no values (count 0) also
			// Indeterminate.
			return list.Count != 1 ? CheckState.Indeterminate : list[0] ? CheckState.Checked : CheckState.Unchecked;
		}

		private static void ShowPoint(ucUnitEdit x, ucUnitEdit y, ucUnitEdit z, T3DVector p)
		{
			// A null point blanks all three editors.
			x.NullableValue = p?.X;
			y.NullableValue = p?.Y;
			z.NullableValue = p?.Z;
		}

		/// <summary>Fills the controls from the holes.</summary>
		private void SetupDialog()
		{
			List<SPHole> holes = _Entities.OfType<SPHole>().ToList();
			SPHole h = holes.FirstOrDefault();
			// With no holes among the entities, the method returns before _Setup is set, and the
			// controls keep their designer values.
			if (h == null)
				return;
			// _Setup stays true until the end of the method, so the change handlers ignore every
			// value set below.
			_Setup = true;
			_UIPrefs.RememberForm(UIPrefsFormResize.ResizeNone);
			bool many = holes.Count > 1;
			if (many)
				Text = Text + " (" + holes.Count + ")";

			editID.Text = h.HoleID;
			// A hole ID is per hole, so it is editable only when a single hole is shown.
			editID.Enabled = !many;
			btnDesignCoordsNull.Visible = holes.Any(x => x.DesignCoords == null);
			Show(designCoordsEdit.editX, holes.Select(x => x.DesignCoords?.X));
			Show(designCoordsEdit.editY, holes.Select(x => x.DesignCoords?.Y));
			Show(designCoordsEdit.editZ, holes.Select(x => x.DesignCoords?.Z));

			Show(editDesignAngle, holes.Select(x => x.DesignAngle));
			Show(editDesignBearing, holes.Select(x => x.DesignBearing));
			Show(editDesignLength, holes.Select(x => x.DesignLength));
			Show(editDesignAdjustedLength, holes.Select(x => x.AdjustedDesignLength));
			Show(editDesignDiameter, holes.Select(x => x.DesignDiameter));
			Show(editDesignBench, holes.Select(x => x.DesignBenchHeight));
			Show(editDesignSubdrill, holes.Select(x => x.DesignSubDrill));
			Show(editDesignRL, holes.Select(x => x.DesignGradeRL));
			cbxMaterialType.Properties.Items.Clear();
			// There are items 0 to 15, or up to the largest material type if that is higher. For
			// example, a hole of type 20 gives 21 items, so item index equals material type.
			for (int i = 0; i <= Math.Max(15, holes.Max(x => x.MaterialType)); i++)
				cbxMaterialType.Properties.Items.Add(i.ToString());
			// When the types differ, -1 clears the selection, and UpdateEntities then leaves each
			// hole's type unchanged.
			cbxMaterialType.SelectedIndex = holes.Select(x => x.MaterialType).Distinct().Count() == 1 ? h.MaterialType : -1;

			// The first hole's drill method is shown. Differing methods are flagged only by the
			// mixed button.
			rgbDrillMethod.EditValue = (decimal)(int)h.DrillMethod;
			btnDrillMethodMixed.Visible = holes.Select(x => x.DrillMethod).Distinct().Count() > 1;
			chkFixBench.CheckState = Tri(holes.Select(x => x.DrillFromBench));
			chkMaintainPlane.CheckState = Tri(holes.Select(x => x.MaintainTrack));
			cbxDrillFloor.comboBoxEdit.Properties.Items.Clear();
			for (int i = 0; i <= SPSurfaceMgr.MAX_STRATA; i++)
				cbxDrillFloor.comboBoxEdit.Properties.Items.Add(new ListItemHelper<int>(SPSurfaceMgr.SurfaceName(SPSurfaceMgr.DrillSurfIndexToID(i)), i));
			// The surface index is clamped into 0 to MAX_STRATA so a bad value still selects an
			// item.
			cbxDrillFloor.comboBoxEdit.SelectedIndex = Math.Min(Math.Max(h.DrillSurface, 0), SPSurfaceMgr.MAX_STRATA);
			cbxDrillFloor.Mixed = holes.Select(x => x.DrillSurface).Distinct().Count() > 1;

			// Measured collar: for one hole only
			btnMeasuresMultiple.Visible = many;
			// A single measured collar cannot stand for several holes, so it is blanked when more
			// than one hole is edited.
			ShowPoint(editMeasuredX, editMeasuredY, editMeasuredZ, many ? null : h.MeasuredCoords);
			Show(editMeasuredLength, holes.Select(x => x.MeasuredLength));
			Show(editMeasuredDia, holes.Select(x => x.MeasuredDiameter));
			Show(editTemp, holes.Select(x => x.Temperature));
			Show(editWater, holes.Select(x => x.DepthToWaterEx));
			Show(editWetSides, holes.Select(x => x.WetSidesEx));
			Show(editSpecificEnergy, holes.Select(x => x.SpecificEnergy));
			chkIsWet.CheckState = Tri(holes.Select(x => x.AssumeWetEx));
			ucCheckNotDrilled.CheckState = Tri(holes.Select(x => x.NotDrilled));
			ucCheckAbandoned.CheckState = Tri(holes.Select(x => x.IsAbandoned));
			chkRedrill.CheckState = Tri(holes.Select(x => x.HoleStateIsRedrillRequired));
			// The design point and the toes below are taken from the first hole only.
			ShowPoint(measTextDesignX, measTextDesignY, measTextDesignZ, h.DesignCoords);
			ShowPoint(textDrillDesignX, textDrillDesignY, textDrillDesignZ, h.DesignCoords);
			ShowPoint(textDrillDesignToeX, textDrillDesignToeY, textDrillDesignToeZ, h.DesignToe);
			ShowPoint(editDrillToeX, editDrillToeY, editDrillToeZ, h.DrilledToe);

			// Loading: the first hole's, hidden when the holes are loaded differently
			_HasActualCharging = holes.Any(x => x.HasActualChargingData(null));
			_HasLoggedDets = holes.Any(x => x.Loading.ContainsLoggedDets());
			loadingChart.Loading = h.Loading;
			loadingChart.Hole = h;
			// The loading chart is shown only when every hole's loading matches the first hole's.
			bool sameLoading = holes.All(x => x.Loading.IsSame(h.Loading));
			loadingChart.Visible = sameLoading;
			labelControl34.Text = "The holes are loaded differently";
			labelControl34.Visible = !sameLoading;
			labTemplateName.Text = sameLoading ? h.Loading.TemplateName : "";
			chkShowActualLoading.Enabled = !many;
			labDesignState.Text = h.DesignMode == DesignModeType.Design ? Properties.StrResources.stHoleStateDesignState
				: h.DesignMode == DesignModeType.Update ? Properties.StrResources.stHoleStateUpdateState : Properties.StrResources.stHoleStateActualState;

			// Strata
			chkManual.CheckState = Tri(holes.Select(x => x.UseManualIntercepts));
			for (int i = 0; i < _InterceptEdits.Length; i++)
			{
				// The loop index is copied into a local so each lambda uses its own stratum. Show
				// and Tri read the values at once anyway.
				int strata = i;
				// A hole with fewer intercepts than editors gives null for the missing strata. For
				// example, stratum 5 of a hole with 3 intercepts is null, as is any value at or
				// above NO_INTERCEPT.
				Show(_InterceptEdits[i], holes.Select(x => strata < x.Intercepts.Length && x.Intercepts[strata] < NO_INTERCEPT ? x.Intercepts[strata] : (double?)null));
				// Imported flags missing from a hole count as false.
				_ImportedChecks[i].CheckState = Tri(holes.Select(x => strata < x.ActualIntercepts.Length && x.ActualIntercepts[strata]));
			}
			cbxIgnoreIntercepts.Properties.Items.Clear();
			cbxIgnoreIntercepts.Properties.Items.Add("-");
			for (int i = 1; i <= _InterceptEdits.Length; i++)
				cbxIgnoreIntercepts.Properties.Items.Add(((char)('A' + i - 1)).ToString());
			bool ignoreMixed = holes.Select(x => x.IgnoreInterceptsAbove).Distinct().Count() > 1;
			// The level is clamped into 0 to 24, the same range as the items. Differing levels
			// leave nothing selected.
			cbxIgnoreIntercepts.SelectedIndex = ignoreMixed ? -1 : Math.Min(Math.Max(h.IgnoreInterceptsAbove, 0), _InterceptEdits.Length);
			labIgnoreMixed.Visible = ignoreMixed;
			// The manual-check handler runs once so the strata controls match the manual state
			// just loaded.
			chkManual_CheckedChanged(chkManual, EventArgs.Empty);
			// Holes with different intercepts can't share edited ones: only the ignore setting applies to all.
			if (_InterceptEdits.Any(x => x.Mixed))
				SetStrataDisabled();

			SetGammaEnabled();
			UpdateEnableState();
			_Setup = false;
		}

		/// <summary>Writes the strata page: manual intercepts, imported flags and the ignore level.</summary>
		private void UpdateStrata(SPHole hole)
		{
			// With nothing selected (mixed and untouched), each hole keeps its own ignore level.
			if (cbxIgnoreIntercepts.SelectedIndex >= 0)
				hole.IgnoreInterceptsAbove = cbxIgnoreIntercepts.SelectedIndex;
			// An indeterminate manual check leaves both the manual flag and the intercepts as they
			// are.
			if (chkManual.CheckState == CheckState.Indeterminate)
				return;
			hole.UseManualIntercepts = chkManual.Checked;
			if (!chkManual.Checked)
				return;
			// The loop is bounded by both lengths, so editors beyond a hole's intercept array are
			// skipped.
			for (int i = 0; i < _InterceptEdits.Length && i < hole.Intercepts.Length; i++)
			{
				// Disabled or mixed editors are not written. A blank editor stores NO_INTERCEPT.
				if (_InterceptEdits[i].Enabled && !_InterceptEdits[i].Mixed)
					hole.Intercepts[i] = _InterceptEdits[i].NullableValue ?? NO_INTERCEPT;
				// Imported flags are written only when their box is enabled and definite, and only
				// where the hole's flag array reaches stratum i.
				if (_ImportedChecks[i].Enabled && _ImportedChecks[i].CheckState != CheckState.Indeterminate && i < hole.ActualIntercepts.Length)
					hole.ActualIntercepts[i] = _ImportedChecks[i].Checked;
			}
		}

		/// <summary>
		/// Writes the dialog's values to every selected hole as one undo step; with makeSnapshot the
		/// holes' histories record the edit.
		/// </summary>
		private void UpdateEntities(bool makeSnapshot)
		{
			// A read-only dialog never writes, and no write happens while the controls are still
			// being filled.
			if (_ReadOnly || _Setup)
				return;
			// Without a blast there is no undo manager, so the values are written with no undo
			// step.
			var undo = _SPBlast?.UndoManager;
			undo?.BeginTransaction(Text);
			foreach (SPHole hole in _Entities.OfType<SPHole>())
			{
				// Each hole is marked for undo before any of its values change.
				undo?.MarkForEditUndo(hole);
				if (makeSnapshot)
					hole.MarkForSnapshot();
				if (cbxMaterialType.Visible && cbxMaterialType.SelectedIndex >= 0)
					hole.MaterialType = cbxMaterialType.SelectedIndex;
				// The strata page is written before UpdateHole runs on the same hole.
				UpdateStrata(hole);
				UpdateHole(hole);
				// The snapshot is taken after all writes, so the history records the edited
				// values.
				if (makeSnapshot)
					hole.MakeSnapshot(HoleUpdateSource.Edited);
			}
			// The commit comes after the loop, so the edits to every hole undo as one step named
			// after the dialog title.
			undo?.CommitTransaction();
			if (_SPBlast != null)
				_SPBlast.IsDirty = true;
		}
	}
}

// Galmevo.SPCommon: the controls and layout of the edit-hole dialog (design, measured, loading, strata and other pages; OK, Cancel, Apply).
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab;
using Galmevo.CommonDesign.Controls;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Forms
{
	partial class frmEditHoleDlg
	{
		private System.ComponentModel.IContainer components = null;
		private XtraTabControl xtraTabControl1 = new XtraTabControl();
		private XtraTabPage xtraTabDesign = new XtraTabPage(), xtraTabMeasured = new XtraTabPage(), xtraTabLoading = new XtraTabPage(), xtraTabStrata = new XtraTabPage();
		private XtraTabPage xtraTabOther = new XtraTabPage();
		private GroupControl groupControl1 = new GroupControl(), groupControl2 = new GroupControl(), groupControl3 = new GroupControl();
		private PanelControl panelControl2 = new PanelControl(), panelControl3 = new PanelControl(), panelControl4 = new PanelControl(), panelControl5 = new PanelControl();
		private SimpleButton btnOK = new SimpleButton(), btnCancel = new SimpleButton(), btnApply = new SimpleButton(), btnApplyRules = new SimpleButton();
		private SimpleButton btnClearGamma = new SimpleButton(), btnDesignCoordsNull = new SimpleButton(), btnDesignHistory = new SimpleButton(), btnDrillMethodMixed = new SimpleButton();
		private SimpleButton btnEBSOffsets = new SimpleButton(), btnEditLoading = new SimpleButton(), btnEmpty = new SimpleButton(), btnGamma = new SimpleButton();
		private SimpleButton btnInterceptHistories = new SimpleButton(), btnLoadingFactor = new SimpleButton(), btnMeasuresMultiple = new SimpleButton();
		private LabelControl labDesignState = new LabelControl(), labTemplateName = new LabelControl(), labTempUnit = new LabelControl(), labWaterUnit = new LabelControl();
		private LabelControl labWetSideUnit = new LabelControl(), labDesignBenchUnit = new LabelControl(), labDesignSubdrillUnit = new LabelControl(), labDesignGradeRLUnit = new LabelControl();
		private LabelControl labIgnoreMixed = new LabelControl(), labelControl3 = new LabelControl(), labelControl4 = new LabelControl(), labelControl5 = new LabelControl();
		private LabelControl labelControl8 = new LabelControl(), labelControl22 = new LabelControl(), labelControl23 = new LabelControl(), labelControl27 = new LabelControl();
		private LabelControl labelControl28 = new LabelControl(), labelControl29 = new LabelControl(), labelControl34 = new LabelControl(), labelControl51 = new LabelControl();
		private LabelControl labDesignAngleUnit = new LabelControl(), labDesignBearingUnit = new LabelControl(), labDesignLengthUnit = new LabelControl(), labDesignAdjLengthUnit = new LabelControl();
		private LabelControl labDesignDiaUnit = new LabelControl(), labMeasuredLengthUnit = new LabelControl(), labMeasuredDiaUnit = new LabelControl();
		private TextEdit editID = new TextEdit();
		private ComboBoxEdit cbxMaterialType = new ComboBoxEdit(), cbxIgnoreIntercepts = new ComboBoxEdit();
		private CheckEdit chkFixBench = new CheckEdit(), chkMaintainPlane = new CheckEdit(), chkIsWet = new CheckEdit(), chkShowActualLoading = new CheckEdit();
		private CheckEdit chkManual = new CheckEdit(), chkRedrill = new CheckEdit(), chkImported1 = new CheckEdit();
		private CheckEdit chkImported2 = new CheckEdit(), chkImported3 = new CheckEdit(), chkImported4 = new CheckEdit(), chkImported5 = new CheckEdit();
		private CheckEdit chkImported6 = new CheckEdit(), chkImported7 = new CheckEdit(), chkImported8 = new CheckEdit(), chkImported9 = new CheckEdit();
		private CheckEdit chkImported10 = new CheckEdit(), chkImported11 = new CheckEdit(), chkImported12 = new CheckEdit(), chkImported13 = new CheckEdit();
		private CheckEdit chkImported14 = new CheckEdit(), chkImported15 = new CheckEdit(), chkImported16 = new CheckEdit(), chkImported17 = new CheckEdit();
		private CheckEdit chkImported18 = new CheckEdit(), chkImported19 = new CheckEdit(), chkImported20 = new CheckEdit(), chkImported21 = new CheckEdit();
		private CheckEdit chkImported22 = new CheckEdit(), chkImported23 = new CheckEdit(), chkImported24 = new CheckEdit();
		private RadioGroup rgbDrillMethod = new RadioGroup();
		private ucCoordsEdit designCoordsEdit = new ucCoordsEdit();
		private ucMixedCheckEdit ucCheckNotDrilled = new ucMixedCheckEdit(), ucCheckAbandoned = new ucMixedCheckEdit();
		private ucMixedComboEdit cbxDrillFloor = new ucMixedComboEdit();
		private ucUnitEdit editDesignAngle = new ucUnitEdit(), editDesignBearing = new ucUnitEdit(), editDesignLength = new ucUnitEdit(), editDesignAdjustedLength = new ucUnitEdit();
		private ucUnitEdit editDesignDiameter = new ucUnitEdit(), editDesignBench = new ucUnitEdit(), editDesignSubdrill = new ucUnitEdit(), editDesignRL = new ucUnitEdit();
		private ucUnitEdit editMeasuredX = new ucUnitEdit(), editMeasuredY = new ucUnitEdit(), editMeasuredZ = new ucUnitEdit(), editMeasuredLength = new ucUnitEdit();
		private ucUnitEdit editMeasuredDia = new ucUnitEdit(), editTemp = new ucUnitEdit(), editWater = new ucUnitEdit(), editWetSides = new ucUnitEdit();
		private ucUnitEdit editSpecificEnergy = new ucUnitEdit(), editDrillToeX = new ucUnitEdit(), editDrillToeY = new ucUnitEdit(), editDrillToeZ = new ucUnitEdit();
		private ucUnitEdit measTextDesignX = new ucUnitEdit(), measTextDesignY = new ucUnitEdit(), measTextDesignZ = new ucUnitEdit(), textDrillDesignX = new ucUnitEdit();
		private ucUnitEdit textDrillDesignY = new ucUnitEdit(), textDrillDesignZ = new ucUnitEdit(), textDrillDesignToeX = new ucUnitEdit(), textDrillDesignToeY = new ucUnitEdit();
		private ucUnitEdit textDrillDesignToeZ = new ucUnitEdit(), editInterceptA = new ucUnitEdit(), editInterceptB = new ucUnitEdit(), editInterceptC = new ucUnitEdit();
		private ucUnitEdit editInterceptD = new ucUnitEdit(), editInterceptE = new ucUnitEdit(), editInterceptF = new ucUnitEdit(), editInterceptG = new ucUnitEdit();
		private ucUnitEdit editInterceptH = new ucUnitEdit(), editInterceptI = new ucUnitEdit(), editInterceptJ = new ucUnitEdit(), editInterceptK = new ucUnitEdit();
		private ucUnitEdit editInterceptL = new ucUnitEdit(), editInterceptM = new ucUnitEdit(), editInterceptN = new ucUnitEdit(), editInterceptO = new ucUnitEdit();
		private ucUnitEdit editInterceptP = new ucUnitEdit(), editInterceptQ = new ucUnitEdit(), editInterceptR = new ucUnitEdit(), editInterceptS = new ucUnitEdit();
		private ucUnitEdit editInterceptT = new ucUnitEdit(), editInterceptU = new ucUnitEdit(), editInterceptV = new ucUnitEdit(), editInterceptW = new ucUnitEdit();
		private ucUnitEdit editInterceptX = new ucUnitEdit();
		private LoadingChart loadingChart = new LoadingChart();

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();
				_ItalicFont?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>Places a control in its parent, with an optional text.</summary>
		private static T Add<T>(Control parent, T c, int x, int y, int w, int h, string text = null) where T : Control
		{
			c.Bounds = new Rectangle(x, y, w, h);
			if (text != null)
				c.Text = text;
			parent.Controls.Add(c);
			return c;
		}

		/// <summary>A caption label, a value editor of a unit kind and format, and its unit label (optional).</summary>
		private static void AddRow(Control parent, string caption, LabelControl captionLabel, ucUnitEdit edit, UnitType unit, string formatKey, LabelControl unitLabel, int x, int y)
		{
			Add(parent, captionLabel ?? new LabelControl(), x, y + 3, 100, 14, caption);
			edit.Unit = unit;
			edit.FormatKey = formatKey;
			Add(parent, edit, x + 104, y, 90, 20);
			if (unitLabel != null)
				Add(parent, unitLabel, x + 198, y + 3, 40, 14, UnitsMgr.UnitStr(unit));
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			SuspendLayout();

			// Hole: ID, state and design collar
			Add(this, groupControl1, 8, 6, 704, 80, "Hole");
			Add(groupControl1, new LabelControl(), 10, 24, 70, 14, "Hole ID");
			Add(groupControl1, editID, 90, 21, 120, 20);
			Add(groupControl1, labDesignState, 230, 24, 200, 14, "");
			Add(groupControl1, new LabelControl(), 10, 52, 70, 14, "Design collar");
			Add(groupControl1, designCoordsEdit, 90, 49, 318, 22);
			Add(groupControl1, btnDesignCoordsNull, 414, 48, 80, 24, "No collar");
			btnDesignCoordsNull.Visible = false;
			btnDesignCoordsNull.Enabled = false;
			Add(groupControl1, btnDesignHistory, 500, 48, 94, 24, "History...");
			Add(groupControl1, btnEBSOffsets, 600, 48, 94, 24, "Offsets...");

			Add(this, xtraTabControl1, 8, 92, 704, 384);
			xtraTabControl1.TabPages.AddRange(new[] { xtraTabDesign, xtraTabMeasured, xtraTabLoading, xtraTabStrata, xtraTabOther });
			xtraTabDesign.Text = "Design";
			xtraTabMeasured.Text = "Measured";
			xtraTabLoading.Text = "Loading";
			xtraTabStrata.Text = "Strata";
			xtraTabOther.Text = "Other";

			// Design page: geometry on the left, drilling method on the right
			Add(xtraTabDesign, groupControl2, 6, 6, 340, 186, "Design");
			AddRow(groupControl2, "Angle", null, editDesignAngle, UnitType.Angle, "HOLE_ANGLE", labDesignAngleUnit, 10, 24);
			AddRow(groupControl2, "Bearing", null, editDesignBearing, UnitType.Angle, "BEARING", labDesignBearingUnit, 10, 50);
			AddRow(groupControl2, "Length", null, editDesignLength, UnitType.Distance, "HOLE_LENGTH", labDesignLengthUnit, 10, 76);
			AddRow(groupControl2, "Adjusted length", null, editDesignAdjustedLength, UnitType.Distance, "HOLE_LENGTH", labDesignAdjLengthUnit, 10, 102);
			editDesignAdjustedLength.ReadOnly = true;
			AddRow(groupControl2, "Diameter", null, editDesignDiameter, UnitType.Diameter, "DIAMETER", labDesignDiaUnit, 10, 128);
			Add(groupControl2, labelControl3, 10, 157, 100, 14, "Material type");
			Add(groupControl2, cbxMaterialType, 114, 154, 150, 20);
			cbxMaterialType.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;

			Add(xtraTabDesign, panelControl2, 352, 6, 340, 250);
			Add(panelControl2, labelControl23, 8, 8, 100, 14, "Drill to");
			Add(panelControl2, rgbDrillMethod, 8, 26, 320, 48);
			rgbDrillMethod.Properties.Columns = 2;
			rgbDrillMethod.Properties.Items.AddRange(new[] { new RadioGroupItem(0m, "Production"), new RadioGroupItem(1m, "To surface"), new RadioGroupItem(2m, "Track drill"), new RadioGroupItem(3m, "Step drilled") });
			Add(panelControl2, btnDrillMethodMixed, 8, 26, 320, 48, "Mixed drilling methods");
			btnDrillMethodMixed.Visible = false;
			btnDrillMethodMixed.Click += (s, e) => { btnDrillMethodMixed.Visible = false; UpdateEnableState(); };
			AddRow(panelControl2, "Bench height", labelControl27, editDesignBench, UnitType.Distance, "HOLE_LENGTH", labDesignBenchUnit, 8, 82);
			AddRow(panelControl2, "Subdrill", labelControl28, editDesignSubdrill, UnitType.Distance, "HOLE_LENGTH", labDesignSubdrillUnit, 8, 108);
			AddRow(panelControl2, "Grade RL", labelControl29, editDesignRL, UnitType.Distance, "COORD", labDesignGradeRLUnit, 8, 134);
			Add(panelControl2, new LabelControl(), 8, 163, 100, 14, "Drill floor");
			Add(panelControl2, cbxDrillFloor, 112, 160, 150, 21);
			Add(panelControl2, chkFixBench, 8, 190, 200, 19, "Fix collar to bench");
			Add(panelControl2, chkMaintainPlane, 8, 214, 200, 19, "Maintain track");

			// Measured page: collar and dimensions, water and state, toe positions
			Add(xtraTabMeasured, panelControl3, 6, 6, 340, 186);
			Add(panelControl3, new LabelControl(), 8, 10, 100, 14, "Design collar");
			Add(panelControl3, measTextDesignX, 112, 8, 70, 20);
			Add(panelControl3, measTextDesignY, 186, 8, 70, 20);
			Add(panelControl3, measTextDesignZ, 260, 8, 70, 20);
			AddRow(panelControl3, "Measured X", null, editMeasuredX, UnitType.Distance, "COORD", null, 8, 34);
			AddRow(panelControl3, "Measured Y", null, editMeasuredY, UnitType.Distance, "COORD", null, 8, 58);
			AddRow(panelControl3, "Measured Z", null, editMeasuredZ, UnitType.Distance, "COORD", null, 8, 82);
			Add(panelControl3, btnMeasuresMultiple, 210, 56, 120, 24, "Several holes");
			btnMeasuresMultiple.Visible = false;
			AddRow(panelControl3, "Length", null, editMeasuredLength, UnitType.Distance, "HOLE_LENGTH", labMeasuredLengthUnit, 8, 106);
			AddRow(panelControl3, "Diameter", null, editMeasuredDia, UnitType.Diameter, "DIAMETER", labMeasuredDiaUnit, 8, 130);
			AddRow(panelControl3, "Temperature", labelControl8, editTemp, UnitType.Temperature, "TEMPERATURE", labTempUnit, 8, 154);

			Add(xtraTabMeasured, panelControl4, 352, 6, 340, 186);
			AddRow(panelControl4, "Depth to water", labelControl4, editWater, UnitType.Distance, "HOLE_MEASURE", labWaterUnit, 8, 8);
			AddRow(panelControl4, "Wet sides", labelControl5, editWetSides, UnitType.Distance, "HOLE_MEASURE", labWetSideUnit, 8, 34);
			Add(panelControl4, chkIsWet, 8, 62, 200, 19, "Assume wet");
			chkIsWet.ThreeState = true;
			Add(panelControl4, ucCheckNotDrilled, 8, 86, 200, 19, "Not drilled");
			Add(panelControl4, ucCheckAbandoned, 8, 110, 200, 19, "Abandoned");
			Add(panelControl4, chkRedrill, 8, 134, 200, 19, "Redrill required");
			chkRedrill.AutoCheck = false;

			Add(xtraTabMeasured, groupControl3, 6, 198, 686, 100, "Toe");
			Add(groupControl3, new LabelControl(), 10, 24, 100, 14, "Design collar");
			Add(groupControl3, textDrillDesignX, 114, 21, 90, 20);
			Add(groupControl3, textDrillDesignY, 208, 21, 90, 20);
			Add(groupControl3, textDrillDesignZ, 302, 21, 90, 20);
			Add(groupControl3, new LabelControl(), 10, 48, 100, 14, "Design toe");
			Add(groupControl3, textDrillDesignToeX, 114, 45, 90, 20);
			Add(groupControl3, textDrillDesignToeY, 208, 45, 90, 20);
			Add(groupControl3, textDrillDesignToeZ, 302, 45, 90, 20);
			Add(groupControl3, new LabelControl(), 10, 72, 100, 14, "Drilled toe");
			Add(groupControl3, editDrillToeX, 114, 69, 90, 20);
			Add(groupControl3, editDrillToeY, 208, 69, 90, 20);
			Add(groupControl3, editDrillToeZ, 302, 69, 90, 20);
			foreach (ucUnitEdit e in new[] { measTextDesignX, measTextDesignY, measTextDesignZ, textDrillDesignX, textDrillDesignY, textDrillDesignZ,
				textDrillDesignToeX, textDrillDesignToeY, textDrillDesignToeZ, editDrillToeX, editDrillToeY, editDrillToeZ })
			{
				e.Unit = UnitType.Distance;
				e.FormatKey = "COORD";
				e.ReadOnly = true;
			}

			// Loading page: chart on the left, commands on the right
			Add(xtraTabLoading, loadingChart, 6, 6, 260, 344);
			Add(xtraTabLoading, labelControl34, 40, 160, 200, 14, "No loading");
			labelControl34.Visible = false;
			Add(xtraTabLoading, new LabelControl(), 280, 10, 80, 14, "Template");
			Add(xtraTabLoading, labTemplateName, 364, 10, 320, 14, "");
			Add(xtraTabLoading, btnEditLoading, 280, 36, 150, 26, "Edit loading...");
			Add(xtraTabLoading, btnApplyRules, 280, 68, 150, 26, "Apply rules");
			Add(xtraTabLoading, btnLoadingFactor, 280, 100, 150, 26, "Loading factor...");
			Add(xtraTabLoading, btnEmpty, 280, 132, 150, 26, "Empty hole");
			Add(xtraTabLoading, chkShowActualLoading, 280, 168, 200, 19, "Show actual loading");

			// Strata page: ignore flag, manual intercepts A to X with their imported flags
			Add(xtraTabStrata, labelControl51, 8, 11, 140, 14, "Ignore intercepts above");
			Add(xtraTabStrata, cbxIgnoreIntercepts, 152, 8, 120, 20);
			cbxIgnoreIntercepts.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			Add(xtraTabStrata, labIgnoreMixed, 280, 11, 160, 14, "(differs between holes)");
			labIgnoreMixed.Visible = false;
			Add(xtraTabStrata, chkManual, 8, 32, 200, 19, "Edit intercepts by hand");
			Add(xtraTabStrata, new LabelControl { Text = "A" }, 8, 63, 14, 14);
			Add(xtraTabStrata, editInterceptA, 24, 60, 90, 20);
			Add(xtraTabStrata, chkImported1, 120, 61, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "B" }, 8, 89, 14, 14);
			Add(xtraTabStrata, editInterceptB, 24, 86, 90, 20);
			Add(xtraTabStrata, chkImported2, 120, 87, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "C" }, 8, 115, 14, 14);
			Add(xtraTabStrata, editInterceptC, 24, 112, 90, 20);
			Add(xtraTabStrata, chkImported3, 120, 113, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "D" }, 8, 141, 14, 14);
			Add(xtraTabStrata, editInterceptD, 24, 138, 90, 20);
			Add(xtraTabStrata, chkImported4, 120, 139, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "E" }, 8, 167, 14, 14);
			Add(xtraTabStrata, editInterceptE, 24, 164, 90, 20);
			Add(xtraTabStrata, chkImported5, 120, 165, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "F" }, 8, 193, 14, 14);
			Add(xtraTabStrata, editInterceptF, 24, 190, 90, 20);
			Add(xtraTabStrata, chkImported6, 120, 191, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "G" }, 8, 219, 14, 14);
			Add(xtraTabStrata, editInterceptG, 24, 216, 90, 20);
			Add(xtraTabStrata, chkImported7, 120, 217, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "H" }, 8, 245, 14, 14);
			Add(xtraTabStrata, editInterceptH, 24, 242, 90, 20);
			Add(xtraTabStrata, chkImported8, 120, 243, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "I" }, 234, 63, 14, 14);
			Add(xtraTabStrata, editInterceptI, 250, 60, 90, 20);
			Add(xtraTabStrata, chkImported9, 346, 61, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "J" }, 234, 89, 14, 14);
			Add(xtraTabStrata, editInterceptJ, 250, 86, 90, 20);
			Add(xtraTabStrata, chkImported10, 346, 87, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "K" }, 234, 115, 14, 14);
			Add(xtraTabStrata, editInterceptK, 250, 112, 90, 20);
			Add(xtraTabStrata, chkImported11, 346, 113, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "L" }, 234, 141, 14, 14);
			Add(xtraTabStrata, editInterceptL, 250, 138, 90, 20);
			Add(xtraTabStrata, chkImported12, 346, 139, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "M" }, 234, 167, 14, 14);
			Add(xtraTabStrata, editInterceptM, 250, 164, 90, 20);
			Add(xtraTabStrata, chkImported13, 346, 165, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "N" }, 234, 193, 14, 14);
			Add(xtraTabStrata, editInterceptN, 250, 190, 90, 20);
			Add(xtraTabStrata, chkImported14, 346, 191, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "O" }, 234, 219, 14, 14);
			Add(xtraTabStrata, editInterceptO, 250, 216, 90, 20);
			Add(xtraTabStrata, chkImported15, 346, 217, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "P" }, 234, 245, 14, 14);
			Add(xtraTabStrata, editInterceptP, 250, 242, 90, 20);
			Add(xtraTabStrata, chkImported16, 346, 243, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "Q" }, 460, 63, 14, 14);
			Add(xtraTabStrata, editInterceptQ, 476, 60, 90, 20);
			Add(xtraTabStrata, chkImported17, 572, 61, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "R" }, 460, 89, 14, 14);
			Add(xtraTabStrata, editInterceptR, 476, 86, 90, 20);
			Add(xtraTabStrata, chkImported18, 572, 87, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "S" }, 460, 115, 14, 14);
			Add(xtraTabStrata, editInterceptS, 476, 112, 90, 20);
			Add(xtraTabStrata, chkImported19, 572, 113, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "T" }, 460, 141, 14, 14);
			Add(xtraTabStrata, editInterceptT, 476, 138, 90, 20);
			Add(xtraTabStrata, chkImported20, 572, 139, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "U" }, 460, 167, 14, 14);
			Add(xtraTabStrata, editInterceptU, 476, 164, 90, 20);
			Add(xtraTabStrata, chkImported21, 572, 165, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "V" }, 460, 193, 14, 14);
			Add(xtraTabStrata, editInterceptV, 476, 190, 90, 20);
			Add(xtraTabStrata, chkImported22, 572, 191, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "W" }, 460, 219, 14, 14);
			Add(xtraTabStrata, editInterceptW, 476, 216, 90, 20);
			Add(xtraTabStrata, chkImported23, 572, 217, 100, 19, "Imported");
			Add(xtraTabStrata, new LabelControl { Text = "X" }, 460, 245, 14, 14);
			Add(xtraTabStrata, editInterceptX, 476, 242, 90, 20);
			Add(xtraTabStrata, chkImported24, 572, 243, 100, 19, "Imported");
			foreach (Control c in xtraTabStrata.Controls)
				if (c is ucUnitEdit ie)
				{
					ie.Unit = UnitType.Distance;
					ie.FormatKey = "HOLE_MEASURE";
					ie.Enabled = false;
				}
				else if (c is CheckEdit ce && ce.Text == "Imported")
					ce.Enabled = false;

			// Other page: gamma log, specific energy, intercept histories
			Add(xtraTabOther, panelControl5, 6, 6, 686, 120);
			Add(panelControl5, labelControl22, 8, 12, 100, 14, "Gamma log");
			Add(panelControl5, btnGamma, 112, 8, 120, 24, "Import gamma...");
			Add(panelControl5, btnClearGamma, 238, 8, 120, 24, "Clear gamma");
			AddRow(panelControl5, "Specific energy", null, editSpecificEnergy, UnitType.NONE, "ENERGY_FACTOR", null, 8, 42);
			Add(panelControl5, btnInterceptHistories, 8, 72, 150, 26, "Intercept histories...");

			// Dialog buttons
			Add(this, btnOK, 460, 484, 80, 26, "OK");
			btnOK.DialogResult = DialogResult.OK;
			Add(this, btnCancel, 546, 484, 80, 26, "Cancel");
			btnCancel.DialogResult = DialogResult.Cancel;
			Add(this, btnApply, 632, 484, 80, 26, "Apply");
			AcceptButton = btnOK;
			CancelButton = btnCancel;

			chkIsWet.CheckedChanged += chkIsWet_CheckedChanged;
			chkManual.CheckedChanged += chkManual_CheckedChanged;
			chkShowActualLoading.CheckedChanged += chkShowActualLoading_CheckedChanged;
			btnApply.Click += btnApply_Click;
			btnEditLoading.Click += btnEditLoading_Click;
			btnEmpty.Click += btnEmpty_Click;
			btnApplyRules.Click += btnApplyRules_Click;
			btnLoadingFactor.Click += btnLoadingFactor_Click;
			Shown += frmEditHoleDlg_Shown;
			FormClosing += frmEditHoleDlg_FormClosing;

			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(720, 518);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Name = "frmEditHoleDlg";
			Text = "Edit hole";
			ResumeLayout(false);
		}
	}
}

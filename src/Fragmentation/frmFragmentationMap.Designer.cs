// Galmevo.SPCommon: the layout of the fragmentation map window: set-up, material types, results map and graph, calculating and error pages, their tool bars and the mapping settings drop-down.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;

namespace Galmevo.SPCommon.Fragmentation
{
	partial class frmFragmentationMap
	{
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				components?.Dispose();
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

		/// <summary>A docked control in its parent.</summary>
		private static T DockIn<T>(Control parent, T c, DockStyle dock, int size = 0) where T : Control
		{
			c.Dock = dock;
			if (dock == DockStyle.Top || dock == DockStyle.Bottom) c.Height = size;
			else if (dock == DockStyle.Left || dock == DockStyle.Right) c.Width = size;
			parent.Controls.Add(c);
			return c;
		}

		private static BarButtonItem Button(BarButtonItem item, string caption, BarButtonStyle style = BarButtonStyle.Default, int groupIndex = 0)
		{
			item.Caption = caption;
			item.ButtonStyle = style;
			item.GroupIndex = groupIndex;
			return item;
		}

		/// <summary>A scatter-line chart of percentage passing against mesh size.</summary>
		private static void SetupChart(ChartControl chart, string title)
		{
			var series = new Series { Name = title, View = new ScatterLineSeriesView { MarkerVisibility = DefaultBoolean.False } };
			series.LabelsVisibility = DefaultBoolean.False;
			chart.SeriesSerializable = new[] { series };
			var diagram = (XYDiagram)chart.Diagram;
			diagram.AxisY.Title.Text = "%";
			chart.Legend.Visibility = DefaultBoolean.True;
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			xtraTabControl1 = new XtraTabControl();
			TSSetup = new XtraTabPage(); TSMaterialTypes = new XtraTabPage(); TSResultsMap = new XtraTabPage(); TSResultsGraph = new XtraTabPage(); TSCalculating = new XtraTabPage(); TSError = new XtraTabPage();
			btnClose = new SimpleButton(); btnCloseCalculating = new SimpleButton(); btnCloseErrors = new SimpleButton();
			imageCollection1 = new ImageCollection(components);
			barManager1 = new BarManager(components);
			barAndDockingController1 = new BarAndDockingController(components);
			barDockControlTop = new BarDockControl(); barDockControlBottom = new BarDockControl(); barDockControlLeft = new BarDockControl(); barDockControlRight = new BarDockControl();
			standaloneBarDockControl1 = new StandaloneBarDockControl(); standaloneBarDockControl2 = new StandaloneBarDockControl(); standaloneBarDockControl3 = new StandaloneBarDockControl();
			barResultsMap = new Bar(); barResultsGraph = new Bar(); bar1 = new Bar();
			mnuEVSelectTool = new BarButtonItem(); mnuPanTool = new BarButtonItem(); mnuZoomInTool = new BarButtonItem(); mnuZoomOutTool = new BarButtonItem(); mnuZoomAllTool = new BarButtonItem();
			mnuZoomTool = new BarButtonItem(); mnuUndoZoomTool = new BarButtonItem(); mnuMainRotateNorth = new BarButtonItem(); mnuMainNullTool = new BarButtonItem();
			mnuViewResetOrientation = new BarButtonItem(); mnuViewPlanView = new BarButtonItem(); mnuViewSetBlastOrientation = new BarButtonItem();
			mnuCopyMap = new BarButtonItem(); mnuPrintMap = new BarButtonItem(); mnuClearResultsMap = new BarButtonItem(); mnuMappingSettings = new BarButtonItem();
			mnuTextBigger = new BarButtonItem(); mnuTextSmaller = new BarButtonItem(); mnuExportResults = new BarButtonItem(); barButtonItem1 = new BarButtonItem();
			mnuCopyGraph = new BarButtonItem(); mnuPrintGraph = new BarButtonItem(); mnuClearResultsGraph = new BarButtonItem(); mnuExportGraphResults = new BarButtonItem();
			barExportOverallCurve = new BarButtonItem(); barExportCurveByHole = new BarButtonItem();
			mnuToolsSaveFragmentationCurve = new BarButtonItem(); mnuToolsLoadFragmentationCurve = new BarButtonItem(); mnuToolsRemoveFragmentationCurve = new BarButtonItem();
			barSubItem1 = new BarSubItem();
			chkGraphingModeLinear = new BarCheckItem(); chkGraphingModeLogLinear = new BarCheckItem(); chkGraphingModeLogLog = new BarCheckItem();
			mnuHorizontalCrosshair = new BarCheckItem(); mnuVerticalCrosshair = new BarCheckItem();
			mnuShowCollarsOnly = new BarEditItem(); mnuFinestColor = new BarEditItem(); mnuCoarsestColor = new BarEditItem();
			repShowCollarsOnly = new RepositoryItemCheckEdit(); repFinestColor = new RepositoryItemColorPickEdit(); repCoarsestColor = new RepositoryItemColorPickEdit();
			repositoryItemLookUpEdit1 = new RepositoryItemLookUpEdit();
			popupMenuTools = new PopupMenu(components); popupMenuExport = new PopupMenu(components);
			popupMappingSettings = new PopupControlContainer();
			printingSystem1 = new DevExpress.XtraPrinting.PrintingSystem(components);
			ttcCalculatedAt = new ToolTipController(components); ttcMoreInformation = new ToolTipController(components); ttcTabControl = new ToolTipController(components);
			panelControl1 = new PanelControl(); panelControl2 = new PanelControl(); panelControl3 = new PanelControl(); panelControl4 = new PanelControl(); panelControl5 = new PanelControl();
			panelControl6 = new PanelControl(); panelControl7 = new PanelControl(); panelControl8 = new PanelControl(); panelControl9 = new PanelControl();
			panelCalculating = new PanelControl(); pnlErrors = new PanelControl();
			memoCalculating = new MemoEdit(); memoErrors = new MemoEdit();
			glControl = new Galmevo.EVLibrary.EVOpenGLControl();
			lblMouseCoordinates = new LabelControl(); lblCalculatedAt = new LabelControl();
			chartResultsGraph = new ChartControl(); chartSwebrecResults = new ChartControl();
			groupControl1 = new GroupControl(); groupControl2 = new GroupControl(); groupControl3 = new GroupControl(); groupControl4 = new GroupControl(); groupControl6 = new GroupControl(); groupGeology = new GroupControl();
			lblSizePassing = new LabelControl(); lblPercentagePassing = new LabelControl(); spinSizePassing = new SpinEdit(); spinPercentagePassing = new SpinEdit();
			radSizePassingMode = new CheckEdit(); radPercentagePassingMode = new CheckEdit(); radZoneOfInfluenceDisplayMode = new CheckEdit(); radCircleDisplayMode = new CheckEdit();
			btnMappingSettingsApply = new SimpleButton(); btnMappingSettingsCancel = new SimpleButton(); btnResetColorsToDefaults = new SimpleButton();
			colorEditFinest = new ColorEdit(); colorEditCoarsest = new ColorEdit(); labelControl1 = new LabelControl(); labelControl2 = new LabelControl();
			spinFineSize = new SpinEdit(); spinCoarseSize = new SpinEdit(); labelUnitStr1 = new LabelControl(); labelUnitStr3 = new LabelControl();
			btnCalculate = new SimpleButton(); btnRockManager = new SimpleButton(); btnUpdateBaseCaseFromLibrary = new SimpleButton(); btnSaveBaseCase = new SimpleButton(); btnLoadBaseCase = new SimpleButton();
			btnEditLoading = new SimpleButton(); btnCalculateFromRock = new SimpleButton(); btnConfigureDataPairs = new SimpleButton(); btnSaveFragmentationResult = new SimpleButton();
			gridMaterialTypeMap = new GridControl(); gridView1 = new GridView(); gridColumnMaterialType = new GridColumn(); gridColumnRock = new GridColumn();
			comboRock = new ComboBoxEdit(); labelControl3 = new LabelControl(); labelControl4 = new LabelControl(); editDescription = new TextEdit();
			labelControl7 = new LabelControl(); labelControl8 = new LabelControl(); labelControl9 = new LabelControl(); labelControl10 = new LabelControl(); labelControl13 = new LabelControl();
			labelControl15 = new LabelControl(); labelControl20 = new LabelControl(); lblBurden = new LabelControl(); lblBurdenUnit = new LabelControl(); lblSpacingUnit = new LabelControl();
			labelUnitSubdrill = new LabelControl(); labelUnitStr2 = new LabelControl(); labelUnitStrDiam = new LabelControl(); labelUnitStr16 = new LabelControl();
			spinBurden = new SpinEdit(); spinSpacing = new SpinEdit(); spinRatio = new SpinEdit(); spinSubdrill = new SpinEdit(); spinHoleAngle = new SpinEdit();
			spinDiameter = new SpinEdit(); spinFaceHeight = new SpinEdit(); editSDDrillAccuracy = new SpinEdit(); checkRatio = new CheckEdit(); chkStaggered = new CheckEdit();
			loadingChart1 = new Galmevo.CommonDesign.Controls.LoadingChart();
			radSpecifyParameters = new CheckEdit(); radCalculateFromRock = new CheckEdit(); radCalibrateFromData = new CheckEdit(); checkOnlyCpexExplosives = new CheckEdit();
			grpSpecifyParameters = new GroupBox();
			lblMaxSize = new LabelControl(); labelX50 = new LabelControl(); lblUndulationParameter = new LabelControl(); lblUnitX50 = new LabelControl(); lblUnitMaxSize = new LabelControl();
			spinX50 = new SpinEdit(); spinMaxSize = new SpinEdit(); spinUndulationParameter = new SpinEdit();
			clickableTrackBarControl1 = new Adapa.WinForms.WinControls.ClickableTrackBarControl();

			((System.ComponentModel.ISupportInitialize)barManager1).BeginInit();
			SuspendLayout();

			// Bars: the map's and the graph's tool bars and the set-up curve bar sit in their own stand-alone dock controls
			barManager1.Controller = barAndDockingController1;
			barManager1.Form = this;
			barManager1.Images = imageCollection1;
			barManager1.DockControls.Add(barDockControlTop);
			barManager1.DockControls.Add(barDockControlBottom);
			barManager1.DockControls.Add(barDockControlLeft);
			barManager1.DockControls.Add(barDockControlRight);
			barManager1.DockControls.Add(standaloneBarDockControl1);
			barManager1.DockControls.Add(standaloneBarDockControl2);
			barManager1.DockControls.Add(standaloneBarDockControl3);
			barManager1.RepositoryItems.AddRange(new RepositoryItem[] { repShowCollarsOnly, repFinestColor, repCoarsestColor, repositoryItemLookUpEdit1 });
			barManager1.Items.AddRange(new BarItem[] {
				Button(mnuEVSelectTool, "Select", BarButtonStyle.Check, 1), Button(mnuPanTool, "Pan", BarButtonStyle.Check, 1), Button(mnuZoomTool, "Zoom window", BarButtonStyle.Check, 1),
				Button(mnuZoomInTool, "Zoom in"), Button(mnuZoomOutTool, "Zoom out"), Button(mnuZoomAllTool, "Zoom all"), Button(mnuUndoZoomTool, "Undo zoom"),
				Button(mnuMainRotateNorth, "North up"), Button(mnuMainNullTool, "No tool"), Button(mnuViewResetOrientation, "Reset orientation"), Button(mnuViewPlanView, "Plan view"),
				Button(mnuViewSetBlastOrientation, "Set blast orientation"), Button(mnuCopyMap, "Copy"), Button(mnuPrintMap, "Print"), Button(mnuClearResultsMap, "Clear results"),
				Button(mnuMappingSettings, "Mapping settings", BarButtonStyle.DropDown), Button(mnuTextBigger, "Bigger text"), Button(mnuTextSmaller, "Smaller text"),
				Button(mnuExportResults, "Export results"), Button(barButtonItem1, "Export"), Button(mnuCopyGraph, "Copy"), Button(mnuPrintGraph, "Print"),
				Button(mnuClearResultsGraph, "Clear results"), Button(mnuExportGraphResults, "Export", BarButtonStyle.DropDown), Button(barExportOverallCurve, "Overall curve"),
				Button(barExportCurveByHole, "Curve by hole"), Button(mnuToolsSaveFragmentationCurve, "Save curve..."), Button(mnuToolsLoadFragmentationCurve, "Load curve..."),
				Button(mnuToolsRemoveFragmentationCurve, "Remove curve"), barSubItem1, chkGraphingModeLinear, chkGraphingModeLogLinear, chkGraphingModeLogLog,
				mnuHorizontalCrosshair, mnuVerticalCrosshair, mnuShowCollarsOnly, mnuFinestColor, mnuCoarsestColor });
			barManager1.MaxItemId = barManager1.Items.Count;
			barSubItem1.Caption = "Graph scale";
			chkGraphingModeLinear.Caption = "Linear";
			chkGraphingModeLinear.GroupIndex = 2;
			chkGraphingModeLinear.Checked = true;
			chkGraphingModeLogLinear.Caption = "Log-linear";
			chkGraphingModeLogLinear.GroupIndex = 2;
			chkGraphingModeLogLog.Caption = "Log-log";
			chkGraphingModeLogLog.GroupIndex = 2;
			barSubItem1.LinksPersistInfo.AddRange(new[] { new LinkPersistInfo(chkGraphingModeLinear), new LinkPersistInfo(chkGraphingModeLogLinear), new LinkPersistInfo(chkGraphingModeLogLog) });
			mnuHorizontalCrosshair.Caption = "Horizontal crosshair";
			mnuHorizontalCrosshair.GroupIndex = 3;
			mnuVerticalCrosshair.Caption = "Vertical crosshair";
			mnuVerticalCrosshair.GroupIndex = 3;
			mnuShowCollarsOnly.Caption = "Collars only";
			mnuShowCollarsOnly.Edit = repShowCollarsOnly;
			mnuShowCollarsOnly.PaintStyle = BarItemPaintStyle.CaptionGlyph;
			mnuFinestColor.Caption = "Finest";
			mnuFinestColor.Edit = repFinestColor;
			mnuCoarsestColor.Caption = "Coarsest";
			mnuCoarsestColor.Edit = repCoarsestColor;
			mnuMappingSettings.DropDownControl = popupMappingSettings;
			mnuExportGraphResults.DropDownControl = popupMenuExport;
			popupMenuExport.Manager = barManager1;
			popupMenuExport.LinksPersistInfo.AddRange(new[] { new LinkPersistInfo(barExportOverallCurve), new LinkPersistInfo(barExportCurveByHole) });
			popupMenuTools.Manager = barManager1;
			popupMenuTools.LinksPersistInfo.AddRange(new[] { new LinkPersistInfo(mnuMainNullTool), new LinkPersistInfo(mnuEVSelectTool, true), new LinkPersistInfo(mnuPanTool),
				new LinkPersistInfo(mnuZoomTool), new LinkPersistInfo(mnuZoomAllTool), new LinkPersistInfo(mnuUndoZoomTool) });

			barResultsMap.BarName = "Results map";
			barResultsMap.DockStyle = BarDockStyle.Standalone;
			barResultsMap.StandaloneBarDockControl = standaloneBarDockControl2;
			barResultsMap.OptionsBar.MultiLine = true;
			barResultsMap.LinksPersistInfo.AddRange(new[] {
				new LinkPersistInfo(mnuEVSelectTool), new LinkPersistInfo(mnuPanTool), new LinkPersistInfo(mnuZoomTool), new LinkPersistInfo(mnuZoomInTool),
				new LinkPersistInfo(mnuZoomOutTool), new LinkPersistInfo(mnuZoomAllTool), new LinkPersistInfo(mnuUndoZoomTool), new LinkPersistInfo(mnuMainRotateNorth),
				new LinkPersistInfo(mnuViewResetOrientation, true), new LinkPersistInfo(mnuViewPlanView), new LinkPersistInfo(mnuViewSetBlastOrientation),
				new LinkPersistInfo(mnuTextBigger, true), new LinkPersistInfo(mnuTextSmaller), new LinkPersistInfo(mnuShowCollarsOnly, true),
				new LinkPersistInfo(mnuFinestColor), new LinkPersistInfo(mnuCoarsestColor), new LinkPersistInfo(mnuMappingSettings),
				new LinkPersistInfo(mnuCopyMap, true), new LinkPersistInfo(mnuPrintMap), new LinkPersistInfo(mnuExportResults), new LinkPersistInfo(mnuClearResultsMap, true) });
			barResultsGraph.BarName = "Results graph";
			barResultsGraph.DockStyle = BarDockStyle.Standalone;
			barResultsGraph.StandaloneBarDockControl = standaloneBarDockControl1;
			barResultsGraph.LinksPersistInfo.AddRange(new[] {
				new LinkPersistInfo(barSubItem1), new LinkPersistInfo(mnuHorizontalCrosshair, true), new LinkPersistInfo(mnuVerticalCrosshair),
				new LinkPersistInfo(mnuCopyGraph, true), new LinkPersistInfo(mnuPrintGraph), new LinkPersistInfo(mnuExportGraphResults), new LinkPersistInfo(mnuClearResultsGraph, true) });
			bar1.BarName = "Curves";
			bar1.DockStyle = BarDockStyle.Standalone;
			bar1.StandaloneBarDockControl = standaloneBarDockControl3;
			bar1.LinksPersistInfo.AddRange(new[] { new LinkPersistInfo(mnuToolsSaveFragmentationCurve), new LinkPersistInfo(mnuToolsLoadFragmentationCurve), new LinkPersistInfo(mnuToolsRemoveFragmentationCurve) });
			barManager1.Bars.AddRange(new[] { barResultsMap, barResultsGraph, bar1 });

			// Pages
			xtraTabControl1.Dock = DockStyle.Fill;
			xtraTabControl1.TabPages.AddRange(new[] { TSSetup, TSMaterialTypes, TSResultsMap, TSResultsGraph, TSCalculating, TSError });
			TSSetup.Text = "Set-up";
			TSMaterialTypes.Text = "Material types";
			TSResultsMap.Text = "Results map";
			TSResultsGraph.Text = "Results graph";
			TSCalculating.Text = "Calculating";
			TSError.Text = "Error";

			// Set-up: base case, geology and pattern on the left, loading in the middle, the fragmentation model and its curve on the right
			DockIn(TSSetup, panelControl1, DockStyle.Fill);
			DockIn(TSSetup, panelControl6, DockStyle.Top, 40);
			Add(panelControl6, labelControl3, 8, 12, 70, 14, "Description");
			Add(panelControl6, editDescription, 84, 9, 290, 20);
			Add(panelControl6, btnLoadBaseCase, 382, 6, 120, 26, "Load base case...");
			Add(panelControl6, btnSaveBaseCase, 508, 6, 120, 26, "Save base case...");
			DockIn(TSSetup, panelControl9, DockStyle.Bottom, 40);
			Add(panelControl9, btnCalculate, 8, 7, 110, 26, "Calculate");
			Add(panelControl9, btnSaveFragmentationResult, 124, 7, 130, 26, "Save result...");
			Add(panelControl9, checkOnlyCpexExplosives, 270, 10, 300, 19, "Only explosives with fragmentation data");
			DockIn(TSSetup, panelControl7, DockStyle.Left, 340);
			Add(panelControl7, groupGeology, 4, 4, 330, 84, "Geology");
			Add(groupGeology, labelControl4, 10, 27, 40, 14, "Rock");
			Add(groupGeology, comboRock, 56, 24, 160, 20);
			comboRock.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			Add(groupGeology, btnRockManager, 222, 22, 100, 24, "Rocks...");
			Add(groupGeology, btnUpdateBaseCaseFromLibrary, 56, 52, 166, 24, "Update from library");
			Add(panelControl7, groupControl4, 4, 94, 330, 276, "Pattern");
			int row = 24;
			void Row(LabelControl caption, string text, Control editor, LabelControl unit, string unitText)
			{
				if (caption != null) Add(groupControl4, caption, 10, row + 3, 130, 14, text);
				Add(groupControl4, editor, 146, row, 90, 20);
				if (unit != null) Add(groupControl4, unit, 242, row + 3, 60, 14, unitText);
				row += 26;
			}
			Row(lblBurden, "Burden", spinBurden, lblBurdenUnit, "m");
			Row(labelControl10, "Spacing", spinSpacing, lblSpacingUnit, "m");
			Add(groupControl4, checkRatio, 10, row + 1, 130, 19, "Spacing to burden");
			Row(null, null, spinRatio, null, null);
			Add(groupControl4, chkStaggered, 10, row + 1, 130, 19, "Staggered");
			row += 26;
			Row(labelControl8, "Subdrill", spinSubdrill, labelUnitSubdrill, "m");
			Row(labelControl9, "Hole angle", spinHoleAngle, labelControl20, "°");
			Row(labelControl13, "Diameter", spinDiameter, labelUnitStrDiam, "mm");
			Row(labelControl7, "Face height", spinFaceHeight, labelUnitStr2, "m");
			Row(labelControl15, "Drilling accuracy (SD)", editSDDrillAccuracy, labelUnitStr16, "m");
			Add(panelControl7, loadingChart1, 4, 376, 220, 200);
			Add(panelControl7, btnEditLoading, 230, 376, 100, 26, "Edit loading...");

			Add(panelControl1, groupControl6, 6, 4, 470, 156, "Fragmentation model");
			Add(groupControl6, radCalculateFromRock, 10, 26, 200, 19, "Calculate from rock");
			Add(groupControl6, btnCalculateFromRock, 216, 23, 110, 24, "Calculate");
			Add(groupControl6, radSpecifyParameters, 10, 52, 200, 19, "Specify parameters");
			Add(groupControl6, radCalibrateFromData, 10, 126, 200, 19, "Calibrate from data");
			Add(groupControl6, btnConfigureDataPairs, 216, 123, 110, 24, "Data pairs...");
			Add(groupControl6, grpSpecifyParameters, 216, 48, 246, 74);
			Add(grpSpecifyParameters, labelX50, 6, 14, 80, 14, "X50");
			Add(grpSpecifyParameters, spinX50, 90, 11, 80, 20);
			Add(grpSpecifyParameters, lblUnitX50, 174, 14, 50, 14, "mm");
			Add(grpSpecifyParameters, lblMaxSize, 6, 34, 80, 14, "Maximum size");
			Add(grpSpecifyParameters, spinMaxSize, 90, 31, 80, 20);
			Add(grpSpecifyParameters, lblUnitMaxSize, 174, 34, 50, 14, "mm");
			Add(grpSpecifyParameters, lblUndulationParameter, 6, 54, 80, 14, "Undulation");
			Add(grpSpecifyParameters, spinUndulationParameter, 90, 51, 80, 20);
			Add(panelControl1, standaloneBarDockControl3, 6, 166, 470, 28);
			Add(panelControl1, chartSwebrecResults, 6, 196, 470, 340);
			SetupChart(chartSwebrecResults, "Swebrec");

			// Material types: rock of each material type
			DockIn(TSMaterialTypes, panelControl5, DockStyle.Fill);
			DockIn(panelControl5, gridMaterialTypeMap, DockStyle.Fill);
			gridMaterialTypeMap.MainView = gridView1;
			gridColumnMaterialType.FieldName = "MaterialType";
			gridColumnMaterialType.Caption = "Material type";
			gridColumnMaterialType.VisibleIndex = 0;
			gridColumnRock.FieldName = "RockGlobalId";
			gridColumnRock.Caption = "Rock";
			gridColumnRock.VisibleIndex = 1;
			gridColumnRock.ColumnEdit = repositoryItemLookUpEdit1;
			gridView1.Columns.AddRange(new[] { gridColumnMaterialType, gridColumnRock });

			// Results map: tool bar, map, indicator size and the status line
			DockIn(TSResultsMap, panelControl2, DockStyle.Fill);
			DockIn(TSResultsMap, panelControl8, DockStyle.Right, 56);
			DockIn(TSResultsMap, panelControl3, DockStyle.Bottom, 24);
			DockIn(TSResultsMap, standaloneBarDockControl2, DockStyle.Top, 28);
			DockIn(panelControl2, glControl, DockStyle.Fill);
			barManager1.SetPopupContextMenu(glControl, popupMenuTools);
			clickableTrackBarControl1.Orientation = Orientation.Vertical;
			clickableTrackBarControl1.Minimum = 1;
			clickableTrackBarControl1.Maximum = 10;
			clickableTrackBarControl1.Value = 1;
			Add(panelControl8, clickableTrackBarControl1, 4, 8, 45, 200);
			Add(panelControl3, lblMouseCoordinates, 6, 5, 400, 14, "");
			Add(panelControl3, lblCalculatedAt, 420, 5, 400, 14, "");

			// Results graph
			DockIn(TSResultsGraph, panelControl4, DockStyle.Fill);
			DockIn(TSResultsGraph, standaloneBarDockControl1, DockStyle.Top, 28);
			DockIn(panelControl4, chartResultsGraph, DockStyle.Fill);
			SetupChart(chartResultsGraph, "Passing");

			// Calculating and error pages
			DockIn(TSCalculating, memoCalculating, DockStyle.Fill);
			memoCalculating.ReadOnly = true;
			DockIn(TSCalculating, panelCalculating, DockStyle.Bottom, 40);
			Add(panelCalculating, btnCloseCalculating, 8, 7, 90, 26, "Close");
			btnCloseCalculating.DialogResult = DialogResult.Cancel;
			DockIn(TSError, memoErrors, DockStyle.Fill);
			memoErrors.ReadOnly = true;
			DockIn(TSError, pnlErrors, DockStyle.Bottom, 40);
			Add(pnlErrors, btnCloseErrors, 8, 7, 90, 26, "Close");
			btnCloseErrors.DialogResult = DialogResult.Cancel;

			// Mapping settings drop-down: what is mapped, how it is drawn, and the colour range
			popupMappingSettings.Manager = barManager1;
			popupMappingSettings.Size = new Size(310, 318);
			Add(popupMappingSettings, groupControl1, 4, 4, 302, 90, "Mapping");
			Add(groupControl1, radPercentagePassingMode, 8, 26, 170, 19, "Size at percentage passing");
			Add(groupControl1, spinPercentagePassing, 184, 24, 70, 20);
			Add(groupControl1, lblPercentagePassing, 258, 27, 30, 14, "%");
			Add(groupControl1, radSizePassingMode, 8, 56, 170, 19, "Percentage passing size");
			Add(groupControl1, spinSizePassing, 184, 54, 70, 20);
			Add(groupControl1, lblSizePassing, 258, 57, 40, 14, "mm");
			Add(popupMappingSettings, groupControl2, 4, 98, 302, 70, "Display");
			Add(groupControl2, radCircleDisplayMode, 8, 24, 200, 19, "Circles");
			Add(groupControl2, radZoneOfInfluenceDisplayMode, 8, 46, 200, 19, "Zones of influence");
			Add(popupMappingSettings, groupControl3, 4, 172, 302, 106, "Colours");
			Add(groupControl3, labelControl1, 8, 27, 60, 14, "Finest");
			Add(groupControl3, colorEditFinest, 72, 24, 60, 20);
			Add(groupControl3, spinFineSize, 140, 24, 70, 20);
			Add(groupControl3, labelUnitStr1, 214, 27, 40, 14, "mm");
			Add(groupControl3, labelControl2, 8, 53, 60, 14, "Coarsest");
			Add(groupControl3, colorEditCoarsest, 72, 50, 60, 20);
			Add(groupControl3, spinCoarseSize, 140, 50, 70, 20);
			Add(groupControl3, labelUnitStr3, 214, 53, 40, 14, "mm");
			Add(groupControl3, btnResetColorsToDefaults, 8, 76, 120, 24, "Default colours");
			Add(popupMappingSettings, btnMappingSettingsApply, 130, 284, 84, 26, "Apply");
			Add(popupMappingSettings, btnMappingSettingsCancel, 220, 284, 84, 26, "Cancel");

			DockIn(this, xtraTabControl1, DockStyle.Fill);
			var bottom = DockIn(this, new PanelControl { BorderStyle = BorderStyle.None }, DockStyle.Bottom, 40);
			bottom.Controls.Add(btnClose);
			btnClose.Size = new Size(90, 26);
			btnClose.Text = "Close";
			btnClose.DialogResult = DialogResult.Cancel;
			bottom.Resize += (s, e) => btnClose.Location = new Point(bottom.Width - btnClose.Width - 8, 7);
			Controls.Add(popupMappingSettings);
			Controls.Add(barDockControlLeft);
			Controls.Add(barDockControlRight);
			Controls.Add(barDockControlBottom);
			Controls.Add(barDockControlTop);

			// Editor ranges (display units) and the pages shown only when needed
			foreach (SpinEdit spin in new[] { spinBurden, spinSpacing, spinSubdrill, spinFaceHeight, editSDDrillAccuracy, spinRatio, spinUndulationParameter })
			{
				spin.DecimalPlaces = 2;
				spin.Increment = 0.1m;
				spin.Maximum = 1000;
			}
			foreach (SpinEdit spin in new[] { spinDiameter, spinX50, spinMaxSize, spinSizePassing, spinFineSize, spinCoarseSize })
			{
				spin.DecimalPlaces = 1;
				spin.Maximum = 100000;
			}
			spinHoleAngle.Maximum = 90;
			spinHoleAngle.DecimalPlaces = 1;
			spinPercentagePassing.Minimum = 1;
			spinPercentagePassing.Maximum = 99;
			checkOnlyCpexExplosives.Visible = false;
			TSCalculating.PageVisible = false;

			// Handlers
			foreach (SpinEdit spin in new[] { spinBurden, spinSpacing, spinRatio, spinSubdrill, spinHoleAngle, spinDiameter, spinFaceHeight, editSDDrillAccuracy, spinX50, spinMaxSize, spinUndulationParameter })
				spin.EditValueChanged += SetupValueChanged;
			editDescription.TextChanged += SetupValueChanged;
			checkRatio.CheckedChanged += SetupValueChanged;
			chkStaggered.CheckedChanged += SetupValueChanged;
			radCalculateFromRock.CheckedChanged += ParameterMode_CheckedChanged;
			radSpecifyParameters.CheckedChanged += ParameterMode_CheckedChanged;
			radCalibrateFromData.CheckedChanged += ParameterMode_CheckedChanged;
			comboRock.SelectedIndexChanged += comboRock_SelectedIndexChanged;
			btnRockManager.Click += btnRockManager_Click;
			btnUpdateBaseCaseFromLibrary.Click += btnUpdateBaseCaseFromLibrary_Click;
			btnEditLoading.Click += btnEditLoading_Click;
			btnCalculateFromRock.Click += btnCalculateFromRock_Click;
			btnConfigureDataPairs.Click += btnConfigureDataPairs_Click;
			btnSaveBaseCase.Click += btnSaveBaseCase_Click;
			btnLoadBaseCase.Click += btnLoadBaseCase_Click;
			btnCalculate.Click += btnCalculate_Click;
			btnSaveFragmentationResult.Click += SaveCurve;
			mnuToolsSaveFragmentationCurve.ItemClick += (s, e) => SaveCurve(s, e);
			mnuToolsLoadFragmentationCurve.ItemClick += mnuToolsLoadFragmentationCurve_ItemClick;
			mnuToolsRemoveFragmentationCurve.ItemClick += mnuToolsRemoveFragmentationCurve_ItemClick;
			chkGraphingModeLinear.ItemClick += GraphMode_ItemClick;
			chkGraphingModeLogLinear.ItemClick += GraphMode_ItemClick;
			chkGraphingModeLogLog.ItemClick += GraphMode_ItemClick;
			mnuHorizontalCrosshair.ItemClick += GraphMode_ItemClick;
			mnuVerticalCrosshair.ItemClick += GraphMode_ItemClick;
			mnuClearResultsMap.ItemClick += ClearResults;
			mnuClearResultsGraph.ItemClick += ClearResults;
			mnuMappingSettings.ItemClick += mnuMappingSettings_ItemClick;
			radPercentagePassingMode.CheckedChanged += MappingOption_CheckedChanged;
			radSizePassingMode.CheckedChanged += MappingOption_CheckedChanged;
			radCircleDisplayMode.CheckedChanged += MappingOption_CheckedChanged;
			radZoneOfInfluenceDisplayMode.CheckedChanged += MappingOption_CheckedChanged;
			btnMappingSettingsApply.Click += btnMappingSettingsApply_Click;
			btnMappingSettingsCancel.Click += btnMappingSettingsCancel_Click;
			btnResetColorsToDefaults.Click += btnResetColorsToDefaults_Click;
			repFinestColor.EditValueChanged += MapColor_EditValueChanged;
			repCoarsestColor.EditValueChanged += MapColor_EditValueChanged;
			repShowCollarsOnly.EditValueChanged += repShowCollarsOnly_EditValueChanged;
			mnuTextBigger.ItemClick += mnuTextBigger_ItemClick;
			mnuTextSmaller.ItemClick += mnuTextSmaller_ItemClick;
			mnuViewPlanView.ItemClick += mnuViewPlanView_ItemClick;
			mnuViewSetBlastOrientation.ItemClick += mnuViewSetBlastOrientation_ItemClick;
			mnuViewResetOrientation.ItemClick += mnuViewResetOrientation_ItemClick;
			mnuCopyMap.ItemClick += mnuCopyMap_ItemClick;
			mnuPrintMap.ItemClick += mnuPrintMap_ItemClick;
			mnuCopyGraph.ItemClick += mnuCopyGraph_ItemClick;
			mnuPrintGraph.ItemClick += mnuPrintGraph_ItemClick;
			mnuExportResults.ItemClick += mnuExportResults_ItemClick;
			barExportOverallCurve.ItemClick += barExportOverallCurve_ItemClick;
			barExportCurveByHole.ItemClick += barExportCurveByHole_ItemClick;
			clickableTrackBarControl1.ValueChanged += clickableTrackBarControl1_ValueChanged;
			glControl.MouseMove += glControl_MouseMove;

			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnClose;
			ClientSize = new Size(1000, 700);
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Name = "frmFragmentationMap";
			Text = "Fragmentation map";
			Load += frmFragmentationMap_Load;
			Shown += frmFragmentationMap_Shown;
			FormClosing += frmFragmentationMap_FormClosing;
			FormClosed += frmFragmentationMap_FormClosed;
			((System.ComponentModel.ISupportInitialize)barManager1).EndInit();
			ResumeLayout(false);
		}
	}
}

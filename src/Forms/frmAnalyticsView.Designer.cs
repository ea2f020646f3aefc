using DevExpress.XtraBars;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace Galmevo.SPCommon.Forms
{
    partial class frmAnalyticsView
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAnalyticsView));
            DevExpress.XtraCharts.XYDiagram xyDiagram1 = new DevExpress.XtraCharts.XYDiagram();
            DevExpress.XtraCharts.Series series1 = new DevExpress.XtraCharts.Series();
            DevExpress.XtraCharts.PointSeriesLabel pointSeriesLabel1 = new DevExpress.XtraCharts.PointSeriesLabel();
            DevExpress.XtraCharts.ScatterLineSeriesView scatterLineSeriesView1 = new DevExpress.XtraCharts.ScatterLineSeriesView();
            DevExpress.XtraCharts.ChartTitle chartTitle1 = new DevExpress.XtraCharts.ChartTitle();
            this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
            this.bar1 = new DevExpress.XtraBars.Bar();
            this.mnuMainPrint = new DevExpress.XtraBars.BarButtonItem();
            this.mnuMainCopy = new DevExpress.XtraBars.BarButtonItem();
            this.mnuMainSelect = new DevExpress.XtraBars.BarButtonItem();
            this.mnuZoomTool = new DevExpress.XtraBars.BarButtonItem();
            this.mnuZoomInTool = new DevExpress.XtraBars.BarButtonItem();
            this.mnuZoomOutTool = new DevExpress.XtraBars.BarButtonItem();
            this.mnuUndoZoomTool = new DevExpress.XtraBars.BarButtonItem();
            this.mnuRotateViewsTool = new DevExpress.XtraBars.BarButtonItem();
            this.mnuPanTool = new DevExpress.XtraBars.BarButtonItem();
            this.mnuZoomAllTool = new DevExpress.XtraBars.BarButtonItem();
            this.mnuMainRotateNorth = new DevExpress.XtraBars.BarButtonItem();
            this.mnu3DRotateTool = new DevExpress.XtraBars.BarButtonItem();
            this.mnuTextBigger = new DevExpress.XtraBars.BarButtonItem();
            this.mnuTextSmaller = new DevExpress.XtraBars.BarButtonItem();
            this.mnuMainCopyViewSetting = new DevExpress.XtraBars.BarButtonItem();
            this.mnuSynchroniseViews = new DevExpress.XtraBars.BarButtonItem();
            this.barShowCollarsOnly = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.barShowLabels = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemCheckEdit3 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.mnuZoneOfInfluence = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.mnuShowNotDrilled = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemCheckEdit4 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.mnuShowAbandoned = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemCheckEdit5 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.mnuMainIndicatorSize = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemTrackBar1 = new DevExpress.XtraEditors.Repository.RepositoryItemTrackBar();
            this.bar3 = new DevExpress.XtraBars.Bar();
            this.mnuStatusMouseCoords = new DevExpress.XtraBars.BarStaticItem();
            this.barAndDockingController1 = new DevExpress.XtraBars.BarAndDockingController(this.components);
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
            this.barStaticItem1 = new DevExpress.XtraBars.BarStaticItem();
            this.mnuPopupCloseTool = new DevExpress.XtraBars.BarButtonItem();
            this.mnuViewResetOrientation = new DevExpress.XtraBars.BarButtonItem();
            this.mnuMainNullTool = new DevExpress.XtraBars.BarButtonItem();
            this.mnuViewPlanView = new DevExpress.XtraBars.BarButtonItem();
            this.mnuTemperatureResetFromBlastIq = new DevExpress.XtraBars.BarButtonItem();
            this.mnuViewSetBlastOrientation = new DevExpress.XtraBars.BarButtonItem();
            this.glControl = new Galmevo.EVLibrary.EVOpenGLControl();
            this.popupMenuTools = new DevExpress.XtraBars.PopupMenu(this.components);
            this.printingSystem1 = new DevExpress.XtraPrinting.PrintingSystem(this.components);
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.tabControlOptions = new DevExpress.XtraTab.XtraTabControl();
            this.TSProximity = new DevExpress.XtraTab.XtraTabPage();
            this.radioCollarProximityThresholdType = new DevExpress.XtraEditors.RadioGroup();
            this.labelUnitStr5 = new DevExpress.XtraEditors.LabelControl();
            this.btnHoleMeasurementTool = new DevExpress.XtraEditors.SimpleButton();
            this.spinThreshold = new DevExpress.XtraEditors.SpinEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.TSProfileMap = new DevExpress.XtraTab.XtraTabPage();
            this.labelUnitStr6 = new DevExpress.XtraEditors.LabelControl();
            this.spinElevation = new DevExpress.XtraEditors.SpinEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.TSWaterRecharge = new DevExpress.XtraTab.XtraTabPage();
            this.radioRechargeUnit = new DevExpress.XtraEditors.RadioGroup();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.labelUnitStr2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.spinRechargeMax = new DevExpress.XtraEditors.SpinEdit();
            this.labelUnitStr1 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.spinRechargeMin = new DevExpress.XtraEditors.SpinEdit();
            this.TSPowderFactor = new DevExpress.XtraTab.XtraTabPage();
            this.radioGroupPowderFactorMode = new DevExpress.XtraEditors.RadioGroup();
            this.labelUnitStr4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.spinPowderFactorMax = new DevExpress.XtraEditors.SpinEdit();
            this.labelUnitStr3 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.spinPowderFactorMin = new DevExpress.XtraEditors.SpinEdit();
            this.TSEnergyFactor = new DevExpress.XtraTab.XtraTabPage();
            this.radioGroupEnergyFactorMode = new DevExpress.XtraEditors.RadioGroup();
            this.labelUnitStr14 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl16 = new DevExpress.XtraEditors.LabelControl();
            this.spinEnergyFactorMax = new DevExpress.XtraEditors.SpinEdit();
            this.labelUnitStr13 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl18 = new DevExpress.XtraEditors.LabelControl();
            this.spinEnergyFactorMin = new DevExpress.XtraEditors.SpinEdit();
            this.TSLoadingAccuracy = new DevExpress.XtraTab.XtraTabPage();
            this.ucChargeSelector = new Galmevo.CommonDesign.Controls.ucDeckSelector();
            this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
            this.labelUnitStr15 = new DevExpress.XtraEditors.LabelControl();
            this.spinLoadingAccuracyToleranceKg = new DevExpress.XtraEditors.SpinEdit();
            this.checkLoadingAccuracyUserDefinedTolerances = new DevExpress.XtraEditors.CheckEdit();
            this.btnLoadingAccuracySetTolerances = new DevExpress.XtraEditors.SimpleButton();
            this.radioGroupLoadingAccuracyType = new DevExpress.XtraEditors.RadioGroup();
            this.labelControl12 = new DevExpress.XtraEditors.LabelControl();
            this.comboLoadingAccuracyCompareTo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl8 = new DevExpress.XtraEditors.LabelControl();
            this.chkShowTolerance = new DevExpress.XtraEditors.CheckEdit();
            this.spinLoadingAccuracyTolerancePC = new DevExpress.XtraEditors.SpinEdit();
            this.TSTemperature = new DevExpress.XtraTab.XtraTabPage();
            this.btnTemperatureResetToDefault = new DevExpress.XtraEditors.DropDownButton();
            this.popupTemperatureReset = new DevExpress.XtraBars.PopupMenu(this.components);
            this.colorPickExtreme = new DevExpress.XtraEditors.ColorPickEdit();
            this.colorPickHot = new DevExpress.XtraEditors.ColorPickEdit();
            this.colorPickWarm = new DevExpress.XtraEditors.ColorPickEdit();
            this.colorPickCold = new DevExpress.XtraEditors.ColorPickEdit();
            this.labelUnitStr8 = new DevExpress.XtraEditors.LabelControl();
            this.spinExtremeTemperature = new DevExpress.XtraEditors.SpinEdit();
            this.labelControl10 = new DevExpress.XtraEditors.LabelControl();
            this.labelUnitStr7 = new DevExpress.XtraEditors.LabelControl();
            this.labelUnitStr9 = new DevExpress.XtraEditors.LabelControl();
            this.spinHotTemperature = new DevExpress.XtraEditors.SpinEdit();
            this.spinWarmTemperature = new DevExpress.XtraEditors.SpinEdit();
            this.labelControl13 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl14 = new DevExpress.XtraEditors.LabelControl();
            this.TSDrillDepth = new DevExpress.XtraTab.XtraTabPage();
            this.ucToleranceRangeEditor1 = new Galmevo.CommonDesign.Controls.ucToleranceRangeEditor();
            this.comboDrillDepthCompare = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl11 = new DevExpress.XtraEditors.LabelControl();
            this.TSDrillingVariance = new DevExpress.XtraTab.XtraTabPage();
            this.btnDrillingVarianceSetTolerances = new DevExpress.XtraEditors.SimpleButton();
            this.checkUseHoleTypeTolerances = new DevExpress.XtraEditors.CheckEdit();
            this.checkDrillingVarianceAtToe = new DevExpress.XtraEditors.CheckEdit();
            this.labelUnitStr12 = new DevExpress.XtraEditors.LabelControl();
            this.spinDrillingVarianceThreshold = new DevExpress.XtraEditors.SpinEdit();
            this.labelControl15 = new DevExpress.XtraEditors.LabelControl();
            this.TSDrillingAccruacy = new DevExpress.XtraTab.XtraTabPage();
            this.checkDrillingAccuracyWithinTolerance = new DevExpress.XtraEditors.CheckEdit();
            this.checkDrillingAccuracyOverdrill = new DevExpress.XtraEditors.CheckEdit();
            this.checkDrillingAccuracyUnderdrill = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl9 = new DevExpress.XtraEditors.LabelControl();
            this.checkDrillingAccuracyShowVariance = new DevExpress.XtraEditors.CheckEdit();
            this.comboDrillingAccuracyMode = new DevExpress.XtraEditors.ComboBoxEdit();
            this.btnDrillingAccuracySetTolerances = new DevExpress.XtraEditors.SimpleButton();
            this.radioGroupDrillingAccuracyMode = new DevExpress.XtraEditors.RadioGroup();
            this.TSHorizonAccuracy = new DevExpress.XtraTab.XtraTabPage();
            this.ucDeckSelector = new Galmevo.CommonDesign.Controls.ucDeckSelector();
            this.panelControl3 = new DevExpress.XtraEditors.PanelControl();
            this.btnHorizonAccuracySetTolerances = new DevExpress.XtraEditors.SimpleButton();
            this.radioGroupHorizonAccuracyType = new DevExpress.XtraEditors.RadioGroup();
            this.labelControl17 = new DevExpress.XtraEditors.LabelControl();
            this.comboHorizonAccuracyCompareTo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.chkShowHorizonTolerances = new DevExpress.XtraEditors.CheckEdit();
            this.TSStrataDefinition = new DevExpress.XtraTab.XtraTabPage();
            this.listboxGammaTraceNames = new DevExpress.XtraEditors.ListBoxControl();
            this.btnStrataRules = new DevExpress.XtraEditors.SimpleButton();
            this.listBoxSelection = new DevExpress.XtraEditors.ListBoxControl();
            this.radioGroupCategory = new DevExpress.XtraEditors.RadioGroup();
            this.flyoutPanel1 = new DevExpress.Utils.FlyoutPanel();
            this.flyoutPanelControl1 = new DevExpress.Utils.FlyoutPanelControl();
            this.chartControl1 = new DevExpress.XtraCharts.ChartControl();
            this.toolTipController1 = new DevExpress.Utils.ToolTipController(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTrackBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuTools)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.printingSystem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlOptions)).BeginInit();
            this.tabControlOptions.SuspendLayout();
            this.TSProximity.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioCollarProximityThresholdType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinThreshold.Properties)).BeginInit();
            this.TSProfileMap.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinElevation.Properties)).BeginInit();
            this.TSWaterRecharge.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioRechargeUnit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinRechargeMax.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinRechargeMin.Properties)).BeginInit();
            this.TSPowderFactor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupPowderFactorMode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinPowderFactorMax.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinPowderFactorMin.Properties)).BeginInit();
            this.TSEnergyFactor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupEnergyFactorMode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEnergyFactorMax.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEnergyFactorMin.Properties)).BeginInit();
            this.TSLoadingAccuracy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
            this.panelControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinLoadingAccuracyToleranceKg.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkLoadingAccuracyUserDefinedTolerances.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupLoadingAccuracyType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboLoadingAccuracyCompareTo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkShowTolerance.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinLoadingAccuracyTolerancePC.Properties)).BeginInit();
            this.TSTemperature.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.popupTemperatureReset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorPickExtreme.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorPickHot.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorPickWarm.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorPickCold.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinExtremeTemperature.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinHotTemperature.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinWarmTemperature.Properties)).BeginInit();
            this.TSDrillDepth.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.comboDrillDepthCompare.Properties)).BeginInit();
            this.TSDrillingVariance.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkUseHoleTypeTolerances.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkDrillingVarianceAtToe.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinDrillingVarianceThreshold.Properties)).BeginInit();
            this.TSDrillingAccruacy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkDrillingAccuracyWithinTolerance.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkDrillingAccuracyOverdrill.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkDrillingAccuracyUnderdrill.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkDrillingAccuracyShowVariance.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboDrillingAccuracyMode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupDrillingAccuracyMode.Properties)).BeginInit();
            this.TSHorizonAccuracy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).BeginInit();
            this.panelControl3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupHorizonAccuracyType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboHorizonAccuracyCompareTo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkShowHorizonTolerances.Properties)).BeginInit();
            this.TSStrataDefinition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listboxGammaTraceNames)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listBoxSelection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupCategory.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.flyoutPanel1)).BeginInit();
            this.flyoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flyoutPanelControl1)).BeginInit();
            this.flyoutPanelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(xyDiagram1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(series1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pointSeriesLabel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(scatterLineSeriesView1)).BeginInit();
            this.SuspendLayout();
            // 
            // barManager1
            // 
            this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar1,
            this.bar3});
            this.barManager1.Categories.AddRange(new DevExpress.XtraBars.BarManagerCategory[] {
            ((DevExpress.XtraBars.BarManagerCategory)(resources.GetObject("barManager1.Categories"))),
            ((DevExpress.XtraBars.BarManagerCategory)(resources.GetObject("barManager1.Categories1")))});
            this.barManager1.Controller = this.barAndDockingController1;
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.Form = this;
            this.barManager1.Images = this.imageCollection1;
            this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.mnuMainPrint,
            this.mnuMainCopy,
            this.mnuZoomAllTool,
            this.mnuMainRotateNorth,
            this.barStaticItem1,
            this.mnuStatusMouseCoords,
            this.mnuPopupCloseTool,
            this.barShowLabels,
            this.mnuMainSelect,
            this.mnuZoomInTool,
            this.mnuZoomOutTool,
            this.mnuViewResetOrientation,
            this.mnuUndoZoomTool,
            this.mnuMainNullTool,
            this.mnuMainCopyViewSetting,
            this.mnuPanTool,
            this.mnuViewPlanView,
            this.mnuZoomTool,
            this.mnuTextBigger,
            this.mnuTextSmaller,
            this.mnuMainIndicatorSize,
            this.barShowCollarsOnly,
            this.mnuTemperatureResetFromBlastIq,
            this.mnuRotateViewsTool,
            this.mnu3DRotateTool,
            this.mnuSynchroniseViews,
            this.mnuZoneOfInfluence,
            this.mnuShowNotDrilled,
            this.mnuShowAbandoned,
            this.mnuViewSetBlastOrientation});
            this.barManager1.MaxItemId = 50;
            this.barManager1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit3,
            this.repositoryItemTrackBar1,
            this.repositoryItemCheckEdit1,
            this.repositoryItemCheckEdit2,
            this.repositoryItemCheckEdit4,
            this.repositoryItemCheckEdit5});
            this.barManager1.StatusBar = this.bar3;
            // 
            // bar1
            // 
            this.bar1.BarName = "Tools";
            this.bar1.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
            this.bar1.DockCol = 0;
            this.bar1.DockRow = 0;
            this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuMainPrint),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuMainCopy),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuMainSelect, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuZoomTool),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuZoomInTool),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuZoomOutTool),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuUndoZoomTool),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuRotateViewsTool),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuPanTool),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuZoomAllTool),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuMainRotateNorth),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnu3DRotateTool),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuTextBigger, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuTextSmaller),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuMainCopyViewSetting, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuSynchroniseViews),
            new DevExpress.XtraBars.LinkPersistInfo(this.barShowCollarsOnly, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barShowLabels),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuZoneOfInfluence),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuShowNotDrilled, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuShowAbandoned),
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuMainIndicatorSize, true)});
            this.bar1.OptionsBar.AllowQuickCustomization = false;
            this.bar1.OptionsBar.DisableClose = true;
            this.bar1.OptionsBar.DisableCustomization = true;
            this.bar1.OptionsBar.MultiLine = true;
            this.bar1.OptionsBar.UseWholeRow = true;
            resources.ApplyResources(this.bar1, "bar1");
            // 
            // mnuMainPrint
            // 
            resources.ApplyResources(this.mnuMainPrint, "mnuMainPrint");
            this.mnuMainPrint.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuMainPrint.Id = 0;
            this.mnuMainPrint.ImageOptions.DisabledImageIndex = 5;
            this.mnuMainPrint.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuMainPrint.ImageOptions.ImageIndex")));
            this.mnuMainPrint.Name = "mnuMainPrint";
            this.mnuMainPrint.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mnuMainPrint_ItemClick);
            // 
            // mnuMainCopy
            // 
            resources.ApplyResources(this.mnuMainCopy, "mnuMainCopy");
            this.mnuMainCopy.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuMainCopy.Id = 1;
            this.mnuMainCopy.ImageOptions.DisabledImageIndex = 15;
            this.mnuMainCopy.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuMainCopy.ImageOptions.ImageIndex")));
            this.mnuMainCopy.Name = "mnuMainCopy";
            this.mnuMainCopy.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mnuMainCopy_ItemClick);
            // 
            // mnuMainSelect
            // 
            this.mnuMainSelect.AllowAllUp = true;
            this.mnuMainSelect.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            resources.ApplyResources(this.mnuMainSelect, "mnuMainSelect");
            this.mnuMainSelect.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuMainSelect.GroupIndex = 2;
            this.mnuMainSelect.Id = 20;
            this.mnuMainSelect.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuMainSelect.ImageOptions.ImageIndex")));
            this.mnuMainSelect.Name = "mnuMainSelect";
            // 
            // mnuZoomTool
            // 
            this.mnuZoomTool.AllowAllUp = true;
            this.mnuZoomTool.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            resources.ApplyResources(this.mnuZoomTool, "mnuZoomTool");
            this.mnuZoomTool.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuZoomTool.GroupIndex = 2;
            this.mnuZoomTool.Id = 30;
            this.mnuZoomTool.ImageOptions.DisabledImageIndex = 28;
            this.mnuZoomTool.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuZoomTool.ImageOptions.ImageIndex")));
            this.mnuZoomTool.Name = "mnuZoomTool";
            // 
            // mnuZoomInTool
            // 
            resources.ApplyResources(this.mnuZoomInTool, "mnuZoomInTool");
            this.mnuZoomInTool.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuZoomInTool.Id = 21;
            this.mnuZoomInTool.ImageOptions.DisabledImageIndex = 19;
            this.mnuZoomInTool.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuZoomInTool.ImageOptions.ImageIndex")));
            this.mnuZoomInTool.Name = "mnuZoomInTool";
            // 
            // mnuZoomOutTool
            // 
            resources.ApplyResources(this.mnuZoomOutTool, "mnuZoomOutTool");
            this.mnuZoomOutTool.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuZoomOutTool.Id = 22;
            this.mnuZoomOutTool.ImageOptions.DisabledImageIndex = 17;
            this.mnuZoomOutTool.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuZoomOutTool.ImageOptions.ImageIndex")));
            this.mnuZoomOutTool.Name = "mnuZoomOutTool";
            // 
            // mnuUndoZoomTool
            // 
            resources.ApplyResources(this.mnuUndoZoomTool, "mnuUndoZoomTool");
            this.mnuUndoZoomTool.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuUndoZoomTool.Id = 24;
            this.mnuUndoZoomTool.ImageOptions.DisabledImageIndex = 40;
            this.mnuUndoZoomTool.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuUndoZoomTool.ImageOptions.ImageIndex")));
            this.mnuUndoZoomTool.Name = "mnuUndoZoomTool";
            // 
            // mnuRotateViewsTool
            // 
            resources.ApplyResources(this.mnuRotateViewsTool, "mnuRotateViewsTool");
            this.mnuRotateViewsTool.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuRotateViewsTool.Id = 43;
            this.mnuRotateViewsTool.ImageOptions.DisabledImageIndex = 38;
            this.mnuRotateViewsTool.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuRotateViewsTool.ImageOptions.ImageIndex")));
            this.mnuRotateViewsTool.Name = "mnuRotateViewsTool";
            // 
            // mnuPanTool
            // 
            this.mnuPanTool.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            resources.ApplyResources(this.mnuPanTool, "mnuPanTool");
            this.mnuPanTool.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuPanTool.GroupIndex = 2;
            this.mnuPanTool.Id = 27;
            this.mnuPanTool.ImageOptions.DisabledImageIndex = 22;
            this.mnuPanTool.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuPanTool.ImageOptions.ImageIndex")));
            this.mnuPanTool.Name = "mnuPanTool";
            // 
            // mnuZoomAllTool
            // 
            resources.ApplyResources(this.mnuZoomAllTool, "mnuZoomAllTool");
            this.mnuZoomAllTool.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuZoomAllTool.Id = 2;
            this.mnuZoomAllTool.ImageOptions.DisabledImageIndex = 7;
            this.mnuZoomAllTool.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuZoomAllTool.ImageOptions.ImageIndex")));
            this.mnuZoomAllTool.Name = "mnuZoomAllTool";
            // 
            // mnuMainRotateNorth
            // 
            this.mnuMainRotateNorth.AllowAllUp = true;
            this.mnuMainRotateNorth.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            resources.ApplyResources(this.mnuMainRotateNorth, "mnuMainRotateNorth");
            this.mnuMainRotateNorth.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuMainRotateNorth.GroupIndex = 2;
            this.mnuMainRotateNorth.Id = 3;
            this.mnuMainRotateNorth.ImageOptions.DisabledImageIndex = 1;
            this.mnuMainRotateNorth.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuMainRotateNorth.ImageOptions.ImageIndex")));
            this.mnuMainRotateNorth.Name = "mnuMainRotateNorth";
            // 
            // mnu3DRotateTool
            // 
            this.mnu3DRotateTool.AllowAllUp = true;
            this.mnu3DRotateTool.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            resources.ApplyResources(this.mnu3DRotateTool, "mnu3DRotateTool");
            this.mnu3DRotateTool.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnu3DRotateTool.GroupIndex = 2;
            this.mnu3DRotateTool.Id = 44;
            this.mnu3DRotateTool.ImageOptions.DisabledImageIndex = 36;
            this.mnu3DRotateTool.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnu3DRotateTool.ImageOptions.ImageIndex")));
            this.mnu3DRotateTool.Name = "mnu3DRotateTool";
            // 
            // mnuTextBigger
            // 
            resources.ApplyResources(this.mnuTextBigger, "mnuTextBigger");
            this.mnuTextBigger.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuTextBigger.Id = 32;
            this.mnuTextBigger.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuTextBigger.ImageOptions.ImageIndex")));
            this.mnuTextBigger.Name = "mnuTextBigger";
            this.mnuTextBigger.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mnuTextBigger_ItemClick);
            // 
            // mnuTextSmaller
            // 
            resources.ApplyResources(this.mnuTextSmaller, "mnuTextSmaller");
            this.mnuTextSmaller.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuTextSmaller.Id = 33;
            this.mnuTextSmaller.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuTextSmaller.ImageOptions.ImageIndex")));
            this.mnuTextSmaller.Name = "mnuTextSmaller";
            this.mnuTextSmaller.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mnuTextSmaller_ItemClick);
            // 
            // mnuMainCopyViewSetting
            // 
            resources.ApplyResources(this.mnuMainCopyViewSetting, "mnuMainCopyViewSetting");
            this.mnuMainCopyViewSetting.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuMainCopyViewSetting.Id = 26;
            this.mnuMainCopyViewSetting.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuMainCopyViewSetting.ImageOptions.ImageIndex")));
            this.mnuMainCopyViewSetting.Name = "mnuMainCopyViewSetting";
            this.mnuMainCopyViewSetting.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mnuMainCopyViewSetting_ItemClick);
            // 
            // mnuSynchroniseViews
            // 
            this.mnuSynchroniseViews.AllowAllUp = true;
            this.mnuSynchroniseViews.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            resources.ApplyResources(this.mnuSynchroniseViews, "mnuSynchroniseViews");
            this.mnuSynchroniseViews.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuSynchroniseViews.GroupIndex = 3;
            this.mnuSynchroniseViews.Id = 45;
            this.mnuSynchroniseViews.ImageOptions.ImageIndex = ((int)(resources.GetObject("mnuSynchroniseViews.ImageOptions.ImageIndex")));
            this.mnuSynchroniseViews.Name = "mnuSynchroniseViews";
            this.mnuSynchroniseViews.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mnuSynchroniseViews_ItemClick);
            // 
            // barShowCollarsOnly
            // 
            resources.ApplyResources(this.barShowCollarsOnly, "barShowCollarsOnly");
            this.barShowCollarsOnly.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.barShowCollarsOnly.Edit = this.repositoryItemCheckEdit1;
            this.barShowCollarsOnly.EditValue = true;
            this.barShowCollarsOnly.Id = 41;
            this.barShowCollarsOnly.Name = "barShowCollarsOnly";
            this.barShowCollarsOnly.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // repositoryItemCheckEdit1
            // 
            resources.ApplyResources(this.repositoryItemCheckEdit1, "repositoryItemCheckEdit1");
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            this.repositoryItemCheckEdit1.EditValueChanged += new System.EventHandler(this.repositoryItemCheckEdit1_EditValueChanged);
            // 
            // barShowLabels
            // 
            resources.ApplyResources(this.barShowLabels, "barShowLabels");
            this.barShowLabels.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.barShowLabels.Edit = this.repositoryItemCheckEdit3;
            this.barShowLabels.EditValue = true;
            this.barShowLabels.Id = 19;
            this.barShowLabels.Name = "barShowLabels";
            this.barShowLabels.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // repositoryItemCheckEdit3
            // 
            resources.ApplyResources(this.repositoryItemCheckEdit3, "repositoryItemCheckEdit3");
            this.repositoryItemCheckEdit3.Name = "repositoryItemCheckEdit3";
            this.repositoryItemCheckEdit3.EditValueChanged += new System.EventHandler(this.repositoryItemCheckEdit3_EditValueChanged);
            // 
            // mnuZoneOfInfluence
            // 
            resources.ApplyResources(this.mnuZoneOfInfluence, "mnuZoneOfInfluence");
            this.mnuZoneOfInfluence.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuZoneOfInfluence.Edit = this.repositoryItemCheckEdit2;
            this.mnuZoneOfInfluence.EditValue = false;
            this.mnuZoneOfInfluence.Id = 46;
            this.mnuZoneOfInfluence.Name = "mnuZoneOfInfluence";
            this.mnuZoneOfInfluence.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // repositoryItemCheckEdit2
            // 
            resources.ApplyResources(this.repositoryItemCheckEdit2, "repositoryItemCheckEdit2");
            this.repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
            this.repositoryItemCheckEdit2.EditValueChanged += new System.EventHandler(this.repositoryItemCheckEdit2_EditValueChanged);
            // 
            // mnuShowNotDrilled
            // 
            resources.ApplyResources(this.mnuShowNotDrilled, "mnuShowNotDrilled");
            this.mnuShowNotDrilled.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuShowNotDrilled.Edit = this.repositoryItemCheckEdit4;
            this.mnuShowNotDrilled.EditValue = false;
            this.mnuShowNotDrilled.Id = 47;
            this.mnuShowNotDrilled.Name = "mnuShowNotDrilled";
            this.mnuShowNotDrilled.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // repositoryItemCheckEdit4
            // 
            resources.ApplyResources(this.repositoryItemCheckEdit4, "repositoryItemCheckEdit4");
            this.repositoryItemCheckEdit4.Name = "repositoryItemCheckEdit4";
            this.repositoryItemCheckEdit4.EditValueChanged += new System.EventHandler(this.repositoryItemCheckEdit4_EditValueChanged);
            // 
            // mnuShowAbandoned
            // 
            resources.ApplyResources(this.mnuShowAbandoned, "mnuShowAbandoned");
            this.mnuShowAbandoned.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuShowAbandoned.Edit = this.repositoryItemCheckEdit5;
            this.mnuShowAbandoned.EditValue = false;
            this.mnuShowAbandoned.Id = 48;
            this.mnuShowAbandoned.Name = "mnuShowAbandoned";
            this.mnuShowAbandoned.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // repositoryItemCheckEdit5
            // 
            resources.ApplyResources(this.repositoryItemCheckEdit5, "repositoryItemCheckEdit5");
            this.repositoryItemCheckEdit5.Name = "repositoryItemCheckEdit5";
            this.repositoryItemCheckEdit5.EditValueChanged += new System.EventHandler(this.repositoryItemCheckEdit5_EditValueChanged);
            // 
            // mnuMainIndicatorSize
            // 
            resources.ApplyResources(this.mnuMainIndicatorSize, "mnuMainIndicatorSize");
            this.mnuMainIndicatorSize.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuMainIndicatorSize.Edit = this.repositoryItemTrackBar1;
            this.mnuMainIndicatorSize.Id = 39;
            this.mnuMainIndicatorSize.Name = "mnuMainIndicatorSize";
            this.mnuMainIndicatorSize.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // repositoryItemTrackBar1
            // 
            this.repositoryItemTrackBar1.LabelAppearance.Options.UseTextOptions = true;
            this.repositoryItemTrackBar1.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.repositoryItemTrackBar1.Name = "repositoryItemTrackBar1";
            this.repositoryItemTrackBar1.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.repositoryItemTrackBar1_EditValueChanging);
            // 
            // bar3
            // 
            this.bar3.BarName = "Status bar";
            this.bar3.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
            this.bar3.DockCol = 0;
            this.bar3.DockRow = 0;
            this.bar3.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
            this.bar3.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuStatusMouseCoords)});
            this.bar3.OptionsBar.AllowQuickCustomization = false;
            this.bar3.OptionsBar.DrawDragBorder = false;
            this.bar3.OptionsBar.UseWholeRow = true;
            resources.ApplyResources(this.bar3, "bar3");
            // 
            // mnuStatusMouseCoords
            // 
            resources.ApplyResources(this.mnuStatusMouseCoords, "mnuStatusMouseCoords");
            this.mnuStatusMouseCoords.CategoryGuid = new System.Guid("c51b324f-1ab3-4de1-9a47-dba566bbdcd9");
            this.mnuStatusMouseCoords.Id = 11;
            this.mnuStatusMouseCoords.Name = "mnuStatusMouseCoords";
            // 
            // barAndDockingController1
            // 
            this.barAndDockingController1.PropertiesBar.AllowLinkLighting = false;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            resources.ApplyResources(this.barDockControlTop, "barDockControlTop");
            this.barDockControlTop.Manager = this.barManager1;
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            resources.ApplyResources(this.barDockControlBottom, "barDockControlBottom");
            this.barDockControlBottom.Manager = this.barManager1;
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            resources.ApplyResources(this.barDockControlLeft, "barDockControlLeft");
            this.barDockControlLeft.Manager = this.barManager1;
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            resources.ApplyResources(this.barDockControlRight, "barDockControlRight");
            this.barDockControlRight.Manager = this.barManager1;
            // 
            // imageCollection1
            // 
            resources.ApplyResources(this.imageCollection1, "imageCollection1");
            this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("imageCollection1.ImageStream")));
            this.imageCollection1.Images.SetKeyName(0, "OR2746_icons_RotateNorth.png");
            this.imageCollection1.Images.SetKeyName(1, "OR2746_icons_RotateNorth_disabled.png");
            this.imageCollection1.Images.SetKeyName(2, "OR2746_icons_Copy.png");
            this.imageCollection1.Images.SetKeyName(3, "OR2746_icons_Copy_disabled.png");
            this.imageCollection1.Images.SetKeyName(4, "OR2746_icons_Print.png");
            this.imageCollection1.Images.SetKeyName(5, "OR2746_icons_Print_disabled.png");
            this.imageCollection1.Images.SetKeyName(6, "OR2746_icons_ZoomArea.png");
            this.imageCollection1.Images.SetKeyName(7, "OR2746_icons_ZoomArea_disabled.png");
            this.imageCollection1.Images.SetKeyName(8, "aqua.bmp");
            this.imageCollection1.Images.SetKeyName(9, "blue.bmp");
            this.imageCollection1.Images.SetKeyName(10, "lime.bmp");
            this.imageCollection1.Images.SetKeyName(11, "red.bmp");
            this.imageCollection1.Images.SetKeyName(12, "yellow.bmp");
            this.imageCollection1.Images.SetKeyName(13, "OR2746_icons_pointer.png");
            this.imageCollection1.Images.SetKeyName(14, "OR2746_icons_Paste.png");
            this.imageCollection1.Images.SetKeyName(15, "OR2746_icons_Paste_disabled.png");
            this.imageCollection1.Images.SetKeyName(16, "OR2746_icons_ZoomOut.png");
            this.imageCollection1.Images.SetKeyName(17, "OR2746_icons_ZoomOut_disabled.png");
            this.imageCollection1.Images.SetKeyName(18, "OR2746_icons_ZoomIn.png");
            this.imageCollection1.Images.SetKeyName(19, "OR2746_icons_ZoomIn_disabled.png");
            this.imageCollection1.Images.SetKeyName(20, "Camera-32.png");
            this.imageCollection1.Images.SetKeyName(21, "OR2746_icons_Hand.png");
            this.imageCollection1.Images.SetKeyName(22, "OR2746_icons_Hand_disabled.png");
            this.imageCollection1.Images.SetKeyName(23, "OR2746_icons_ZoomIn.png");
            this.imageCollection1.Images.SetKeyName(24, "OR2746_icons_ZoomIn_disabled.png");
            this.imageCollection1.Images.SetKeyName(25, "OR2746_icons_ZoomOut.png");
            this.imageCollection1.Images.SetKeyName(26, "OR2746_icons_ZoomOut_disabled.png");
            this.imageCollection1.Images.SetKeyName(27, "OR2746_icons_ZoomSelected.png");
            this.imageCollection1.Images.SetKeyName(28, "OR2746_icons_ZoomSelected_disabled.png");
            this.imageCollection1.Images.SetKeyName(29, "OR2746_Icons_Textbigger.png");
            this.imageCollection1.Images.SetKeyName(30, "OR2746_Icons_Textsmaller.png");
            this.imageCollection1.Images.SetKeyName(31, "OR2746_Icons_Preferences.png");
            this.imageCollection1.Images.SetKeyName(32, "OR2746_Icons_Preferences_disabled.png");
            this.imageCollection1.Images.SetKeyName(33, "SP_Icon_Pan.png");
            this.imageCollection1.Images.SetKeyName(34, "SP_Icon_Pan_Disabled.png");
            this.imageCollection1.Images.SetKeyName(35, "SP_Icon_Rotate_3D.png");
            this.imageCollection1.Images.SetKeyName(36, "SP_Icon_Rotate_3D_Disabled.png");
            this.imageCollection1.Images.SetKeyName(37, "SP_Icon_Rotate_Orthoganal_View.png");
            this.imageCollection1.Images.SetKeyName(38, "SP_Icon_Rotate_Orthoganal_View_Disabled.png");
            this.imageCollection1.Images.SetKeyName(39, "SP_Icon_Zoom_Undo.png");
            this.imageCollection1.Images.SetKeyName(40, "SP_Icon_Zoom_Undo_Disabled.png");
            this.imageCollection1.Images.SetKeyName(41, "SP_Icon_Lock.png");
            this.imageCollection1.Images.SetKeyName(42, "SP_Icon_Lock_Disabled.png");
            this.imageCollection1.Images.SetKeyName(43, "SPS Link windows 22 x 22.png");
            // 
            // barStaticItem1
            // 
            resources.ApplyResources(this.barStaticItem1, "barStaticItem1");
            this.barStaticItem1.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.barStaticItem1.Id = 10;
            this.barStaticItem1.Name = "barStaticItem1";
            // 
            // mnuPopupCloseTool
            // 
            resources.ApplyResources(this.mnuPopupCloseTool, "mnuPopupCloseTool");
            this.mnuPopupCloseTool.Id = 15;
            this.mnuPopupCloseTool.Name = "mnuPopupCloseTool";
            // 
            // mnuViewResetOrientation
            // 
            resources.ApplyResources(this.mnuViewResetOrientation, "mnuViewResetOrientation");
            this.mnuViewResetOrientation.Id = 23;
            this.mnuViewResetOrientation.Name = "mnuViewResetOrientation";
            this.mnuViewResetOrientation.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mnuViewResetOrientation_ItemClick);
            // 
            // mnuMainNullTool
            // 
            resources.ApplyResources(this.mnuMainNullTool, "mnuMainNullTool");
            this.mnuMainNullTool.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuMainNullTool.Id = 25;
            this.mnuMainNullTool.Name = "mnuMainNullTool";
            // 
            // mnuViewPlanView
            // 
            resources.ApplyResources(this.mnuViewPlanView, "mnuViewPlanView");
            this.mnuViewPlanView.CategoryGuid = new System.Guid("c56a5bf8-d839-4829-b161-227ae02b74b4");
            this.mnuViewPlanView.Id = 28;
            this.mnuViewPlanView.Name = "mnuViewPlanView";
            this.mnuViewPlanView.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mnuViewPlanView_ItemClick);
            // 
            // mnuTemperatureResetFromBlastIq
            // 
            resources.ApplyResources(this.mnuTemperatureResetFromBlastIq, "mnuTemperatureResetFromBlastIq");
            this.mnuTemperatureResetFromBlastIq.Id = 42;
            this.mnuTemperatureResetFromBlastIq.Name = "mnuTemperatureResetFromBlastIq";
            this.mnuTemperatureResetFromBlastIq.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mnuTemperatureResetFromBlastIq_ItemClick);
            // 
            // mnuViewSetBlastOrientation
            // 
            resources.ApplyResources(this.mnuViewSetBlastOrientation, "mnuViewSetBlastOrientation");
            this.mnuViewSetBlastOrientation.Id = 49;
            this.mnuViewSetBlastOrientation.Name = "mnuViewSetBlastOrientation";
            // 
            // glControl
            // 
            this.glControl.AllowTabSelected = false;
            this.glControl.BackColor = System.Drawing.Color.Black;
            this.glControl.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.glControl, "glControl");
            this.glControl.GridMode = Galmevo.EVLibrary.EVGridMode.GridMode3DVertical;
            this.glControl.Name = "glControl";
            this.glControl.Perspective = false;
            this.barManager1.SetPopupContextMenu(this.glControl, this.popupMenuTools);
            this.glControl.ShowAxes = true;
            this.glControl.ViewCursor = System.Windows.Forms.Cursors.Default;
            this.glControl.VSync = false;
            this.glControl.Load += new System.EventHandler(this.evOpenGLControl1_Load);
            this.glControl.Paint += new System.Windows.Forms.PaintEventHandler(this.evOpenGLControl1_Paint);
            this.glControl.MouseEnter += new System.EventHandler(this.glControl_MouseEnter);
            this.glControl.MouseLeave += new System.EventHandler(this.glControl_MouseLeave);
            this.glControl.MouseHover += new System.EventHandler(this.glControl_MouseHover);
            this.glControl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.glControl_MouseMove);
            this.glControl.Resize += new System.EventHandler(this.evOpenGLControl1_Resize);
            // 
            // popupMenuTools
            // 
            this.popupMenuTools.Manager = this.barManager1;
            this.popupMenuTools.Name = "popupMenuTools";
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this.tabControlOptions);
            this.panelControl1.Controls.Add(this.listBoxSelection);
            this.panelControl1.Controls.Add(this.radioGroupCategory);
            resources.ApplyResources(this.panelControl1, "panelControl1");
            this.panelControl1.Name = "panelControl1";
            // 
            // tabControlOptions
            // 
            resources.ApplyResources(this.tabControlOptions, "tabControlOptions");
            this.tabControlOptions.Name = "tabControlOptions";
            this.tabControlOptions.SelectedTabPage = this.TSProximity;
            this.tabControlOptions.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.TSProximity,
            this.TSProfileMap,
            this.TSWaterRecharge,
            this.TSPowderFactor,
            this.TSEnergyFactor,
            this.TSLoadingAccuracy,
            this.TSTemperature,
            this.TSDrillDepth,
            this.TSDrillingVariance,
            this.TSDrillingAccruacy,
            this.TSHorizonAccuracy,
            this.TSStrataDefinition});
            this.tabControlOptions.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.tabControlOptions_SelectedPageChanged);
            // 
            // TSProximity
            // 
            this.TSProximity.Controls.Add(this.radioCollarProximityThresholdType);
            this.TSProximity.Controls.Add(this.labelUnitStr5);
            this.TSProximity.Controls.Add(this.btnHoleMeasurementTool);
            this.TSProximity.Controls.Add(this.spinThreshold);
            this.TSProximity.Controls.Add(this.labelControl1);
            this.TSProximity.Name = "TSProximity";
            resources.ApplyResources(this.TSProximity, "TSProximity");
            // 
            // radioCollarProximityThresholdType
            // 
            resources.ApplyResources(this.radioCollarProximityThresholdType, "radioCollarProximityThresholdType");
            this.radioCollarProximityThresholdType.MenuManager = this.barManager1;
            this.radioCollarProximityThresholdType.Name = "radioCollarProximityThresholdType";
            this.radioCollarProximityThresholdType.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioCollarProximityThresholdType.Properties.Appearance.Options.UseBackColor = true;
            this.radioCollarProximityThresholdType.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.radioCollarProximityThresholdType.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioCollarProximityThresholdType.Properties.Items"), resources.GetString("radioCollarProximityThresholdType.Properties.Items1")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioCollarProximityThresholdType.Properties.Items2"), resources.GetString("radioCollarProximityThresholdType.Properties.Items3"))});
            this.radioCollarProximityThresholdType.SelectedIndexChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelUnitStr5
            // 
            resources.ApplyResources(this.labelUnitStr5, "labelUnitStr5");
            this.labelUnitStr5.Name = "labelUnitStr5";
            // 
            // btnHoleMeasurementTool
            // 
            this.btnHoleMeasurementTool.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnHoleMeasurementTool.ImageOptions.Image")));
            resources.ApplyResources(this.btnHoleMeasurementTool, "btnHoleMeasurementTool");
            this.btnHoleMeasurementTool.Name = "btnHoleMeasurementTool";
            this.btnHoleMeasurementTool.Click += new System.EventHandler(this.btnHoleMeasurementTool_Click);
            // 
            // spinThreshold
            // 
            resources.ApplyResources(this.spinThreshold, "spinThreshold");
            this.spinThreshold.MenuManager = this.barManager1;
            this.spinThreshold.Name = "spinThreshold";
            this.spinThreshold.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("spinThreshold.Properties.Buttons"))))});
            this.spinThreshold.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinThreshold.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinThreshold.Properties.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.spinThreshold.Properties.MaxValue = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.spinThreshold.Properties.MinValue = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.spinThreshold.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelControl1
            // 
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Name = "labelControl1";
            // 
            // TSProfileMap
            // 
            this.TSProfileMap.Controls.Add(this.labelUnitStr6);
            this.TSProfileMap.Controls.Add(this.spinElevation);
            this.TSProfileMap.Controls.Add(this.labelControl2);
            this.TSProfileMap.Name = "TSProfileMap";
            resources.ApplyResources(this.TSProfileMap, "TSProfileMap");
            // 
            // labelUnitStr6
            // 
            resources.ApplyResources(this.labelUnitStr6, "labelUnitStr6");
            this.labelUnitStr6.Name = "labelUnitStr6";
            // 
            // spinElevation
            // 
            resources.ApplyResources(this.spinElevation, "spinElevation");
            this.spinElevation.MenuManager = this.barManager1;
            this.spinElevation.Name = "spinElevation";
            this.spinElevation.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("spinElevation.Properties.Buttons"))))});
            this.spinElevation.Properties.DisplayFormat.FormatString = "F0";
            this.spinElevation.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinElevation.Properties.EditFormat.FormatString = "F0";
            this.spinElevation.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinElevation.EditValueChanged += new System.EventHandler(this.spinElevation_EditValueChanged);
            // 
            // labelControl2
            // 
            resources.ApplyResources(this.labelControl2, "labelControl2");
            this.labelControl2.Name = "labelControl2";
            // 
            // TSWaterRecharge
            // 
            this.TSWaterRecharge.Controls.Add(this.radioRechargeUnit);
            this.TSWaterRecharge.Controls.Add(this.labelControl3);
            this.TSWaterRecharge.Controls.Add(this.labelUnitStr2);
            this.TSWaterRecharge.Controls.Add(this.labelControl5);
            this.TSWaterRecharge.Controls.Add(this.spinRechargeMax);
            this.TSWaterRecharge.Controls.Add(this.labelUnitStr1);
            this.TSWaterRecharge.Controls.Add(this.labelControl4);
            this.TSWaterRecharge.Controls.Add(this.spinRechargeMin);
            this.TSWaterRecharge.Name = "TSWaterRecharge";
            resources.ApplyResources(this.TSWaterRecharge, "TSWaterRecharge");
            // 
            // radioRechargeUnit
            // 
            resources.ApplyResources(this.radioRechargeUnit, "radioRechargeUnit");
            this.radioRechargeUnit.Name = "radioRechargeUnit";
            this.radioRechargeUnit.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioRechargeUnit.Properties.Appearance.Options.UseBackColor = true;
            this.radioRechargeUnit.Properties.Columns = 2;
            this.radioRechargeUnit.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioRechargeUnit.Properties.Items"), resources.GetString("radioRechargeUnit.Properties.Items1")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioRechargeUnit.Properties.Items2"), resources.GetString("radioRechargeUnit.Properties.Items3"))});
            this.radioRechargeUnit.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelControl3
            // 
            resources.ApplyResources(this.labelControl3, "labelControl3");
            this.labelControl3.Name = "labelControl3";
            // 
            // labelUnitStr2
            // 
            resources.ApplyResources(this.labelUnitStr2, "labelUnitStr2");
            this.labelUnitStr2.Name = "labelUnitStr2";
            // 
            // labelControl5
            // 
            resources.ApplyResources(this.labelControl5, "labelControl5");
            this.labelControl5.Name = "labelControl5";
            // 
            // spinRechargeMax
            // 
            resources.ApplyResources(this.spinRechargeMax, "spinRechargeMax");
            this.spinRechargeMax.Name = "spinRechargeMax";
            this.spinRechargeMax.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.spinRechargeMax.Tag = "WATER_RECHARGE";
            this.spinRechargeMax.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelUnitStr1
            // 
            resources.ApplyResources(this.labelUnitStr1, "labelUnitStr1");
            this.labelUnitStr1.Name = "labelUnitStr1";
            // 
            // labelControl4
            // 
            resources.ApplyResources(this.labelControl4, "labelControl4");
            this.labelControl4.Name = "labelControl4";
            // 
            // spinRechargeMin
            // 
            resources.ApplyResources(this.spinRechargeMin, "spinRechargeMin");
            this.spinRechargeMin.Name = "spinRechargeMin";
            this.spinRechargeMin.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.spinRechargeMin.Tag = "WATER_RECHARGE";
            this.spinRechargeMin.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // TSPowderFactor
            // 
            this.TSPowderFactor.Controls.Add(this.radioGroupPowderFactorMode);
            this.TSPowderFactor.Controls.Add(this.labelUnitStr4);
            this.TSPowderFactor.Controls.Add(this.labelControl7);
            this.TSPowderFactor.Controls.Add(this.spinPowderFactorMax);
            this.TSPowderFactor.Controls.Add(this.labelUnitStr3);
            this.TSPowderFactor.Controls.Add(this.labelControl6);
            this.TSPowderFactor.Controls.Add(this.spinPowderFactorMin);
            this.TSPowderFactor.Name = "TSPowderFactor";
            resources.ApplyResources(this.TSPowderFactor, "TSPowderFactor");
            // 
            // radioGroupPowderFactorMode
            // 
            resources.ApplyResources(this.radioGroupPowderFactorMode, "radioGroupPowderFactorMode");
            this.radioGroupPowderFactorMode.MenuManager = this.barManager1;
            this.radioGroupPowderFactorMode.Name = "radioGroupPowderFactorMode";
            this.radioGroupPowderFactorMode.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroupPowderFactorMode.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupPowderFactorMode.Properties.Columns = 1;
            this.radioGroupPowderFactorMode.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupPowderFactorMode.Properties.Items"), resources.GetString("radioGroupPowderFactorMode.Properties.Items1")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupPowderFactorMode.Properties.Items2"), resources.GetString("radioGroupPowderFactorMode.Properties.Items3")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupPowderFactorMode.Properties.Items4"), resources.GetString("radioGroupPowderFactorMode.Properties.Items5"))});
            this.radioGroupPowderFactorMode.SelectedIndexChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelUnitStr4
            // 
            resources.ApplyResources(this.labelUnitStr4, "labelUnitStr4");
            this.labelUnitStr4.Name = "labelUnitStr4";
            // 
            // labelControl7
            // 
            resources.ApplyResources(this.labelControl7, "labelControl7");
            this.labelControl7.Name = "labelControl7";
            // 
            // spinPowderFactorMax
            // 
            resources.ApplyResources(this.spinPowderFactorMax, "spinPowderFactorMax");
            this.spinPowderFactorMax.Name = "spinPowderFactorMax";
            this.spinPowderFactorMax.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.spinPowderFactorMax.Tag = "POWDER_FACTOR";
            this.spinPowderFactorMax.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelUnitStr3
            // 
            resources.ApplyResources(this.labelUnitStr3, "labelUnitStr3");
            this.labelUnitStr3.Name = "labelUnitStr3";
            // 
            // labelControl6
            // 
            resources.ApplyResources(this.labelControl6, "labelControl6");
            this.labelControl6.Name = "labelControl6";
            // 
            // spinPowderFactorMin
            // 
            resources.ApplyResources(this.spinPowderFactorMin, "spinPowderFactorMin");
            this.spinPowderFactorMin.Name = "spinPowderFactorMin";
            this.spinPowderFactorMin.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.spinPowderFactorMin.Tag = "POWDER_FACTOR";
            this.spinPowderFactorMin.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // TSEnergyFactor
            // 
            this.TSEnergyFactor.Controls.Add(this.radioGroupEnergyFactorMode);
            this.TSEnergyFactor.Controls.Add(this.labelUnitStr14);
            this.TSEnergyFactor.Controls.Add(this.labelControl16);
            this.TSEnergyFactor.Controls.Add(this.spinEnergyFactorMax);
            this.TSEnergyFactor.Controls.Add(this.labelUnitStr13);
            this.TSEnergyFactor.Controls.Add(this.labelControl18);
            this.TSEnergyFactor.Controls.Add(this.spinEnergyFactorMin);
            this.TSEnergyFactor.Name = "TSEnergyFactor";
            resources.ApplyResources(this.TSEnergyFactor, "TSEnergyFactor");
            // 
            // radioGroupEnergyFactorMode
            // 
            resources.ApplyResources(this.radioGroupEnergyFactorMode, "radioGroupEnergyFactorMode");
            this.radioGroupEnergyFactorMode.MenuManager = this.barManager1;
            this.radioGroupEnergyFactorMode.Name = "radioGroupEnergyFactorMode";
            this.radioGroupEnergyFactorMode.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroupEnergyFactorMode.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupEnergyFactorMode.Properties.Columns = 1;
            this.radioGroupEnergyFactorMode.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupEnergyFactorMode.Properties.Items"), resources.GetString("radioGroupEnergyFactorMode.Properties.Items1")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupEnergyFactorMode.Properties.Items2"), resources.GetString("radioGroupEnergyFactorMode.Properties.Items3")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupEnergyFactorMode.Properties.Items4"), resources.GetString("radioGroupEnergyFactorMode.Properties.Items5"))});
            this.radioGroupEnergyFactorMode.SelectedIndexChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelUnitStr14
            // 
            resources.ApplyResources(this.labelUnitStr14, "labelUnitStr14");
            this.labelUnitStr14.Name = "labelUnitStr14";
            // 
            // labelControl16
            // 
            resources.ApplyResources(this.labelControl16, "labelControl16");
            this.labelControl16.Name = "labelControl16";
            // 
            // spinEnergyFactorMax
            // 
            resources.ApplyResources(this.spinEnergyFactorMax, "spinEnergyFactorMax");
            this.spinEnergyFactorMax.Name = "spinEnergyFactorMax";
            this.spinEnergyFactorMax.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.spinEnergyFactorMax.Tag = "ENERGY_FACTOR";
            this.spinEnergyFactorMax.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelUnitStr13
            // 
            resources.ApplyResources(this.labelUnitStr13, "labelUnitStr13");
            this.labelUnitStr13.Name = "labelUnitStr13";
            // 
            // labelControl18
            // 
            resources.ApplyResources(this.labelControl18, "labelControl18");
            this.labelControl18.Name = "labelControl18";
            // 
            // spinEnergyFactorMin
            // 
            resources.ApplyResources(this.spinEnergyFactorMin, "spinEnergyFactorMin");
            this.spinEnergyFactorMin.Name = "spinEnergyFactorMin";
            this.spinEnergyFactorMin.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.spinEnergyFactorMin.Tag = "ENERGY_FACTOR";
            this.spinEnergyFactorMin.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // TSLoadingAccuracy
            // 
            this.TSLoadingAccuracy.Controls.Add(this.ucChargeSelector);
            this.TSLoadingAccuracy.Controls.Add(this.panelControl2);
            this.TSLoadingAccuracy.Name = "TSLoadingAccuracy";
            resources.ApplyResources(this.TSLoadingAccuracy, "TSLoadingAccuracy");
            // 
            // ucChargeSelector
            // 
            this.ucChargeSelector.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("ucChargeSelector.Appearance.Font")));
            this.ucChargeSelector.Appearance.Options.UseFont = true;
            this.ucChargeSelector.ChargesOnly = false;
            this.ucChargeSelector.DeckCount = 1;
            resources.ApplyResources(this.ucChargeSelector, "ucChargeSelector");
            this.ucChargeSelector.Name = "ucChargeSelector";
            this.ucChargeSelector.SelectedDeck = 1;
            // 
            // panelControl2
            // 
            this.panelControl2.Controls.Add(this.labelUnitStr15);
            this.panelControl2.Controls.Add(this.spinLoadingAccuracyToleranceKg);
            this.panelControl2.Controls.Add(this.checkLoadingAccuracyUserDefinedTolerances);
            this.panelControl2.Controls.Add(this.btnLoadingAccuracySetTolerances);
            this.panelControl2.Controls.Add(this.radioGroupLoadingAccuracyType);
            this.panelControl2.Controls.Add(this.labelControl12);
            this.panelControl2.Controls.Add(this.comboLoadingAccuracyCompareTo);
            this.panelControl2.Controls.Add(this.labelControl8);
            this.panelControl2.Controls.Add(this.chkShowTolerance);
            this.panelControl2.Controls.Add(this.spinLoadingAccuracyTolerancePC);
            resources.ApplyResources(this.panelControl2, "panelControl2");
            this.panelControl2.Name = "panelControl2";
            // 
            // labelUnitStr15
            // 
            resources.ApplyResources(this.labelUnitStr15, "labelUnitStr15");
            this.labelUnitStr15.Name = "labelUnitStr15";
            // 
            // spinLoadingAccuracyToleranceKg
            // 
            resources.ApplyResources(this.spinLoadingAccuracyToleranceKg, "spinLoadingAccuracyToleranceKg");
            this.spinLoadingAccuracyToleranceKg.Name = "spinLoadingAccuracyToleranceKg";
            this.spinLoadingAccuracyToleranceKg.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("spinLoadingAccuracyToleranceKg.Properties.Buttons"))))});
            this.spinLoadingAccuracyToleranceKg.Properties.DisplayFormat.FormatString = "F0";
            this.spinLoadingAccuracyToleranceKg.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinLoadingAccuracyToleranceKg.Properties.EditFormat.FormatString = "F0";
            this.spinLoadingAccuracyToleranceKg.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinLoadingAccuracyToleranceKg.Properties.MaskSettings.Set("mask", "F0");
            this.spinLoadingAccuracyToleranceKg.Properties.MaxValue = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.spinLoadingAccuracyToleranceKg.Properties.MinValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spinLoadingAccuracyToleranceKg.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // checkLoadingAccuracyUserDefinedTolerances
            // 
            resources.ApplyResources(this.checkLoadingAccuracyUserDefinedTolerances, "checkLoadingAccuracyUserDefinedTolerances");
            this.checkLoadingAccuracyUserDefinedTolerances.MenuManager = this.barManager1;
            this.checkLoadingAccuracyUserDefinedTolerances.Name = "checkLoadingAccuracyUserDefinedTolerances";
            this.checkLoadingAccuracyUserDefinedTolerances.Properties.Caption = resources.GetString("checkLoadingAccuracyUserDefinedTolerances.Properties.Caption");
            this.checkLoadingAccuracyUserDefinedTolerances.CheckedChanged += new System.EventHandler(this.checkLoadingAccuracyUserDefinedTolerances_CheckedChanged);
            // 
            // btnLoadingAccuracySetTolerances
            // 
            resources.ApplyResources(this.btnLoadingAccuracySetTolerances, "btnLoadingAccuracySetTolerances");
            this.btnLoadingAccuracySetTolerances.Name = "btnLoadingAccuracySetTolerances";
            this.btnLoadingAccuracySetTolerances.Click += new System.EventHandler(this.btnLoadingAccuracySetTolerances_Click);
            // 
            // radioGroupLoadingAccuracyType
            // 
            resources.ApplyResources(this.radioGroupLoadingAccuracyType, "radioGroupLoadingAccuracyType");
            this.radioGroupLoadingAccuracyType.MenuManager = this.barManager1;
            this.radioGroupLoadingAccuracyType.Name = "radioGroupLoadingAccuracyType";
            this.radioGroupLoadingAccuracyType.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroupLoadingAccuracyType.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupLoadingAccuracyType.Properties.Columns = 1;
            this.radioGroupLoadingAccuracyType.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupLoadingAccuracyType.Properties.Items"), resources.GetString("radioGroupLoadingAccuracyType.Properties.Items1")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupLoadingAccuracyType.Properties.Items2"), resources.GetString("radioGroupLoadingAccuracyType.Properties.Items3")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupLoadingAccuracyType.Properties.Items4"), resources.GetString("radioGroupLoadingAccuracyType.Properties.Items5")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupLoadingAccuracyType.Properties.Items6"), resources.GetString("radioGroupLoadingAccuracyType.Properties.Items7"))});
            this.radioGroupLoadingAccuracyType.SelectedIndexChanged += new System.EventHandler(this.radioGroupLoadingAccuracyType_SelectedIndexChanged);
            // 
            // labelControl12
            // 
            resources.ApplyResources(this.labelControl12, "labelControl12");
            this.labelControl12.Name = "labelControl12";
            // 
            // comboLoadingAccuracyCompareTo
            // 
            resources.ApplyResources(this.comboLoadingAccuracyCompareTo, "comboLoadingAccuracyCompareTo");
            this.comboLoadingAccuracyCompareTo.MenuManager = this.barManager1;
            this.comboLoadingAccuracyCompareTo.Name = "comboLoadingAccuracyCompareTo";
            this.comboLoadingAccuracyCompareTo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("comboLoadingAccuracyCompareTo.Properties.Buttons"))))});
            this.comboLoadingAccuracyCompareTo.Properties.Items.AddRange(new object[] {
            resources.GetString("comboLoadingAccuracyCompareTo.Properties.Items"),
            resources.GetString("comboLoadingAccuracyCompareTo.Properties.Items1")});
            this.comboLoadingAccuracyCompareTo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboLoadingAccuracyCompareTo.SelectedIndexChanged += new System.EventHandler(this.comboLoadingAccuracyCompareTo_SelectedIndexChanged);
            // 
            // labelControl8
            // 
            resources.ApplyResources(this.labelControl8, "labelControl8");
            this.labelControl8.Name = "labelControl8";
            // 
            // chkShowTolerance
            // 
            resources.ApplyResources(this.chkShowTolerance, "chkShowTolerance");
            this.chkShowTolerance.MenuManager = this.barManager1;
            this.chkShowTolerance.Name = "chkShowTolerance";
            this.chkShowTolerance.Properties.Caption = resources.GetString("chkShowTolerance.Properties.Caption");
            this.chkShowTolerance.CheckedChanged += new System.EventHandler(this.chkShowTolerance_CheckedChanged);
            // 
            // spinLoadingAccuracyTolerancePC
            // 
            resources.ApplyResources(this.spinLoadingAccuracyTolerancePC, "spinLoadingAccuracyTolerancePC");
            this.spinLoadingAccuracyTolerancePC.Name = "spinLoadingAccuracyTolerancePC";
            this.spinLoadingAccuracyTolerancePC.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("spinLoadingAccuracyTolerancePC.Properties.Buttons"))))});
            this.spinLoadingAccuracyTolerancePC.Properties.DisplayFormat.FormatString = "p0";
            this.spinLoadingAccuracyTolerancePC.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinLoadingAccuracyTolerancePC.Properties.EditFormat.FormatString = "p0";
            this.spinLoadingAccuracyTolerancePC.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinLoadingAccuracyTolerancePC.Properties.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.spinLoadingAccuracyTolerancePC.Properties.MaskSettings.Set("mask", "p0");
            this.spinLoadingAccuracyTolerancePC.Properties.MaxValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spinLoadingAccuracyTolerancePC.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // TSTemperature
            // 
            this.TSTemperature.Controls.Add(this.btnTemperatureResetToDefault);
            this.TSTemperature.Controls.Add(this.colorPickExtreme);
            this.TSTemperature.Controls.Add(this.colorPickHot);
            this.TSTemperature.Controls.Add(this.colorPickWarm);
            this.TSTemperature.Controls.Add(this.colorPickCold);
            this.TSTemperature.Controls.Add(this.labelUnitStr8);
            this.TSTemperature.Controls.Add(this.spinExtremeTemperature);
            this.TSTemperature.Controls.Add(this.labelControl10);
            this.TSTemperature.Controls.Add(this.labelUnitStr7);
            this.TSTemperature.Controls.Add(this.labelUnitStr9);
            this.TSTemperature.Controls.Add(this.spinHotTemperature);
            this.TSTemperature.Controls.Add(this.spinWarmTemperature);
            this.TSTemperature.Controls.Add(this.labelControl13);
            this.TSTemperature.Controls.Add(this.labelControl14);
            this.TSTemperature.Name = "TSTemperature";
            resources.ApplyResources(this.TSTemperature, "TSTemperature");
            // 
            // btnTemperatureResetToDefault
            // 
            this.btnTemperatureResetToDefault.DropDownControl = this.popupTemperatureReset;
            resources.ApplyResources(this.btnTemperatureResetToDefault, "btnTemperatureResetToDefault");
            this.btnTemperatureResetToDefault.MenuManager = this.barManager1;
            this.btnTemperatureResetToDefault.Name = "btnTemperatureResetToDefault";
            this.btnTemperatureResetToDefault.Click += new System.EventHandler(this.btnTemperatureResetToDefault_Click);
            // 
            // popupTemperatureReset
            // 
            this.popupTemperatureReset.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.mnuTemperatureResetFromBlastIq)});
            this.popupTemperatureReset.Manager = this.barManager1;
            this.popupTemperatureReset.Name = "popupTemperatureReset";
            // 
            // colorPickExtreme
            // 
            resources.ApplyResources(this.colorPickExtreme, "colorPickExtreme");
            this.colorPickExtreme.Name = "colorPickExtreme";
            this.colorPickExtreme.Properties.AutomaticColor = System.Drawing.Color.Black;
            this.colorPickExtreme.Properties.AutomaticColorButtonCaption = "Default";
            this.colorPickExtreme.Properties.ColorDialogOptions.AllowTransparency = false;
            this.colorPickExtreme.Properties.ColorDialogOptions.ShowTabs = DevExpress.XtraEditors.ShowTabs.RGBModel;
            this.colorPickExtreme.Properties.ShowNullValuePrompt = DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorFocused | DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorReadOnly;
            this.colorPickExtreme.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // colorPickHot
            // 
            resources.ApplyResources(this.colorPickHot, "colorPickHot");
            this.colorPickHot.Name = "colorPickHot";
            this.colorPickHot.Properties.AutomaticColor = System.Drawing.Color.Black;
            this.colorPickHot.Properties.AutomaticColorButtonCaption = "Default";
            this.colorPickHot.Properties.ColorDialogOptions.AllowTransparency = false;
            this.colorPickHot.Properties.ColorDialogOptions.ShowTabs = DevExpress.XtraEditors.ShowTabs.RGBModel;
            this.colorPickHot.Properties.ShowNullValuePrompt = DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorFocused | DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorReadOnly;
            this.colorPickHot.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // colorPickWarm
            // 
            resources.ApplyResources(this.colorPickWarm, "colorPickWarm");
            this.colorPickWarm.Name = "colorPickWarm";
            this.colorPickWarm.Properties.AutomaticColor = System.Drawing.Color.Black;
            this.colorPickWarm.Properties.AutomaticColorButtonCaption = "Default";
            this.colorPickWarm.Properties.ColorDialogOptions.AllowTransparency = false;
            this.colorPickWarm.Properties.ColorDialogOptions.ShowTabs = DevExpress.XtraEditors.ShowTabs.RGBModel;
            this.colorPickWarm.Properties.ShowNullValuePrompt = DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorFocused | DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorReadOnly;
            this.colorPickWarm.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // colorPickCold
            // 
            resources.ApplyResources(this.colorPickCold, "colorPickCold");
            this.colorPickCold.Name = "colorPickCold";
            this.colorPickCold.Properties.AutomaticColor = System.Drawing.Color.Black;
            this.colorPickCold.Properties.AutomaticColorButtonCaption = "Default";
            this.colorPickCold.Properties.ColorDialogOptions.AllowTransparency = false;
            this.colorPickCold.Properties.ColorDialogOptions.ShowTabs = DevExpress.XtraEditors.ShowTabs.RGBModel;
            this.colorPickCold.Properties.ShowNullValuePrompt = DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorFocused | DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorReadOnly;
            this.colorPickCold.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelUnitStr8
            // 
            resources.ApplyResources(this.labelUnitStr8, "labelUnitStr8");
            this.labelUnitStr8.Name = "labelUnitStr8";
            // 
            // spinExtremeTemperature
            // 
            resources.ApplyResources(this.spinExtremeTemperature, "spinExtremeTemperature");
            this.spinExtremeTemperature.Name = "spinExtremeTemperature";
            this.spinExtremeTemperature.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.spinExtremeTemperature.Properties.DisplayFormat.FormatString = "f0";
            this.spinExtremeTemperature.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinExtremeTemperature.Properties.EditFormat.FormatString = "f0";
            this.spinExtremeTemperature.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinExtremeTemperature.Properties.Mask.EditMask = resources.GetString("spinExtremeTemperature.Properties.Mask.EditMask");
            this.spinExtremeTemperature.Properties.MaxValue = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.spinExtremeTemperature.Properties.ShowNullValuePrompt = DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorFocused | DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorReadOnly;
            this.spinExtremeTemperature.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelControl10
            // 
            resources.ApplyResources(this.labelControl10, "labelControl10");
            this.labelControl10.Name = "labelControl10";
            // 
            // labelUnitStr7
            // 
            resources.ApplyResources(this.labelUnitStr7, "labelUnitStr7");
            this.labelUnitStr7.Name = "labelUnitStr7";
            // 
            // labelUnitStr9
            // 
            resources.ApplyResources(this.labelUnitStr9, "labelUnitStr9");
            this.labelUnitStr9.Name = "labelUnitStr9";
            // 
            // spinHotTemperature
            // 
            resources.ApplyResources(this.spinHotTemperature, "spinHotTemperature");
            this.spinHotTemperature.Name = "spinHotTemperature";
            this.spinHotTemperature.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.spinHotTemperature.Properties.DisplayFormat.FormatString = "f0";
            this.spinHotTemperature.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinHotTemperature.Properties.EditFormat.FormatString = "f0";
            this.spinHotTemperature.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinHotTemperature.Properties.Mask.EditMask = resources.GetString("spinHotTemperature.Properties.Mask.EditMask");
            this.spinHotTemperature.Properties.MaxValue = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.spinHotTemperature.Properties.ShowNullValuePrompt = DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorFocused | DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorReadOnly;
            this.spinHotTemperature.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // spinWarmTemperature
            // 
            resources.ApplyResources(this.spinWarmTemperature, "spinWarmTemperature");
            this.spinWarmTemperature.Name = "spinWarmTemperature";
            this.spinWarmTemperature.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.spinWarmTemperature.Properties.DisplayFormat.FormatString = "f0";
            this.spinWarmTemperature.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinWarmTemperature.Properties.EditFormat.FormatString = "f0";
            this.spinWarmTemperature.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinWarmTemperature.Properties.Mask.EditMask = resources.GetString("spinWarmTemperature.Properties.Mask.EditMask");
            this.spinWarmTemperature.Properties.MaxValue = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.spinWarmTemperature.Properties.ShowNullValuePrompt = DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorFocused | DevExpress.XtraEditors.ShowNullValuePromptOptions.EditorReadOnly;
            this.spinWarmTemperature.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelControl13
            // 
            resources.ApplyResources(this.labelControl13, "labelControl13");
            this.labelControl13.Name = "labelControl13";
            // 
            // labelControl14
            // 
            resources.ApplyResources(this.labelControl14, "labelControl14");
            this.labelControl14.Name = "labelControl14";
            // 
            // TSDrillDepth
            // 
            this.TSDrillDepth.Controls.Add(this.ucToleranceRangeEditor1);
            this.TSDrillDepth.Controls.Add(this.comboDrillDepthCompare);
            this.TSDrillDepth.Controls.Add(this.labelControl11);
            this.TSDrillDepth.Name = "TSDrillDepth";
            resources.ApplyResources(this.TSDrillDepth, "TSDrillDepth");
            // 
            // ucToleranceRangeEditor1
            // 
            resources.ApplyResources(this.ucToleranceRangeEditor1, "ucToleranceRangeEditor1");
            this.ucToleranceRangeEditor1.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("ucToleranceRangeEditor1.Appearance.Font")));
            this.ucToleranceRangeEditor1.Appearance.Options.UseFont = true;
            this.ucToleranceRangeEditor1.MaxTolerance = 3D;
            this.ucToleranceRangeEditor1.MinTolerance = -1D;
            this.ucToleranceRangeEditor1.Name = "ucToleranceRangeEditor1";
            this.ucToleranceRangeEditor1.OnUpdate += new Galmevo.CommonDesign.Controls.ucToleranceRangeEditor.ToleranceRangeUpdateEventHandler(this.ucToleranceRangeEditor1_OnUpdate);
            // 
            // comboDrillDepthCompare
            // 
            resources.ApplyResources(this.comboDrillDepthCompare, "comboDrillDepthCompare");
            this.comboDrillDepthCompare.MenuManager = this.barManager1;
            this.comboDrillDepthCompare.Name = "comboDrillDepthCompare";
            this.comboDrillDepthCompare.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("comboDrillDepthCompare.Properties.Buttons"))))});
            this.comboDrillDepthCompare.Properties.Items.AddRange(new object[] {
            resources.GetString("comboDrillDepthCompare.Properties.Items"),
            resources.GetString("comboDrillDepthCompare.Properties.Items1"),
            resources.GetString("comboDrillDepthCompare.Properties.Items2"),
            resources.GetString("comboDrillDepthCompare.Properties.Items3"),
            resources.GetString("comboDrillDepthCompare.Properties.Items4"),
            resources.GetString("comboDrillDepthCompare.Properties.Items5")});
            this.comboDrillDepthCompare.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboDrillDepthCompare.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelControl11
            // 
            resources.ApplyResources(this.labelControl11, "labelControl11");
            this.labelControl11.Name = "labelControl11";
            // 
            // TSDrillingVariance
            // 
            this.TSDrillingVariance.Controls.Add(this.btnDrillingVarianceSetTolerances);
            this.TSDrillingVariance.Controls.Add(this.checkUseHoleTypeTolerances);
            this.TSDrillingVariance.Controls.Add(this.checkDrillingVarianceAtToe);
            this.TSDrillingVariance.Controls.Add(this.labelUnitStr12);
            this.TSDrillingVariance.Controls.Add(this.spinDrillingVarianceThreshold);
            this.TSDrillingVariance.Controls.Add(this.labelControl15);
            this.TSDrillingVariance.Name = "TSDrillingVariance";
            resources.ApplyResources(this.TSDrillingVariance, "TSDrillingVariance");
            // 
            // btnDrillingVarianceSetTolerances
            // 
            resources.ApplyResources(this.btnDrillingVarianceSetTolerances, "btnDrillingVarianceSetTolerances");
            this.btnDrillingVarianceSetTolerances.Name = "btnDrillingVarianceSetTolerances";
            this.btnDrillingVarianceSetTolerances.Click += new System.EventHandler(this.btnDrillingVarianceSetTolerances_Click);
            // 
            // checkUseHoleTypeTolerances
            // 
            resources.ApplyResources(this.checkUseHoleTypeTolerances, "checkUseHoleTypeTolerances");
            this.checkUseHoleTypeTolerances.MenuManager = this.barManager1;
            this.checkUseHoleTypeTolerances.Name = "checkUseHoleTypeTolerances";
            this.checkUseHoleTypeTolerances.Properties.Caption = resources.GetString("checkUseHoleTypeTolerances.Properties.Caption");
            this.checkUseHoleTypeTolerances.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // checkDrillingVarianceAtToe
            // 
            resources.ApplyResources(this.checkDrillingVarianceAtToe, "checkDrillingVarianceAtToe");
            this.checkDrillingVarianceAtToe.MenuManager = this.barManager1;
            this.checkDrillingVarianceAtToe.Name = "checkDrillingVarianceAtToe";
            this.checkDrillingVarianceAtToe.Properties.Caption = resources.GetString("checkDrillingVarianceAtToe.Properties.Caption");
            this.checkDrillingVarianceAtToe.CheckedChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelUnitStr12
            // 
            resources.ApplyResources(this.labelUnitStr12, "labelUnitStr12");
            this.labelUnitStr12.Name = "labelUnitStr12";
            // 
            // spinDrillingVarianceThreshold
            // 
            resources.ApplyResources(this.spinDrillingVarianceThreshold, "spinDrillingVarianceThreshold");
            this.spinDrillingVarianceThreshold.MenuManager = this.barManager1;
            this.spinDrillingVarianceThreshold.Name = "spinDrillingVarianceThreshold";
            this.spinDrillingVarianceThreshold.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("spinDrillingVarianceThreshold.Properties.Buttons"))))});
            this.spinDrillingVarianceThreshold.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinDrillingVarianceThreshold.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinDrillingVarianceThreshold.Properties.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.spinDrillingVarianceThreshold.Properties.MaxValue = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.spinDrillingVarianceThreshold.Properties.MinValue = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.spinDrillingVarianceThreshold.EditValueChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelControl15
            // 
            resources.ApplyResources(this.labelControl15, "labelControl15");
            this.labelControl15.Name = "labelControl15";
            // 
            // TSDrillingAccruacy
            // 
            this.TSDrillingAccruacy.Controls.Add(this.checkDrillingAccuracyWithinTolerance);
            this.TSDrillingAccruacy.Controls.Add(this.checkDrillingAccuracyOverdrill);
            this.TSDrillingAccruacy.Controls.Add(this.checkDrillingAccuracyUnderdrill);
            this.TSDrillingAccruacy.Controls.Add(this.labelControl9);
            this.TSDrillingAccruacy.Controls.Add(this.checkDrillingAccuracyShowVariance);
            this.TSDrillingAccruacy.Controls.Add(this.comboDrillingAccuracyMode);
            this.TSDrillingAccruacy.Controls.Add(this.btnDrillingAccuracySetTolerances);
            this.TSDrillingAccruacy.Controls.Add(this.radioGroupDrillingAccuracyMode);
            this.TSDrillingAccruacy.Name = "TSDrillingAccruacy";
            resources.ApplyResources(this.TSDrillingAccruacy, "TSDrillingAccruacy");
            // 
            // checkDrillingAccuracyWithinTolerance
            // 
            resources.ApplyResources(this.checkDrillingAccuracyWithinTolerance, "checkDrillingAccuracyWithinTolerance");
            this.checkDrillingAccuracyWithinTolerance.MenuManager = this.barManager1;
            this.checkDrillingAccuracyWithinTolerance.Name = "checkDrillingAccuracyWithinTolerance";
            this.checkDrillingAccuracyWithinTolerance.Properties.Caption = resources.GetString("checkDrillingAccuracyWithinTolerance.Properties.Caption");
            this.checkDrillingAccuracyWithinTolerance.CheckedChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // checkDrillingAccuracyOverdrill
            // 
            resources.ApplyResources(this.checkDrillingAccuracyOverdrill, "checkDrillingAccuracyOverdrill");
            this.checkDrillingAccuracyOverdrill.MenuManager = this.barManager1;
            this.checkDrillingAccuracyOverdrill.Name = "checkDrillingAccuracyOverdrill";
            this.checkDrillingAccuracyOverdrill.Properties.Caption = resources.GetString("checkDrillingAccuracyOverdrill.Properties.Caption");
            this.checkDrillingAccuracyOverdrill.CheckedChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // checkDrillingAccuracyUnderdrill
            // 
            resources.ApplyResources(this.checkDrillingAccuracyUnderdrill, "checkDrillingAccuracyUnderdrill");
            this.checkDrillingAccuracyUnderdrill.MenuManager = this.barManager1;
            this.checkDrillingAccuracyUnderdrill.Name = "checkDrillingAccuracyUnderdrill";
            this.checkDrillingAccuracyUnderdrill.Properties.Caption = resources.GetString("checkDrillingAccuracyUnderdrill.Properties.Caption");
            this.checkDrillingAccuracyUnderdrill.CheckedChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // labelControl9
            // 
            resources.ApplyResources(this.labelControl9, "labelControl9");
            this.labelControl9.Name = "labelControl9";
            // 
            // checkDrillingAccuracyShowVariance
            // 
            resources.ApplyResources(this.checkDrillingAccuracyShowVariance, "checkDrillingAccuracyShowVariance");
            this.checkDrillingAccuracyShowVariance.MenuManager = this.barManager1;
            this.checkDrillingAccuracyShowVariance.Name = "checkDrillingAccuracyShowVariance";
            this.checkDrillingAccuracyShowVariance.Properties.Caption = resources.GetString("checkDrillingAccuracyShowVariance.Properties.Caption");
            this.checkDrillingAccuracyShowVariance.CheckedChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // comboDrillingAccuracyMode
            // 
            resources.ApplyResources(this.comboDrillingAccuracyMode, "comboDrillingAccuracyMode");
            this.comboDrillingAccuracyMode.MenuManager = this.barManager1;
            this.comboDrillingAccuracyMode.Name = "comboDrillingAccuracyMode";
            this.comboDrillingAccuracyMode.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("comboDrillingAccuracyMode.Properties.Buttons"))))});
            this.comboDrillingAccuracyMode.Properties.Items.AddRange(new object[] {
            resources.GetString("comboDrillingAccuracyMode.Properties.Items"),
            resources.GetString("comboDrillingAccuracyMode.Properties.Items1")});
            this.comboDrillingAccuracyMode.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboDrillingAccuracyMode.SelectedIndexChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // btnDrillingAccuracySetTolerances
            // 
            resources.ApplyResources(this.btnDrillingAccuracySetTolerances, "btnDrillingAccuracySetTolerances");
            this.btnDrillingAccuracySetTolerances.Name = "btnDrillingAccuracySetTolerances";
            this.btnDrillingAccuracySetTolerances.Click += new System.EventHandler(this.btnDrillingAccuracySetTolerances_Click);
            // 
            // radioGroupDrillingAccuracyMode
            // 
            resources.ApplyResources(this.radioGroupDrillingAccuracyMode, "radioGroupDrillingAccuracyMode");
            this.radioGroupDrillingAccuracyMode.MenuManager = this.barManager1;
            this.radioGroupDrillingAccuracyMode.Name = "radioGroupDrillingAccuracyMode";
            this.radioGroupDrillingAccuracyMode.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroupDrillingAccuracyMode.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupDrillingAccuracyMode.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupDrillingAccuracyMode.Properties.Items"), resources.GetString("radioGroupDrillingAccuracyMode.Properties.Items1")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupDrillingAccuracyMode.Properties.Items2"), resources.GetString("radioGroupDrillingAccuracyMode.Properties.Items3")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupDrillingAccuracyMode.Properties.Items4"), resources.GetString("radioGroupDrillingAccuracyMode.Properties.Items5"))});
            this.radioGroupDrillingAccuracyMode.SelectedIndexChanged += new System.EventHandler(this.editor_EditValueChanged);
            // 
            // TSHorizonAccuracy
            // 
            this.TSHorizonAccuracy.Controls.Add(this.ucDeckSelector);
            this.TSHorizonAccuracy.Controls.Add(this.panelControl3);
            this.TSHorizonAccuracy.Name = "TSHorizonAccuracy";
            resources.ApplyResources(this.TSHorizonAccuracy, "TSHorizonAccuracy");
            // 
            // ucDeckSelector
            // 
            this.ucDeckSelector.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("ucDeckSelector.Appearance.Font")));
            this.ucDeckSelector.Appearance.Options.UseFont = true;
            this.ucDeckSelector.ChargesOnly = false;
            this.ucDeckSelector.DeckCount = 1;
            resources.ApplyResources(this.ucDeckSelector, "ucDeckSelector");
            this.ucDeckSelector.Name = "ucDeckSelector";
            this.ucDeckSelector.SelectedDeck = 1;
            // 
            // panelControl3
            // 
            this.panelControl3.Controls.Add(this.btnHorizonAccuracySetTolerances);
            this.panelControl3.Controls.Add(this.radioGroupHorizonAccuracyType);
            this.panelControl3.Controls.Add(this.labelControl17);
            this.panelControl3.Controls.Add(this.comboHorizonAccuracyCompareTo);
            this.panelControl3.Controls.Add(this.chkShowHorizonTolerances);
            resources.ApplyResources(this.panelControl3, "panelControl3");
            this.panelControl3.Name = "panelControl3";
            // 
            // btnHorizonAccuracySetTolerances
            // 
            resources.ApplyResources(this.btnHorizonAccuracySetTolerances, "btnHorizonAccuracySetTolerances");
            this.btnHorizonAccuracySetTolerances.Name = "btnHorizonAccuracySetTolerances";
            this.btnHorizonAccuracySetTolerances.Click += new System.EventHandler(this.btnHorizonAccuracySetTolerances_Click);
            // 
            // radioGroupHorizonAccuracyType
            // 
            resources.ApplyResources(this.radioGroupHorizonAccuracyType, "radioGroupHorizonAccuracyType");
            this.radioGroupHorizonAccuracyType.MenuManager = this.barManager1;
            this.radioGroupHorizonAccuracyType.Name = "radioGroupHorizonAccuracyType";
            this.radioGroupHorizonAccuracyType.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroupHorizonAccuracyType.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupHorizonAccuracyType.Properties.Columns = 1;
            this.radioGroupHorizonAccuracyType.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupHorizonAccuracyType.Properties.Items"), resources.GetString("radioGroupHorizonAccuracyType.Properties.Items1")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupHorizonAccuracyType.Properties.Items2"), resources.GetString("radioGroupHorizonAccuracyType.Properties.Items3"))});
            this.radioGroupHorizonAccuracyType.SelectedIndexChanged += new System.EventHandler(this.radioGroupHorizonAccuracyType_SelectedIndexChanged);
            // 
            // labelControl17
            // 
            resources.ApplyResources(this.labelControl17, "labelControl17");
            this.labelControl17.Name = "labelControl17";
            // 
            // comboHorizonAccuracyCompareTo
            // 
            resources.ApplyResources(this.comboHorizonAccuracyCompareTo, "comboHorizonAccuracyCompareTo");
            this.comboHorizonAccuracyCompareTo.MenuManager = this.barManager1;
            this.comboHorizonAccuracyCompareTo.Name = "comboHorizonAccuracyCompareTo";
            this.comboHorizonAccuracyCompareTo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("comboHorizonAccuracyCompareTo.Properties.Buttons"))))});
            this.comboHorizonAccuracyCompareTo.Properties.Items.AddRange(new object[] {
            resources.GetString("comboHorizonAccuracyCompareTo.Properties.Items"),
            resources.GetString("comboHorizonAccuracyCompareTo.Properties.Items1")});
            this.comboHorizonAccuracyCompareTo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboHorizonAccuracyCompareTo.SelectedIndexChanged += new System.EventHandler(this.comboHorizonAccuracyCompareTo_SelectedIndexChanged);
            // 
            // chkShowHorizonTolerances
            // 
            resources.ApplyResources(this.chkShowHorizonTolerances, "chkShowHorizonTolerances");
            this.chkShowHorizonTolerances.MenuManager = this.barManager1;
            this.chkShowHorizonTolerances.Name = "chkShowHorizonTolerances";
            this.chkShowHorizonTolerances.Properties.Caption = resources.GetString("chkShowHorizonTolerances.Properties.Caption");
            this.chkShowHorizonTolerances.CheckedChanged += new System.EventHandler(this.chkShowHorizonTolerances_CheckedChanged);
            // 
            // TSStrataDefinition
            // 
            this.TSStrataDefinition.Controls.Add(this.listboxGammaTraceNames);
            this.TSStrataDefinition.Controls.Add(this.btnStrataRules);
            this.TSStrataDefinition.Name = "TSStrataDefinition";
            resources.ApplyResources(this.TSStrataDefinition, "TSStrataDefinition");
            // 
            // listboxGammaTraceNames
            // 
            resources.ApplyResources(this.listboxGammaTraceNames, "listboxGammaTraceNames");
            this.listboxGammaTraceNames.Name = "listboxGammaTraceNames";
            this.listboxGammaTraceNames.SelectedIndexChanged += new System.EventHandler(this.listboxGammaTraceNames_SelectedIndexChanged);
            // 
            // btnStrataRules
            // 
            resources.ApplyResources(this.btnStrataRules, "btnStrataRules");
            this.btnStrataRules.Name = "btnStrataRules";
            this.btnStrataRules.Click += new System.EventHandler(this.btnStrataRules_Click);
            // 
            // listBoxSelection
            // 
            resources.ApplyResources(this.listBoxSelection, "listBoxSelection");
            this.listBoxSelection.Name = "listBoxSelection";
            this.listBoxSelection.SelectedIndexChanged += new System.EventHandler(this.listBoxSelection_SelectedIndexChanged);
            // 
            // radioGroupCategory
            // 
            resources.ApplyResources(this.radioGroupCategory, "radioGroupCategory");
            this.radioGroupCategory.MenuManager = this.barManager1;
            this.radioGroupCategory.Name = "radioGroupCategory";
            this.radioGroupCategory.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroupCategory.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupCategory.Properties.Columns = 1;
            this.radioGroupCategory.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupCategory.Properties.Items"), resources.GetString("radioGroupCategory.Properties.Items1")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupCategory.Properties.Items2"), resources.GetString("radioGroupCategory.Properties.Items3")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(resources.GetObject("radioGroupCategory.Properties.Items4"), resources.GetString("radioGroupCategory.Properties.Items5"))});
            this.radioGroupCategory.SelectedIndexChanged += new System.EventHandler(this.radioGroupCategory_SelectedIndexChanged);
            // 
            // flyoutPanel1
            // 
            this.flyoutPanel1.Controls.Add(this.flyoutPanelControl1);
            resources.ApplyResources(this.flyoutPanel1, "flyoutPanel1");
            this.flyoutPanel1.Name = "flyoutPanel1";
            // 
            // flyoutPanelControl1
            // 
            this.flyoutPanelControl1.Controls.Add(this.chartControl1);
            resources.ApplyResources(this.flyoutPanelControl1, "flyoutPanelControl1");
            this.flyoutPanelControl1.FlyoutPanel = this.flyoutPanel1;
            this.flyoutPanelControl1.Name = "flyoutPanelControl1";
            // 
            // xyDiagram1
            // 
            xyDiagram1.AxisX.DateTimeScaleOptions.AutoGrid = false;
            xyDiagram1.AxisX.DateTimeScaleOptions.GridAlignment = DevExpress.XtraCharts.DateTimeGridAlignment.Day;
            xyDiagram1.AxisX.Label.ResolveOverlappingOptions.AllowHide = ((bool)(resources.GetObject("resource.AllowHide")));
            xyDiagram1.AxisX.Label.TextPattern = "{V:d}";
            xyDiagram1.AxisX.VisibleInPanesSerializable = "-1";
            xyDiagram1.AxisY.VisibleInPanesSerializable = "-1";
            this.chartControl1.Diagram = xyDiagram1;
            resources.ApplyResources(this.chartControl1, "chartControl1");
            // 
            // chartControl1.Legend
            // 
            this.chartControl1.Legend.Name = "Default Legend";
            this.chartControl1.Legend.Visibility = DevExpress.Utils.DefaultBoolean.False;
            this.chartControl1.Name = "chartControl1";
            series1.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.DateTime;
            series1.DateTimeSummaryOptions.MeasureUnit = DevExpress.XtraCharts.DateTimeMeasureUnit.Minute;
            series1.DateTimeSummaryOptions.MeasureUnitMultiplier = 1;
            pointSeriesLabel1.TextPattern = "{A:HH:mm}";
            series1.Label = pointSeriesLabel1;
            series1.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;
            scatterLineSeriesView1.MarkerVisibility = DevExpress.Utils.DefaultBoolean.True;
            series1.View = scatterLineSeriesView1;
            this.chartControl1.SeriesSerializable = new DevExpress.XtraCharts.Series[] {
        series1};
            this.chartControl1.Titles.AddRange(new DevExpress.XtraCharts.ChartTitle[] {
            chartTitle1});
            this.chartControl1.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartControl1_CustomDrawSeriesPoint);
            // 
            // toolTipController1
            // 
            this.toolTipController1.ShowBeak = true;
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // frmAnalyticsView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.CausesValidation = false;
            this.Controls.Add(this.flyoutPanel1);
            this.Controls.Add(this.glControl);
            this.Controls.Add(this.panelControl1);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.IconOptions.Icon = ((System.Drawing.Icon)(resources.GetObject("frmAnalyticsView.IconOptions.Icon")));
            this.MinimizeBox = false;
            this.Name = "frmAnalyticsView";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmExceptionView_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmExceptionView_FormClosed);
            this.Load += new System.EventHandler(this.frmExceptionView_Load);
            this.Shown += new System.EventHandler(this.frmExceptionView_Shown);
            this.VisibleChanged += new System.EventHandler(this.frmExceptionView_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTrackBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuTools)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.printingSystem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControlOptions)).EndInit();
            this.tabControlOptions.ResumeLayout(false);
            this.TSProximity.ResumeLayout(false);
            this.TSProximity.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioCollarProximityThresholdType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinThreshold.Properties)).EndInit();
            this.TSProfileMap.ResumeLayout(false);
            this.TSProfileMap.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinElevation.Properties)).EndInit();
            this.TSWaterRecharge.ResumeLayout(false);
            this.TSWaterRecharge.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioRechargeUnit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinRechargeMax.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinRechargeMin.Properties)).EndInit();
            this.TSPowderFactor.ResumeLayout(false);
            this.TSPowderFactor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupPowderFactorMode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinPowderFactorMax.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinPowderFactorMin.Properties)).EndInit();
            this.TSEnergyFactor.ResumeLayout(false);
            this.TSEnergyFactor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupEnergyFactorMode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEnergyFactorMax.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEnergyFactorMin.Properties)).EndInit();
            this.TSLoadingAccuracy.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
            this.panelControl2.ResumeLayout(false);
            this.panelControl2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinLoadingAccuracyToleranceKg.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkLoadingAccuracyUserDefinedTolerances.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupLoadingAccuracyType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboLoadingAccuracyCompareTo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkShowTolerance.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinLoadingAccuracyTolerancePC.Properties)).EndInit();
            this.TSTemperature.ResumeLayout(false);
            this.TSTemperature.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.popupTemperatureReset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorPickExtreme.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorPickHot.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorPickWarm.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.colorPickCold.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinExtremeTemperature.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinHotTemperature.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinWarmTemperature.Properties)).EndInit();
            this.TSDrillDepth.ResumeLayout(false);
            this.TSDrillDepth.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.comboDrillDepthCompare.Properties)).EndInit();
            this.TSDrillingVariance.ResumeLayout(false);
            this.TSDrillingVariance.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkUseHoleTypeTolerances.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkDrillingVarianceAtToe.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinDrillingVarianceThreshold.Properties)).EndInit();
            this.TSDrillingAccruacy.ResumeLayout(false);
            this.TSDrillingAccruacy.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkDrillingAccuracyWithinTolerance.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkDrillingAccuracyOverdrill.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkDrillingAccuracyUnderdrill.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkDrillingAccuracyShowVariance.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboDrillingAccuracyMode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupDrillingAccuracyMode.Properties)).EndInit();
            this.TSHorizonAccuracy.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).EndInit();
            this.panelControl3.ResumeLayout(false);
            this.panelControl3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupHorizonAccuracyType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboHorizonAccuracyCompareTo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkShowHorizonTolerances.Properties)).EndInit();
            this.TSStrataDefinition.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listboxGammaTraceNames)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listBoxSelection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupCategory.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.flyoutPanel1)).EndInit();
            this.flyoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flyoutPanelControl1)).EndInit();
            this.flyoutPanelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(xyDiagram1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pointSeriesLabel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(scatterLineSeriesView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(series1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chartControl1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

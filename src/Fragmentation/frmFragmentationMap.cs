/*
 * Shows a fragmentation prediction for one blast: a setup tab, a results map drawn in an OpenGL
 * view, a results graph, a material type grid and an error tab. Execute must assign the blast, its
 * fragmentation model data and the rock class manager before the dialog opens, because the Load
 * handler reads them at once. Load wires the view and tool manager, checks that a base case and
 * its rock exist, then fills the controls. Shown adds the render hooks and picks the starting tab
 * by whether results exist, and FormClosing undoes what Load attached and saves preferences. When
 * the form is opened only for translation checks, all three handlers return early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Adapa.WinForms;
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
using Newtonsoft.Json;
using Galmevo.CommonDesign;
using static Galmevo.CommonDesign.BlastContext;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Properties;
using Galmevo.Utils;
using Galmevo.WinForms;

namespace Galmevo.SPCommon.Fragmentation
{
    public partial class frmFragmentationMap : XtraForm, IEntityOwner, IFormTranslationCheck, INotifyObserver, IDelaunayLookup
    {
        /// <summary>
        /// Reads _ModelData with no null check, so this throws if read before Execute has assigned
        /// the model data; _Domain and _Rock pass a null base case on as null.
        /// </summary>
        private SwebrecBaseCase _BaseCase => _ModelData.BaseCase;
        private BaseCaseDomainClass _Domain => _BaseCase?.Domain;
        private RMRockClass _Rock => _BaseCase?.Rock;
        private SPBlast? _Blast;
        private RMRockClassMgr? _RockClassMgr;
        private bool _ManualSet;
        /// <summary>
        /// Set true in Shown only when the model already holds results at the time the form opens.
        /// </summary>
        private bool _CalculationsOK;
        /// <summary>
        /// Set in Load when the base case or its rock is missing; Shown then shows only the error
        /// tab and skips all rendering setup.
        /// </summary>
        private bool _HasError;
        /// <summary>
        /// Set by ShowTranslationView before the form is shown, so Load and FormClosing return at
        /// once and Shown returns after its analytics call; no blast or model data is touched on
        /// that path.
        /// </summary>
        private bool _TransCheck;
        private FragmentationModelling? _ModelData;
        /// <summary>
        /// One tool manager is shared by the OpenGL view and the bar menu items; Load links it to
        /// the blast and view, and SetAllTools registers the tools.
        /// </summary>
        Galmevo.EVLibrary.ToolManager _ToolManager = new Galmevo.EVLibrary.ToolManager();
        const double INDICATOR_SCALE = 2;
        const int MAP_MAX_SCALE_INTERVALS = 5;
        private string? modelCalculatedAt;
        /// <summary>
        /// Writes into memoCalculating; created in Load after the controls exist.
        /// </summary>
        TextBoxStreamWriter _ConsoleOut;
        bool _FormLoaded;
        UserInterfacePrefsMgr? _UIPrefs;
        List<MapResult> mapResults;
        Dictionary<SPHole, Color> mapColors = new Dictionary<SPHole, Color>();
        private Color _FinestColor = Color.LightGray;
        private Color _CoarsestColor = Color.DarkGray;
        private Color _SaveCoarsestColor;
        private Color _SaveFinestColor;
        const float MAP_CIRCLE_DIAMETER_MULTIPLIER = 0.0075f;
        private double? _FinestSize = null;
        private double? _CoarsestSize = null;
        private double? _SaveFinestSize = null;
        private double? _SaveCoarsestSize = null;
        private int _SaveFragmentationIndicatorSize = 1;
        private bool _UserCloseSettingsPopup = false;
        private bool _ShowCollarsOnly;
        private bool _ShowTransposeGraph;
        private EVDelaunay? _Delaunay;
        /// <summary>
        /// Holes mapped to an integer, kept beside _Delaunay for the IDelaunayLookup role the form
        /// declares; BuildDelaunay is the last setup step called from Load.
        /// </summary>
        private Dictionary<SPHole, int> _DelaunayLookup = new Dictionary<SPHole, int>();
        private List<EVPolyline>? _BlastBounds;
        private frmFragmentationResult? _frmFragmentationResult;
        private int _LeftTopLegendOffset;
        /// <summary>
        /// The reference is readonly, but the list contents can still change.
        /// </summary>
        private readonly List<FragmentationResultCurve> _FragmentationSeries = new List<FragmentationResultCurve>();

        private System.ComponentModel.IContainer components;
        private XtraTabControl xtraTabControl1;
        private XtraTabPage TSSetup;
        private SimpleButton btnClose;
        private XtraTabPage TSResultsMap;
        private XtraTabPage TSError;
        private DevExpress.Utils.ImageCollection imageCollection1;
        private BarManager barManager1;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        private Bar barResultsMap;
        private StandaloneBarDockControl standaloneBarDockControl2;
        private BarButtonItem mnuPanTool;
        private BarButtonItem mnuZoomInTool;
        private BarButtonItem mnuZoomOutTool;
        private BarButtonItem mnuZoomAllTool;
        private BarButtonItem mnuZoomTool;
        private BarButtonItem mnuCopyMap;
        private BarButtonItem mnuPrintMap;
        private PopupMenu popupMenuTools;
        private BarButtonItem mnuMainNullTool;
        private BarButtonItem mnuUndoZoomTool;
        private BarButtonItem mnuMainRotateNorth;
        private PanelControl panelControl2;
        private DevExpress.XtraPrinting.PrintingSystem printingSystem1;
        private BarButtonItem mnuViewResetOrientation;
        private XtraTabPage TSCalculating;
        private MemoEdit memoCalculating;
        private PanelControl panelCalculating;
        private SimpleButton btnCloseCalculating;
        private BarAndDockingController barAndDockingController1;
        private BarButtonItem mnuViewPlanView;
        private EVOpenGLControl glControl;
        private PanelControl panelControl3;
        private BarButtonItem mnuClearResultsMap;
        private LabelControl lblMouseCoordinates;
        private LabelControl lblCalculatedAt;
        private DevExpress.Utils.ToolTipController ttcCalculatedAt;
        private DevExpress.Utils.ToolTipController ttcMoreInformation;
        private DevExpress.Utils.ToolTipController ttcTabControl;
        private Bar barResultsGraph;
        private StandaloneBarDockControl standaloneBarDockControl1;
        private XtraTabPage TSResultsGraph;
        private PanelControl pnlErrors;
        private PanelControl panelControl4;
        private BarSubItem barSubItem1;
        private BarCheckItem chkGraphingModeLinear;
        private BarCheckItem chkGraphingModeLogLinear;
        private ChartControl chartResultsGraph;
        private BarButtonItem mnuCopyGraph;
        private BarButtonItem mnuPrintGraph;
        private MemoEdit memoErrors;
        private SimpleButton btnCloseErrors;
        private BarButtonItem mnuClearResultsGraph;
        private PopupControlContainer popupMappingSettings;
        private BarButtonItem mnuMappingSettings;
        private LabelControl lblSizePassing;
        private LabelControl lblPercentagePassing;
        private SpinEdit spinSizePassing;
        private SpinEdit spinPercentagePassing;
        private CheckEdit radSizePassingMode;
        private CheckEdit radPercentagePassingMode;
        private SimpleButton btnMappingSettingsApply;
        private CheckEdit radZoneOfInfluenceDisplayMode;
        private BarEditItem mnuShowCollarsOnly;
        private RepositoryItemCheckEdit repShowCollarsOnly;
        private BarButtonItem mnuTextBigger;
        private BarButtonItem mnuTextSmaller;
        private CheckEdit radCircleDisplayMode;
        private BarCheckItem chkGraphingModeLogLog;
        private BarButtonItem barButtonItem1;
        private BarEditItem mnuFinestColor;
        private RepositoryItemColorPickEdit repFinestColor;
        private BarEditItem mnuCoarsestColor;
        private RepositoryItemColorPickEdit repCoarsestColor;
        private GroupControl groupControl3;
        private ColorEdit colorEditCoarsest;
        private ColorEdit colorEditFinest;
        private LabelControl labelControl2;
        private LabelControl labelControl1;
        private GroupControl groupControl2;
        private GroupControl groupControl1;
        private SimpleButton btnMappingSettingsCancel;
        private SimpleButton btnCalculate;
        private SimpleButton btnRockManager;
        private PanelControl panelControl1;
        private XtraTabPage TSMaterialTypes;
        private PanelControl panelControl5;
        private GridControl gridMaterialTypeMap;
        private GridView gridView1;
        private GridColumn gridColumnMaterialType;
        private GridColumn gridColumnRock;
        private SimpleButton btnUpdateBaseCaseFromLibrary;
        private RepositoryItemLookUpEdit repositoryItemLookUpEdit1;
        private BarButtonItem mnuToolsSaveFragmentationCurve;
        private BarButtonItem mnuToolsLoadFragmentationCurve;
        private GroupControl groupGeology;
        private ComboBoxEdit comboRock;
        private LabelControl labelControl4;
        private SimpleButton btnSaveBaseCase;
        private SimpleButton btnLoadBaseCase;
        private TextEdit editDescription;
        private LabelControl labelControl3;
        private GroupControl groupControl4;
        private LabelControl labelControl20;
        private LabelControl labelUnitStr16;
        private SpinEdit editSDDrillAccuracy;
        private LabelControl labelControl15;
        private CheckEdit checkRatio;
        private LabelControl labelControl7;
        private LabelControl labelUnitStrDiam;
        private SpinEdit spinDiameter;
        private LabelControl labelControl13;
        private LabelControl labelUnitStr2;
        private SpinEdit spinFaceHeight;
        private LabelControl labelControl9;
        private SpinEdit spinRatio;
        private LabelControl labelUnitSubdrill;
        private LabelControl lblSpacingUnit;
        private LabelControl lblBurdenUnit;
        private SpinEdit spinSubdrill;
        private LabelControl labelControl8;
        private SpinEdit spinHoleAngle;
        private SpinEdit spinSpacing;
        private SpinEdit spinBurden;
        private CheckEdit chkStaggered;
        private LabelControl labelControl10;
        private LabelControl lblBurden;
        private Galmevo.CommonDesign.Controls.LoadingChart loadingChart1;
        private SimpleButton btnEditLoading;
        private ChartControl chartSwebrecResults;
        private GroupControl groupControl6;
        private CheckEdit radSpecifyParameters;
        private SimpleButton btnCalculateFromRock;
        private CheckEdit radCalculateFromRock;
        private System.Windows.Forms.GroupBox grpSpecifyParameters;
        private LabelControl lblMaxSize;
        private SpinEdit spinX50;
        private SpinEdit spinUndulationParameter;
        private LabelControl lblUnitX50;
        private LabelControl lblUnitMaxSize;
        private LabelControl labelX50;
        private LabelControl lblUndulationParameter;
        private SpinEdit spinMaxSize;
        private SimpleButton btnConfigureDataPairs;
        private CheckEdit radCalibrateFromData;
        private PanelControl panelControl6;
        private StandaloneBarDockControl standaloneBarDockControl3;
        private Bar bar1;
        private SimpleButton btnSaveFragmentationResult;
        private BarButtonItem mnuToolsRemoveFragmentationCurve;
        private PanelControl panelControl9;
        private PanelControl panelControl8;
        private PanelControl panelControl7;
        private BarButtonItem mnuEVSelectTool;
        private CheckEdit checkOnlyCpexExplosives;
        private BarButtonItem mnuExportResults;
        private BarButtonItem mnuExportGraphResults;
        private BarCheckItem mnuHorizontalCrosshair;
        private BarCheckItem mnuVerticalCrosshair;
        private SimpleButton btnResetColorsToDefaults;
        private SpinEdit spinCoarseSize;
        private LabelControl labelUnitStr3;
        private SpinEdit spinFineSize;
        private LabelControl labelUnitStr1;
        private PopupMenu popupMenuExport;
        private BarButtonItem barExportOverallCurve;
        private BarButtonItem barExportCurveByHole;
        private Adapa.WinForms.WinControls.ClickableTrackBarControl clickableTrackBarControl1;
        private BarButtonItem mnuViewSetBlastOrientation;

        /// <summary>
        /// Builds a modal form and hands it the blast, its model data and the rock manager before
        /// ShowDialog, since Load reads these fields straight away. The using block disposes the
        /// form after the dialog closes, and the method returns true whatever happens in the
        /// dialog.
        /// </summary>
        public static bool Execute(IWin32Window owner, SPBlast blast, RMRockClassMgr rockClassMgr)
        {
            using (var frmFragmentationMap = new frmFragmentationMap())
            {
                frmFragmentationMap._Blast = blast;
                frmFragmentationMap._ModelData = blast.FragmentationModelling;
                frmFragmentationMap._RockClassMgr = rockClassMgr;

                // The fragmentation prediction visibility is saved, forced on while the dialog is
                // open, then put back. For example, if it was hidden before, it shows during the
                // dialog and is hidden again afterwards.
                var wasVisible = blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.FragmentationPrediction);
                blast.HoleVisibilityMgr.SetVisible(SPHoleVisibilityType.FragmentationPrediction, true);
                frmFragmentationMap.ShowDialog(owner);
                blast.HoleVisibilityMgr.SetVisible(SPHoleVisibilityType.FragmentationPrediction, wasVisible);

                return true;
            }
        }

        public frmFragmentationMap()
        {
            // InitializeComponent runs first so the preference manager is created over a form
            // whose controls already exist.
            this.InitializeComponent();
            _UIPrefs = new UserInterfacePrefsMgr(this);
        }

        public int GetNumTranslationViews()
        {
            // Each tab page counts as one translation view; TabPages is cast to CollectionBase to
            // read its Count.
            return ((System.Collections.CollectionBase)xtraTabControl1.TabPages).Count;
        }

        /// <summary>
        /// _TransCheck is set before Show so that Load returns before it touches _Blast or
        /// _ModelData, which are never assigned on this path; the view index selects the tab page
        /// to display.
        /// </summary>
        public void ShowTranslationView(int view)
        {
            _TransCheck = true;
            xtraTabControl1.SelectedTabPageIndex = view;
            Show();
        }

        public bool Readonly => false;

        public bool InUndo => false;

        private void frmFragmentationMap_Load(object sender, EventArgs e)
        {
            // Translation check mode: no blast or model exists, so no setup is done.
            if (_TransCheck) return;

            // Registered here and unregistered in FormClosing, which still runs on the error path,
            // so the two calls stay paired.
            NotificationMgr.RegisterObserver(this);
            _UIPrefs.RememberForm(UIPrefsFormResize.sizeable);
            // The field is passed by name as text, so the string must match the field name
            // exactly; the crosshair choice below reads the field right after this call.
            _UIPrefs.RememberProperty(this, "_ShowTransposeGraph");

            // Exactly one crosshair item is checked: horizontal when the graph is transposed,
            // vertical otherwise. FormClosing turns the vertical item's state back into
            // _ShowTransposeGraph.
            if (_ShowTransposeGraph)
                mnuHorizontalCrosshair.Checked = true;
            else
                mnuVerticalCrosshair.Checked = true;
            
            UIEditControlsMgr.SetUIEditors(this);
            loadingChart1.StrataColors = BlastContext.Context.SPDefaultValues.HorizonDefinedColours.Colors;

            // Read with true passed as the fallback, and written back under the same key in
            // FormClosing.
            _ShowCollarsOnly = AppUtils.UserData.asBool("ShowCollarsOnly", true);
            mnuShowCollarsOnly.EditValue = _ShowCollarsOnly;

            _ConsoleOut = new TextBoxStreamWriter(memoCalculating);

            // The view is set up and attached to the blast before the base case check, so even the
            // error path has an attached view, which FormClosing releases.
            glControl.Perspective = false;
            glControl.Zoomable = ZoomMode.Zoomable;
            glControl.ToolManager = _ToolManager;
            _Blast.AttachView(glControl);

            _ToolManager.EntityOwner = _Blast;
            _ToolManager.EditView = glControl;
            _ToolManager._BarManager = barManager1;

            // An empty errmsg means no error. The base case is checked first, so a missing base
            // case is reported instead of a missing rock. On error, Load returns before any data
            // binding or tool setup, leaving those controls empty.
            string errmsg = "";
            if (_ModelData.BaseCase == null)
                errmsg = StrResources.stFragmentationMapMissingBaseCase;
            else if (_ModelData.BaseCase?.Rock == null)
                errmsg = StrResources.stFragmentationMapMissingRock;
            if (errmsg != "")
            {
                _HasError = true;
                memoErrors.Text = errmsg;
                return;
            }
            else
                TSError.PageVisible = false;

            // The data binding below runs only when there is no error, so the base case and its
            // rock are present here.
            gridMaterialTypeMap.DataSource = _ModelData.MaterialTypeMgr.Map;
            ((RepositoryItemLookUpEditBase)repositoryItemLookUpEdit1).DataSource = _RockClassMgr.Rocks;
            ((RepositoryItemLookUpEditBase)repositoryItemLookUpEdit1).ValueMember = "GlobalId";
            ((RepositoryItemLookUpEditBase)repositoryItemLookUpEdit1).DisplayMember = "Name";

            // From here on, the base case and rock are known to be present.
            PopulateRockCombo();
            SetControls();
            // The default mapping colours are stored as integers and turned into Colors with
            // FromArgb; the picker's automatic button offers them under a shared caption.
            repFinestColor.AutomaticColor = Color.FromArgb((int)FragmentationResultSet.DEFAULT_MAPPING_FINESTCOLOR);
            repFinestColor.AutomaticColorButtonCaption = StrResources.stFragmentationMapDefaultColorButtonCaption;
            repCoarsestColor.AutomaticColor = Color.FromArgb((int) FragmentationResultSet.DEFAULT_MAPPING_COARSESTCOLOR);
            repCoarsestColor.AutomaticColorButtonCaption = StrResources.stFragmentationMapDefaultColorButtonCaption;

            // The blast's saved indicator size is converted by SetIndicatorSize before it becomes
            // the track bar position.
            clickableTrackBarControl1.Value = SetIndicatorSize(_Blast.UserSettings.HoleFlagsIndicatorSize);

            loadingChart1.SetOptions(BlastContext.Context.SPDefaultValues.LoadingChartPrefs);
            // The domain may still be null here even though the base case exists, in which case
            // the chart gets a null loading.
            loadingChart1.Loading = _Domain?.Loading;
            SetLoadingChartLength();

            // These calls finish filling the form's data before Shown runs, and BuildDelaunay
            // comes last, after the tools are registered.
            PopulateGraphFromModel();
            LocaliseUnits();
            UpdateScreenData();
            SetAllTools();
            BuildDelaunay();
            SetExportResultsTooltip();
        }

        private void frmFragmentationMap_Shown(object sender, EventArgs e)
        {
            // Tracked before the translation check test, so form views are recorded in that mode
            // too.
            AnalyticsService.Instance.TrackFormView(this);

            if (_TransCheck) return;

            // The error path shows only the error tab and skips render hooks, tools and results.
            if (_HasError)
            {
                ShowError();
                return;
            }

            glControl.BlackBackground = AppUtils.UserData.asBool("General/BlackBackground");

            // The render hooks are added only here, after the error and translation returns, so
            // those paths never render through this form.
            glControl.DataOwner = this;
            glControl.AfterRender += AfterRender;
            glControl.BeforeRender += BeforeRender;

            TSResultsMap.Show();
            // The viewport is set up from the blast extents before the first ZoomAll.
            InitialiseView();
            _Blast.RefreshViews(false);
            glControl.ZoomAll();

            // With stored results, the map and graph are filled and the map tab is shown. DoEvents
            // handles pending window messages so the tab change is processed before the view is
            // invalidated, and ZoomAll runs again once the map data is in place.
            if (DataModelHasResults())
            {
                PopulateMapData();
                PopulateResultsGraph();
                xtraTabControl1.SelectedTabPage = TSResultsMap;
                xtraTabControl1.MakePageVisible(TSResultsMap);
                Application.DoEvents();
                _CalculationsOK = true;
                glControl.InvalidateView();
                _Blast.RefreshViews(false);
                glControl.ZoomAll();
            }
            else
            {
                // Without results, only the setup side is shown: the map and graph tabs are hidden
                // until results exist.
                xtraTabControl1.SelectedTabPage = TSSetup;
                xtraTabControl1.MakePageVisible(TSSetup);
                TSResultsMap.PageVisible = TSResultsGraph.PageVisible = false;
            }

            UpdateEnableState();
        }

        private void frmFragmentationMap_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_TransCheck) return;

            // Matches AttachView in Load, which also runs on the error path.
            if (_Blast != null)
                _Blast.ReleaseView(glControl);

            NotificationMgr.UnRegisterObserver(this);
            AppUtils.UserData.SetValue("ShowCollarsOnly", _ShowCollarsOnly);
            // Updated before _UIPrefs.Save so the remembered field holds the crosshair the user
            // left checked.
            _ShowTransposeGraph = !mnuVerticalCrosshair.Checked;

            _UIPrefs.Save();
            _RockClassMgr.UpdateLibrary();
            ttcMoreInformation.HideHint();
        }

        private void frmFragmentationMap_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs after FormClosing has released the view from the blast, so the GL resources are
            // freed last.
            glControl.FreeGlResources();
        }

        /// <summary>
        /// Sets the export menu caption from the mapping mode of the stored results, or a plain
        /// caption when there are none. Percentage mode names the size passing at that percentage,
        /// for example "(80%)" with F0 formatting. Size mode names the percent passing at that
        /// size, formatted F0 when metric and F2 otherwise. Any other mode leaves the middle part
        /// empty.
        /// </summary>
        private void SetExportResultsTooltip()
        {
            if (_ModelData.Results == null)
            {
                mnuExportResults.Caption = StrResources.stExportResults;
                return;
            }

            var strMappingPercentPassing = "";
            switch (_ModelData.Results.MappingMode)
            {
                case FragmentationMappingMode.PercentagePassing:
                    strMappingPercentPassing = $"{StrResources.stSizePassing} ({_ModelData.Results.MappingPercentagePassing:F0}%)";
                    break;
                case FragmentationMappingMode.SizePassing:
                    strMappingPercentPassing = $"{StrResources.stPercentPassing1} ({UnitsMgr.DisplayStrWithUnits(_ModelData.Results.MappingSizePassing, UnitType.MeshSize, UnitsMgr.IsMetric ? "F0" : "F2")})";
                    break;
            }

            mnuExportResults.Caption = StrResources.stExport + " " + strMappingPercentPassing + " " +  StrResources.stLowerResults;
        }

        private void LocaliseUnits()
        {
            // Size labels use no decimals in metric units and two otherwise.
            string strSizeUnits = UnitsMgr.UnitStr(UnitType.MeshSize);
            var strSizeLabelFormat = UnitsMgr.IsMetric ? "F0" : "F2";

            // Map tab
            chartResultsGraph.CrosshairOptions.GroupHeaderPattern = string.Format("{0}: {{A:{1}}} {2} ", StrResources.stMeshSize, strSizeLabelFormat, strSizeUnits);
            ((SeriesBase)chartResultsGraph.Series[0]).CrosshairLabelPattern = String.Format("{0}: {{V:F1}}% ", StrResources.stPercentPassing);

            // Both charts get the same axis title and zero side margins, so each curve starts and
            // ends at the edges of the axis.
            var dgrmXY = (XYDiagram)chartResultsGraph.Diagram;
            ((Axis2D)dgrmXY.AxisX).Title!.Text = string.Format(StrResources.stFragmentationMapMeshSizeAxisTitle, strSizeUnits);
            ((AxisBase)dgrmXY.AxisX).WholeRange.SideMarginsValue = 0;  // No upper or lower margins

            lblSizePassing.Text = strSizeUnits;
            labelUnitStr1.Text = strSizeUnits;
            labelUnitStr3.Text = strSizeUnits;

            // Swebrec tab
            chartSwebrecResults.CrosshairOptions.GroupHeaderPattern = string.Format("{0}: {{A:{1}}} {2} ", StrResources.stMeshSize, strSizeLabelFormat, strSizeUnits);
            ((SeriesBase)chartSwebrecResults.Series[0]).CrosshairLabelPattern = String.Format("{0}: {{V:f1}}% ", StrResources.stPercentPassing);

            var dgrmXY1 = (XYDiagram)chartSwebrecResults.Diagram;
            ((Axis2D)dgrmXY1.AxisX).Title!.Text = string.Format(StrResources.stFragmentationMapMeshSizeAxisTitle, strSizeUnits);
            ((AxisBase)dgrmXY1.AxisX).WholeRange.SideMarginsValue = 0;  // No upper or lower margins

            // Distance fields share one unit string, while hole diameter and the two Swebrec size
            // fields use their own unit types.
            lblBurdenUnit.Text = UnitsMgr.UnitStr(UnitType.Distance);
            lblSpacingUnit.Text = UnitsMgr.UnitStr(UnitType.Distance);
            labelUnitSubdrill.Text = UnitsMgr.UnitStr(UnitType.Distance);
            labelUnitStr2.Text = UnitsMgr.UnitStr(UnitType.Distance);
            labelUnitStrDiam.Text = UnitsMgr.UnitStr(UnitType.HoleDiameterMM);
            labelUnitStr16.Text = UnitsMgr.UnitStr(UnitType.Distance);
            lblUnitMaxSize.Text = UnitsMgr.UnitStr(UnitType.MeshSize);
            lblUnitX50.Text = UnitsMgr.UnitStr(UnitType.MeshSize);
        }

        private void PopulateRockCombo()
        {
            // Cleared first so repeated calls do not add duplicates; the rock objects themselves
            // become the items.
            comboRock.Properties.Items.Clear();
            foreach (RMRockClass rock in _RockClassMgr!.Rocks)
            {
                comboRock.Properties!.Items.Add(rock);
            }
        }

        private void ShowError()
        {
            xtraTabControl1.MakePageVisible(TSError);
            TSError.PageVisible = true;
            xtraTabControl1.SelectedTabPage = TSError;
            // With the tab header hidden, the user cannot leave the error tab.
            xtraTabControl1.ShowTabHeader = DefaultBoolean.False;
        }

        private void InitialiseView()
        {
            glControl.Perspective = false;
            T3DRectPrism BlastRectangle = _Blast.BlastExtents();

            // A blast narrower than 1.0 in either direction, such as a single hole or one straight
            // row, is inflated by 5.0 so the scale below is not near zero.
            if (BlastRectangle.XExtent < 1.0 || BlastRectangle.YExtent < 1.0)
                BlastRectangle.Inflate(5.0);

            glControl.Viewport.WorldCentre = BlastRectangle.Centre();
            // The scale is five times the larger extent; for example, extents of 40 by 25 give an
            // OrthoScale of 200.
            glControl.Viewport.OrthoScale = 5.0 * Math.Max(BlastRectangle.XExtent, BlastRectangle.YExtent);

            // Viewport setup, projection update and mouse reference run in this order after the
            // centre and scale are set, so each works from the new values.
            glControl.SetupViewport();
            glControl.ProjectionChanged();
            glControl.InitialiseMouseReference();
        }

        /// <summary>
        /// Tools are added before ToolFromButton looks one up by its menu item, so the select tool
        /// must already be registered when it becomes both the default and the current tool.
        /// </summary>
        private void SetAllTools()
        {
            _ToolManager.ContextMenu = popupMenuTools;
            _ToolManager.AddTool(new FragmentationMapSelectTool(mnuEVSelectTool));
            _ToolManager.AddTool(new EVPanTool(mnuPanTool));
            _ToolManager.AddTool(new EVZoomTool(mnuZoomTool));
            _ToolManager.AddTool(new EVZoomAllTool(mnuZoomAllTool));
            _ToolManager.AddTool(new EVNorthTool(mnuMainRotateNorth));
            _ToolManager.AddTool(new EVZoomInTool(mnuZoomInTool));
            _ToolManager.AddTool(new EVZoomOutTool(mnuZoomOutTool));
            _ToolManager.AddTool(new EVUndoZoomTool(mnuUndoZoomTool));

            _ToolManager.DefaultTool = _ToolManager.ToolFromButton(mnuEVSelectTool);
            _ToolManager.CurrentTool = _ToolManager.DefaultTool;
        }
    }
}

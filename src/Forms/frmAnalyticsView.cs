/*
 * Shows exception analytics for one blast's holes in a floating window built around its own OpenGL
 * view. On load the form connects a tool manager, the view control and the notification system,
 * and on first show it adds the tools, fills the controls and units and selects the first
 * analytics entry. Viewport changes can be mirrored both ways with a parent view through a pair of
 * event subscriptions guarded by a re-entrancy flag. When the user closes the window it is only
 * hidden, so its state survives; full teardown happens on ForceClose or on any other close reason.
 * Printing draws the filtered holes using the current exception type and sub-mode.
 */
using Adapa.WinForms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraPrinting;
using DevExpress.XtraTab;
using Galmevo.SPCommon.Classes;
using DevExpress.XtraCharts;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Galmevo.CommonDesign.Controls;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Properties;

namespace Galmevo.SPCommon.Forms
{
    public partial class frmAnalyticsView : DevExpress.XtraEditors.XtraForm, Galmevo.EVLibrary.IFloatingWindow, Galmevo.EVLibrary.IDataView, INotifyObserver, IFormTranslationCheck, Galmevo.EVLibrary.IScalePrint
    {
        /// <summary>
        /// Static, so every instance of this form shares it; load copies it to the view control's
        /// UniqueID.
        /// </summary>
        public static string _UniqueID;

        /// <summary>
        /// Blast whose holes are analysed. Shown and VisibleChanged return early when it is null,
        /// and load hands it to both the tool manager and the view control.
        /// </summary>
        private SPBlast           _DataOwner;
        /// <summary>
        /// These three flags are never read from user data, so each new form starts with them
        /// false; load pushes them into their menu edit values, and printing uses them to filter
        /// holes and passes them to SPExceptionViewObj.
        /// </summary>
        private bool              _ZoneOfInfluence;
        private bool              _ShowNotDrilled;
        private bool              _ShowAbandoned;

        /// <summary>
        /// Chooses which exception is drawn and which radio group GetSubMode reads.
        /// </summary>
        private SPHoleException _ExceptionType = SPHoleException.CollarProximity;

        /// <summary>
        /// True while the viewport events of both controls are linked to AfterViewportChanged;
        /// while it is set the copy-view-settings button is disabled.
        /// </summary>
        private bool              _SynchroniseViews;
        /// <summary>
        /// Re-entrancy guard for AfterViewportChanged: it is set before one control's viewport is
        /// copied to the other, and cleared by the next call.
        /// </summary>
        private bool              _SynchronisingViews;
        /// <summary>
        /// Default values only; load replaces both with the stored user settings and closing writes
        /// them back.
        /// </summary>
        private bool              _ShowLabels              = true;
        private bool              _ShowCollarsOnly         = true;
        private System.Drawing.Point _LastMouseLocation;
        private bool              _HintVisible;
        private System.Drawing.Point _HintLastPos;
        /// <summary>
        /// Set by ForceClose so that FormClosing really closes instead of cancelling and hiding.
        /// </summary>
        private bool              _ForcedClose;
        /// <summary>
        /// Paint and resize are ignored until the view control's Load has run and its viewport has
        /// been set up.
        /// </summary>
        private bool              _FormLoaded;
        /// <summary>
        /// The other view this form can synchronise with; its UniqueID is expected to be
        /// "MAIN_WINDOW" for projection notifications to apply.
        /// </summary>
        public EVOpenGLControl _ParentWindow;
        private bool _Loading;
        private Galmevo.EVLibrary.ToolManager _ToolManager = new Galmevo.EVLibrary.ToolManager();
        /// <summary>
        /// The deck and charge selectors report indices counted in the opposite direction; these
        /// fields hold the converted index, and -1 means nothing has been chosen yet.
        /// </summary>
        private int               _MaxDecks;
        private MwdValueHeatmap   _mwdValueHeatmap;
        private int               _SelectedDeck  = -1;
        private int               _SelectedCharge = -1;
        /// <summary>
        /// Created in the constructor, told on load not to resize the form, and saved on every
        /// FormClosing, including the ones that only hide the window.
        /// </summary>
        private UserInterfacePrefsMgr _UIPrefs;
        private BlastPrintManager _BlastPrintManager;

        /// <summary>
        /// Controls created by the designer. The option tab pages are switched by code because load
        /// hides the tab headers.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private BarManager        barManager1;
        private Bar               bar1;
        private Bar               bar3;
        private BarDockControl    barDockControlTop;
        private BarDockControl    barDockControlBottom;
        private BarDockControl    barDockControlLeft;
        private BarDockControl    barDockControlRight;
        private ImageCollection   imageCollection1;
        private BarButtonItem     mnuMainPrint;
        private BarButtonItem     mnuMainCopy;
        private BarButtonItem     mnuZoomAllTool;
        private BarButtonItem     mnuMainRotateNorth;
        private EVOpenGLControl   glControl;
        private BarStaticItem     mnuStatusMouseCoords;
        private BarStaticItem     barStaticItem1;
        private BarButtonItem     mnuPopupCloseTool;
        private BarEditItem       barShowLabels;
        private RepositoryItemCheckEdit repositoryItemCheckEdit3;
        private PopupMenu         popupMenuTools;
        private BarButtonItem     mnuMainSelect;
        private BarButtonItem     mnuZoomInTool;
        private BarButtonItem     mnuZoomOutTool;
        private BarButtonItem     mnuViewResetOrientation;
        private BarButtonItem     mnuUndoZoomTool;
        private BarButtonItem     mnuMainNullTool;
        private BarButtonItem     mnuMainCopyViewSetting;
        private BarButtonItem     mnuPanTool;
        private BarButtonItem     mnuViewPlanView;
        private BarButtonItem     mnuZoomTool;
        private BarButtonItem     mnuTextBigger;
        private BarButtonItem     mnuTextSmaller;
        private PrintingSystem    printingSystem1;
        private BarAndDockingController barAndDockingController1;
        private PanelControl      panelControl1;
        private ListBoxControl    listBoxSelection;
        private XtraTabControl    tabControlOptions;
        private XtraTabPage       TSProximity;
        private LabelControl      labelControl1;
        private XtraTabPage       TSProfileMap;
        private SimpleButton      btnHoleMeasurementTool;
        private SpinEdit          spinThreshold;
        private SpinEdit          spinElevation;
        private LabelControl      labelControl2;
        private XtraTabPage       TSWaterRecharge;
        private RadioGroup        radioRechargeUnit;
        private LabelControl      labelControl3;
        private LabelControl      labelUnitStr2;
        private LabelControl      labelControl5;
        private SpinEdit          spinRechargeMax;
        private LabelControl      labelUnitStr1;
        private LabelControl      labelControl4;
        private SpinEdit          spinRechargeMin;
        private XtraTabPage       TSPowderFactor;
        private LabelControl      labelUnitStr4;
        private LabelControl      labelControl7;
        private SpinEdit          spinPowderFactorMax;
        private LabelControl      labelUnitStr3;
        private LabelControl      labelControl6;
        private SpinEdit          spinPowderFactorMin;
        private XtraTabPage       TSLoadingAccuracy;
        private SpinEdit          spinLoadingAccuracyTolerancePC;
        private LabelControl      labelControl8;
        private LabelControl      labelUnitStr5;
        private LabelControl      labelUnitStr6;
        private RadioGroup        radioGroupCategory;
        private BarEditItem       mnuMainIndicatorSize;
        private RepositoryItemTrackBar repositoryItemTrackBar1;
        private XtraTabPage       TSTemperature;
        private ColorPickEdit     colorPickExtreme;
        private ColorPickEdit     colorPickHot;
        private ColorPickEdit     colorPickWarm;
        private ColorPickEdit     colorPickCold;
        private LabelControl      labelUnitStr8;
        private SpinEdit          spinExtremeTemperature;
        private LabelControl      labelControl10;
        private LabelControl      labelUnitStr7;
        private LabelControl      labelUnitStr9;
        private SpinEdit          spinHotTemperature;
        private SpinEdit          spinWarmTemperature;
        private LabelControl      labelControl13;
        private LabelControl      labelControl14;
        private XtraTabPage       TSDrillDepth;
        private ComboBoxEdit      comboDrillDepthCompare;
        private LabelControl      labelControl11;
        private FlyoutPanel       flyoutPanel1;
        private FlyoutPanelControl flyoutPanelControl1;
        private ChartControl      chartControl1;
        private ToolTipController toolTipController1;
        private System.Windows.Forms.Timer timer1;
        private XtraTabPage       TSDrillingVariance;
        private LabelControl      labelUnitStr12;
        private SpinEdit          spinDrillingVarianceThreshold;
        private LabelControl      labelControl15;
        private CheckEdit         checkDrillingVarianceAtToe;
        private BarEditItem       barShowCollarsOnly;
        private RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private RadioGroup        radioGroupPowderFactorMode;
        private XtraTabPage       TSEnergyFactor;
        private RadioGroup        radioGroupEnergyFactorMode;
        private LabelControl      labelUnitStr14;
        private LabelControl      labelControl16;
        private SpinEdit          spinEnergyFactorMax;
        private LabelControl      labelUnitStr13;
        private LabelControl      labelControl18;
        private SpinEdit          spinEnergyFactorMin;
        private CheckEdit         checkUseHoleTypeTolerances;
        private SimpleButton      btnDrillingVarianceSetTolerances;
        private XtraTabPage       TSDrillingAccruacy;
        private RadioGroup        radioGroupDrillingAccuracyMode;
        private SimpleButton      btnDrillingAccuracySetTolerances;
        private ComboBoxEdit      comboDrillingAccuracyMode;
        private CheckEdit         checkDrillingAccuracyShowVariance;
        private Galmevo.CommonDesign.Controls.ucToleranceRangeEditor ucToleranceRangeEditor1;
        private XtraTabPage       TSHorizonAccuracy;
        private Galmevo.CommonDesign.Controls.ucDeckSelector ucChargeSelector;
        private Galmevo.CommonDesign.Controls.ucDeckSelector ucDeckSelector;
        private PanelControl      panelControl2;
        private CheckEdit         chkShowTolerance;
        private CheckEdit         chkShowHorizonTolerances;
        private PanelControl      panelControl3;
        private LabelControl      labelControl9;
        private CheckEdit         checkDrillingAccuracyWithinTolerance;
        private CheckEdit         checkDrillingAccuracyOverdrill;
        private CheckEdit         checkDrillingAccuracyUnderdrill;
        private RadioGroup        radioCollarProximityThresholdType;
        private DropDownButton    btnTemperatureResetToDefault;
        private BarButtonItem     mnuTemperatureResetFromBlastIq;
        private PopupMenu         popupTemperatureReset;
        private BarButtonItem     mnuRotateViewsTool;
        private BarButtonItem     mnu3DRotateTool;
        private BarButtonItem     mnuSynchroniseViews;
        private BarEditItem       mnuZoneOfInfluence;
        private RepositoryItemCheckEdit repositoryItemCheckEdit2;
        private XtraTabPage       TSStrataDefinition;
        private SimpleButton      btnStrataRules;
        private ListBoxControl    listboxGammaTraceNames;
        private BarEditItem       mnuShowNotDrilled;
        private RepositoryItemCheckEdit repositoryItemCheckEdit4;
        private BarEditItem       mnuShowAbandoned;
        private RepositoryItemCheckEdit repositoryItemCheckEdit5;
        private BarButtonItem     mnuViewSetBlastOrientation;
        private SimpleButton      btnLoadingAccuracySetTolerances;
        private RadioGroup        radioGroupLoadingAccuracyType;
        private LabelControl      labelControl12;
        private ComboBoxEdit      comboLoadingAccuracyCompareTo;
        private CheckEdit         checkLoadingAccuracyUserDefinedTolerances;
        private SpinEdit          spinLoadingAccuracyToleranceKg;
        private LabelControl      labelUnitStr15;
        private SimpleButton      btnHorizonAccuracySetTolerances;
        private RadioGroup        radioGroupHorizonAccuracyType;
        private LabelControl      labelControl17;
        private ComboBoxEdit      comboHorizonAccuracyCompareTo;

        /// <summary>
        /// Builds the designer controls first, then attaches the preference manager to this form.
        /// </summary>
        public frmAnalyticsView()
        {
            InitializeComponent();
            _UIPrefs = new UserInterfacePrefsMgr(this);
        }

        #region Main

        /// <summary>
        /// Exposes the inner OpenGL control as this form's data view; Browsable(false) keeps it out
        /// of the designer property grid.
        /// </summary>
        [Browsable(false)]
        public Galmevo.EVLibrary.IDataView Viewer => glControl;

        [Browsable(false)]
        public Galmevo.SPCommon.SPBlast DataOwner
        {
            get => _DataOwner;
            set => _DataOwner = value;
        }

        /// <summary>
        /// Initialize user interface
        /// </summary>
        void frmExceptionView_Load(object sender, EventArgs e)
        {
            // Restores the remembered form placement without resizing.
            _UIPrefs.RememberForm(UIPrefsFormResize.ResizeNone);

            // Added so that UnitsHelper can set the text for the UI labels.
            Galmevo.WinForms.UIEditControlsMgr.SetUIEditors(this);
            // Registered here and removed only on a real close, so a hidden form still receives
            // notifications.
            Adapa.WinForms.NotificationMgr.RegisterObserver(this);

            glControl.ToolManager        = _ToolManager;
            _ToolManager.EntityOwner     = _DataOwner;
            // The tool manager is registered as an observer in its own right and is unregistered
            // beside the form.
            NotificationMgr.RegisterObserver(_ToolManager);

            _ToolManager.EditView        = glControl;
            _ToolManager._BarManager     = barManager1;

            _ToolManager._ParentForm     = this;
            
            // Orthographic, zoomable view; the three handlers below hook this form into the
            // control's render passes and its object listing.
            glControl.Perspective        = false;
            glControl.Zoomable           = ZoomMode.Yes;
            glControl.DataOwner          = _DataOwner;
            glControl.BeforeRender   += new AfterRenderDelegate(BeforeRender);
            glControl.AfterRender    += new AfterRenderDelegate(AfterRender);
            glControl.GetViewObjectsDelegate += new GetViewObjectsDelegate(GetViewObjects);
            glControl._TextPrinterOptions = EVLibrary.TextPrinter.TextPrinterOptions.Vertical;
            glControl.UniqueID = _UniqueID;

            // Falls back to true when no stored value exists for the key.
            _ShowLabels                  = AppUtils.UserData.asBool("ExceptionView/ShowLabels", true);
            barShowLabels.EditValue      = _ShowLabels;
            _ShowCollarsOnly             = AppUtils.UserData.asBool("ExceptionView/ShowCollarsOnly", true);
            barShowCollarsOnly.EditValue = _ShowCollarsOnly;
            // These menu items show the fields' current values, which are false on a fresh form.
            mnuZoneOfInfluence.EditValue = _ZoneOfInfluence;
            mnuShowAbandoned.EditValue   = _ShowAbandoned;
            mnuShowNotDrilled.EditValue  = _ShowNotDrilled;

            // Hides the tab headers so users cannot switch option pages directly.
            tabControlOptions.ShowTabHeader = DefaultBoolean.False;

            // Both selectors lead to SetHoleExceptions and a redraw through DeckSelected and
            // ChargeSelected.
            ucDeckSelector.OnUpdate += DeckSelected;
            ucChargeSelector.OnUpdate += ChargeSelected;

        }

        private void frmExceptionView_Shown(object sender, EventArgs e)
        {
            // Selector modes are set before the null check, so the selectors are configured even
            // when there is no blast.
            AnalyticsService.Instance.TrackFormView(this);
            ucDeckSelector.ChargesOnly = false;
            ucChargeSelector.ChargesOnly = true;

            if (_DataOwner == null)
                return;
            // The rest of the setup needs the blast's user settings and data, so it runs only when
            // a blast is present.
            SetIndicatorSize(_DataOwner.UserSettings.ExceptionIndicatorSize);

            glControl.TextureProvider = new SPHoleBitmaps(glControl);
            glControl.BlackBackground = AppUtils.UserData.asBool("General/BlackBackground");

            // Order matters: tools and controls first, then units, then the selection list, whose
            // first entry is selected so that an exception type is active before the first redraw.
            SetAllTools();
            SetControls();
            SetUnits();
            PopulateListboxSelection();
            listBoxSelection.SelectedIndex = 0;
            glControl.InvalidateView();

            // Reuses the copy-view-settings menu handler with null event args to copy the view
            // settings, so that handler must not depend on its arguments.
            mnuMainCopyViewSetting_ItemClick(sender, null);
            UpdateEnableState();
        }

        /// <summary>
        /// Hooked to visibility so the blast's proximity calculation runs only while this window is
        /// visible; showing the window again copies the view settings and reapplies the current
        /// list selection.
        /// </summary>
        void frmExceptionView_VisibleChanged(object sender, EventArgs e)
        {
            if (_DataOwner == null)
                return;

            _DataOwner.ProximityCalc.Enabled = Visible;

            if (Visible)
            {
                mnuMainCopyViewSetting_ItemClick(sender, null);
                // Calling the selection handler with null args applies the list's current entry
                // again, as if the user had picked it.
                listBoxSelection_SelectedIndexChanged(sender, null);
            }
        }

        /// <summary>
        /// Saves the label and collars-only settings and the form preferences on every close
        /// attempt, before deciding whether to hide or really close.
        /// </summary>
        private void frmExceptionView_FormClosing(object sender, FormClosingEventArgs e)
        {
            AppUtils.UserData.SetValue("ExceptionView/ShowLabels",         _ShowLabels);
            AppUtils.UserData.SetValue("ExceptionView/ShowCollarsOnly",   _ShowCollarsOnly);

            _UIPrefs.Save();

            // Any other CloseReason, such as the application shutting down, falls through to the
            // full teardown even without ForceClose.
            if ((e.CloseReason == CloseReason.UserClosing) && (_ForcedClose == false))
            {
                _DataOwner.ProximityCalc.Enabled = false;
                // Stops viewport mirroring and releases the toggle button so the hidden form
                // leaves the parent view alone.
                SetSynchroniseViews(false);
                mnuSynchroniseViews.Down = false;
                
                // Cancelling keeps the instance and its state alive; Hide then triggers
                // VisibleChanged, which keeps the proximity calculation off.
                e.Cancel = true;
                this.Hide();
                AppUtils.MainForm.Focus();
                return;
            }

            // Removing a handler that was never added is a no-op for C# events, so this line runs
            // whether or not synchronisation was on.
            _ParentWindow._ViewportChanged -= AfterViewportChanged;
            NotificationMgr.UnRegisterObserver(this);
            NotificationMgr.UnRegisterObserver(_ToolManager);
        }

        private void frmExceptionView_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases GL resources only after the form has really closed, never on the hide path.
            glControl.FreeGlResources();
        }

	    #endregion Main

        #region Support

        /// <summary>
        /// Returns the selected index of the radio group that belongs to the active exception type,
        /// and -1 when the type has no sub-modes. For example, DrillingAccuracy with its second
        /// option selected gives 1. LoadingAccuracy reads the horizon accuracy group, and
        /// LoadingAccuracyMass reads the loading accuracy group. Printing and
        /// GetAfterPrintRenderData both use this value.
        /// </summary>
        private int GetSubMode()
        {
            switch (_ExceptionType)
            {
                case SPHoleException.DrillingAccuracy:
                    return radioGroupDrillingAccuracyMode.SelectedIndex;

                case SPHoleException.LoadingAccuracyMass:
                    return radioGroupLoadingAccuracyType.SelectedIndex;

                case SPHoleException.LoadingAccuracy:
                    return radioGroupHorizonAccuracyType.SelectedIndex;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Reverses the selector index: with _MaxDecks 4, selector index 0 gives 4 - 0 - 1 = 3,
        /// then the exceptions are recalculated and the view redrawn.
        /// </summary>
        void DeckSelected(object sender, EventArgs e)
        {
            _SelectedDeck = _MaxDecks - ucDeckSelector.SelectedDeck - 1;
            SetHoleExceptions();
            glControl.InvalidateView();
            UpdateEnableState();
        }

        /// <summary>
        /// Same reversal as DeckSelected, also based on _MaxDecks, but it stores the charge index.
        /// </summary>
        void ChargeSelected(object sender, EventArgs e)
        {
            _SelectedCharge = _MaxDecks - ucChargeSelector.SelectedDeck - 1;
            SetHoleExceptions();
            glControl.InvalidateView();
            UpdateEnableState();
        }

        /// <summary>
        /// Shared handler for both controls' viewport events. A call made while the guard is set
        /// clears the guard and stops there, so if copying a viewport makes the other control raise
        /// its own event, that echo does not copy the viewport back again. Otherwise the viewport
        /// flows from the control that changed to the other one, and both are refreshed.
        /// </summary>
        private void AfterViewportChanged(EVLibrary.EVOpenGLControl openGLControl)
        {
            if (_SynchronisingViews)
            {
                _SynchronisingViews = false;
                return;
            }

            _SynchronisingViews = true;
            if (openGLControl == glControl)
            {
                _ParentWindow.SetViewportFromOther(glControl);
                _ParentWindow.Invalidate();
                _ParentWindow.Refresh();
                glControl.Refresh();
                return;
            }

            glControl.SetViewportFromOther(_ParentWindow);
            glControl.Invalidate();
            glControl.Refresh();
            _ParentWindow.Refresh();
        }

        /// <summary>
        /// Adds the handler to or removes it from both controls together, so mirroring always works
        /// in both directions or not at all.
        /// </summary>
        private void SetSynchroniseViews(bool set)
        {
            if (set)
            {
                _SynchroniseViews = true;
                glControl._ViewportChanged += AfterViewportChanged;
                _ParentWindow._ViewportChanged += AfterViewportChanged;
            }
            else
            {
                _SynchroniseViews = false;
                glControl._ViewportChanged -= AfterViewportChanged;
                _ParentWindow._ViewportChanged -= AfterViewportChanged;
            }

            // Copying view settings by hand is disabled while the views follow each other.
            mnuMainCopyViewSetting.Enabled = !_SynchroniseViews;
        }

        #endregion Support

        #region IDataView Members

        /// <summary>
        /// Copies the blast to the view control only; the tool manager keeps the owner it was given
        /// on load.
        /// </summary>
        public void InitialiseView()
        {
            glControl.DataOwner = _DataOwner;
        }

        public void ZoomAll()
        {
            glControl.ZoomAll();
        }

        public void InvalidateView()
        {
            glControl.InvalidateView();
        }

        #endregion IDataView Members

        #region IFloatingWindow Members

        /// <summary>
        /// The getter always returns the resource string, while the setter writes the form's title
        /// bar text.
        /// </summary>
        public string Caption
        {
            get => StrResources.stAnalyticsWindow;
            set => this.Text = value;
        }

        public string SubCaption => "";

        public Bitmap SmallImage => Resources.OR3471_Icons_Exceptions_View;

        public Bitmap LargeImage => Resources.OR3471_Icons_Exceptions_View32;

        /// <summary>
        /// The flags must be set before Close, because Close raises FormClosing, which checks
        /// _ForcedClose to decide between hiding and real teardown.
        /// </summary>
        public void ForceClose()
        {
            _ForcedClose = true;
            _ToolManager.OwnerForceClose = true;
            base.Close();
        }

        #endregion IFloatingWindow Members

        #region INotifyObserver Members

        /// <summary>
        /// Each message type is checked on its own, so one message can trigger more than one
        /// branch.
        /// </summary>
        public void Notification(NotificationMessage anObject)
        {
            if (anObject is NotifyPreferencesUpdated)
            {
                // Set the units first as other methods rely on the set units.
                Galmevo.WinForms.UIEditControlsMgr.SetUIEditors(this);

                SetControls();
                SetUnits();
                glControl.BlackBackground = AppUtils.UserData.asBool("General/BlackBackground");
                glControl.Invalidate();
                glControl.Refresh();
                RefreshView();
            }

            NotificationSelectionChanged  selectionchanged = anObject as NotificationSelectionChanged;
            // In collars-only mode, while visible, every selection change deselects each selected
            // entity whose exact type is not SPHole. The exact type comparison also deselects
            // subclasses of SPHole.
            if ((selectionchanged != null) && (_ShowCollarsOnly) && (Visible))
            {
                _DataOwner.DeselectRange(_DataOwner.Selected().Where(x => x.GetType() != typeof(Galmevo.SPCommon.SPHole)));
                _DataOwner.RefreshViews(false);
            }

            NotificationOpenGLChangeProjection projectionchanged = anObject as NotificationOpenGLChangeProjection;
            // Only projection changes from the control whose UniqueID is "MAIN_WINDOW" are
            // mirrored, and only while synchronisation is on.
            if ((projectionchanged != null) && (_SynchroniseViews) && (projectionchanged._glControl.UniqueID == "MAIN_WINDOW"))
            {
                glControl.SetViewportFromOther(_ParentWindow);
                glControl.InvalidateView();
            }

            var addentity = anObject as NotificationAddDeleteEntity;
            // Adding or deleting entities refills the gamma trace names the printer reads from
            // listboxGammaTraceNames.
            if (addentity != null)
                PopulateGammaData();
        }

        #endregion INotifyObserver Members

        #region EVControl Events

        private void evOpenGLControl1_Paint(object sender, PaintEventArgs e)
        {
            // Painting before the view control's Load would use a viewport that has not been set
            // up.
            if (_FormLoaded == false)
                return;

            glControl.DoPaint();
        }

        private void evOpenGLControl1_Load(object sender, EventArgs e)
        {
            // The flag is set before SetupViewport so that later paint and resize events are no
            // longer ignored.
            _FormLoaded = true;
            glControl.SetupViewport();
         }

        private void evOpenGLControl1_Resize(object sender, EventArgs e)
        {
            if (_FormLoaded == false)
                return;
            // The early return keeps resize events raised during layout away from an uninitialised
            // viewport.
            glControl.ResizeWindow();
            glControl.Invalidate();
        }

        #endregion EVControl Events

        #region PrintRender

        /// <summary>
        /// Both branches use the same hole filter: a hole must be visible, abandoned holes pass
        /// only with _ShowAbandoned, and holes not drilled pass only with _ShowNotDrilled. The
        /// gamma trace name is null when nothing is selected or the selected item is not a string.
        /// The screenPrint argument reaches only the ordinary entity rendering.
        /// </summary>
        public void PrintRender(System.Drawing.Graphics gr, System.Drawing.Rectangle rect, Galmevo.EVLibrary.IScalePrintViewport viewport, float screenPrint)
        {

            // Collars-only printing draws just the filtered holes and no other blast entities.
            if (_ShowCollarsOnly == true)
            {
                foreach (SPHole anode in _DataOwner.Nodes.OfType<SPHole>().Where(x => (x.IsVisible()) && ((_ShowAbandoned) || (x.IsAbandoned == false)) && ((_ShowNotDrilled) || (x.NotDrilled == false))))
                {
                    SPExceptionViewObj.PrintRender(gr, rect, viewport, anode, _ExceptionType, GetSubMode(), _ShowLabels,
                        SPExceptionViewObj.DrawElements.All, _ZoneOfInfluence, _ShowAbandoned, _ShowNotDrilled, listboxGammaTraceNames.SelectedItem as string
                        );
                }

                return;
            }

            //draw the rest of the blast first
            foreach (Galmevo.EVLibrary.BaseEntity anode in _DataOwner.Entities().Where(x => (x.Layer.Visible) && (!(x is Galmevo.CommonDesign.BaseHole))))
            {
                anode.PrintRender(gr, rect, viewport, screenPrint);
            }
            foreach (SPHole anode in _DataOwner.Nodes.OfType<SPHole>().Where(x => (x.IsVisible()) && ((_ShowAbandoned) || (x.IsAbandoned == false)) && ((_ShowNotDrilled) || (x.NotDrilled == false))))
            {
                SPExceptionViewObj.PrintRender(gr, rect, viewport, anode, _ExceptionType, GetSubMode(), _ShowLabels,
                     SPExceptionViewObj.DrawElements.All, _ZoneOfInfluence, _ShowAbandoned, _ShowNotDrilled, listboxGammaTraceNames.SelectedItem as string
                     );
            }
        }

        public object GetAfterPrintRenderData()
        {
            // Passes the exception type and sub-mode in use at print time to the after-print
            // rendering step.
            return new Tuple<SPHoleException, int>(_ExceptionType, GetSubMode());
        }

        #endregion PrintRender

        #region Translation Support

        public int GetNumTranslationViews()
        {
            // There is one translation view, so ShowTranslationView ignores its index and simply
            // shows the form.
            return 1;
        }

        public void ShowTranslationView(int view)
        {
            Show();
        }

        #endregion TranslationSupport

        #region Tools

        /// <summary>
        /// Each tool is bound to the menu button that activates it, and the tools share the popup
        /// menu as their context menu. The select tool becomes both the default and the current
        /// tool, so the view starts in selection mode.
        /// </summary>
        private void SetAllTools()
        {
            _ToolManager.ContextMenu = popupMenuTools;
            _ToolManager.AddTool(new SPSectionViewSelectTool(mnuMainSelect, true, true, true, true));
            _ToolManager.AddTool(new EVZoomTool(mnuZoomTool));
            _ToolManager.AddTool(new EVZoomInTool(mnuZoomInTool));
            _ToolManager.AddTool(new EVZoomOutTool(mnuZoomOutTool));
            _ToolManager.AddTool(new EVUndoZoomTool(mnuUndoZoomTool));
            _ToolManager.AddTool(new EVRotateViewsTool(mnuRotateViewsTool));
            _ToolManager.AddTool(new EVPanTool(mnuPanTool));
            _ToolManager.AddTool(new EVZoomAllTool(mnuZoomAllTool));
            _ToolManager.AddTool(new EVNorthTool(mnuMainRotateNorth));
            _ToolManager.AddTool(new EVRotate3DTool(mnu3DRotateTool));
            _ToolManager.DefaultTool = _ToolManager.ToolFromButton(mnuMainSelect);
            _ToolManager.CurrentTool = _ToolManager.DefaultTool;
        }
        #endregion

        private const double INDICATOR_SCALE = 2.0;

    }
}

/*
 * Holds one blast design: its rows, hole groups, baselines, surfaces, survey stations, monitor
 * points and encoder links, plus the report data, modelling objects and calculation objects that
 * work on the holes. Both constructors build the owned managers and settings in dependency order,
 * then hand each calculation to AttachCalculation, so the calculations are wired up before any
 * hole is edited. Measurement imports merge data into each hole's Cosmos measurements and record
 * when the import happened. The CSV exports write that same per-hole history back out. Exception
 * display keeps a small legend list that is rebuilt on demand and then searched by position.
 */
using Adapa.Utils;
using Adapa.Utils.IO;
using Adapa.WinForms;
using C5;
using Cosmos.Holes.Contracts.Get;
using DevExpress.XtraEditors;
using OpenTK;
using OpenTK.Graphics;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.EVLibrary.Classes;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Classes;
using Galmevo.SPCommon.Forms;
using Galmevo.SPCommon.Fragmentation;
using Galmevo.SPCommon.Properties;
using Galmevo.SPCommon.Vibration;
using Galmevo.SPReporting;
using Galmevo.SPReporting.Classes;
using Galmevo.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Galmevo.SPCommon;

[XSerializable]
public partial class SPBlast : SPBaseBlast, ITieOwner, IBlastContext, IModuleAppSettings, IReportDataGenerator, ITimingCalculation, IHoleVisibilityOwner, IMSWVibrationProvider
{
	public const string DEFAULT_EXTENSION = "spf";

	/// <summary>
	/// A const may refer to one declared further down, so this resolves to "*.spf" whatever the
	/// declaration order.
	/// </summary>
	public const string DEFAULT_EXTENSION_FILTER = "*" + DEFAULT_EXTENSION_WITHDOT;

	public const string DEFAULT_EXTENSION_WITHDOT = "." + DEFAULT_EXTENSION;

	private SPUserSettings _UserSettings;

	private int _ActiveHorizon;

	private int _ActiveChargeNum;

	private SPSurfaceMgr _SurfaceMgr;

	private SPBlastOutcomes _BlastOutcomes;

	private int _LinkListHorizon;

	private double _BlastBearing;

	private bool _UseBlastBearing;

	private ReferencePointClass _ReferencePoint;

	private RPTHeader _ReportData;

	private ReportDataCollection _DeckLoadingData;

	private ReportDataCollection _ConsumptionData;

	private ReportDataCollection _DesignDataData;

	private ReportDataCollection _EnvSummaryData;

	private ReportDataCollection _BlastSummaryData;

	private ReportDataCollection _InterceptData;

	private ReportDataCollection _BoretrackData;

	private ReportDataCollection _BoretrackSummaryData;

	private ReportDataCollection _SurveySummaryData;

	private ReportDataCollection _DipHistoryData;

	private ReportDataCollection _DipHistogramData;

	private ReportDataCollection _AsLoadedData;

	private ReportDataCollection _ReportImages;

	private ReportDataCollection _HoleProximity;

	private ReportDataCollection _HoleMeasurementsData;

	private ReportDataCollection _ActualInitiatorsData;

	private ReportDataCollection _BlastFragmentation;

	private SPMSWModel _MSWModel;

	private AvmDomain _AvmDomain;

	private EnvironmentalModelling _EnvironmentalModelling;

	private FragmentationModelling _FragmentationModelling;

	/// <summary>
	/// Unlike the modelling objects created in the constructors, these are ready as soon as a field
	/// initialiser runs, so they are never null.
	/// </summary>
	private MwdRockStrataDefinition _RockStrataDefinition = new MwdRockStrataDefinition();

	private RMResourceCostMgr _ResourceCostMgr = new RMResourceCostMgr();

	private FlyrockCalculator _FlyrockCalculator;

	/// <summary>
	/// These readonly calculators are attached in the constructors; SPBlast(bool) never attaches
	/// the strata or drilling ones.
	/// </summary>
	private readonly SPVolumeCalc _VolumeCalc = new SPVolumeCalc();

	private readonly SPStrataInterceptCalc _StrataCalc = new SPStrataInterceptCalc();

	private readonly SPStrataSurfaceCalc _StrataSurfaceCalc = new SPStrataSurfaceCalc();

	private readonly SPDrillingCalc _DrillingCalc = new SPDrillingCalc();

	private readonly SPMarkoutDelaunayCalc _MarkoutDelaunayCalc = new SPMarkoutDelaunayCalc();

	private readonly SPBurdenDistanceCalc _BurdenDistanceCalc = new SPBurdenDistanceCalc();

	/// <summary>
	/// As C5 hashed lists these keep insertion order and do not hold the same item twice; the
	/// public properties below expose these same instances, not copies.
	/// </summary>
	private readonly HashedArrayList<SPRow> _Rows = new HashedArrayList<SPRow>();

	private readonly HashedArrayList<SPHoleGroup> _Groups = new HashedArrayList<SPHoleGroup>();

	private readonly HashedArrayList<BaseBaseline> _Baselines = new HashedArrayList<BaseBaseline>();

	private readonly HashedArrayList<BaseSurface> _Surfaces = new HashedArrayList<BaseSurface>();

	private readonly HashedArrayList<SPSurveyStationClass> _SurveyStations = new HashedArrayList<SPSurveyStationClass>();

	private readonly HashedArrayList<SPMonitorPointClass> _MonitorPoints = new HashedArrayList<SPMonitorPointClass>();

	private readonly HashedArrayList<SPEncoderLink> _EncoderLinks = new HashedArrayList<SPEncoderLink>();

	/// <summary>
	/// Starts true, while the other collar and MWD thresholds start at 0 until set.
	/// </summary>
	private bool _ExceptionCollarAccuracyIsMinimum = true;

	private double _ExceptionCollarAccuracyAtDepth;

	private double _ExceptionCollarAccuracyThreshold;

	private double _ExceptionMwdElevation;

	private bool _ExceptionDrillingAccuracyShowVariance;

	private RMExclusionList _BMLExportResources = new RMExclusionList();

	public List<Exception_DrillTo_Name> Exception_DrillTo_Names = new List<Exception_DrillTo_Name>();

	private int _ChargeFilter;

	/// <summary>
	/// The encoding and horizon filters start at -1, but the charge filter starts at 0.
	/// </summary>
	private int _EncodingFilter = -1;

	private int _HorizonFilter = -1;

	public bool OldFileFormat;

	private CosmosPlanNoteMgr _CosmosPlanNoteMgr = new CosmosPlanNoteMgr();

	private CosmosPlanLevelAccessories _CosmosPlanLevelAccessories = new CosmosPlanLevelAccessories();

	public frmMSWCalc frmMSWCalc { get; set; }

	public SPUserSettings UserSettings => _UserSettings;

	public override ISurfaceMgr SurfaceMgr => _SurfaceMgr;

	public int ActiveHorizon
	{
		get
		{
			return _ActiveHorizon;
		}
		set
		{
			_ActiveHorizon = value;
		}
	}

	public int ActiveChargeNum
	{
		get
		{
			return _ActiveChargeNum;
		}
		set
		{
			_ActiveChargeNum = value;
		}
	}

	public HashedArrayList<BaseSurface> Surfaces => _Surfaces;

	public HashedArrayList<SPRow> Rows => _Rows;

	public HashedArrayList<SPHoleGroup> Groups => _Groups;

	public HashedArrayList<BaseBaseline> Baselines => _Baselines;

	public HashedArrayList<SPSurveyStationClass> SurveyStations => _SurveyStations;

	public HashedArrayList<SPMonitorPointClass> MonitorPoints => _MonitorPoints;

	public HashedArrayList<SPEncoderLink> EncoderLinks => _EncoderLinks;

	public SPHoleProximityCalc ProximityCalc => _ProximityCalc;

	public SPVolumeCalc VolumeCalc => _VolumeCalc;

	public SPBurdenDistanceCalc BurdenDistanceCalc => _BurdenDistanceCalc;

	public SPMarkoutDelaunayCalc MarkoutDelaunayCalc => _MarkoutDelaunayCalc;

	public SPBlastOutcomes BlastOutcomes => _BlastOutcomes;

	public int LinkListHorizon
	{
		get
		{
			return _LinkListHorizon;
		}
		set
		{
			_LinkListHorizon = value;
		}
	}

	public SPMSWModel MSWModel
	{
		get
		{
			return _MSWModel;
		}
		set
		{
			_MSWModel = value;
		}
	}

	public double ExceptionCollarAccuracyAtDepth
	{
		get
		{
			return _ExceptionCollarAccuracyAtDepth;
		}
		set
		{
			_ExceptionCollarAccuracyAtDepth = value;
		}
	}

	public double ExceptionCollarAccuracyThreshold
	{
		get
		{
			return _ExceptionCollarAccuracyThreshold;
		}
		set
		{
			_ExceptionCollarAccuracyThreshold = value;
		}
	}

	public bool ExceptionCollarAccuracyIsMinimum
	{
		get
		{
			return _ExceptionCollarAccuracyIsMinimum;
		}
		set
		{
			_ExceptionCollarAccuracyIsMinimum = value;
		}
	}

	public double ExceptionMwdElevation
	{
		get
		{
			return _ExceptionMwdElevation;
		}
		set
		{
			_ExceptionMwdElevation = value;
		}
	}

	public bool ExceptionDrillingAccuracyShowVariance
	{
		get
		{
			return _ExceptionDrillingAccuracyShowVariance;
		}
		set
		{
			_ExceptionDrillingAccuracyShowVariance = value;
		}
	}

	public int ExceptionLoadingDeckIndex { get; set; }

	public double BlastBearing
	{
		get
		{
			return _BlastBearing;
		}
		set
		{
			_BlastBearing = value;
			// Any assignment turns UseBlastBearing on, even an assignment of 0. No member here
			// turns it back off.
			_UseBlastBearing = true;
		}
	}

	public bool UseBlastBearing => _UseBlastBearing;

	public EnvironmentalModelling EnvironmentalModelling => _EnvironmentalModelling;

	public FragmentationModelling FragmentationModelling => _FragmentationModelling;

	public ReferencePointClass ReferencePoint => _ReferencePoint;

	public MwdRockStrataDefinition RockStrataDefinition => _RockStrataDefinition;

	public RMResourceCostMgr ResourceCostMgr => _ResourceCostMgr;

	public AvmDomain AvmDomain => _AvmDomain;

	public FlyrockCalculator FlyrockCalculator => _FlyrockCalculator;

	public EVSpatialTransform SpatialTransform => _SpatialTransform;

	public CosmosPlanNoteMgr CosmosPlanNoteMgr => _CosmosPlanNoteMgr;

	public CosmosPlanLevelAccessories CosmosPlanLevelAccessories => _CosmosPlanLevelAccessories;

	public string GIDName
	{
		get
		{
			if (SPDefaultValues.EBSBlasterModel != CDDefinitions.EBSBlasterType.Cortex_Noal)
			{
				return "BID";
			}
			return "BID";
		}
	}

	public RPTHeader ReportData
	{
		get
		{
			// Built lazily: MakeReportItem is expected to fill _ReportData. Assigning null through
			// the setter makes the next read rebuild it.
			if (_ReportData == null)
			{
				MakeReportItem();
			}
			return _ReportData;
		}
		set
		{
			_ReportData = value;
		}
	}

	public override double AverageDiameter
	{
		get
		{
			// The fallbacks work in order. With hole defaults of 100 and 150 the result is
			// (100+150)/2 = 125. With no defaults, the first hole's own diameter is used. With no
			// holes at all, the result is 150.0.
			int count = 0;
			double totalDiameter = 0.0;
			foreach (HoleDesignData holeDefault in _DesignData.HoleDefaults)
			{
				count++;
				totalDiameter += holeDefault.DrillDiameter;
			}
			if (count != 0)
			{
				return totalDiameter / count;
			}
			foreach (BaseHole hole in Holes())
			{
				return hole.Diameter;
			}
			return 150.0;
		}
	}

	public int[] NumActiveHoleTypes()
	{
		// Groups SPHole nodes by HoleType and returns each type once, in ascending order. Holes of
		// types 3, 1 and 3 give [1, 3]. A group always has at least one member, so the Count > 0
		// filter keeps every group.
		return (from x in Enumerable.OfType<SPHole>(_Nodes).GroupBy((SPHole x) => x.HoleType, (SPHole x) => x, (int key, IEnumerable<SPHole> count) => new
			{
				HoleType = key,
				Count = count.Count()
			})
			where x.Count > 0
			orderby x.HoleType
			select x.HoleType).ToArray();
	}

	public int EncoderFilter => _EncodingFilter;

	public int HorizonFilter => _HorizonFilter;

	public int ChargeFilter => _ChargeFilter;

	public double? MinMWDValue { get; set; }

	public double? MaxMWDValue { get; set; }

	/// <summary>
	/// Holes are filtered on GammaLog but read through SPGammaLog. The names are collected across
	/// all holes, duplicates are removed, and the result is sorted ordinally by default string
	/// order.
	/// </summary>
	public List<string> GammaTraceNames => Enumerable.OfType<SPHole>(Holes()).Where((SPHole x) => x.GammaLog != null)
		.SelectMany((SPHole x) => x.SPGammaLog.LogData)
		.Select((HoleLogData x) => x.DataName)
		.Distinct()
		.OrderBy((string x) => x)
		.ToList();

	public SPBlast()
	{
		// The default constructor always makes this blast the global context and registers its
		// settings modules. SPBlast(bool) does so only when attach is true.
		BlastContext.Context = this;
		_RMSelectorMgr = new RMSelectorMgr();
		_PickListMgr = new RMPickListMgr(_RMSelectorMgr);
		// The data file manager must exist before the attachment manager is pointed at it.
		_DataFileMgr = new DataFileMgr(AppUtils.MainForm);
		_DataFileMgr.SaveEvent += DataFileSave;
		_AttachmentMgr.DataFileMgr = _DataFileMgr;
		_FileHeader = new FileHeader();
		_FileAttachments = new Attachments();
		_BlastHeader = new BlastHeader();
		_Defaults = new DefaultValues();
		// User settings are created before FlyrockCalculator, which receives them in its
		// constructor.
		_UserSettings = new SPUserSettings();
		_EBSUtils = new SPEBSUtils(this);
		AppSettingsMgr.RegisterModule(_Defaults);
		_UIDefaults = new UIDefaultValues();
		_DesignData = new DesignData();
		AppSettingsMgr.RegisterModule(_DesignData);
		// The LoadingRules object is registered through an as-cast, so whatever that cast yields
		// is what gets registered.
		AppSettingsMgr.RegisterModule(_DesignData.LoadingRules as OldHoleLoadingRules);
		_SurfaceMgr = new SPSurfaceMgr();
		_BlastOutcomes = new SPBlastOutcomes();
		_EnvironmentalModelling = new EnvironmentalModelling();
		_FragmentationModelling = new FragmentationModelling();
		_FlyrockCalculator = new FlyrockCalculator(_UserSettings);
		AppSettingsMgr.RegisterModule(_UserSettings);
		AppSettingsMgr.RegisterModule(this);
		AttachCalculation(_EBSTimingCalc);
		AttachCalculation(_TimingCalc);
		AttachCalculation(_ISDelaunayCalc);
		AttachCalculation(_ConsumptionCalc);
		// The strata calculations are attached only when advanced loading rules are enabled, and
		// the drilling calculation only when advanced drilling is enabled.
		if (SPFeatures.AdvLoadingRules)
		{
			AttachCalculation(_StrataSurfaceCalc);
			AttachCalculation(_StrataCalc);
		}
		if (SPFeatures.AdvDrilling)
		{
			AttachCalculation(_DrillingCalc);
		}
		AttachCalculation(_ProximityCalc);
		AttachCalculation(_VolumeCalc);
		AttachCalculation(_MarkoutDelaunayCalc);
		AttachCalculation(_BurdenDistanceCalc);
		// Layer 1 is made the default layer, after all calculations are attached.
		base.LayerManager.DefaultLayer = base.LayerManager.LayerByID(1);
		SetDefaultBackfillRID();
	}

	public SPBlast(bool attach)
	{
		// With attach false, nothing global is touched: no context, no save event and no settings
		// registration. The same objects are still built and the core calculations are still
		// attached.
		if (attach)
		{
			BlastContext.Context = this;
		}
		_RMSelectorMgr = new RMSelectorMgr();
		_PickListMgr = new RMPickListMgr(_RMSelectorMgr);
		_DataFileMgr = new DataFileMgr(AppUtils.MainForm);
		if (attach)
		{
			_DataFileMgr.SaveEvent += DataFileSave;
		}
		_AttachmentMgr.DataFileMgr = _DataFileMgr;
		_FileHeader = new FileHeader();
		_FileAttachments = new Attachments();
		_BlastHeader = new BlastHeader();
		_Defaults = new DefaultValues();
		_UserSettings = new SPUserSettings();
		_EBSUtils = new SPEBSUtils(this);
		if (attach)
		{
			AppSettingsMgr.RegisterModule(_Defaults);
		}
		_UIDefaults = new UIDefaultValues();
		_DesignData = new DesignData();
		if (attach)
		{
			AppSettingsMgr.RegisterModule(_DesignData);
		}
		if (attach)
		{
			AppSettingsMgr.RegisterModule(_DesignData.LoadingRules as OldHoleLoadingRules);
		}
		_SurfaceMgr = new SPSurfaceMgr();
		_BlastOutcomes = new SPBlastOutcomes();
		_EnvironmentalModelling = new EnvironmentalModelling();
		_FragmentationModelling = new FragmentationModelling();
		_FlyrockCalculator = new FlyrockCalculator(_UserSettings);
		if (attach)
		{
			AppSettingsMgr.RegisterModule(_UserSettings);
			AppSettingsMgr.RegisterModule(this);
		}
		AttachCalculation(_EBSTimingCalc);
		AttachCalculation(_TimingCalc);
		AttachCalculation(_ISDelaunayCalc);
		AttachCalculation(_ConsumptionCalc);
		AttachCalculation(_ProximityCalc);
		AttachCalculation(_VolumeCalc);
		AttachCalculation(_MarkoutDelaunayCalc);
		AttachCalculation(_BurdenDistanceCalc);
		base.LayerManager.DefaultLayer = base.LayerManager.LayerByID(1);
		SetDefaultBackfillRID();
	}

	public bool ImportHoleMeasurements(HoleMeasurementArray importedHoleMeasurements)
	{
		bool result = false;
		// For each hole, it undo-marks the hole first and then merges only the imported
		// measurements whose HoleName equals the hole's HoleID. The result is true if at least one
		// merge reported a change.
		foreach (SPHole node in Enumerable.OfType<SPHole>(_Nodes))
		{
			// Undo marking happens only inside an open transaction. Outside one, the merge cannot
			// be undone.
			if (base.UndoManager.InTransaction())
			{
				base.UndoManager.MarkForEditUndo(node);
			}
			// Where is evaluated again for every hole, so the full import list is scanned once per
			// hole.
			if (node.CosmosMeasurements.MergeMeasurements(importedHoleMeasurements.Measurements.Where((HoleMeasurement x) => x.HoleName == node.HoleID)))
			{
				result = true;
			}
		}
		// The timestamp is updated even when nothing merged or there are no holes.
		BlastHeader.CosmosSettings.LastFullUpdateUtc = DateTime.UtcNow;
		return result;
	}

	public bool ImportDeckMeasurements(DeckMeasurementArray importedDeckMeasurements)
	{
		bool result = false;
		// Works the same way as ImportHoleMeasurements, but uses deck merges and the deck-history
		// timestamp.
		foreach (SPHole node in Enumerable.OfType<SPHole>(_Nodes))
		{
			if (base.UndoManager.InTransaction())
			{
				base.UndoManager.MarkForEditUndo(node);
			}
			if (node.CosmosMeasurements.MergeDeckMeasurements(importedDeckMeasurements.Measurements.Where((DeckMeasurement x) => x.HoleName == node.HoleID)))
			{
				result = true;
			}
		}
		BlastHeader.CosmosSettings.LastDeckHistoryUpdateUtc = DateTime.UtcNow;
		return result;
	}

	public void ExportHoleHistories(string filename)
	{
		using CSVWriter writer = new CSVWriter(filename, append: false);
		writer.WriteItem(StrResources.stHoleId);
		writer.WriteItem(StrResources.stProperty);
		writer.WriteItem(StrResources.stValue);
		writer.WriteItem(StrResources.stTimeOccurred);
		writer.WriteItem(StrResources.stDeviceName);
		writer.WriteItem(StrResources.stEquipmentName);
		writer.NewLine();
		foreach (SPHole item in Enumerable.OfType<SPHole>(_Nodes))
		{
			// Holes without measurement history add no rows, so a blast with none still gets a
			// file with only the header line.
			if (item?.CosmosMeasurements?.HoleMeasurements == null)
			{
				continue;
			}
			foreach (SPCosmosHoleMeasurement holeMeasurement in item.CosmosMeasurements.HoleMeasurements)
			{
				writer.WriteItem(holeMeasurement.HoleName);
				writer.WriteItem(holeMeasurement.Property);
				writer.WriteItem(holeMeasurement.Value);
				writer.WriteItem(holeMeasurement.TimeOccurred);
				writer.WriteItem(holeMeasurement.DeviceName);
				writer.WriteItem(holeMeasurement.EquipmentName);
				writer.NewLine();
			}
		}
	}

	public void ExportDeckHistories(string filename)
	{
		using CSVWriter writer = new CSVWriter(filename, append: false);
		writer.WriteItem(StrResources.stHoleId);
		writer.WriteItem(StrResources.stDeckNo);
		writer.WriteItem(StrResources.stProperty);
		writer.WriteItem(StrResources.stValue);
		writer.WriteItem(StrResources.stTimeOccurred);
		writer.WriteItem(StrResources.stDeviceName);
		writer.WriteItem(StrResources.stEquipmentName);
		writer.NewLine();
		foreach (SPHole item in Enumerable.OfType<SPHole>(_Nodes))
		{
			if (item?.CosmosMeasurements?.DeckMeasurements == null)
			{
				continue;
			}
			foreach (SPCosmosDeckMeasurement deckMeasurement in item.CosmosMeasurements.DeckMeasurements)
			{
				writer.WriteItem(deckMeasurement.HoleName);
				writer.WriteItem(deckMeasurement.DeckNumber);
				writer.WriteItem(deckMeasurement.Property);
				writer.WriteItem(deckMeasurement.AugmentedValue);
				writer.WriteItem(deckMeasurement.TimeOccurred);
				writer.WriteItem(deckMeasurement.DeviceName);
				writer.WriteItem(deckMeasurement.EquipmentName);
				writer.NewLine();
			}
		}
	}

	public void TolerancesUpdated()
	{
		// The foreach casts every item of Holes() to SPHole.
		foreach (SPHole hole in Holes())
		{
			// Holes still in Design mode are left alone. Any other hole has its calculations and
			// display invalidated so they are redone against the new tolerances.
			if (hole.DesignMode != DesignModeType.Design)
			{
				hole.InvalidateCalculations();
				hole.InvalidateDisplay();
			}
		}
	}

	public int GetMaxDecks()
	{
		// Returns 0 when there are no holes.
		int maxDecks = 0;
		foreach (BaseHole hole in Holes())
		{
			maxDecks = Math.Max(maxDecks, hole.Loading.NumDecks);
		}
		return maxDecks;
	}

	public int GetMaxCharges()
	{
		int maxCharges = 0;
		foreach (BaseHole hole in Holes())
		{
			maxCharges = Math.Max(maxCharges, hole.Charges.Length);
		}
		return maxCharges;
	}

	public override void SetHoleExceptions(SPHoleException exceptionType, int selectedDeck, int submode)
	{
		// The deck index is stored before the base call, so it is already set while the base
		// method runs.
		ExceptionLoadingDeckIndex = selectedDeck;
		if (exceptionType == SPHoleException.DrillingDrillToMethod)
		{
			// The drill-to legend is rebuilt only for this exception type, and before the base
			// call, so it is current while the exception is applied.
			GetDrillToSurfaceNames();
		}
		base.SetHoleExceptions(exceptionType, selectedDeck, submode);
	}

	private void GetDrillToSurfaceNames()
	{
		// The list always starts with three fixed entries that use negative surface indexes: -1
		// for RL, -2 for length and -3 for bench height. After them come the distinct surfaces
		// used by DrillToSurface holes, in ascending order. For example, holes drilling to
		// surfaces 4, 2 and 4 give RL, Len, BH, 2, 4.
		Exception_DrillTo_Names.Clear();
		Exception_DrillTo_Names.Add(new Exception_DrillTo_Name
		{
			SurfaceIndex = -1,
			ShortName = "RL",
			Name = StrResources.stExceptLegendDrillToRL
		});
		Exception_DrillTo_Names.Add(new Exception_DrillTo_Name
		{
			SurfaceIndex = -2,
			ShortName = "Len",
			Name = StrResources.stExceptLegendDrillToLength
		});
		Exception_DrillTo_Names.Add(new Exception_DrillTo_Name
		{
			SurfaceIndex = -3,
			ShortName = "BH",
			Name = StrResources.stExceptLegendDrillToBenchHeight
		});
		// Only holes whose method is DrillToSurface add entries. Each index is converted to a
		// surface ID before its names are looked up.
		foreach (int item in from x in (from x in Enumerable.OfType<SPHole>(Nodes)
				where x.DrillMethod == DrillingMethodType.DrillToSurface
				select x.DrillSurface).Distinct()
			orderby x
			select x)
		{
			Exception_DrillTo_Names.Add(new Exception_DrillTo_Name
			{
				SurfaceIndex = item,
				ShortName = SPSurfaceMgr.SurfaceNameShort(SPSurfaceMgr.DrillSurfIndexToID(item)),
				Name = SPSurfaceMgr.SurfaceName(SPSurfaceMgr.DrillSurfIndexToID(item))
			});
		}
	}

	public int GetDrillToSurfaceIndex(int drillSurface)
	{
		// Returns the entry's position in the list, not its surface index. With the list RL, Len,
		// BH, 2, 4, surface 4 gives 4 and -1 (RL) gives 0. An index that is not present gives -1,
		// the same number RL uses as a surface index. The result reflects the last rebuild of the
		// list.
		return Exception_DrillTo_Names.FindIndex((Exception_DrillTo_Name x) => x.SurfaceIndex == drillSurface);
	}

	public bool DoesSurveyStationExist(int id)
	{
		// A linear scan by ID that stops at the first match.
		foreach (SPSurveyStationClass surveyStation in _SurveyStations)
		{
			if (surveyStation.ID == id)
			{
				return true;
			}
		}
		return false;
	}

	public IEnumerable<T> NodesOfType<T>(bool selectedOnly = false) where T : BaseNode
	{
		// The query is deferred, so the type filter and Selected are evaluated each time the
		// caller enumerates it, not when this method is called.
		IEnumerable<T> nodes = Enumerable.OfType<T>(_Nodes);
		if (selectedOnly)
		{
			nodes = nodes.Where((T n) => n.Selected);
		}
		return nodes;
	}
}

// Galmevo.SPReporting: the row types of the report data sources (values already in display units).
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Galmevo.SPReporting.Classes
{
	/// <summary>The report header: file and blast details, unit labels, firing time and images.</summary>
	public class RPTHeader
	{
		/// <summary>
		/// In sample data from ReportSampleDataGenerator, each string property of a header row
		/// holds its own name plus the row number, so the first header row reads "Title 1", "Author
		/// 1" and so on. Revision gets 1, 2 or 3, RockDensity gets 1.5, 3.0 or 4.5, and each
		/// nullable DateTime gets today minus one, two or three days.
		/// </summary>
		public string Title { get; set; }
		public string Author { get; set; }
		public string Description { get; set; }
		public string FileName { get; set; }
		public string ProgramVersion { get; set; }
		public string ProgramName { get; set; }
		public int Revision { get; set; }
		public string Mine { get; set; }
		public string Location { get; set; }
		public string Customer { get; set; }
		public string Comment { get; set; }
		public string ProfileComment { get; set; }
		public string ShotFirer { get; set; }
		public string Surveyor { get; set; }
		public string Boretracker { get; set; }
		public string BlastType { get; set; }
		public string RockType { get; set; }
		public string OrderNo { get; set; }
		public string UnitEngineering { get; set; }
		public string UnitLength { get; set; }
		public string UnitVelocity { get; set; }
		public string UnitDensity { get; set; }
		public string UnitMass { get; set; }
		public string UnitPower { get; set; }
		public string UnitVolume { get; set; }
		public string UnitArea { get; set; }
		public string UnitRockHardness { get; set; }
		public string UnitBurden { get; set; }
		public string UnitSpacing { get; set; }
		/// <summary>
		/// Nothing here derives FiringDate or FiringTimeText from FiringTime. The constructor takes
		/// all three as separate arguments, so the caller must keep the three forms of the firing
		/// time consistent.
		/// </summary>
		public DateTime? FiringTime { get; set; }
		public string FiringDate { get; set; }
		public string FiringTimeText { get; set; }
		/// <summary>
		/// The sample generator has no sample for Image, so Image1, Image2 and Logo stay null in
		/// sample header rows. A report design must allow for missing images.
		/// </summary>
		public Image Image1 { get; set; }
		public Image Image2 { get; set; }
		public double RockDensity { get; set; }
		public Image Logo { get; set; }
		public DateTime? SurveyTime { get; set; }
		public DateTime? BoretrackTime { get; set; }
		public string Descriptor1 { get; set; }
		public string Descriptor2 { get; set; }

		/// <summary>
		/// ReportSampleDataGenerator looks for a public parameterless constructor and skips any RPT
		/// type that lacks one. Without this constructor, asking for "RPTHeader" or "Header" would
		/// add no source at all.
		/// </summary>
		public RPTHeader()
		{
		}

		/// <summary>
		/// The arguments are assigned in the same order as the properties are declared. Most of
		/// them are strings, so swapping two neighbouring arguments compiles without complaint and
		/// puts values in the wrong fields.
		/// </summary>
		public RPTHeader(string title, string author, string description, string fileName, string programVersion, string programName, int revision,
			string mine, string location, string customer, string comment, string profileComment, string shotFirer, string surveyor, string boretracker,
			string blastType, string rockType, string orderNo, string unitEngineering, string unitLength, string unitVelocity, string unitDensity,
			string unitMass, string unitPower, string unitVolume, string unitArea, string unitRockHardness, string unitBurden, string unitSpacing,
			DateTime? firingTime, string firingDate, string firingTimeText, Image image1, Image image2, double rockDensity, Image logo,
			DateTime? surveyTime, DateTime? boretrackTime, string descriptor1, string descriptor2)
		{
			Title = title; Author = author; Description = description; FileName = fileName; ProgramVersion = programVersion; ProgramName = programName;
			Revision = revision; Mine = mine; Location = location; Customer = customer; Comment = comment; ProfileComment = profileComment;
			ShotFirer = shotFirer; Surveyor = surveyor; Boretracker = boretracker; BlastType = blastType; RockType = rockType; OrderNo = orderNo;
			UnitEngineering = unitEngineering; UnitLength = unitLength; UnitVelocity = unitVelocity; UnitDensity = unitDensity; UnitMass = unitMass;
			UnitPower = unitPower; UnitVolume = unitVolume; UnitArea = unitArea; UnitRockHardness = unitRockHardness; UnitBurden = unitBurden;
			UnitSpacing = unitSpacing; FiringTime = firingTime; FiringDate = firingDate; FiringTimeText = firingTimeText; Image1 = image1; Image2 = image2;
			RockDensity = rockDensity; Logo = logo; SurveyTime = surveyTime; BoretrackTime = boretrackTime; Descriptor1 = descriptor1; Descriptor2 = descriptor2;
		}
	}

	/// <summary>A baseline: its ends, its angles to the blast's first baseline, its 3D length and its rows.</summary>
	public class RPTBaseline
	{
		/// <summary>
		/// In sample rows Index is 1, 2 and 3, and each coordinate, offset, distance and Length3D
		/// is 1.5, 3.0 and 4.5. ID and ReferenceBaselineID become "ID 1" and "ReferenceBaselineID
		/// 1" and so on.
		/// </summary>
		public int Index { get; set; }
		public string ID { get; set; }
		public double StartX { get; set; }
		public double StartY { get; set; }
		public double StartZ { get; set; }
		public double EndX { get; set; }
		public double EndY { get; set; }
		public double EndZ { get; set; }
		public double StartOffset { get; set; }
		public double StartDistance { get; set; }
		public double EndOffset { get; set; }
		public double EndDistance { get; set; }
		public string ReferenceBaselineID { get; set; }
		public double Length3D { get; set; }
		/// <summary>
		/// Rows is get-only, so CanWrite is false and the sample generator leaves it empty. Neither
		/// constructor fills it: a caller adds the baseline's rows to this list after constructing
		/// the baseline.
		/// </summary>
		public List<RPTRow> Rows { get; } = new List<RPTRow>();

		/// <summary>
		/// This constructor is required so the sample generator can build "RPTBaseline" rows
		/// through reflection.
		/// </summary>
		public RPTBaseline()
		{
		}

		/// <summary>
		/// The constructor sets every value property but leaves Rows as the empty list created by
		/// its initialiser.
		/// </summary>
		public RPTBaseline(int index, string id, double startX, double startY, double startZ, double endX, double endY, double endZ,
			double startOffset, double startDistance, double endOffset, double endDistance, string referenceBaselineID, double length3D)
		{
			Index = index; ID = id; StartX = startX; StartY = startY; StartZ = startZ; EndX = endX; EndY = endY; EndZ = endZ;
			StartOffset = startOffset; StartDistance = startDistance; EndOffset = endOffset;
			EndDistance = endDistance; ReferenceBaselineID = referenceBaselineID; Length3D = length3D;
		}
	}

	/// <summary>A row of holes (or the holes without a row): its position on the baseline, its limits and its holes.</summary>
	public class RPTRow
	{
		/// <summary>
		/// In sample rows Name is "Name 1" to "Name 3", RowID is 1 to 3 and HoleList is "HoleList
		/// 1" to "HoleList 3". All the doubles equal the row number times 1.5.
		/// </summary>
		public string Name { get; set; }
		public double Distance { get; set; }
		public double Spacing { get; set; }
		public double Offset1 { get; set; }
		public double Offset2 { get; set; }
		public double DesignMaximumDipOppRowDip { get; set; }
		public double InstrumentMaximumDipOppRowDip { get; set; }
		public double DesignMaximumDipCorrectionThreshold { get; set; }
		public double InstrumentMaximumDipCorrectionThreshold { get; set; }
		public double DamageRatio { get; set; }
		public double DamageRatioDiameter { get; set; }
		public double SeismicBias { get; set; }
		public int RowID { get; set; }
		public string HoleList { get; set; }
		/// <summary>
		/// In the three sample rows Independent is true, false and true, because the sample for a
		/// bool is whether the row number is odd.
		/// </summary>
		public bool Independent { get; set; }
		/// <summary>
		/// Holes is get-only, so it is filled by adding to it; the sample generator and the
		/// constructor both leave it empty.
		/// </summary>
		public List<RPTHole> Holes { get; } = new List<RPTHole>();

		public RPTRow()
		{
		}

		/// <summary>
		/// Every value property is set from its argument, in declaration order; Holes is not
		/// touched.
		/// </summary>
		public RPTRow(string name, double distance, double spacing, double offset1, double offset2, double designMaximumDipOppRowDip,
			double instrumentMaximumDipOppRowDip, double designMaximumDipCorrectionThreshold, double instrumentMaximumDipCorrectionThreshold,
			double damageRatio, double damageRatioDiameter, double seismicBias, int rowID, string holeList, bool independent)
		{
			Name = name; Distance = distance; Spacing = spacing; Offset1 = offset1; Offset2 = offset2;
			DesignMaximumDipOppRowDip = designMaximumDipOppRowDip; InstrumentMaximumDipOppRowDip = instrumentMaximumDipOppRowDip;
			DesignMaximumDipCorrectionThreshold = designMaximumDipCorrectionThreshold; InstrumentMaximumDipCorrectionThreshold = instrumentMaximumDipCorrectionThreshold;
			DamageRatio = damageRatio; DamageRatioDiameter = damageRatioDiameter; SeismicBias = seismicBias; RowID = rowID; HoleList = holeList; Independent = independent;
		}
	}

	/// <summary>A hole: its collar, geometry and charge.</summary>
	public class RPTHole
	{
		/// <summary>
		/// RPTHole declares no constructor, so C# supplies a public parameterless one and the
		/// sample generator can build it. For the source "RPTHole" or "Hole", row 2 has HoleID
		/// "HoleID 2" and RowID "RowID 2", and X through ExplosiveWeight are all 3.0.
		/// </summary>
		public string HoleID { get; set; }
		public string RowID { get; set; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
		public double Length { get; set; }
		public double Angle { get; set; }
		public double Bearing { get; set; }
		public double Diameter { get; set; }
		public double Stemming { get; set; }
		public double ExplosiveWeight { get; set; }
	}

	/// <summary>One deck of a hole's loading.</summary>
	public class RPTDeckLoading
	{
		/// <summary>
		/// This type has only setters and the implicit parameterless constructor, so rows are built
		/// with object initialisers. In sample rows BaselineIndex, RowIndex and DeckNumber all
		/// equal the row number.
		/// </summary>
		public int BaselineIndex { get; set; }
		public int RowIndex { get; set; }
		public string RowID { get; set; }
		public string HoleID { get; set; }
		public int DeckNumber { get; set; }
		public string ProductName { get; set; }
		/// <summary>
		/// AmountUnit is text kept next to Amount. Nothing here ties the two together, so whoever
		/// fills the row must set the unit that matches the amount.
		/// </summary>
		public string AmountUnit { get; set; }
		public double Amount { get; set; }
		public string SAPCode { get; set; }
		public string UNClass { get; set; }
		public double DeckStart { get; set; }
		public double DeckEnd { get; set; }
		public double RWEE { get; set; }
		public double Length { get; set; }
		/// <summary>
		/// All four flags take the same sample value in a row: set in rows 1 and 3 and clear in row
		/// 2. Sample data therefore never shows a single flag set on its own.
		/// </summary>
		public bool Bulk { get; set; }
		public bool Packaged { get; set; }
		public bool Stemming { get; set; }
		public bool AirDeck { get; set; }
	}

	/// <summary>One consumed product (explosive, initiation, drilling, stemming, custom or extra), design and actual amounts.</summary>
	public class RPTConsumption
	{
		/// <summary>
		/// Design and actual values come in pairs. Sample data gives both the same value, for
		/// example AmountDesign and AmountActual are both 3.0 in row 2, so any
		/// design-against-actual difference shows as zero when a report is being designed.
		/// </summary>
		public string Name { get; set; }
		public string ItemType { get; set; }
		public string ItemSubType { get; set; }
		public string UNClass { get; set; }
		public string SAPCode { get; set; }
		public string Unit { get; set; }
		public string AltUnit { get; set; }
		public double AmountDesign { get; set; }
		public double AmountDesignAlt { get; set; }
		public double AmountActual { get; set; }
		public double CostDesign { get; set; }
		public double CostActual { get; set; }
		/// <summary>
		/// The four tag flags are independent bools. In sample rows they are all true in rows 1 and
		/// 3 and all false in row 2.
		/// </summary>
		public bool ExplTag { get; set; }
		public bool InitTag { get; set; }
		public bool DrillTag { get; set; }
		public bool StemmingTag { get; set; }
	}

	/// <summary>The design values of one hole-default set, with their limits.</summary>
	public class RPTDesignValues
	{
		/// <summary>
		/// These are public fields, not properties. ReportSampleDataGenerator fills only writable
		/// properties, so a sample RPTDesignValues row has every number at zero and DrillName null.
		/// </summary>
		public double Burden, Spacing, Angle, Subdrill, BenchHeight, TargetPF, Stemming;
		public double MaxBurden, MaxSpacing, MaxAngle, MaxSubdrill, MaxBenchHeight, MaxTargetPF, MaxStemming, MaxSideAngle;
		public double MinBurden, MinSpacing, MinAngle, MinSubdrill, MinBenchHeight, MinTargetPF, MinStemming, MinSideAngle;
		public double BackfillTolerance, RedrillTolerance;
		public string DrillName;
		public double DrillDiameter;
	}

	/// <summary>The primary design data and the first hole-default set, with the loading tolerances.</summary>
	public class RPTDesignData
	{
		/// <summary>
		/// Both sets are created up front so that an RPTDesignData built with the parameterless
		/// constructor never has a null set. The sample generator has no sample for
		/// RPTDesignValues, so these initial all-zero sets stay in place.
		/// </summary>
		public RPTDesignValues Primary { get; set; } = new RPTDesignValues();
		public RPTDesignValues Default { get; set; } = new RPTDesignValues();
		/// <summary>
		/// In sample rows LoadingTolerancePc and NewDeckTolerance are 1.5, 3.0 and 4.5, while every
		/// value inside Primary and Default stays zero.
		/// </summary>
		public double LoadingTolerancePc { get; set; }
		public double NewDeckTolerance { get; set; }

		public RPTDesignData()
		{
		}

		/// <summary>
		/// The first 27 arguments, without a prefix, fill Primary and the next 27, prefixed "d",
		/// fill Default in the same order. Each group runs: the seven design values, eight maxima
		/// ending with MaxSideAngle, eight minima ending with MinSideAngle, then the two
		/// tolerances, the drill name and the drill diameter. The last two arguments are the
		/// loading tolerances.
		/// </summary>
		public RPTDesignData(
			double burden, double spacing, double angle, double subdrill, double benchHeight, double targetPF, double stemming,
			double maxBurden, double maxSpacing, double maxAngle, double maxSubdrill, double maxBenchHeight, double maxTargetPF, double maxStemming, double maxSideAngle,
			double minBurden, double minSpacing, double minAngle, double minSubdrill, double minBenchHeight, double minTargetPF, double minStemming, double minSideAngle,
			double backfillTolerance, double redrillTolerance, string drillName, double drillDiameter,
			double dBurden, double dSpacing, double dAngle, double dSubdrill, double dBenchHeight, double dTargetPF, double dStemming,
			double dMaxBurden, double dMaxSpacing, double dMaxAngle, double dMaxSubdrill, double dMaxBenchHeight, double dMaxTargetPF, double dMaxStemming, double dMaxSideAngle,
			double dMinBurden, double dMinSpacing, double dMinAngle, double dMinSubdrill, double dMinBenchHeight, double dMinTargetPF, double dMinStemming, double dMinSideAngle,
			double dBackfillTolerance, double dRedrillTolerance, string dDrillName, double dDrillDiameter,
			double loadingTolerancePc, double newDeckTolerance)
		{
			// A fresh set replaces the one the property initialiser created, so a constructed
			// object never shares its sets with another instance.
			Primary = new RPTDesignValues
			{
				Burden = burden, Spacing = spacing, Angle = angle, Subdrill = subdrill, BenchHeight = benchHeight, TargetPF = targetPF, Stemming = stemming,
				MaxBurden = maxBurden, MaxSpacing = maxSpacing, MaxAngle = maxAngle, MaxSubdrill = maxSubdrill, MaxBenchHeight = maxBenchHeight, MaxTargetPF = maxTargetPF, MaxStemming = maxStemming, MaxSideAngle = maxSideAngle,
				MinBurden = minBurden, MinSpacing = minSpacing, MinAngle = minAngle, MinSubdrill = minSubdrill, MinBenchHeight = minBenchHeight, MinTargetPF = minTargetPF, MinStemming = minStemming, MinSideAngle = minSideAngle,
				BackfillTolerance = backfillTolerance, RedrillTolerance = redrillTolerance, DrillName = drillName, DrillDiameter = drillDiameter,
			};
			Default = new RPTDesignValues
			{
				Burden = dBurden, Spacing = dSpacing, Angle = dAngle, Subdrill = dSubdrill, BenchHeight = dBenchHeight, TargetPF = dTargetPF, Stemming = dStemming,
				MaxBurden = dMaxBurden, MaxSpacing = dMaxSpacing, MaxAngle = dMaxAngle, MaxSubdrill = dMaxSubdrill, MaxBenchHeight = dMaxBenchHeight, MaxTargetPF = dMaxTargetPF, MaxStemming = dMaxStemming, MaxSideAngle = dMaxSideAngle,
				MinBurden = dMinBurden, MinSpacing = dMinSpacing, MinAngle = dMinAngle, MinSubdrill = dMinSubdrill, MinBenchHeight = dMinBenchHeight, MinTargetPF = dMinTargetPF, MinStemming = dMinStemming, MinSideAngle = dMinSideAngle,
				BackfillTolerance = dBackfillTolerance, RedrillTolerance = dRedrillTolerance, DrillName = dDrillName, DrillDiameter = dDrillDiameter,
			};
			LoadingTolerancePc = loadingTolerancePc;
			NewDeckTolerance = newDeckTolerance;
		}
	}

	/// <summary>A vibration and airblast reading at a monitor after the blast.</summary>
	public class RPTMonitorPointActual
	{
		/// <summary>
		/// These readings are also listed in RPTEnvSummary.Monitors. Because the type name starts
		/// with "RPT", the sample generator can also supply it as its own source,
		/// "RPTMonitorPointActual" or "MonitorPointActual".
		/// </summary>
		public string Location { get; set; }
		public double PPV { get; set; }
		public double Airblast { get; set; }
		public double Distance { get; set; }
		/// <summary>
		/// In the three sample rows NoTrigger is true, false and true.
		/// </summary>
		public bool NoTrigger { get; set; }

		public RPTMonitorPointActual()
		{
		}

		/// <summary>
		/// Each argument goes straight to the property of the same name; ppv fills PPV.
		/// </summary>
		public RPTMonitorPointActual(string location, double ppv, double airblast, double distance, bool noTrigger)
		{
			Location = location; PPV = ppv; Airblast = airblast; Distance = distance; NoTrigger = noTrigger;
		}
	}

	/// <summary>The blast's recorded outcomes: weather, muck pile, KPIs, design against actual values, evaluation, monitors.</summary>
	public class RPTEnvSummary
	{
		/// <summary>
		/// Design figures and actual figures sit side by side: each design value such as Burden has
		/// an actual counterpart with the suffix "Act", such as BurdenAct.
		/// </summary>
		public string CloudCover { get; set; }
		public double WindSpeed { get; set; }
		public double MIC { get; set; }
		public string Direction { get; set; }
		public double MaxDimLT { get; set; }
		public double MaxDimBetween { get; set; }
		public double MaxDimGT { get; set; }
		public double MaxDimLTConstraint { get; set; }
		public double MaxDimGTConstraint { get; set; }
		public string CustomerComment { get; set; }
		public string IntComment { get; set; }
		/// <summary>
		/// The constructor argument for Throw is named throwDistance because throw is a C# keyword.
		/// </summary>
		public double Throw { get; set; }
		public double RockPileHeight { get; set; }
		public double PowerTroughWidth { get; set; }
		public double PowerTroughHeight { get; set; }
		public string ProfileComment { get; set; }
		public double SideBreak { get; set; }
		public double BackBreak { get; set; }
		public string OverBreakComment { get; set; }
		/// <summary>
		/// The KPI scores are ints, so in sample rows they are 1, 2 and 3, and each KPI comment
		/// reads for example "KPIThrowComment 1".
		/// </summary>
		public int KPIThrow { get; set; }
		public int KPIFragmentation { get; set; }
		public int KPIDigability { get; set; }
		public int KPIEnviromentals { get; set; }
		public int KPIScheduleFiring { get; set; }
		public string KPIThrowComment { get; set; }
		public string KPIFragmentationComment { get; set; }
		public string KPIDigabilityComment { get; set; }
		public string KPIEnviromentalsComment { get; set; }
		public string KPIScheduleFiringComment { get; set; }
		/// <summary>
		/// NoBlastholes and NoBlastholesAct are ints. All the other design and actual figures are
		/// doubles, and in sample data each is the row number times 1.5.
		/// </summary>
		public int NoBlastholes { get; set; }
		public double Diameter { get; set; }
		public double BenchHeight { get; set; }
		public double Burden { get; set; }
		public double Spacing { get; set; }
		public double Stemming { get; set; }
		public double Subdrill { get; set; }
		public double PowderFactor { get; set; }
		public double BlastVolume { get; set; }
		public double DrillMetres { get; set; }
		public double HoleAngle { get; set; }
		public int NoBlastholesAct { get; set; }
		public double DiameterAct { get; set; }
		public double BenchHeightAct { get; set; }
		public double BurdenAct { get; set; }
		public double SpacingAct { get; set; }
		public double StemmingAct { get; set; }
		public double SubdrillAct { get; set; }
		public double PowderFactorAct { get; set; }
		public double BlastVolumeAct { get; set; }
		public double MICAct { get; set; }
		public double DrillMetresAct { get; set; }
		public double HoleAngleAct { get; set; }
		public string BlastClass { get; set; }
		public int FumeLevel { get; set; }
		public string FumeExtent { get; set; }
		public string EvaluationComment { get; set; }
		public string CustomerEvaluationComment { get; set; }
		public bool ProductNotReconcile { get; set; }
		public string ProductNotReconcileReason { get; set; }
		/// <summary>
		/// Monitors is get-only. Neither the constructor nor the sample generator fills it, so the
		/// caller adds the monitor readings after construction.
		/// </summary>
		public List<RPTMonitorPointActual> Monitors { get; } = new List<RPTMonitorPointActual>();

		public RPTEnvSummary()
		{
		}

		/// <summary>
		/// The arguments follow the order in which the properties are declared: weather, muck pile,
		/// break, KPIs with their comments, design values, actual values, evaluation and
		/// reconciliation. Monitors is not among them.
		/// </summary>
		public RPTEnvSummary(string cloudCover, double windSpeed, double mic, string direction, double maxDimLT, double maxDimBetween, double maxDimGT,
			double maxDimLTConstraint, double maxDimGTConstraint, string customerComment, string intComment, double throwDistance, double rockPileHeight,
			double powerTroughWidth, double powerTroughHeight, string profileComment, double sideBreak, double backBreak, string overBreakComment,
			int kpiThrow, int kpiFragmentation, int kpiDigability, int kpiEnviromentals, int kpiScheduleFiring,
			string kpiThrowComment, string kpiFragmentationComment, string kpiDigabilityComment, string kpiEnviromentalsComment, string kpiScheduleFiringComment,
			int noBlastholes, double diameter, double benchHeight, double burden, double spacing, double stemming, double subdrill, double powderFactor,
			double blastVolume, double drillMetres, double holeAngle, int noBlastholesAct, double diameterAct, double benchHeightAct, double burdenAct,
			double spacingAct, double stemmingAct, double subdrillAct, double powderFactorAct, double blastVolumeAct, double micAct, double drillMetresAct,
			double holeAngleAct, string blastClass, int fumeLevel, string fumeExtent, string evaluationComment, string customerEvaluationComment,
			bool productNotReconcile, string productNotReconcileReason)
		{
			CloudCover = cloudCover; WindSpeed = windSpeed; MIC = mic; Direction = direction; MaxDimLT = maxDimLT; MaxDimBetween = maxDimBetween; MaxDimGT = maxDimGT;
			MaxDimLTConstraint = maxDimLTConstraint; MaxDimGTConstraint = maxDimGTConstraint; CustomerComment = customerComment; IntComment = intComment;
			Throw = throwDistance; RockPileHeight = rockPileHeight; PowerTroughWidth = powerTroughWidth; PowerTroughHeight = powerTroughHeight;
			ProfileComment = profileComment; SideBreak = sideBreak; BackBreak = backBreak; OverBreakComment = overBreakComment;
			KPIThrow = kpiThrow; KPIFragmentation = kpiFragmentation; KPIDigability = kpiDigability; KPIEnviromentals = kpiEnviromentals; KPIScheduleFiring = kpiScheduleFiring;
			KPIThrowComment = kpiThrowComment; KPIFragmentationComment = kpiFragmentationComment; KPIDigabilityComment = kpiDigabilityComment;
			KPIEnviromentalsComment = kpiEnviromentalsComment; KPIScheduleFiringComment = kpiScheduleFiringComment;
			NoBlastholes = noBlastholes; Diameter = diameter; BenchHeight = benchHeight; Burden = burden; Spacing = spacing; Stemming = stemming; Subdrill = subdrill;
			PowderFactor = powderFactor; BlastVolume = blastVolume; DrillMetres = drillMetres; HoleAngle = holeAngle; NoBlastholesAct = noBlastholesAct;
			DiameterAct = diameterAct; BenchHeightAct = benchHeightAct; BurdenAct = burdenAct; SpacingAct = spacingAct; StemmingAct = stemmingAct;
			SubdrillAct = subdrillAct; PowderFactorAct = powderFactorAct; BlastVolumeAct = blastVolumeAct; MICAct = micAct; DrillMetresAct = drillMetresAct;
			HoleAngleAct = holeAngleAct; BlastClass = blastClass; FumeLevel = fumeLevel; FumeExtent = fumeExtent; EvaluationComment = evaluationComment;
			CustomerEvaluationComment = customerEvaluationComment; ProductNotReconcile = productNotReconcile; ProductNotReconcileReason = productNotReconcileReason;
		}
	}

	/// <summary>Plan images of the blast for the report.</summary>
	public class RPTImages
	{
		/// <summary>
		/// All four properties are Images, so sample RPTImages rows have every picture null.
		/// </summary>
		public Image MainWindow { get; set; }
		public Image InitSysWindow { get; set; }
		public Image WaterWindow { get; set; }
		public Image CurrentWindow { get; set; }
	}

	/// <summary>A hole's smallest burden and spacings along its length, with the depths where they occur.</summary>
	public class RPTHoleProximity
	{
		/// <summary>
		/// Each minimum is paired with the depth at which it occurs. In sample rows every minimum
		/// equals its depth, for example 3.0 and 3.0 in row 2, and HoleIndex is the row number.
		/// </summary>
		public string HoleID { get; set; }
		public int HoleIndex { get; set; }
		public double MinBurden { get; set; }
		public double MinBurdenDepth { get; set; }
		public double MinLSpacing { get; set; }
		public double MinLSpacingDepth { get; set; }
		public double MinRSpacing { get; set; }
		public double MinRSpacingDepth { get; set; }
	}

	/// <summary>Totals of the blast (holes, drilled metres, volume, explosive weight, powder factor).</summary>
	public class RPTBlastSummary
	{
		/// <summary>
		/// In sample rows NumHoles is 1 to 3 and the other totals are 1.5, 3.0 and 4.5.
		/// </summary>
		public int NumHoles { get; set; }
		public double DrillMetres { get; set; }
		public double Volume { get; set; }
		public double ExplosiveWeight { get; set; }
		public double PowderFactor { get; set; }
	}

	/// <summary>The depth of one stratum intercept in a hole.</summary>
	public class RPTIntercept
	{
		/// <summary>
		/// Each intercept of a stratum in a hole is its own row, so a hole that crosses several
		/// strata appears several times under the same HoleID.
		/// </summary>
		public string HoleID { get; set; }
		public string Stratum { get; set; }
		public double Depth { get; set; }
	}

	/// <summary>One survey point along a hole's measured track.</summary>
	public class RPTBoreTrack
	{
		/// <summary>
		/// Each survey point is a separate row keyed by HoleID and Depth; a hole's track is all the
		/// rows with its HoleID.
		/// </summary>
		public string HoleID { get; set; }
		public double Depth { get; set; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
	}

	/// <summary>How far a hole's measured track strays from its design.</summary>
	public class RPTBoreTrackSummary
	{
		/// <summary>
		/// In sample rows all four deviations have the same value: 1.5, 3.0 or 4.5.
		/// </summary>
		public string HoleID { get; set; }
		public double CollarDeviation { get; set; }
		public double ToeDeviation { get; set; }
		public double AngleDeviation { get; set; }
		public double BearingDeviation { get; set; }
	}

	/// <summary>A survey station of the blast.</summary>
	public class RPTSurveyStation
	{
		/// <summary>
		/// In sample rows Name is "Name 1" to "Name 3" and X, Y and Z all equal the row number
		/// times 1.5.
		/// </summary>
		public string Name { get; set; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
	}

	/// <summary>One dipped (measured) length of a hole, with when it was measured.</summary>
	public class RPTDipHistory
	{
		public string HoleID { get; set; }
		/// <summary>
		/// Timestamp is a non-nullable DateTime, so every row must carry a time. Sample rows use
		/// today minus one, two or three days.
		/// </summary>
		public DateTime Timestamp { get; set; }
		public double Length { get; set; }
		public double DesignLength { get; set; }
	}

	/// <summary>One bar of the histogram of dipped-length differences from design.</summary>
	public class RPTDipHistogram
	{
		/// <summary>
		/// Sample data gives From and To the same value, for example 3.0 to 3.0 in row 2, so sample
		/// bars have zero width. Count is 1, 2 and 3.
		/// </summary>
		public double From { get; set; }
		public double To { get; set; }
		public int Count { get; set; }
	}

	/// <summary>A hole's loaded product against its design.</summary>
	public class RPTAsLoadedData
	{
		/// <summary>
		/// In sample rows DesignAmount and ActualAmount are equal, so a sample report shows no
		/// difference between design and loading.
		/// </summary>
		public string HoleID { get; set; }
		public string ProductName { get; set; }
		public double DesignAmount { get; set; }
		public double ActualAmount { get; set; }
	}

	/// <summary>One hole measurement recorded by the cloud service.</summary>
	public class RPTHoleMeasurements
	{
		/// <summary>
		/// Property and Value are plain text here. TimeOccurred is nullable, so a row may have no
		/// time; in sample data it is today minus the row number in days.
		/// </summary>
		public string HoleID { get; set; }
		public string Property { get; set; }
		public string Value { get; set; }
		public DateTime? TimeOccurred { get; set; }
		public string DeviceName { get; set; }
		public string EquipmentName { get; set; }
	}

	/// <summary>One initiator or booster the cloud service recorded in a hole.</summary>
	public class RPTActualInitiator
	{
		public string HoleID { get; set; }
		/// <summary>
		/// InitiatorType is text here rather than an enum, so a report shows whatever name the
		/// filler wrote. Depth is nullable; sample rows give 1.5, 3.0 and 4.5.
		/// </summary>
		public string InitiatorType { get; set; }
		public string ProductName { get; set; }
		public string PackName { get; set; }
		public double? Depth { get; set; }
	}

	/// <summary>One point of the blast's fragment size distribution.</summary>
	public class RPTBlastFragmentation
	{
		/// <summary>
		/// In sample rows Size and PercentPassing are equal (1.5, 3.0, 4.5), so a sample
		/// distribution plots as a straight line.
		/// </summary>
		public double Size { get; set; }
		public double PercentPassing { get; set; }
	}
}

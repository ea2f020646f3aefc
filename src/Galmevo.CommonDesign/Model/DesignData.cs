// Galmevo.CommonDesign: design data of a blast (hole types, labelling, timing options) and its default values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Adapa.Utils.IO;
using Adapa.WinForms;
using Galmevo.RMLibrary;

namespace Galmevo.CommonDesign
{
	/// <summary>Design values of one hole type: geometry, pattern, drilling and tolerances.</summary>
	[XSerializable]
	public class HoleDesignData : IHoleDesignData, IXmlSerializable, ICloneable
	{
		public string Name { get; set; } = "Production";
		public int HoleType { get; set; }
		/// <summary>The hole type is the main (primary) type of the design.</summary>
		public bool Primary => BlastContext.Context?.SPDesignData?.HoleDefaults.PrimaryIndex == HoleType;
		public int MaterialType { get; set; }
		public double Length { get; set; } = 12.0;
		public double Angle { get; set; }
		public double Bearing { get; set; }
		/// <summary>Hole diameter (mm).</summary>
		public double DrillDiameter { get; set; } = 102;
		public double Subdrill { get; set; } = 1.0;
		public double? BenchHeight { get; set; } = 11.0;
		public double? GradeRL { get; set; }
		/// <summary>Collar elevation (RL) holes are placed at when the design sets it.</summary>
		public double RL { get; set; }
		public double Burden { get; set; } = 3.0;
		public double Spacing { get; set; } = 3.5;
		public double Stemming { get; set; } = 2.5;
		public double TargetPF { get; set; }
		public double RowOffset { get; set; }
		public double HoleOffset { get; set; }
		public int NHoles { get; set; } = 10;
		public bool Staggered { get; set; }
		public int SquareOpts { get; set; }
		public bool BaselineWidth { get; set; }
		public bool IsWet { get; set; }
		public bool IsBDA { get; set; }
		public bool UseRules { get; set; }
		public double LoadingFactor { get; set; } = 1.0;
		public DrillingMethodType DrillMethod { get; set; }
		public bool DrillFromBench { get; set; }
		public int DrillSurface { get; set; }
		public bool MaintainTrack { get; set; }
		/// <summary>
		/// Never null after construction, and ReadXml also puts a new HoleLoading in place of a
		/// missing one.
		/// </summary>
		public HoleLoading Loading { get; set; } = new HoleLoading();

		public double MinBurden { get; set; }
		public double MaxBurden { get; set; }
		public double MinSpacing { get; set; }
		public double MaxSpacing { get; set; }
		public double MinAngle { get; set; }
		public double MaxAngle { get; set; }
		public double MinSubdrill { get; set; }
		public double MaxSubdrill { get; set; }
		public double MinBenchHeight { get; set; }
		public double MaxBenchHeight { get; set; }
		public double MinTargetPF { get; set; }
		public double MaxTargetPF { get; set; }
		public double MinStemming { get; set; }
		public double MaxStemming { get; set; }
		public double MinSideAngle { get; set; }
		public double MaxSideAngle { get; set; }

		/// <summary>
		/// Null means the tolerance is not set; each is read and written as a nullable value, and
		/// GetBackfillTolerance turns a null backfill tolerance into 0.
		/// </summary>
		public double? OverdrillTolerance { get; set; }
		public double? UnderdrillTolerance { get; set; }
		public double? BackfillTolerance { get; set; }
		public double? RedrillTolerance { get; set; }
		public double? UnderstemmedTolerance { get; set; }
		public double? OverstemmedTolerance { get; set; }
		public double? UnderweightPCTolerance { get; set; }
		public double? OverweightPCTolerance { get; set; }
		public double? UnderweightKgTolerance { get; set; }
		public double? CollarXYTolerance { get; set; }

		public object Clone()
		{
			// MemberwiseClone copies value fields and string references, but Loading would still
			// point at the source's object, so the next line gives the copy its own clone.
			var res = (HoleDesignData)MemberwiseClone();
			res.Loading = (HoleLoading)Loading.Clone();
			return res;
		}

		public XmlSchema GetSchema() { return null; }

		public void ReadXml( XmlReader reader )
		{
			// The cast throws InvalidCastException unless the serializer passes its extended
			// reader; element names here must match those WriteXml writes, such as "MatType" and
			// "Diameter".
			var rd = (XmlExtendedReader)reader;
			rd.ReadWrapper();
			Name = rd.ReadString( "Name" );
			HoleType = rd.ReadInt( "HoleType" );
			MaterialType = rd.ReadInt( "MatType" );
			Length = rd.ReadDouble( "Length" );
			Angle = rd.ReadDouble( "Angle" );
			Bearing = rd.ReadDouble( "Bearing" );
			DrillDiameter = rd.ReadDouble( "Diameter" );
			Subdrill = rd.ReadDouble( "Subdrill" );
			BenchHeight = rd.ReadNullableDouble( "BenchHeight" );
			GradeRL = rd.ReadNullableDouble( "GradeRL" );
			RL = rd.ReadDouble( "RL" );
			Burden = rd.ReadDouble( "Burden" );
			Spacing = rd.ReadDouble( "Spacing" );
			Stemming = rd.ReadDouble( "Stemming" );
			TargetPF = rd.ReadDouble( "TargetPF" );
			RowOffset = rd.ReadDouble( "RowOffset" );
			HoleOffset = rd.ReadDouble( "HoleOffset" );
			NHoles = rd.ReadInt( "NHoles" );
			Staggered = rd.ReadBool( "Staggered" );
			SquareOpts = rd.ReadInt( "SquareOpts" );
			BaselineWidth = rd.ReadBool( "BaselineWidth" );
			IsWet = rd.ReadBool( "IsWet" );
			IsBDA = rd.ReadBool( "IsBDA" );
			UseRules = rd.ReadBool( "UseRules" );
			// Passes 1.0, the same value the property starts with.
			LoadingFactor = rd.ReadDouble( "LoadingFactor", 1.0 );
			// The int is cast with no range check, so a stored number outside DrillingMethodType
			// gives an unnamed enum value.
			DrillMethod = (DrillingMethodType)rd.ReadInt( "DrillMethod" );
			DrillFromBench = rd.ReadBool( "DrillFromBench" );
			DrillSurface = rd.ReadInt( "DrillSurface" );
			MaintainTrack = rd.ReadBool( "MaintainTrack" );
			Loading = (HoleLoading)rd.ReadObjectValue( "Loading" ) ?? new HoleLoading();
			// Ranges holds the 16 limits as min/max pairs, in the order WriteXml packs them. With
			// fewer than 16 values none are taken, and every limit keeps its current value (0 on a
			// new object).
			double[] ranges = new double[0];
			rd.ReadArray( "Ranges", ref ranges );
			if ( ranges.Length >= 16 )
			{
				MinBurden = ranges[0]; MaxBurden = ranges[1]; MinSpacing = ranges[2]; MaxSpacing = ranges[3];
				MinAngle = ranges[4]; MaxAngle = ranges[5]; MinSubdrill = ranges[6]; MaxSubdrill = ranges[7];
				MinBenchHeight = ranges[8]; MaxBenchHeight = ranges[9]; MinTargetPF = ranges[10]; MaxTargetPF = ranges[11];
				MinStemming = ranges[12]; MaxStemming = ranges[13]; MinSideAngle = ranges[14]; MaxSideAngle = ranges[15];
			}
			OverdrillTolerance = rd.ReadNullableDouble( "OverdrillTol" );
			UnderdrillTolerance = rd.ReadNullableDouble( "UnderdrillTol" );
			BackfillTolerance = rd.ReadNullableDouble( "BackfillTol" );
			RedrillTolerance = rd.ReadNullableDouble( "RedrillTol" );
			UnderstemmedTolerance = rd.ReadNullableDouble( "UnderstemmedTol" );
			OverstemmedTolerance = rd.ReadNullableDouble( "OverstemmedTol" );
			UnderweightPCTolerance = rd.ReadNullableDouble( "UnderweightPCTol" );
			OverweightPCTolerance = rd.ReadNullableDouble( "OverweightPCTol" );
			UnderweightKgTolerance = rd.ReadNullableDouble( "UnderweightKgTol" );
			CollarXYTolerance = rd.ReadNullableDouble( "CollarXYTol" );
			rd.EndWrapper();
		}

		public void WriteXml( XmlWriter writer )
		{
			// The cast throws unless the writer is the extended writer; element names must match
			// those ReadXml looks for.
			var wr = (XmlExtendedWriter)writer;
			wr.WriteWrapper( "HoleDesignData" );
			wr.WriteValue( "Name", Name );
			wr.WriteValue( "HoleType", HoleType );
			wr.WriteValue( "MatType", MaterialType );
			wr.WriteValue( "Length", Length );
			wr.WriteValue( "Angle", Angle );
			wr.WriteValue( "Bearing", Bearing );
			wr.WriteValue( "Diameter", DrillDiameter );
			wr.WriteValue( "Subdrill", Subdrill );
			wr.WriteValue( "BenchHeight", BenchHeight );
			wr.WriteValue( "GradeRL", GradeRL );
			wr.WriteValue( "RL", RL );
			wr.WriteValue( "Burden", Burden );
			wr.WriteValue( "Spacing", Spacing );
			wr.WriteValue( "Stemming", Stemming );
			wr.WriteValue( "TargetPF", TargetPF );
			wr.WriteValue( "RowOffset", RowOffset );
			wr.WriteValue( "HoleOffset", HoleOffset );
			wr.WriteValue( "NHoles", NHoles );
			wr.WriteValue( "Staggered", Staggered );
			wr.WriteValue( "SquareOpts", SquareOpts );
			wr.WriteValue( "BaselineWidth", BaselineWidth );
			wr.WriteValue( "IsWet", IsWet );
			wr.WriteValue( "IsBDA", IsBDA );
			wr.WriteValue( "UseRules", UseRules );
			wr.WriteValue( "LoadingFactor", LoadingFactor );
			wr.WriteValue( "DrillMethod", (int)DrillMethod );
			wr.WriteValue( "DrillFromBench", DrillFromBench );
			wr.WriteValue( "DrillSurface", DrillSurface );
			wr.WriteValue( "MaintainTrack", MaintainTrack );
			wr.WriteValue( "Loading", Loading );
			// Index 2k is a minimum and 2k+1 its maximum: Burden 0-1, Spacing 2-3, Angle 4-5, and
			// so on up to SideAngle 14-15. ReadXml unpacks by these indices, so the order cannot
			// change on one side only.
			wr.WriteArray( "Ranges", new double[] { MinBurden, MaxBurden, MinSpacing, MaxSpacing, MinAngle, MaxAngle, MinSubdrill, MaxSubdrill,
				MinBenchHeight, MaxBenchHeight, MinTargetPF, MaxTargetPF, MinStemming, MaxStemming, MinSideAngle, MaxSideAngle } );
			wr.WriteValue( "OverdrillTol", OverdrillTolerance );
			wr.WriteValue( "UnderdrillTol", UnderdrillTolerance );
			wr.WriteValue( "BackfillTol", BackfillTolerance );
			wr.WriteValue( "RedrillTol", RedrillTolerance );
			wr.WriteValue( "UnderstemmedTol", UnderstemmedTolerance );
			wr.WriteValue( "OverstemmedTol", OverstemmedTolerance );
			wr.WriteValue( "UnderweightPCTol", UnderweightPCTolerance );
			wr.WriteValue( "OverweightPCTol", OverweightPCTolerance );
			wr.WriteValue( "UnderweightKgTol", UnderweightKgTolerance );
			wr.WriteValue( "CollarXYTol", CollarXYTolerance );
			wr.EndWrapper();
		}
	}

	/// <summary>The design data of every hole type, indexed by hole type.</summary>
	[XSerializable]
	public class HoleDefaultsCollection : IEnumerable<HoleDesignData>, IXmlSerializable
	{
		/// <summary>
		/// Always holds MAX_HOLE_TYPES (20) entries: only the constructor adds, and the setter and
		/// ReadXml replace entries in place, so Count never changes.
		/// </summary>
		private readonly List<HoleDesignData> _Items = new List<HoleDesignData>();

		public HoleDefaultsCollection()
		{
			// Type 0 is named "Production" and type i otherwise "Type " + (i + 1), so type 1 is
			// "Type 2" and type 19 is "Type 20".
			for ( int i = 0; i < CDDefinitions.MAX_HOLE_TYPES; i++ )
				_Items.Add( new HoleDesignData { HoleType = i, Name = i == 0 ? "Production" : "Type " + ( i + 1 ) } );
		}

		/// <summary>Uses the BDA template (loading rules) for holes of BDA types.</summary>
		public bool UseBDATemplate { get; set; }
		/// <summary>Index of the hole type reports treat as the main one.</summary>
		public int PrimaryIndex { get; set; }

		public HoleDesignData this[int holeType]
		{
			// The getter clamps the index to 0..Count-1, so -3 returns type 0 and 25 returns type
			// 19; the setter does not clamp, so an index outside 0..19 throws
			// ArgumentOutOfRangeException.
			get { return _Items[Math.Max( 0, Math.Min( _Items.Count - 1, holeType ) )]; }
			// After storing, the object's HoleType is overwritten with the slot index, which
			// changes the caller's instance too.
			set { _Items[holeType] = value; value.HoleType = holeType; }
		}

		/// <summary>The same list, read by hole type.</summary>
		public HoleDefaultsCollection HoleTypes => this;

		public int Count => _Items.Count;

		/// <summary>
		/// Goes through the clamping getter, so a PrimaryIndex outside 0..19 still returns an entry
		/// rather than throwing.
		/// </summary>
		public HoleDesignData PrimaryDesignData() => this[PrimaryIndex];

		/// <summary>
		/// Enumerates in hole-type order, 0 to 19.
		/// </summary>
		public IEnumerator<HoleDesignData> GetEnumerator() => _Items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => _Items.GetEnumerator();

		public XmlSchema GetSchema() { return null; }

		/// <summary>
		/// Entries are placed by position through the setter, so each read object takes its list
		/// index as HoleType. Entries past the 20th are dropped, and types missing from the list
		/// keep their constructor defaults.
		/// </summary>
		public void ReadXml( XmlReader reader )
		{
			var rd = (XmlExtendedReader)reader;
			rd.ReadWrapper();
			UseBDATemplate = rd.ReadBool( "UseBDATemplate" );
			PrimaryIndex = rd.ReadInt( "Primary" );
			var list = new List<HoleDesignData>();
			rd.ReadList( "Types", list );
			for ( int i = 0; i < list.Count && i < _Items.Count; i++ )
				this[i] = list[i];
			rd.EndWrapper();
		}

		public void WriteXml( XmlWriter writer )
		{
			var wr = (XmlExtendedWriter)writer;
			wr.WriteWrapper( "HoleDefaults" );
			wr.WriteValue( "UseBDATemplate", UseBDATemplate );
			wr.WriteValue( "Primary", PrimaryIndex );
			wr.WriteList( "Types", _Items );
			wr.EndWrapper();
		}
	}

	/// <summary>Design data of a blast: hole types, labelling, loading rules and timing options.</summary>
	[XSerializable]
	public class DesignData : IXmlSerializable, IModuleAppSettings
	{

		/// <summary>The settings pages of this module: none (its values are edited in the design dialogs).</summary>
		public ModuleAppSettingsItem[] GetSettingPageNames()
		{
			// An empty array rather than null, so callers can iterate it.
			return new ModuleAppSettingsItem[0];
		}

		public IModuleAppSettingsPage CreateSettingsPage( string name )
		{
			// Returns null for every name, since no pages exist.
			return null;
		}
		/// <summary>
		/// The setter is private: outside this class the collection is edited in place, and only
		/// ReadXml swaps in a new one.
		/// </summary>
		public HoleDefaultsCollection HoleDefaults { get; private set; } = new HoleDefaultsCollection();
		public LoadingRules LoadingRules { get; set; } = new LoadingRules();
		/// <summary>
		/// Held as a string; AfterLoad restores "1" when it is null or empty.
		/// </summary>
		public string NextHoleID { get; set; } = "1";
		public bool LabelFromRight { get; set; }
		public int LabelStep { get; set; } = 1;
		public bool LockDesign { get; set; }
		public bool ReapplyRule { get; set; }
		public bool CalcTolerancesUsingAdjDesignLength { get; set; }
		public bool EBSStrataTiming { get; set; }
		public DelayFiringMethod EBSIntraDeckMethod { get; set; }
		public DelayFiringMethod EBSInterDeckMethod { get; set; }
		public double EBSIntraDeckDelay { get; set; }
		public double EBSInterDeckDelay { get; set; }
		public bool UseNomTimesOnly { get; set; }
		public bool ShowFirstTimeOnly { get; set; }
		public bool MarkManualTimes { get; set; }
		public bool AllowSubMSTiming { get; set; }
		/// <summary>Product id of the backfill put in over-drilled holes.</summary>
		public string BackfillRID { get; set; }
		/// <summary>Tolerance given to new decks.</summary>
		public double NewDeckTolerance { get; set; } = 0.5;

		/// <summary>Backfill tolerance of a hole type (0 when the type has none).</summary>
		public double GetBackfillTolerance( int holeType )
		{
			// Uses the clamping indexer, so an out-of-range type reads the tolerance of the
			// nearest end type, 0 or 19.
			return HoleDefaults[holeType].BackfillTolerance ?? 0.0;
		}

		/// <summary>Checks read values: keeps the label step positive and the next label set.</summary>
		public void AfterLoad()
		{
			// Only 0 is replaced by 1; a negative step read from file is kept as it is.
			if ( LabelStep == 0 )
				LabelStep = 1;
			if ( string.IsNullOrEmpty( NextHoleID ) )
				NextHoleID = "1";
			// ReadXml already substitutes an empty set; this also covers a null assigned through
			// the public setter before AfterLoad is called.
			if ( LoadingRules == null )
				LoadingRules = new LoadingRules();
		}

		public XmlSchema GetSchema() { return null; }

		public void ReadXml( XmlReader reader )
		{
			var rd = (XmlExtendedReader)reader;
			rd.ReadWrapper();
			// A missing element gives a fresh collection of 20 default types with PrimaryIndex 0.
			HoleDefaults = (HoleDefaultsCollection)rd.ReadObjectValue( "HoleDefaults" ) ?? new HoleDefaultsCollection();
			LoadingRules = (LoadingRules)rd.ReadObjectValue( "LoadingRules" ) ?? new LoadingRules();
			NextHoleID = rd.ReadString( "NextHoleID" );
			LabelFromRight = rd.ReadBool( "LabelFromRight" );
			// The default of 1 matches the property's start value, and AfterLoad then also turns a
			// stored 0 into 1.
			LabelStep = rd.ReadInt( "LabelStep", 1 );
			LockDesign = rd.ReadBool( "LockDesign" );
			ReapplyRule = rd.ReadBool( "ReapplyRule" );
			CalcTolerancesUsingAdjDesignLength = rd.ReadBool( "TolUsingAdjLength" );
			EBSStrataTiming = rd.ReadBool( "EBSStrataTiming" );
			EBSIntraDeckMethod = (DelayFiringMethod)rd.ReadInt( "EBSIntraDeckMethod" );
			EBSInterDeckMethod = (DelayFiringMethod)rd.ReadInt( "EBSInterDeckMethod" );
			EBSIntraDeckDelay = rd.ReadDouble( "EBSIntraDeckDelay" );
			EBSInterDeckDelay = rd.ReadDouble( "EBSInterDeckDelay" );
			UseNomTimesOnly = rd.ReadBool( "UseNomTimesOnly" );
			ShowFirstTimeOnly = rd.ReadBool( "ShowFirstTimeOnly" );
			MarkManualTimes = rd.ReadBool( "MarkManualTimes" );
			AllowSubMSTiming = rd.ReadBool( "AllowSubMSTiming" );
			BackfillRID = rd.ReadString( "BackfillRID" );
			NewDeckTolerance = rd.ReadDouble( "NewDeckTolerance", 0.5 );
			rd.EndWrapper();
			// Runs after every value is read, so its checks see the loaded values, not the
			// defaults.
			AfterLoad();
		}

		public void WriteXml( XmlWriter writer )
		{
			var wr = (XmlExtendedWriter)writer;
			wr.WriteWrapper( "DesignData" );
			wr.WriteValue( "HoleDefaults", HoleDefaults );
			wr.WriteValue( "LoadingRules", LoadingRules );
			wr.WriteValue( "NextHoleID", NextHoleID );
			wr.WriteValue( "LabelFromRight", LabelFromRight );
			wr.WriteValue( "LabelStep", LabelStep );
			wr.WriteValue( "LockDesign", LockDesign );
			wr.WriteValue( "ReapplyRule", ReapplyRule );
			wr.WriteValue( "TolUsingAdjLength", CalcTolerancesUsingAdjDesignLength );
			wr.WriteValue( "EBSStrataTiming", EBSStrataTiming );
			wr.WriteValue( "EBSIntraDeckMethod", (int)EBSIntraDeckMethod );
			wr.WriteValue( "EBSInterDeckMethod", (int)EBSInterDeckMethod );
			wr.WriteValue( "EBSIntraDeckDelay", EBSIntraDeckDelay );
			wr.WriteValue( "EBSInterDeckDelay", EBSInterDeckDelay );
			wr.WriteValue( "UseNomTimesOnly", UseNomTimesOnly );
			wr.WriteValue( "ShowFirstTimeOnly", ShowFirstTimeOnly );
			wr.WriteValue( "MarkManualTimes", MarkManualTimes );
			wr.WriteValue( "AllowSubMSTiming", AllowSubMSTiming );
			wr.WriteValue( "BackfillRID", BackfillRID );
			wr.WriteValue( "NewDeckTolerance", NewDeckTolerance );
			wr.EndWrapper();
		}
	}

	/// <summary>Colours given to the horizons (strata) of a hole, one per horizon, cycling a palette of earth tones.</summary>
	public class HorizonColours
	{
		/// <summary>
		/// Eleven colours; horizons past the eleventh reuse them from the start.
		/// </summary>
		private static readonly Color[] Palette = { Color.SaddleBrown, Color.Black, Color.DarkGray, Color.Peru, Color.DimGray, Color.Tan,
			Color.Gray, Color.Sienna, Color.SlateGray, Color.BurlyWood, Color.LightGray };

		/// <summary>
		/// One entry per horizon, 25 in all. Horizon i takes Palette[i % 11], so horizons 0, 11 and
		/// 22 are SaddleBrown, and horizon 24 (24 % 11 = 2) is DarkGray.
		/// </summary>
		public Color[] Colors { get; set; } = Enumerable.Range( 0, CDDefinitions.MAX_HORIZONS ).Select( i => Palette[i % Palette.Length] ).ToArray();
	}

	/// <summary>Blast-wide defaults: initiation system, materials, horizons and display choices.</summary>
	[XSerializable]
	public class DefaultValues : IXmlSerializable, IModuleAppSettings, Galmevo.Utils.IUndoEntity
	{

		/// <summary>The settings pages of this module: none (its values are edited in the design dialogs).</summary>
		public ModuleAppSettingsItem[] GetSettingPageNames()
		{
			return new ModuleAppSettingsItem[0];
		}

		public IModuleAppSettingsPage CreateSettingsPage( string name )
		{
			return null;
		}
		public CDDefinitions.EBSBlasterType EBSBlasterModel { get; set; } = CDDefinitions.EBSBlasterType.SURFACE;
		public bool UseColorTies { get; set; }
		public bool VisualizeAtCollar { get; set; }
		public LoadingChartPrefs LoadingChartPrefs { get; set; } = new LoadingChartPrefs();
		/// <summary>
		/// One flag per horizon (25), all false at start.
		/// </summary>
		public bool[] HorizonIsCoal { get; set; } = new bool[CDDefinitions.MAX_HORIZONS];
		public HorizonColours HorizonDefinedColours { get; set; } = new HorizonColours();
		/// <summary>Colour of each strata intercept line, by intercept: the horizon colours (intercept i is drawn in horizon i's colour, as in the loading chart).</summary>
		public Color[] StrataDefinedColours => HorizonDefinedColours.Colors;
		/// <summary>
		/// Names "Material 1" to "Material 20", one per material type; ReadXml overwrites them in
		/// place and leaves the count unchanged.
		/// </summary>
		public List<string> MaterialTypes { get; set; } = Enumerable.Range( 1, CDDefinitions.MAX_MATERIAL_TYPES ).Select( i => "Material " + i ).ToList();
		/// <summary>
		/// Names "Strata 1" to "Strata 24", one per intercept.
		/// </summary>
		public List<string> InterceptNames { get; set; } = Enumerable.Range( 1, CDDefinitions.MAX_INTERCEPTS ).Select( i => "Strata " + i ).ToList();

		/// <summary>Hardware logger count an EBS blaster model drives.</summary>
		public static int MaxEBSHardwareLoggers( CDDefinitions.EBSBlasterType blaster )
		{
			// HIGH_ENERGY and every model not listed here get 32.
			switch ( blaster )
			{
				case CDDefinitions.EBSBlasterType.SURFACE: return 2;
				case CDDefinitions.EBSBlasterType.ENHANCED: return 8;
				case CDDefinitions.EBSBlasterType.QUANTUM: return 12;
				case CDDefinitions.EBSBlasterType.MID_ENERGY: return 16;
				case CDDefinitions.EBSBlasterType.B2400: case CDDefinitions.EBSBlasterType.B2400SLA: return 24;
				default: return 32;
			}
		}

		/// <summary>True for the blasters of the Unitronic family (fixed-energy models).</summary>
		public bool IsUnitronic()
		{
			// Five models count: SURFACE through HIGH_ENERGY, the first five of EBSBlasterType.
			return EBSBlasterModel == CDDefinitions.EBSBlasterType.SURFACE || EBSBlasterModel == CDDefinitions.EBSBlasterType.ENHANCED
				|| EBSBlasterModel == CDDefinitions.EBSBlasterType.QUANTUM || EBSBlasterModel == CDDefinitions.EBSBlasterType.MID_ENERGY
				|| EBSBlasterModel == CDDefinitions.EBSBlasterType.HIGH_ENERGY;
		}

		/// <summary>True for blasters that fire through wireless (Cortex) hardware.</summary>
		public bool IsWireless()
		{
			return EBSBlasterModel == CDDefinitions.EBSBlasterType.Cortex_Noal;
		}

		/// <summary>Short label of a logger: "L" and its number.</summary>
		public string EBSLoggerAbbrev( int id )
		{
			// Id 3 gives "L3"; the id is not range-checked.
			return "L" + id;
		}

		/// <summary>Detonators a logger of this type can hold.</summary>
		public int EBSMaxDetsPerLogger( CDDefinitions.EBSLoggerType? loggerType )
		{
			// A null logger type falls to the default of 200, as do eBSLogger, EBS1 and EBS2.
			switch ( loggerType )
			{
				case CDDefinitions.EBSLoggerType.eDev: return 100;
				case CDDefinitions.EBSLoggerType.S2: return 400;
				case CDDefinitions.EBSLoggerType.Harness: return 50;
				default: return 200;
			}
		}

		/// <summary>Detonators a logger can hold when missing detonators are allowed for (a tenth held back).</summary>
		public int EBSMaxDetsPerLoggerWithMissing( CDDefinitions.EBSLoggerType? loggerType )
		{
			// Integer arithmetic multiplies before dividing, so the result is truncated once: 200
			// gives 180, 100 gives 90, 400 gives 360 and 50 gives 45.
			return EBSMaxDetsPerLogger( loggerType ) * 9 / 10;
		}

		#region Undo

		/// <summary>A copy of the values, as undo keeps them.</summary>
		public object Clone()
		{
			// MemberwiseClone alone would leave the array and lists shared. AssignData then gives
			// the copy its own HorizonIsCoal, MaterialTypes and InterceptNames, while
			// LoadingChartPrefs and HorizonDefinedColours stay shared with the source.
			var res = (DefaultValues)MemberwiseClone();
			res.AssignData( this, Galmevo.Utils.UndoManager.AssignDataType.All );
			return res;
		}

		public void AssignData( object anObj, Galmevo.Utils.UndoManager.AssignDataType assignType )
		{
			var src = anObj as DefaultValues;
			// A null argument and an object of any other type both throw, since the as-cast yields
			// null for both.
			if ( src == null )
				throw new ArgumentException( "DefaultValues.AssignData anObj is not a DefaultValues" );
			EBSBlasterModel = src.EBSBlasterModel;
			UseColorTies = src.UseColorTies;
			VisualizeAtCollar = src.VisualizeAtCollar;
			// These are reference copies, so this object and src share the same LoadingChartPrefs,
			// and the same HorizonColours two lines below.
			LoadingChartPrefs = src.LoadingChartPrefs;
			// The array and the two lists are copied, so later edits on either side do not reach
			// the other.
			HorizonIsCoal = (bool[])src.HorizonIsCoal.Clone();
			HorizonDefinedColours = src.HorizonDefinedColours;
			MaterialTypes = new List<string>( src.MaterialTypes );
			InterceptNames = new List<string>( src.InterceptNames );
		}

		// The blast's defaults are never added or deleted on their own.
		public void UndoRemove() { }

		/// <summary>
		/// There is nothing to restore, for the same reason.
		/// </summary>
		public void UndoRestore() { }

		#endregion

		public XmlSchema GetSchema() { return null; }

		public void ReadXml( XmlReader reader )
		{
			var rd = (XmlExtendedReader)reader;
			rd.ReadWrapper();
			// Cast from int with no range check, in the same way as DrillMethod in HoleDesignData.
			EBSBlasterModel = (CDDefinitions.EBSBlasterType)rd.ReadInt( "EBSBlaster" );
			UseColorTies = rd.ReadBool( "UseColorTies" );
			VisualizeAtCollar = rd.ReadBool( "VisualizeAtCollar" );
			var coal = new List<bool>();
			// Each of the three lists overwrites the current entries by position, up to the
			// current length. Extra stored values are dropped and missing ones leave the entry as
			// it was, so the sizes stay 25, 20 and 24.
			rd.ReadList( "HorizonIsCoal", coal );
			for ( int i = 0; i < coal.Count && i < HorizonIsCoal.Length; i++ )
				HorizonIsCoal[i] = coal[i];
			var mats = new List<string>();
			rd.ReadList( "MaterialTypes", mats );
			for ( int i = 0; i < mats.Count && i < MaterialTypes.Count; i++ )
				MaterialTypes[i] = mats[i];
			var names = new List<string>();
			rd.ReadList( "InterceptNames", names );
			for ( int i = 0; i < names.Count && i < InterceptNames.Count; i++ )
				InterceptNames[i] = names[i];
			rd.EndWrapper();
		}

		public void WriteXml( XmlWriter writer )
		{
			var wr = (XmlExtendedWriter)writer;
			wr.WriteWrapper( "DefaultValues" );
			wr.WriteValue( "EBSBlaster", (int)EBSBlasterModel );
			wr.WriteValue( "UseColorTies", UseColorTies );
			wr.WriteValue( "VisualizeAtCollar", VisualizeAtCollar );
			// The bool array is written as a list; ReadXml reads it back into a list and copies it
			// into the fixed array.
			wr.WriteList( "HorizonIsCoal", HorizonIsCoal.ToList() );
			wr.WriteList( "MaterialTypes", MaterialTypes );
			wr.WriteList( "InterceptNames", InterceptNames );
			wr.EndWrapper();
		}
	}

	/// <summary>User-interface defaults saved with a blast (window layout choices).</summary>
	[XSerializable]
	public class UIDefaultValues : IXmlSerializable
	{
		/// <summary>
		/// Get-only, so the dictionary instance stays the same; ReadXml clears it and refills it.
		/// </summary>
		public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

		public XmlSchema GetSchema() { return null; }

		public void ReadXml( XmlReader reader )
		{
			var rd = (XmlExtendedReader)reader;
			rd.ReadWrapper();
			var keys = new List<string>();
			var vals = new List<string>();
			rd.ReadList( "Keys", keys );
			rd.ReadList( "Values", vals );
			Values.Clear();
			// Keys and values are paired by position. An unmatched tail on either list is dropped,
			// and a repeated key keeps its last value.
			for ( int i = 0; i < keys.Count && i < vals.Count; i++ )
				Values[keys[i]] = vals[i];
			rd.EndWrapper();
		}

		public void WriteXml( XmlWriter writer )
		{
			var wr = (XmlExtendedWriter)writer;
			wr.WriteWrapper( "UIDefaults" );
			// A Dictionary enumerates Keys and Values in the same order, so the two lists line up
			// for ReadXml's pairing by position.
			wr.WriteList( "Keys", Values.Keys.ToList() );
			wr.WriteList( "Values", Values.Values.ToList() );
			wr.EndWrapper();
		}
	}

	/// <summary>Values for a new baseline.</summary>
	public class BaselineDesignData
	{
		public string Name { get; set; } = "BL1";
		public double RowOffset { get; set; }
		public string LeftMarkerName { get; set; } = "LM";
		public string RightMarkerName { get; set; } = "RM";
		/// <summary>
		/// New baselines are staggered unless this is cleared.
		/// </summary>
		public bool Stagger { get; set; } = true;
		public bool RefRight { get; set; }
	}

	/// <summary>Values for a new harness.</summary>
	public class HarnessDesignData
	{
		public string HarnessName { get; set; }
		public ISResource CordResource { get; set; }
		public bool ClosedPath { get; set; }
	}
}

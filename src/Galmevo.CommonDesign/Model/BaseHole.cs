// Galmevo.CommonDesign: a blast hole: design, drilled and measured geometry, best available values, loading and states.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.CommonDesign
{
	[XSerializable]
	public abstract partial class BaseHole : BaseNode, IHoleLoading
	{
		#region Fields

		protected string _HoleID = "";
		protected Guid? _HoleGuid;

		// Collars and toes: design, as drilled (drill logs) and measured (survey). The working collar
		// (_Coords) and toe (_ToePt) take the best available of them.
		protected T3DVector _DesignCoords;
		protected T3DVector _DesignToe;
		protected T3DVector _DrilledCoords;
		protected T3DVector _DrilledToe;
		protected T3DVector _MeasuredCoords;
		protected T3DVector _MeasuredToe;
		protected T3DVector _ToePt = new T3DVector();
		protected T3DVector _GradePt = new T3DVector();

		protected double _Length;
		protected double _Angle;
		protected double _Bearing;
		protected double _Diameter;
		protected double _SliceDir;
		protected double? _DesignLength;
		protected double? _DesignAngle;
		protected double? _DesignBearing;
		protected double? _DesignDiameter;
		protected double? _DesignSubDrill;
		protected double? _DesignBenchHeight;
		protected double? _DesignGradeRL;
		protected double? _AdjustedDesignLength;
		protected double? _DrilledLength;
		protected double? _DrilledAngle;
		protected double? _DrilledBearing;
		protected double? _MeasuredLength;
		protected double? _MeasuredAngle;
		protected double? _MeasuredBearing;
		protected double? _MeasuredDiameter;
		protected double? _FirstLength;

		protected int _HoleType;
		protected int _MaterialType;
		protected DrillingMethodType _DrillMethod = DrillingMethodType.Production;
		protected bool _DrillFromBench;
		protected int _DrillSurface;
		protected bool _MaintainTrack;
		protected DesignModeType _DesignMode = DesignModeType.DesignModeNormal;
		protected DateTime? _DrillDataUtc;

		protected HoleLoading _Loading = new HoleLoading();
		protected HoleLoading _ActualLoading = new HoleLoading();
		protected HoleLoading _LoadingTemplate = new HoleLoading();

		protected double? _Temperature;
		protected double? _SpecificEnergy;
		protected double? _DepthToWater;
		protected double? _WetSidesDepth;
		protected bool _AssumeWet;
		protected bool _CollarLocked;
		protected string _Comment = "";

		protected bool _NotDrilled;
		protected bool _IsAbandoned;
		protected bool _IsPotentialMisfire;
		protected bool _ProfileIsCalced;
		protected bool _DistToFaceIsCalced;
		protected bool _IsEditableReadOnly;
		protected int _HoleException;
		protected int _LoggingException;

		#endregion

		protected BaseHole()
		{
		}

		protected BaseHole( T3DVector coords, ILayer layer ) : base( coords, layer )
		{
			_DesignCoords = new T3DVector( coords );
		}

		#region Identity

		public string HoleID
		{
			get { return _HoleID; }
			set { _HoleID = value ?? ""; }
		}

		/// <summary>Identity given by an imported timing plan (null when none).</summary>
		public Guid? HoleGuid
		{
			get { return _HoleGuid; }
			set { _HoleGuid = value; }
		}

		/// <summary>Hole types with a fixed meaning.</summary>
		public static class HoleTypes
		{
			public const int BLASTHOLE = 0;
		}

		/// <summary>ID of the hole in an imported plan.</summary>
		public string ExternalID { get; set; }

		/// <summary>The hole this one was drilled to replace (null when it is no redrill).</summary>
		public BaseHole RedrillOf { get; set; }

		/// <summary>HoleGuid of the replaced hole as read from a file; the blast links RedrillOf from it after loading.</summary>
		public Guid? _OldRedrill;

		/// <summary>The hole cannot be selected: its layer is frozen or hidden.</summary>
		public bool UnSelectable => Layer != null && ( Layer.Frozen || !Layer.Visible );

		/// <summary>Order the hole fires in (1 first; 0 when not timed).</summary>
		public int HoleFiringSequence { get; set; }

		public int HoleType
		{
			get { return _HoleType; }
			set { _HoleType = value; }
		}

		public int MaterialType
		{
			get { return _MaterialType; }
			set { _MaterialType = value; }
		}

		public string Comment
		{
			get { return _Comment; }
			set { _Comment = value ?? ""; }
		}

		public bool CollarLocked
		{
			get { return _CollarLocked; }
			set { _CollarLocked = value; }
		}

		public DesignModeType DesignMode
		{
			get { return _DesignMode; }
			set { _DesignMode = value; }
		}

		public int HoleException { get => _HoleException; internal set => _HoleException = value; }

		/// <summary>Bit set of EBS logging problems of the hole.</summary>
		public int LoggingException
		{
			get { return _LoggingException; }
			set { _LoggingException = value; }
		}

		public DateTime? DrillDataUtc
		{
			get { return _DrillDataUtc; }
			set { _DrillDataUtc = value; }
		}

		#endregion

		#region Geometry values

		public T3DVector DesignCoords
		{
			get { return _DesignCoords; }
			set { _DesignCoords = value == null ? null : new T3DVector( value ); }
		}

		public T3DVector DesignToe => _DesignToe;

		public T3DVector DrilledCoords
		{
			get { return _DrilledCoords; }
			set { _DrilledCoords = value == null ? null : new T3DVector( value ); }
		}

		public T3DVector DrilledToe
		{
			get { return _DrilledToe; }
			set { _DrilledToe = value == null ? null : new T3DVector( value ); }
		}

		public T3DVector MeasuredCoords
		{
			get { return _MeasuredCoords; }
			set { _MeasuredCoords = value == null ? null : new T3DVector( value ); }
		}

		public T3DVector MeasuredToe
		{
			get { return _MeasuredToe; }
			set { _MeasuredToe = value == null ? null : new T3DVector( value ); }
		}

		public T3DVector ToePt => _ToePt;

		/// <summary>Point of the hole at grade, the length less the subdrill down from the collar.</summary>
		public T3DVector GradePt => _GradePt;

		/// <summary>Working length (best available of measured, drilled and design).</summary>
		public double Length
		{
			get { return _Length; }
			set { _Length = Math.Max( 0, value ); }
		}

		/// <summary>Working angle from vertical (radians).</summary>
		public double Angle
		{
			get { return _Angle; }
			set { _Angle = value; }
		}

		/// <summary>Working bearing, clockwise from north (radians).</summary>
		public double Bearing
		{
			get { return _Bearing; }
			set { _Bearing = value; }
		}

		/// <summary>Working hole diameter (mm): measured, else design.</summary>
		public double Diameter
		{
			get { return _Diameter; }
			set { _Diameter = value; }
		}

		/// <summary>Direction the hole's burden is measured in (radians, clockwise from north).</summary>
		public double SliceDir
		{
			get { return _SliceDir; }
			set { SetSliceDir( value ); }
		}

		public virtual void SetSliceDir( double sliceDir )
		{
			_SliceDir = EVVectorLib.LimitAngleRange2PI( sliceDir );
		}

		// While nothing measured or drilled overrides them, the design values are also the working values.
		public double? DesignLength
		{
			get { return _DesignLength; }
			set
			{
				_DesignLength = value;
				if ( value.HasValue && !_MeasuredLength.HasValue && !_DrilledLength.HasValue )
					_Length = Math.Max( 0, value.Value );
			}
		}

		public double? DesignAngle
		{
			get { return _DesignAngle; }
			set
			{
				_DesignAngle = value;
				if ( value.HasValue && !_MeasuredAngle.HasValue && !_DrilledAngle.HasValue )
					_Angle = value.Value;
			}
		}

		public double? DesignBearing
		{
			get { return _DesignBearing; }
			set
			{
				_DesignBearing = value;
				if ( value.HasValue && !_MeasuredBearing.HasValue && !_DrilledBearing.HasValue )
					_Bearing = value.Value;
			}
		}

		public double? DesignDiameter
		{
			get { return _DesignDiameter; }
			set
			{
				_DesignDiameter = value;
				if ( value.HasValue && !_MeasuredDiameter.HasValue )
					_Diameter = value.Value;
			}
		}
		public double? DesignSubDrill { get { return _DesignSubDrill; } set { _DesignSubDrill = value; } }
		public double? DesignBenchHeight { get { return _DesignBenchHeight; } set { _DesignBenchHeight = value; } }
		public double? DesignGradeRL { get { return _DesignGradeRL; } set { _DesignGradeRL = value; } }
		/// <summary>Design length after adjustments made in the field (tolerances may use it).</summary>
		public double? AdjustedDesignLength { get { return _AdjustedDesignLength; } set { _AdjustedDesignLength = value; } }
		public double? DrilledLength { get { return _DrilledLength; } set { _DrilledLength = value; } }
		public double? DrilledAngle { get { return _DrilledAngle; } set { _DrilledAngle = value; } }
		public double? DrilledBearing { get { return _DrilledBearing; } set { _DrilledBearing = value; } }
		/// <summary>Dipped (measured) length.</summary>
		public double? MeasuredLength { get { return _MeasuredLength; } set { _MeasuredLength = value; } }
		public double? MeasuredAngle { get { return _MeasuredAngle; } set { _MeasuredAngle = value; } }
		public double? MeasuredBearing { get { return _MeasuredBearing; } set { _MeasuredBearing = value; } }
		public double? MeasuredDiameter { get { return _MeasuredDiameter; } set { _MeasuredDiameter = value; } }
		/// <summary>Length first dipped after drilling.</summary>
		public double? FirstLength { get { return _FirstLength; } set { _FirstLength = value; } }

		public DrillingMethodType DrillMethod { get { return _DrillMethod; } set { _DrillMethod = value; } }
		/// <summary>The collar is taken onto the bench surface when the hole is drilled.</summary>
		public bool DrillFromBench { get { return _DrillFromBench; } set { _DrillFromBench = value; } }
		/// <summary>Surface (id) the hole is drilled to or from.</summary>
		public int DrillSurface { get { return _DrillSurface; } set { _DrillSurface = value; } }
		/// <summary>Keeps the designed track (toe and line) when the collar moves onto the bench.</summary>
		public bool MaintainTrack { get { return _MaintainTrack; } set { _MaintainTrack = value; } }

		/// <summary>The subdrill below grade (design subdrill, else 0).</summary>
		public double SubDrill => _DesignSubDrill ?? 0.0;

		/// <summary>Length past the design length (backfill needed), never negative.</summary>
		public double Backfill => Math.Max( 0.0, _Length - ( _DesignLength ?? _Length ) );

		#endregion

		#region Water, temperature and states

		public double? Temperature { get { return _Temperature; } set { _Temperature = value; } }
		public double? SpecificEnergy { get { return _SpecificEnergy; } set { _SpecificEnergy = value; } }

		/// <summary>Measured depth from the collar to the water (null when not measured).</summary>
		public double? DepthToWaterEx
		{
			get { return _DepthToWater; }
			set { _DepthToWater = value; }
		}

		/// <summary>Measured depth from the collar to where the sides are wet (null when not measured).</summary>
		public double? WetSidesEx
		{
			get { return _WetSidesDepth; }
			set { _WetSidesDepth = value; }
		}

		public double? DepthToWater => _DepthToWater;

		/// <summary>Height of water standing in the hole.</summary>
		public double? AmtWater => _DepthToWater.HasValue ? Math.Max( 0, _Length - _DepthToWater.Value ) : (double?)null;

		/// <summary>Length of wet sides above the toe.</summary>
		public double? WetSides => _WetSidesDepth.HasValue ? Math.Max( 0, _Length - _WetSidesDepth.Value ) : (double?)null;

		public bool AssumeWet
		{
			get { return _AssumeWet; }
			set { _AssumeWet = value; }
		}

		/// <summary>Assumed wet as entered by the user (kept apart from measured water).</summary>
		public bool AssumeWetEx
		{
			get { return _AssumeWet; }
			set { _AssumeWet = value; }
		}

		/// <summary>Wet when water or wet sides are measured in the hole or it is assumed wet; dry when dipped without water.</summary>
		public WetStateType WetState
		{
			get
			{
				if ( _AssumeWet || ( _DepthToWater.HasValue && _DepthToWater.Value < _Length - 0.001 ) || ( _WetSidesDepth.HasValue && _WetSidesDepth.Value < _Length - 0.001 ) )
					return WetStateType.Wet;
				if ( _MeasuredLength.HasValue || _DepthToWater.HasValue )
					return WetStateType.Dry;
				return WetStateType.Unknown;
			}
		}

		public bool HoleStateIsNotDrilled => _NotDrilled;
		public bool HoleStateIsAbandoned => _IsAbandoned;
		public bool HoleStateIsWet => WetState == WetStateType.Wet;
		public bool HoleStateIsDipped => !_NotDrilled && _MeasuredLength.HasValue;
		public bool HoleStateIsDrilled => !_NotDrilled && ( _DrilledLength.HasValue || _DrilledCoords != null || _DrilledToe != null || HoleStateIsDipped );
		public bool HoleStateIsDesigned => !_NotDrilled && !_IsAbandoned && !HoleStateIsDrilled;

		/// <summary>Dipped short of the design length by more than the hole type's redrill tolerance.</summary>
		public bool HoleStateIsRedrillRequired
		{
			get
			{
				if ( !HoleStateIsDipped || !_DesignLength.HasValue )
					return false;
				double tol = DesignDataOfType()?.RedrillTolerance ?? double.MaxValue;
				return _MeasuredLength.Value < _DesignLength.Value - tol;
			}
		}

		/// <summary>Redrilled: dipped again after a first dip that was short of the design.</summary>
		public bool HoleStateIsRedrilled
		{
			get
			{
				if ( !HoleStateIsDipped || !_FirstLength.HasValue || !_DesignLength.HasValue )
					return false;
				double tol = DesignDataOfType()?.RedrillTolerance ?? 0.0;
				return _FirstLength.Value < _DesignLength.Value - tol && _MeasuredLength.Value > _FirstLength.Value + 0.001;
			}
		}

		/// <summary>Dipped deeper than the design length by more than the backfill tolerance.</summary>
		public bool HoleStateIsBackfillRequired
		{
			get
			{
				if ( !HoleStateIsDipped || !_DesignLength.HasValue )
					return false;
				double tol = DesignDataOfType()?.BackfillTolerance ?? double.MaxValue;
				return _MeasuredLength.Value > _DesignLength.Value + tol && !HoleStateIsBackfilled;
			}
		}

		/// <summary>The actual loading starts with a stemming (backfill) deck at the toe.</summary>
		public bool HoleStateIsBackfilled
		{
			get
			{
				if ( _ActualLoading == null || _ActualLoading.IsEmpty || _ActualLoading.NumDecks == 0 )
					return false;
				HoleLoadingDeck toeDeck = _ActualLoading.Decks[_ActualLoading.NumDecks - 1];
				return toeDeck.IsStemming && toeDeck.Length > 0.001;
			}
		}

		/// <summary>The actual loading has its collar stemming deck in.</summary>
		public bool HoleStateIsStemmed
		{
			get
			{
				if ( _ActualLoading == null || _ActualLoading.IsEmpty || _ActualLoading.NumDecks == 0 )
					return false;
				HoleLoadingDeck top = _ActualLoading.Decks[0];
				return top.IsStemming && top.Length > 0.001;
			}
		}

		public bool HoleStateIsPartiallyLoaded => _ActualLoading != null && !_ActualLoading.IsHoleEmpty() && _ActualLoading.IncompleteLoading;
		public bool HoleStateIsFullyLoaded => _ActualLoading != null && !_ActualLoading.IsHoleEmpty() && !_ActualLoading.IncompleteLoading;

		/// <summary>The design data of the hole's type in the current blast.</summary>
		protected HoleDesignData DesignDataOfType()
		{
			return BlastContext.Context?.SPDesignData?.HoleDefaults[_HoleType];
		}

		/// <summary>Backfill tolerance of the hole's type.</summary>
		public double GetBackfillTol()
		{
			return BlastContext.Context?.SPDesignData?.GetBackfillTolerance( _HoleType ) ?? 0.0;
		}

		/// <summary>Backfill is needed when the hole is deeper than designed by more than the tolerance.</summary>
		public bool UseBackfill => Backfill > 0.0 && Backfill >= GetBackfillTol();

		public virtual bool HasUpdatedHoleData()
		{
			return _MeasuredLength.HasValue || _MeasuredCoords != null || _MeasuredToe != null || _MeasuredAngle.HasValue || _MeasuredBearing.HasValue
				|| _DrilledLength.HasValue || _DrilledCoords != null || _DrilledToe != null || _DepthToWater.HasValue || _WetSidesDepth.HasValue
				|| _Temperature.HasValue;
		}

		public bool HasActualCollar()
		{
			return _MeasuredCoords != null || _DrilledCoords != null;
		}

		/// <summary>True when actual loading was entered (for the given loading, or the hole's).</summary>
		public bool HasActualChargingData( HoleLoading loading )
		{
			HoleLoading l = loading ?? _ActualLoading;
			return l != null && !l.IsEmpty;
		}

		#endregion

		#region Loadings

		/// <summary>Design (working) loading of the hole.</summary>
		public HoleLoading Loading => _Loading;

		/// <summary>Loading as loaded in the field.</summary>
		public HoleLoading ActualLoading => _ActualLoading;

		/// <summary>Loading the rules were last applied from (kept to reapply after edits).</summary>
		public HoleLoading LoadingTemplate
		{
			get { return _LoadingTemplate; }
			set { _LoadingTemplate = value != null ? (HoleLoading)value.Clone() : new HoleLoading(); }
		}

		/// <summary>The final design loading (after the updates), the one the actual loading is checked against.</summary>
		public HoleLoading FinalLoading => _Loading;

		public virtual HoleLoading DesignLoading => _Loading;

		/// <summary>The loading rules still give the hole the template its loading was made from.</summary>
		public bool LoadingRuleValid
		{
			get
			{
				LoadingRules rules = BlastContext.Context?.SPDesignData?.LoadingRules;
				if ( rules == null || !( this is ILoadingRulesHoleData data ) )
					return true;
				return rules.FindTemplate( data, out string name ) != null && name == _Loading.TemplateName;
			}
		}

		/// <summary>Depth of the collar stemming: the start of the first explosive deck of the final loading.</summary>
		public double StemmingDepth()
		{
			HoleLoadingDeck first = FinalLoading.Decks.FirstOrDefault( d => !d.IsNonExplosive );
			return first == null ? 0.0 : first.DeckStart;
		}

		public override bool ContainsEBS()
		{
			return _Loading.ContainsEBS();
		}

		public override bool ContainsEBS( DesignStateType designState )
		{
			return GetDesignStateLoading( designState ).ContainsEBS();
		}

		public override int GetHoleType() => _HoleType;
		public override int GetMaterialType() => _MaterialType;

		/// <summary>Explosive weight of the design loading.</summary>
		public double ExplWeight => _Loading.ExplosiveWeight;

		/// <summary>Gives each in-hole product the shortest lead that reaches its depth (the longest when none does).</summary>
		public override void UpdateProductLength()
		{
			foreach ( InitiationPoint ip in _Loading.InitPoints )
			{
				if ( ip.Selector == null || ip.Selector.Count == 0 )
					continue;
				int inx = ip.Selector.ShortestToReach( ip.Depth );
				ip.ISLengthInx = inx >= 0 ? inx : ip.Selector.LongestAvailable();
			}
		}

		/// <summary>Redrill needed: the length short of the design beyond the redrill tolerance.</summary>
		public bool GetRedrillMetric( out double metric )
		{
			metric = 0.0;
			if ( !HoleStateIsRedrillRequired )
				return false;
			metric = _DesignLength.Value - _MeasuredLength.Value;
			return true;
		}

		/// <summary>Backfill needed: the length past the design beyond the backfill tolerance.</summary>
		public bool GetBackfillMetric( out double metric )
		{
			metric = 0.0;
			if ( !HoleStateIsBackfillRequired )
				return false;
			metric = _MeasuredLength.Value - _DesignLength.Value;
			return true;
		}

		/// <summary>An electronic detonator of the hole has no programmed time.</summary>
		public bool ContainsUnProgrammedEBS()
		{
			return _Loading.InitPoints.Any( ip => ip.Selector != null && ip.Selector.IsEBS() && ip.ProgramTime == Galmevo.RMLibrary.ISResource.EBS_UNDEF_TIME );
		}

		/// <summary>An electronic detonator of the hole was logged (given an ID in the field).</summary>
		public bool HasEBSLogged()
		{
			return _Loading.ContainsLoggedDets();
		}

		/// <summary>Empties the design loading; manual loadings are kept unless forced.</summary>
		public virtual void EmptyHole( bool recordCustIds, bool force )
		{
			if ( _Loading.ManuallyEditted && !force )
				return;
			if ( recordCustIds )
				SaveInitiatorTimes();
			_Loading.EmptyHole();
			_Loading.Length = _Length;
			_Loading.Diameter = _Diameter;
			CalcInholeTiming();
		}

		/// <summary>Clears the design loading when it no longer fits the hole (length or diameter).</summary>
		public void CheckForValidLoadingElseClear( bool provUndo )
		{
			if ( VerifyLoading( out _ ) )
				return;
			if ( provUndo )
				BlastContext.Context?.UndoManager.MarkForEditUndo( this );
			_Loading.EmptyHole();
			_Loading.Length = _Length;
		}

		/// <summary>Checks the design loading fits the hole: decks inside the hole and in order.</summary>
		public bool VerifyLoading( out string message )
		{
			message = "";
			double last = 0.0;
			foreach ( HoleLoadingDeck d in _Loading.Decks )
			{
				if ( d.DeckStart < last - 0.001 || d.DeckEnd < d.DeckStart - 0.001 )
				{
					message = string.Format( "Hole {0}: decks overlap or are out of order at {1:f2}", _HoleID, d.DeckStart );
					return false;
				}
				last = d.DeckEnd;
			}
			if ( last > _Length + 0.01 )
			{
				message = string.Format( "Hole {0}: loading ({1:f2}) is longer than the hole ({2:f2})", _HoleID, last, _Length );
				return false;
			}
			return true;
		}

		/// <summary>Deck mass per metre (deckInx ≥ 0) or of the whole charge column (deckInx -1).</summary>
		public virtual double ChargeMassPerMetre( bool useActuals, int deckInx )
		{
			HoleLoading l = useActuals && _ActualLoading != null && !_ActualLoading.IsEmpty ? _ActualLoading : _Loading;
			if ( deckInx >= 0 && deckInx < l.NumDecks )
			{
				HoleLoadingDeck d = l.Decks[deckInx];
				return d.Length > 0 ? d.Weight / d.Length : 0.0;
			}
			double len = l.LengthTopCharge();
			return len > 0 ? l.WeightTopCharge() / len : 0.0;
		}

		public virtual void UpdateConsumption( Galmevo.RMLibrary.RMConsumption consumption, LoadingStateType loadingState = LoadingStateType.Design )
		{
			if ( _NotDrilled )
				return;
			HoleLoading l = loadingState == LoadingStateType.Actual ? _ActualLoading : _Loading;
			l?.UpdateConsumption( consumption );
			// The drilled metres, by hole diameter (mm).
			consumption.AddDrilling( _Diameter, _Length );
		}

		public virtual bool GetUseManualIntercepts()
		{
			return false;
		}

		/// <summary>Reapplies the loading rules; the base hole has none and keeps its loading at the hole length.</summary>
		public virtual void ReapplyRules( bool applyToEmpty, bool overwriteManual )
		{
			if ( _IsAbandoned || _NotDrilled )
			{
				_Loading.EmptyHole();
				return;
			}
			if ( !_Loading.ManuallyEditted || overwriteManual )
				_Loading.Length = _Length;
		}

		/// <summary>Brings the loading and timing in line after the length changed.</summary>
		public virtual void AfterLengthChange( bool applyToEmpty = true, bool applyToManual = true )
		{
			ReapplyRules( applyToEmpty, applyToManual );
			CalcInholeTiming();
		}

		/// <summary>Called after the loading rules were applied: the charges are timed again and the hole redrawn (the template is kept).</summary>
		public virtual void RuleApplied()
		{
			CalcInholeTiming();
			InvalidateDisplay();
		}

		/// <summary>The hole's data changed in a way the loading rules would load differently: the views and calculations are refreshed.</summary>
		public virtual void HoleDataUpdated()
		{
			InvalidateCalculations();
			InvalidateDisplay();
		}

		public virtual bool HasPyroSurface()
		{
			return _Leadin != null || _BackwardTies.Count > 0;
		}

		/// <summary>The hole would misfire: pyrotechnic detonators with no surface initiation, or a loading that cannot fire.</summary>
		public virtual bool ContainsMisfire()
		{
			if ( _Loading.HasPyroDet() && !HasPyroSurface() )
				return true;
			return _Loading.ContainsMisfire();
		}

		public override void DeleteSelector( Galmevo.RMLibrary.RMISSelector selector )
		{
			for ( int i = _Loading.InitPoints.Count - 1; i >= 0; i-- )
				if ( _Loading.InitPoints[i].Selector == selector )
					_Loading.DeleteInitPt( _Loading.InitPoints[i] );
		}

		/// <summary>Works out the hole's exception value (for the exception views); the base hole flags none.</summary>
		public virtual void SetHoleException( int exceptionType, int submode )
		{
			_HoleException = 0;
		}

		/// <summary>Colours of the BlastIQ exception scale, from low to high.</summary>
		public static readonly Color[] ExceptionColoursBlastIQ = new[]
		{
			Color.FromArgb( 0, 112, 192 ), Color.FromArgb( 0, 176, 240 ), Color.FromArgb( 146, 208, 80 ),
			Color.FromArgb( 255, 192, 0 ), Color.FromArgb( 255, 0, 0 )
		};

		/// <summary>Colour of the hole's exception value in a view mode (exception values index the BlastIQ scale).</summary>
		public virtual Color ExceptionColour( int mode )
		{
			if ( _HoleException <= 0 )
				return Color.White;
			return ExceptionColoursBlastIQ[Math.Min( _HoleException, ExceptionColoursBlastIQ.Length ) - 1];
		}

		/// <summary>Loading diagram of the hole as a bitmap.</summary>
		public virtual Bitmap GetHoleDiagramBitmapStream( int aheight, int awidth, LoadingChartPrefs chartPrefs )
		{
			return Galmevo.CommonDesign.Controls.LoadingChart.GetImage( this, chartPrefs, awidth, aheight, null );
		}

		/// <summary>Loading diagram of the hole as JPEG bytes.</summary>
		public byte[] GetHoleDiaJpegStream( int height, int width, LoadingChartPrefs chartPrefs )
		{
			using ( Bitmap bmp = GetHoleDiagramBitmapStream( height, width, chartPrefs ) )
			using ( var ms = new System.IO.MemoryStream() )
			{
				if ( bmp == null )
					return new byte[0];
				bmp.Save( ms, System.Drawing.Imaging.ImageFormat.Jpeg );
				return ms.ToArray();
			}
		}

		#endregion

		#region Labels

		/// <summary>
		/// Splits a hole label into its row part (the leading letters), the separator after them and
		/// the position in the row (from the first digit on): "A12" gives "A", "", "12"; "B-7" gives
		/// "B", "-", "7"; "15" gives "", "", "15".
		/// </summary>
		public static void SplitHoleID( string id, out string rowPart, out string separator, out string position )
		{
			id = id ?? "";
			int i = 0;
			while ( i < id.Length && char.IsLetter( id[i] ) )
				i++;
			int j = i;
			while ( j < id.Length && !char.IsLetterOrDigit( id[j] ) )
				j++;
			rowPart = id.Substring( 0, i );
			separator = id.Substring( i, j - i );
			position = id.Substring( j );
		}

		/// <summary>Splits a label round its last number: "A09b" gives prefix "A", number "09", suffix "b".</summary>
		private static void SplitNumber( string id, out string prefix, out string number, out string suffix )
		{
			id = id ?? "";
			int end = id.Length - 1;
			while ( end >= 0 && !char.IsDigit( id[end] ) )
				end--;
			int start = end;
			while ( start > 0 && char.IsDigit( id[start - 1] ) )
				start--;
			prefix = end < 0 ? id : id.Substring( 0, start );
			number = end < 0 ? "" : id.Substring( start, end - start + 1 );
			suffix = end < 0 ? "" : id.Substring( end + 1 );
		}

		/// <summary>
		/// Steps the number in a hole label: ("A09", 1) gives "A10", ("7", -2) gives "5". Leading
		/// zeros keep the width; a label with no number gets "1" added.
		/// </summary>
		public static string ChangeHoleIDHole( string id, int step )
		{
			SplitNumber( id, out string prefix, out string index, out string suffix );
			if ( index.Length == 0 )
				return ( id ?? "" ) + "1";
			if ( !long.TryParse( index, out long n ) )
				return ( id ?? "" ) + "1";
			n += step;
			if ( n < 0 )
				n = 0;
			string s = n.ToString();
			if ( index.Length > 1 && index[0] == '0' )
				s = s.PadLeft( index.Length, '0' );
			return prefix + s + suffix;
		}

		/// <summary>Orders holes by label: prefix, then number, then suffix ("A2" before "A10").</summary>
		public static int HoleIDComparison( BaseHole a, BaseHole b )
		{
			SplitNumber( a?.HoleID, out string pa, out string ia, out string sa );
			SplitNumber( b?.HoleID, out string pb, out string ib, out string sb );
			int c = string.Compare( pa, pb, StringComparison.OrdinalIgnoreCase );
			if ( c != 0 )
				return c;
			c = ( long.TryParse( ia, out long na ) ? na : -1L ).CompareTo( long.TryParse( ib, out long nb ) ? nb : -1L );
			return c != 0 ? c : string.Compare( sa, sb, StringComparison.OrdinalIgnoreCase );
		}

		/// <summary>Checks a hole name can be logged by the logger type (length and characters the logger shows).</summary>
		public bool IsValidHoleName( string name, CDDefinitions.EBSLoggerType loggerType )
		{
			if ( string.IsNullOrWhiteSpace( name ) )
				return false;
			int maxLen = loggerType == CDDefinitions.EBSLoggerType.eDev || loggerType == CDDefinitions.EBSLoggerType.S2 ? 8 : 6;
			return name.Length <= maxLen && name.All( c => char.IsLetterOrDigit( c ) || c == '-' || c == '_' );
		}

		#endregion

		#region Rows

		/// <summary>Puts the hole in a row at a position (removing it from its previous row).</summary>
		public void SetPlaceInRow( BaseRow row, int index )
		{
			_Row?.RemoveHole( this );
			if ( row != null )
				row.AddHole( this, index );
		}

		public int GetRowNum()
		{
			return _Row?.GetRowNum() ?? 0;
		}

		public int GetReverseRowNum()
		{
			return _Row?.GetReverseRowNum() ?? 0;
		}

		#endregion
	}
}

/*
 * Extends the base hole with blast-hole detail: per-strata intercepts with actual and Cosmos
 * flags, boretrack and profiles, links to neighbouring holes, Cosmos measurements and a history of
 * loading snapshots. The constructors copy design data onto the hole, drill it, derive the design
 * grade RL and, on the BDA template path, apply loading rules. Edits follow a fixed order:
 * MarkForSnapshot stores the pre-edit parameters in UndoMarkedParameters, then MakeSnapshot or
 * UpdateTracking records a snapshot in _Tracking and marks again. The history and
 * "updated"/"design" queries all read those snapshots and fall back to live values when none
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.EVLibrary.Classes;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Classes;
using Galmevo.SPCommon.HoleTracking;
using Galmevo.Utils;
using DevExpress.XtraEditors;
using Cosmos.Authentication;

namespace Galmevo.SPCommon
{
	[Adapa.Utils.IO.XSerializable]
    public partial class SPHole : BaseHole,
        ILoadingRulesHoleData, IInitiationRulesHoleData, IBlastHoleData, IHoleLoading, IHoleSnapshotData, IHoleParameters, Galmevo.EVLibrary.Classes.IVoronoiHole
	{
        #region Hole manipulation functions

        /// <summary>
        /// Set in InternalCreate from Coords after any bench draping, so it follows the draped
        /// collar rather than the raw design coordinates.
        /// </summary>
        private T3DVector _NotionalCoords = new T3DVector();                        // Coords including all toe markouts as if the hole were drilled to the design length
      
        #endregion    

        /// <summary>
        /// Every intercept slot is filled with MIN_INTERCEPT by the constructors and by
        /// ClearIntercepts, so this value marks a slot that holds no intercept.
        /// </summary>
        public const double MIN_INTERCEPT = -1000.0;
        public const double MAX_INTERCEPT = 1000.0;

        private const string UNKNOWN_VALUE = "?";
        private const string UNASSIGNED_TIME = "-";
        private const string UNPROGRAMMED_DET = "?";

        private const string TEXT_SEPARATOR = ",";
        private const string TEXT_SEPARATOR2 = "/";

        public const double EXCEPTION_COLLAR_PROXIMITY = 0.9; // Used when it comes to applying "No Backfill" rule.

        private const double TOPOFBORETRACK = 3.0;

        #region Fields

        // May not be necessary or possible to enforce uniqueness.
        private Guid? _CosmosGuid;
        // The order in which this hole was processed by "Calc Profiles"
        private int _DipOrder;
        // The order in which this hole was processed by "Use logs to assign loading".
        private int _LoadingOrder;

        private bool _PositionOptimized;

        // When true, the data in "Intercepts[]" should be used as the bore intercepts, otherwise the updated data should be interpreted.
        private bool _UseManualIntercepts;
        /// <summary>
        /// Parallel per-strata arrays that share one index: _Intercepts holds the value and the two
        /// bool arrays flag that slot as actual or as set by Cosmos. ClearIntercepts resets all
        /// three together.
        /// </summary>
        private double[] _Intercepts = new double[CDDefinitions.MAX_STRATA];
        private bool[] _ActualIntercepts = new bool[CDDefinitions.MAX_STRATA];
        private bool[] _CosmosIntercepts = new bool[CDDefinitions.MAX_STRATA];

        // Instruct SPCosmos to not use any strata below a specific strata index
        private int _IgnoreInterceptsAbove;

        private SPBoreTrack _Boretrack;
        private SPProfile _BaseProfile;

        private SPProfile _DevProfile;
        private int _MarkoutDelIndex = -1;                                          // For use with CosmosNoMarkout rules. May be useful elsewhere.
        /// <summary>
        /// Kept internal while the public HoleGroup setter goes through SetHoleGroup, so callers
        /// outside the assembly cannot change the group without that method running.
        /// </summary>
        internal SPHoleGroup _HoleGroup;
        /// <summary>
        /// Delete walks both link lists from the end, calling DeleteOnly on each link before the
        /// hole itself is deleted.
        /// </summary>
        private List<SPEncoderLink> _NextEncoderLinks = new List<SPEncoderLink>();
        private List<SPEncoderLink> _PrevEncoderLinks = new List<SPEncoderLink>();
        
        private int[] _TriLocSeed = new int[CDDefinitions.MAX_STRATA];

        /// <summary>
        /// Stays null until an average has been calculated; AverageCalculated is simply a null test
        /// on it.
        /// </summary>
        private SPHoleAverageData _AverageData;
        private string _LastError;
        
        /// <summary>
        /// Exposed twice: read/write through SPGammaLog and read-only through GammaLog as a
        /// BaseGammaLog.
        /// </summary>
        private SPGammaLog _GammaLog = null;
        private bool[] _Flags = new bool[4];


        /// <summary>
        /// The snapshot history behind UpdateTracking, the Available...Loadings queries,
        /// GetUpdatedLength and DesignLoading.
        /// </summary>
        private HoleLoadingTracking _Tracking = new HoleLoadingTracking();
        /// <summary>
        /// Created with the hole, but readers still use null checks before touching it.
        /// </summary>
        private SPCosmosMeasurements _CosmosMeasurements = new SPCosmosMeasurements();
    #endregion

        #region Properties

        public Guid? CosmosGuid
        {
            get { return _CosmosGuid; }
            set { _CosmosGuid = value; }
        }

        /// <summary>
        /// The three average properties call their Get methods on every read; nothing is cached
        /// here.
        /// </summary>
        public double AverageDepth
        {
            get { return GetAverageDepth(); }
        }

        public double AverageBearing
        {
            get { return GetAverageBearing(); }
        }

        public double AverageAngle
        {
            get { return GetAverageAngle(); }
        }

        public SPHoleAverageData AverageData
        {
            get { return _AverageData; }
        }

        public bool AverageCalculated
        {
            get { return _AverageData != null; }
        }

        public bool ProfileIsCalced
        {
            get { return _ProfileIsCalced; }
            set { _ProfileIsCalced = value; }
        }

        public bool DistToFaceIsCalced
        {
            get { return _DistToFaceIsCalced; }
            set { _DistToFaceIsCalced = value; }
        }

        public int DipOrder
        {
            get { return _DipOrder; }
            set { _DipOrder = value; }
        }

        public int LoadingOrder
        {
            get { return _LoadingOrder; }
            set { _LoadingOrder = value; }
        }

        public SPHoleGroup HoleGroup
        {
            get { return _HoleGroup; }
            set { SetHoleGroup( value ); }
        }

        public bool UseManualIntercepts
        {
            get { return _UseManualIntercepts; }
            set { _UseManualIntercepts = value; }
        }

        /// <summary>
        /// Returns the live array, so a caller writing into it changes this hole's intercepts
        /// directly.
        /// </summary>
        public double[] Intercepts
        {
            get { return _Intercepts; }
        }

        public int IgnoreInterceptsAbove
        {
            get { return _IgnoreInterceptsAbove; }
            set { _IgnoreInterceptsAbove = value; }
        }

        public bool[] ActualIntercepts
        {
            get { return _ActualIntercepts; }
        }

        public bool[] CosmosIntercepts
        {
            get { return _CosmosIntercepts; }
        }

        /// <summary>
        /// True as soon as any single strata slot has been flagged as a Cosmos intercept.
        /// </summary>
        public bool HasCosmosIntercepts
        {
            get { return _CosmosIntercepts.Any( x => x ); }
        }

        public bool IncompleteActuals
        {
            get { return ActualLoading.IncompleteLoading; }
        }

        public SPBoreTrack Boretrack
        {
            get { return _Boretrack; }
        }

        public SPProfile BaseProfile
        {
            get { return _BaseProfile; }
        }

        public SPProfile DevProfile
        {
            get { return _DevProfile; }
        }

        public SPGammaLog SPGammaLog
        {
            get { return _GammaLog; }
            set { _GammaLog = value; }
        }

        public BaseGammaLog GammaLog
        {
            get { return _GammaLog; }
        }

        /// <summary>
        /// Yields null rather than an empty sequence when there are no Cosmos measurements.
        /// </summary>
        public IEnumerable<IActualInitiatorClass> ActualInitiators
        {
            get { return _CosmosMeasurements?.Initiators; }
        }

        public int RowNum
        {
            get { return GetRowNum(); }
        }

        public int RevRowNum
        {
            get { return GetReverseRowNum(); }
        }

        public double Burden
        {
            get { return GetBurden(); }
        }

        public double Spacing
        {
            get { return GetSpacing(); }
        }

        public double HoleArea
        {
            get { return GetHoleArea(); }
        }

        /// <summary>
        /// Reads the current collar in _Coords, which after bench draping can differ from the
        /// design coordinates.
        /// </summary>
        public double CollarRL
        {
            get { return _Coords.Z; }
        }

        public int MarkoutDelIndex
        {
            get { return _MarkoutDelIndex; }
            set { _MarkoutDelIndex = value; }
        }

        public bool PositionOptimized
        {
            get { return _PositionOptimized; }
            set { _PositionOptimized = value; }
        }

        public string LastError
        {
            get { return _LastError; }
        }

        public bool[] Flags
        {
            get { return _Flags; }
        }

        public HoleLoadingTracking LoadingTracking
        {
            get { return _Tracking; }
        }

        /// <summary>
        /// Filled by MarkForSnapshot with a BaseHoleParamsSnapshot of the hole, so it holds the
        /// state before the next edit.
        /// </summary>
        public IHoleParameters UndoMarkedParameters { get; set; }

        public SPCosmosMeasurements CosmosMeasurements
        {
            get { return _CosmosMeasurements; }
        }

        public bool IsPotentialMisfire
        {
            get { return _IsPotentialMisfire; }
            set { _IsPotentialMisfire = value; }
        }

        public bool IsAbandoned
        {
            get { return _IsAbandoned; }
            set { _IsAbandoned = value; }
        }

        public bool NotDrilled
        {
            get { return _NotDrilled; }
            set { _NotDrilled = value; }
        }

        public string LoadingRuleName
        {
            get { return Loading.TemplateName; }
        }

        public List<SPEncoderLink> NextEncoderLinks
        {
            get { return _NextEncoderLinks; }
        }

        public List<SPEncoderLink> PrevEncoderLinks
        {
            get { return _PrevEncoderLinks; }
        }

        /// <summary>
        /// True when the loading was edited by hand, has strata, the hole is assumed wet, or any
        /// non-Cosmos, MWD or SDOB rule has been applied.
        /// </summary>
        public bool CosmosDisableChangeDesignRules
        {
            get
            {
                if ( !Loading.ManuallyEditted
                    && Loading.StrataCount <= 0
                    && !AssumeWet
                    && !Loading.NonCosmosRuleApplied
                    && !Loading.MwdRulesApplied
                    && !Loading.SdobRulesApplied )
                {
                    // Otherwise a packaged explosive in any deck still disables changes; a deck
                    // with no explosive counts as not packaged. For example, an unedited dry hole
                    // with no strata, no rules and only bulk decks returns false.
                    return Loading.Decks.Any( y => y.Explosive?.Packaged ?? false );
                }
                return true;
            }
        }

        public T3DVector ChargeToe
        {
            get
            {
                // Empty, undrilled and abandoned holes have no charge toe, so null is returned
                // instead of a point.
                if ( Loading.IsEmpty || _NotDrilled || _IsAbandoned )
                    return null;

                HoleLoadingDeck lastCharge = Loading.Decks.LastOrDefault( x => !x.IsNonExplosive );
                // A loading made only of non-explosive decks falls back to the hole's toe.
                if ( lastCharge == null )
                    return ToePt;

                // The toe of the charge is the end of the deepest explosive deck, measured down
                // the hole from the collar.
                return GetPointDownHole( lastCharge.DeckEnd, true );
            }
        }

        /// <summary>
        /// Unlike ChargeToe, this never returns null: every case with no charge resolves to the
        /// collar Coords.
        /// </summary>
        public T3DVector AutoChargeToe
        {
            get
            {
                // The empty-loading test on the design loading comes first, so an abandoned hole
                // with empty design loading returns the collar even if its actual loading has
                // decks.
                if ( _NotDrilled || Loading.IsEmpty )
                    return Coords;

                HoleLoadingDeck lastCharge;
                // Abandoned holes use the actual loading, since that is what was put in the hole
                // before it was abandoned.
                if ( _IsAbandoned )
                {
                    lastCharge = ActualLoading.Decks.LastOrDefault( x => !x.IsNonExplosive );
                    if ( lastCharge == null )
                        return Coords;

                    return GetPointDownHole( lastCharge.DeckEnd, true );
                }

                lastCharge = Loading.Decks.LastOrDefault( x => !x.IsNonExplosive );
                if ( lastCharge == null )
                    return Coords;

                return GetPointDownHole( lastCharge.DeckEnd, true );
            }
        }

        /// <summary>
        /// Maps each surface type to a point on this hole. Undrilled holes collapse to the collar
        /// for every toe type, except DesignToe, which is returned as stored.
        /// </summary>
        public T3DVector GetAutoSurfacePoint( SPAutoSurfaceType surface )
        {
            switch ( surface )
            {
                case SPAutoSurfaceType.Grade:
                    // Grade is the only case that gives null for both undrilled and abandoned
                    // holes.
                    if ( _NotDrilled || _IsAbandoned )
                        return null;
                    return GradePt;
                case SPAutoSurfaceType.DesignToe:
                    return _DesignToe;
                case SPAutoSurfaceType.DippedToe:
                    if ( _NotDrilled )
                        return Coords;
                    return BestDippedToe();
                case SPAutoSurfaceType.DrilledToe:
                    if ( _NotDrilled )
                        return Coords;
                    return BestDrillToe();
                case SPAutoSurfaceType.FirstLengthToe:
                    if ( _NotDrilled )
                        return Coords;
                    return FirstLengthToe();
                case SPAutoSurfaceType.ChargeToe:
                    if ( _NotDrilled )
                        return Coords;
                    return AutoChargeToe;
                // Unknown surface types give null.
                default:
                    return null;
            }
        }

        #endregion
        
        #region Constructors
        
        /// <summary>
        /// Default Constructor
        /// </summary>
        public SPHole() : base()
		{
            // Base construction is followed by resetting every intercept to MIN_INTERCEPT, so a
            // new hole starts with no intercepts.
            _IsEditableReadOnly = true;
            for ( int i = 0; i < CDDefinitions.MAX_INTERCEPTS; i++ )
                _Intercepts[i] = MIN_INTERCEPT;
		}

        /// <summary>
        /// Runs the default constructor first, so the intercepts are reset before the design data
        /// is applied.
        /// </summary>
        public SPHole( T3DVector coords, HoleDesignData data ) : this()
        {
            InternalCreate( coords, data );
        }

        /// <summary>
        /// The supplied guid replaces _Guid only after InternalCreate has finished.
        /// </summary>
        public SPHole( T3DVector coords, HoleDesignData data, Guid guid )
            : this()
        {
            InternalCreate( coords, data );
            _Guid = guid;
        }

        /// <summary>
        /// Copies design data onto the hole in a fixed order: collar, lengths and angles, loading
        /// template, bearing and drill settings, then DrillHole, then grade RL, and finally the BDA
        /// loading rules.
        /// </summary>
        private void InternalCreate( T3DVector coords, HoleDesignData data )
        {
            for ( int i = 0; i < CDDefinitions.MAX_INTERCEPTS; i++ )
                _Intercepts[i] = MIN_INTERCEPT;

            _DesignCoords = new T3DVector( coords );
            // Special consideration needs to be placed with holes that need to be 
            // projected onto a bench and then drawn from the top-edge minus the toe marking.
            // Advanced option [Draw From Bench -> Shift to Next Bench]
            if ( SPFeatures.AdvDrilling )
            {               
                // Draping runs only when the advanced drilling feature is on, the track is not
                // maintained, the hole is drilled from a bench and a surface manager exists.
                if ( ( !data.MaintainTrack ) && ( data.DrillFromBench ) )
                {
                    if ( BlastContext.Context.SurfaceMgr != null )
                    {
                        BlastContext.Context.SurfaceMgr.DrapePointOnBench( _Coords );
                    }
                }
            }
            // Taken after the drape, so the notional coordinates start from the bench-adjusted
            // collar.
            _NotionalCoords.AssignData( Coords );
            _DesignLength = data.Length;
            DesignDiameter = data.DrillDiameter;

            Loading.Diameter = data.DrillDiameter;

            DesignLength = data.Length;
            DesignAngle = data.Angle;
            DesignSubDrill = data.Subdrill;
            DesignBenchHeight = data.BenchHeight;
            
            // A wet design only ever sets the wet flag; a dry design leaves whatever value was
            // already there.
            if ( data.IsWet )
                _AssumeWet = true;

            Diameter = data.DrillDiameter;

            // Advanced option [Dump-Water Only]
            if ( SPFeatures.AdvDrilling )
            {
                // Without the advanced drilling feature the drill method is left unchanged.
                DrillMethod = data.DrillMethod;
            }                

            // A template is assigned here only when the hole is not on the BDA-template path and
            // the design does not use rules. The BDA path builds its loading from rules at the end
            // of this method.
            if ( !( BlastContext.Context.SPDesignData.HoleDefaults.UseBDATemplate && data.IsBDA ) )
            {
                if ( !data.UseRules )
                    Loading.AssignTemplate( data.Loading, this, 0.001 );
            }

            Loading.LoadingFactor = data.LoadingFactor;

            // DesignBearing is passed through LimitAngleRange2PI, while SliceDir gets data.Bearing
            // as given.
            DesignBearing = Galmevo.EVLibrary.EVVectorLib.LimitAngleRange2PI( data.Bearing );
            SliceDir = data.Bearing;

            DrillFromBench = data.DrillFromBench;
            DrillSurface = data.DrillSurface;

            MaterialType = data.MaterialType;
            HoleType = data.HoleType;
            MaintainTrack = data.MaintainTrack;

            DrillHole();

            // Set the grade or collar position based on the drilling method for this hole
            if ( DrillMethod != DrillingMethodType.dmAccessDrilling )
            {
                double collarRL = coords.Z;
                // Grade sits (length − subdrill) down the hole, reduced by the cosine of the
                // angle. Collar 100, length 12, subdrill 1: a vertical hole (0 rad) gives 100 − 11
                // = 89, and 0.5236 rad gives 100 − 11 × 0.866 ≈ 90.47. This uses coords.Z, the
                // collar passed in, not a draped one.
                DesignGradeRL = collarRL - ( ( DesignLength - DesignSubDrill ) * Math.Cos( DesignAngle ?? Angle ) );
            }
            else
            {
                // Access-drilled holes take their grade directly from the design data instead.
                DesignGradeRL = data.GradeRL;
            }

            if ( BlastContext.Context.SPDesignData.HoleDefaults.UseBDATemplate && data.IsBDA )
            {
                bool hasGas, hasTriload;
                // The gas and Triload outputs are not used; only the success result decides
                // whether the loading is then checked and trimmed.
                if ( BlastContext.Context.SPDesignData.LoadingRules.ApplyRules( this.Loading, this, true, true, out hasGas, out hasTriload ) )
                {
                    CheckForValidLoadingElseClear( false );
                    // Updated to remove any Backfill that is greater than the selected hole type
                    if ( this.UseBackfill )
                    {
                        // Backfill beyond the tolerance for this hole type is removed only when
                        // the hole uses backfill.
                        Loading.RemoveExcessBackfill( BlastContext.Context.SPDesignData.GetBackfillTolerance( this.HoleType ) );
                    }
                }
            }
        }

        #endregion

        #region Geometry

        /// <summary>
        /// An undrilled or abandoned hole also counts as having updated data, even without any
        /// measurements.
        /// </summary>
        public override bool HasUpdatedHoleData()
        {
            return base.HasUpdatedHoleData() || NotDrilled || IsAbandoned;
        }

        /// <summary>
        /// True when any drilled or measured value has been set or boretrack data exists; the
        /// loading is not considered.
        /// </summary>
        public bool HasActualBlastholeData()
        {
            return ( DrilledCoords != null
                || DrilledToe != null
                || DrilledLength != null
                || DrilledAngle != null
                || DrilledBearing != null
                || MeasuredLength != null
                || HasBoretrakData() );
        }

        /// <summary>
        /// Combines non-empty actual loading with HasUpdatedHoleData, so undrilled and abandoned
        /// holes also count.
        /// </summary>
        public bool HasActualData()
        {
            return ( !ActualLoading.IsEmpty  
                || HasUpdatedHoleData() );
        }

        /// <summary>
        /// Only the listed initiator types count as actual; false when there are no Cosmos
        /// measurements.
        /// </summary>
        public bool HasActualInitiators()
        {
            return ( this.CosmosMeasurements?.Initiators.Any( x => x.InitiatorType == ActualInitiatorType.Actual ||
                                                             x.InitiatorType == ActualInitiatorType.USR_AddedPar ||
                                                             x.InitiatorType == ActualInitiatorType.USR_AddedMinDelay ||
                                                             x.InitiatorType == ActualInitiatorType.USR_AddedMaxDelay ||
                                                             x.InitiatorType == ActualInitiatorType.USR_DiscountedActual ) ?? false );
        }

        #endregion

        #region Consumption

        public override void UpdateConsumption( RMConsumption consumption, LoadingStateType loadingState = LoadingStateType.Design )
        {
            base.UpdateConsumption( consumption, loadingState );

            // Cosmos measurements add to consumption only for the actual loading state, after the
            // base amounts have been added.
            if ( loadingState == LoadingStateType.Actual )
            {
                _CosmosMeasurements.UpdateConsumption( consumption );
            }
        }

        #endregion

        #region Management functions
        /// <summary>
        /// Links to other holes are deleted first, from the end of each list, so indices stay valid
        /// if DeleteOnly removes the link from this list.
        /// </summary>
        public override bool Delete( bool withUndo, bool massive )
        {
            // Remove all linkages to other holes
            for ( int i = _NextEncoderLinks.Count - 1; i >= 0; i-- )
            {
                _NextEncoderLinks[i].DeleteOnly( withUndo, massive );
            }
            for ( int i = _PrevEncoderLinks.Count - 1; i >= 0; i-- )
            {
                _PrevEncoderLinks[i].DeleteOnly( withUndo, massive );
            }

            // Remove from parents.
            // Must be done outside this funtion to allow it to inherit the Expand/Contract properties of the object it's being derived from.
            // Invalidations
            Owner.Invalidate( SPInvalidationSet.INVLD_VOLUME_CALC );
            // The owner's volume and markout calculations are invalidated before the base delete
            // runs.
            Owner.Invalidate( SPInvalidationSet.INVLD_MARKOUT );
            return base.Delete( withUndo, massive );
        }

        #endregion

        /// <summary>
        /// Returns kg per metre for one deck when deckInx is not −1, otherwise for the top charge
        /// of the whole hole. Actual loading is used only when requested and not empty.
        /// </summary>
        public override double ChargeMassPerMetre( bool useActuals, int deckInx )
        {
            if ( deckInx != -1 )
            {
                Func<Galmevo.CommonDesign.HoleLoading, double> cmpm = loading =>
                {
                    // An air deck has no mass of its own, so it takes the larger mass per metre of
                    // its two neighbours. Neighbours with zero length are skipped, and with none
                    // left the MinValue start value is clamped to 0.
                    if ( loading.Decks[deckInx].Explosive.IsAir() )
                    {
                        double max = double.MinValue;

                        // For example, decks [50 kg over 5 m, air, 30 kg over 4 m] with deckInx =
                        // 1 give max(10, 7.5) = 10 kg/m.
                        if ( deckInx > 0 && loading.Decks[deckInx - 1].Length > 0 )
                            max = Math.Max( max, loading.Decks[deckInx - 1].Weight / loading.Decks[deckInx - 1].Length );
                        if ( deckInx < loading.Decks.Count - 1 && loading.Decks[deckInx + 1].Length > 0 )
                            max = Math.Max( max, loading.Decks[deckInx + 1].Weight / loading.Decks[deckInx + 1].Length );

                        return Math.Max( 0, max );
                    }
                    else
                    {
                        if ( loading.Decks[deckInx].Length == 0 )
                            return 0; // 0/0 = NaN

                        return loading.Decks[deckInx].Weight / loading.Decks[deckInx].Length;
                    }
                };

                if ( useActuals && ActualLoading != null && !ActualLoading.IsEmpty )
                    return cmpm( ActualLoading );
                else
                    return cmpm( Loading );
            }

            // From here, we are calculating the top load and mass per metre of the whole hole.
            double length, weight;

            if ( useActuals && ActualLoading != null && !ActualLoading.IsEmpty )
            {
                length = ActualLoading.LengthTopCharge();
                weight = ActualLoading.WeightTopCharge();
                // An actual top charge with zero length or zero weight is ignored, and the design
                // loading is used instead.
                if ( length != 0 && weight != 0 )
                    return weight / length;
            }
            // Actual top decks not found, or cannot be used, try design
            length = Loading.LengthTopCharge();
            weight = Loading.WeightTopCharge();
            // A design top charge with zero length gives 0 instead of a division by zero.
            if ( length == 0 )
                return 0; // denominator = 0
            else
                return weight / length;
        }

        #region Intercept Manipulation

        public override bool GetUseManualIntercepts()
        {
            return _UseManualIntercepts;
        }

        #endregion

        #region ILoadingHole
       
        // Hole loading tracking...
        public override bool UpdateTracking( HoleUpdateSource source, string username, DateTime? timestamp, string extra, bool force = false )
        {
            // Handle nulls
            if ( String.IsNullOrEmpty( username ) )
            {
                // The user name is resolved in order: the argument, then the active Cosmos login,
                // then "Unknown". The timestamp defaults to now, so the snapshot always gets both.
                username = CosmosAuthenticator.Instance?.ActiveLogin?.Username;
            }
            if ( String.IsNullOrEmpty( username ) )
            {
                username = "Unknown";
            }
            if ( !timestamp.HasValue )
            {
                timestamp = DateTime.Now;
            }
            // -------------------

            return _Tracking.AddSnapShot( this, timestamp.Value, source, username, extra, force );
        }

        /// <summary>
        /// Clears all the actual measurements and measured holes data.
        /// </summary>
        public override void ClearActuals()
        {
            // Base actuals are cleared first, then the snapshot actuals, then the Cosmos hole and
            // deck measurements. Initiators are kept.
            base.ClearActuals();

            _Tracking.ClearActuals();

            if ( _CosmosMeasurements != null )
            {
                _CosmosMeasurements.HoleMeasurements.Clear();
                _CosmosMeasurements.DeckMeasurements.Clear();
            }
        }


        /// <summary>
        ///  Clear's all the actual measurements and measured holes data as per the options.
        /// </summary>
        /// <param name="options"></param>
        public override void ClearActuals( ClearActualsOptions options )
        {
            // The pre-clear state is marked first so the closing snapshot has an undo reference.
            MarkForSnapshot();

            if ( options.HasFlag( ClearActualsOptions.MeasuredData ) )
            {
                // Clear all snapshots
                _Tracking.ClearActuals();
            }

            // Hole and deck measurements are always cleared, but snapshots and initiators only
            // when MeasuredData is set.
            if ( _CosmosMeasurements != null )
            {
                _CosmosMeasurements.HoleMeasurements.Clear();
                _CosmosMeasurements.DeckMeasurements.Clear();

                if ( options.HasFlag( ClearActualsOptions.MeasuredData ) )
                    _CosmosMeasurements.Initiators.Clear();
            }

            base.ClearActuals( options );  // Do this last to make sure certain options are respected

            // The null user and timestamp are filled in by UpdateTracking with the login (or
            // "Unknown") and the current time.
            MakeSnapshot( HoleUpdateSource.Edited, null, null, null, false ); // Restore actual loading, mark all operations as manual
        }

        public override void MarkEdit()
        {
            base.MarkEdit();

            // Determine where the next edit occurs so that the stage before editting is stored
            MarkForSnapshot();
        }

        /// <summary>
        /// Each call replaces the previous mark; only the most recent pre-edit state is kept.
        /// </summary>
        public override void MarkForSnapshot()
        {
            UndoMarkedParameters = new BaseHoleParamsSnapshot( this );
        }

        /// <summary>
        /// The snapshot is recorded before marking again, so after the call UndoMarkedParameters
        /// holds the state just saved.
        /// </summary>
        public override bool MakeSnapshot( HoleUpdateSource source, string username, DateTime? timestamp, string extra, bool force = false )
        {
            bool val = UpdateTracking( source, username, timestamp, extra, force );

            // Determine where the next edit occurs so that the stage before editting is stored
            MarkForSnapshot();

            return val;
        }

        /// <summary>
        /// Each stored snapshot is moved by the same transform, so the history stays aligned with
        /// the moved hole.
        /// </summary>
        protected override void TransformMoveSnapshots( T3DTransform trans )
        {
            foreach ( HoleParamsSnapshot h in ( (HoleLoadingTracking)_Tracking ).Snapshots )
            {
                h.TransformMove( trans );
            }
        }

        //Sets hole design state for all subsequent changes
        public override void AddUserSnapShot( string extra )
        {
            // Handle nulls
            string username = CosmosAuthenticator.Instance?.ActiveLogin?.Username;

            if ( String.IsNullOrEmpty( username ) )
            {
                username = "Unknown";
            }
            // -------------------

            // Determine the current time
            DateTime timestamp = DateTime.Now;

            // Always recorded as an edit at the current time without forcing; the result of
            // AddSnapShot is ignored.
            _Tracking.AddSnapShot( this, timestamp, HoleUpdateSource.Edited, username, extra, false );

            // Determine where the next edit occurs so that the stage before editting is stored
            MarkForSnapshot();
        }

        /// <summary>
        /// Forces a new design snapshot, then gives it the collar and toe of the design state taken
        /// from GetDesignState(1).
        /// </summary>
        public override void AddDesignLengthUpdate( HoleUpdateSource source, string extra )
        {
            // Handle nulls
            string username = CosmosAuthenticator.Instance?.ActiveLogin?.Username;

            if ( String.IsNullOrEmpty( username ) )
            {
                username = "Unknown";
            }
            // -------------------

            // Determine the current time
            DateTime timestamp = DateTime.Now;

            // We want to create a new design state from now....
            _Tracking.AddDesignSnapShot( this, timestamp, source, username, extra, true );

            // We know that the tracking is ordered by time, so the 2nd last item or the label is the item we want to change
            HoleParamsSnapshot newDesignState = _Tracking.Snapshots.LastOrDefault();
            HoleParamsSnapshot newLabelState = _Tracking.GetDesignState( 1 );

            // The copy is skipped when either snapshot is missing or both point to the same
            // object, since copying onto itself would change nothing.
            if ( newDesignState != null && newLabelState != null && !ReferenceEquals( newDesignState, newLabelState ) )
            {
                newDesignState.Coords.AssignData( newLabelState.Coords );
                newDesignState.ToePt.AssignData( newLabelState.ToePt );
            }

            // Determine where the next edit occurs so that the stage before editing is stored
            MarkForSnapshot();
        }

        #region Snapshot details
       
        /// <summary>
        /// These three history queries pass straight through to the tracking object.
        /// </summary>
        public override IEnumerable<ISnapshot> AvailableFinalLoadings()
        {
            return _Tracking.GetFinalHistory( ); 
            
        }

        public override IEnumerable<ISnapshot> AvailableDesignLoadings()
        {
            return _Tracking.GetDesignHistory();
        }

        public override IEnumerable<ISnapshot> AvailableUpdatedLoadings()
        {
            return _Tracking.GetUpdatedHistory();
        }

        public override T3DVector GetOldDesignCoords()
        {
            // In label mode the live _Coords object is returned, not a copy, so changes to it
            // change the hole.
            if ( DesignMode == DesignModeType.Label )
                return _Coords;

            HoleParamsSnapshot res = _Tracking.Snapshots
                    .Where( s => s.DesignMode == DesignModeType.Label )
                    .LastOrDefault();
            // Otherwise the coordinates of the last label-mode snapshot are cloned; with no such
            // snapshot the base result is used.
            return ( T3DVector )res?.Coords.Clone() ?? base.GetOldDesignCoords();
        }

        public override HoleLoading LastActiveLoading()
        {
            // Normally the final loading is returned directly.
            HoleLoading res = FinalLoading;
            if ( IsAbandoned || NotDrilled )
            {
                // Abandoned or undrilled holes return a clone of the last active loading from the
                // tracking, or of the final loading when none exists.
                res = (HoleLoading)( _Tracking.GetLastActiveLoading() ?? FinalLoading ).Clone();
            }
            return res;
        }

        // Get's most recent loading in the design hierarchy
        public override HoleLoading DesignLoading
        {
            get
            {
                // In label mode the current Loading is the design.
                if ( DesignMode == DesignModeType.Label )
                {
                    // Return re-calculated loading.
                    return Loading;
                }
                else
                {
                    HoleLoading res = _Tracking.GetDesignLoading();
                    if ( res == null )
                    {
                        // With no design snapshot, an empty loading sized from the design length
                        // and diameter is returned; the current values are used where no design
                        // value was set.
                        res = new HoleLoading();
                        res.Length = DesignLength ?? Length;
                        res.Diameter = DesignDiameter ?? Diameter;
                    }
                    return res;
                }
            }
        }

        public double GetUpdatedLength()
        {
            HoleParamsSnapshot updatedState = _Tracking.Snapshots
                .Where( s => s.DesignMode == DesignModeType.Updated )
                .LastOrDefault();
            // Uses the newest Updated-mode snapshot, then DesignLength, then Length.
            return updatedState != null ? updatedState.Length : DesignLength ?? Length;
        }

        public HoleLoading GetUpdatedLoading()
        {
            HoleParamsSnapshot res = _Tracking.Snapshots
                    .Where(s => s.DesignMode == DesignModeType.Updated)
                    .LastOrDefault();
            // Falls back to DesignLoading, which can itself fall back to an empty sized loading,
            // so the result is never null.
            return res?.Loading ?? DesignLoading;

        }
        #endregion
        #endregion // ILoadingHole

        /// <summary>
        /// Clears the loading intercepts
        /// </summary>
        /// <param name="clearCosmos">Whether to clear the intercepts marked as optimized by Cosmos.</param>
        public void ClearIntercepts( bool clearCosmos = true )
        {
            // Values and actual flags are always reset; Cosmos flags only when clearCosmos is
            // true.
            for ( int i = 0; i < CDDefinitions.MAX_INTERCEPTS; i++ )
            {
                _Intercepts[i] = SPHole.MIN_INTERCEPT;
                _ActualIntercepts[i] = false;
                if ( clearCosmos )
                    _CosmosIntercepts[i] = false;
            }
        }

        public static bool ContinueAfterEBSLoggingCheck( params BaseNode[] nodes )
        {
            // The cast selects the IEnumerable overload. Without it, the array would bind back to
            // this params overload and call itself without end.
            return ContinueAfterEBSLoggingCheck( (IEnumerable<BaseNode>)nodes );
        }

        public static bool ContinueAfterEBSLoggingCheck( IEnumerable<BaseNode> nodes )
        {
            // Null input or no logged EBS hole lets the operation continue without asking.
            if ( nodes != null )
            {
                if ( nodes.OfType<BaseHole>().Any( n => n.HasEBSLogged() ) )
                {
                    // Shows a modal Yes/No dialog, so this must run where UI can be shown.
                    DialogResult result = XtraMessageBox.Show( Galmevo.SPCommon.Properties.StrResources.stLoggedEBSWarning, Properties.StrResources.stConfirmation, MessageBoxButtons.YesNo, MessageBoxIcon.Question );
                    // Any answer other than Yes, including closing the dialog, stops the
                    // operation.
                    if ( result != DialogResult.Yes )
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}

// Galmevo.CommonDesign: charges of a hole and their firing times from the surface time and the in-hole delays.
using System;
using System.Collections.Generic;
using System.Linq;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;

namespace Galmevo.CommonDesign
{
	public abstract partial class BaseHole
	{
		protected ChargeInfo[] _Charges = new ChargeInfo[0];
		protected InitPointInfo[] _InitPoints = new InitPointInfo[0];
		protected int _HorizonProgramState;
		protected double _ProgramTime = ISResource.EBS_UNDEF_TIME;
		private List<KeyValuePair<double, double>> _SavedInitiatorTimes = new List<KeyValuePair<double, double>>();

		/// <summary>Charges of the design loading, with their firing times (from the last timing).</summary>
		public ChargeInfo[] Charges => _Charges;

		/// <summary>Initiation points of the design loading with their times (from the last timing).</summary>
		public InitPointInfo[] InitPoints => _InitPoints;

		/// <summary>Bit set of the horizons whose electronic detonators are programmed (bit n for horizon n); 0 means all.</summary>
		public int HorizonProgramState
		{
			get { return _HorizonProgramState; }
			set { _HorizonProgramState = value; }
		}

		/// <summary>Surface time the electronic detonators of the hole are programmed from (ms).</summary>
		public double ProgramTime
		{
			get { return _ProgramTime; }
			set { _ProgramTime = value; }
		}

		public bool HasSavedInitatorTimes => _SavedInitiatorTimes.Count > 0;

		#region Intercepts and horizons

		/// <summary>Depths of the strata intercepts when the hole carries them (null otherwise).</summary>
		protected double[] InterceptDepths => ( this as IHoleParameters )?.Intercepts;

		/// <summary>True when some stratum intercepts the hole.</summary>
		public bool HasIntercepts()
		{
			double[] ic = InterceptDepths;
			return ic != null && ic.Any( x => x > -999.0 && x < 999.0 );
		}

		/// <summary>Horizon (0 above the first intercept, n below the n-th) a depth down the hole is in.</summary>
		public int DepthToHorizon( double depth )
		{
			double[] ic = InterceptDepths;
			if ( ic == null )
				return 0;
			int h = 0;
			for ( int i = 0; i < ic.Length && i < CDDefinitions.MAX_INTERCEPTS; i++ )
				if ( ic[i] > -999.0 && ic[i] < 999.0 && depth >= ic[i] )
					h = i + 1;
			return h;
		}

		#endregion

		#region Timing

		/// <summary>Times the charges of the design loading from the hole's surface time.</summary>
		public void CalcInholeTiming()
		{
			CalcTiming( _Loading, InterceptDepths, HasIntercepts(), _HorizonProgramState, ref _MeanTime, ref _NominalTime, ref _Variance,
				out _Charges, out _InitPoints, out _, out _, out _, out _, out _ );
		}

		/// <summary>
		/// Times the charges of a loading. A pyrotechnic initiation point fires at the hole's surface
		/// time plus its detonator's delay (nominal and mean, the variances adding up); an electronic
		/// one fires at its programmed time. Each charge fires at its earliest initiation point;
		/// charges with none keep MAX_FIRING_TIME. A hole fired only by electronics takes its surface
		/// times from its first programmed detonator.
		/// </summary>
		/// <param name="firstInitTime">Earliest firing time of an initiation point.</param>
		/// <param name="lastInitTime">Latest firing time of an initiation point.</param>
		/// <param name="ebsDelayTime">Earliest programmed electronic time (0 when none).</param>
		/// <param name="maxInholeDelay">Longest pyrotechnic in-hole delay.</param>
		/// <param name="initCount">Initiation points in the loading.</param>
		public static void CalcInholeTiming( HoleLoading loading, bool hasIntercepts, int horizonProgramState,
			ref double meanTime, ref double nominalTime, ref double variance,
			out ChargeInfo[] charges, out InitPointInfo[] sectionInitInfo,
			out double firstInitTime, out double lastInitTime, out double ebsDelayTime, out double maxInholeDelay, out int initCount )
		{
			CalcTiming( loading, null, hasIntercepts, horizonProgramState, ref meanTime, ref nominalTime, ref variance, out charges, out sectionInitInfo,
				out firstInitTime, out lastInitTime, out ebsDelayTime, out maxInholeDelay, out initCount );
		}

		private static void CalcTiming( HoleLoading loading, double[] intercepts, bool hasIntercepts, int horizonProgramState,
			ref double meanTime, ref double nominalTime, ref double variance,
			out ChargeInfo[] charges, out InitPointInfo[] sectionInitInfo,
			out double firstInitTime, out double lastInitTime, out double ebsDelayTime, out double maxInholeDelay, out int initCount )
		{
			charges = loading?.GetCharges( intercepts ) ?? new ChargeInfo[0];
			List<InitiationPoint> inits = loading?.InitPoints?.ToList() ?? new List<InitiationPoint>();
			initCount = inits.Count;
			firstInitTime = MAX_FIRING_TIME;
			lastInitTime = 0.0;
			ebsDelayTime = 0.0;
			maxInholeDelay = 0.0;

			// A hole fired only by electronics has its surface time set by its first programmed detonator.
			var programmed = inits.Where( ip => ip.Selector != null && ip.Selector.IsEBS() && ip.ProgramTime != ISResource.EBS_UNDEF_TIME ).ToList();
			if ( programmed.Count > 0 )
			{
				ebsDelayTime = programmed.Min( ip => ip.ProgramTime );
				if ( inits.All( ip => ip.Selector != null && ip.Selector.IsEBS() ) && nominalTime >= MAX_FIRING_TIME )
				{
					nominalTime = ebsDelayTime;
					meanTime = ebsDelayTime;
					variance = 0.0;
				}
			}
			bool surfaceTimed = nominalTime < MAX_FIRING_TIME;

			sectionInitInfo = new InitPointInfo[inits.Count];
			var absMean = new double[inits.Count];
			var absNominal = new double[inits.Count];
			var inholeVar = new double[inits.Count];
			for ( int i = 0; i < inits.Count; i++ )
			{
				InitiationPoint ip = inits[i];
				RMISSelector sel = ip.Selector;
				bool ebs = sel != null && sel.IsEBS();
				bool cord = sel?.CordResource != null && sel.CordResource.TieType == ISResource.TIE_CORD;
				// Electronics on an unprogrammed horizon count as unprogrammed.
				bool horizonOff = ebs && hasIntercepts && horizonProgramState != 0 && loading != null
					&& ( horizonProgramState & ( 1 << HorizonOfDeck( charges, ip.Depth ) ) ) == 0;
				double relMean;
				if ( ebs )
				{
					double t = horizonOff ? ISResource.EBS_UNDEF_TIME : ip.ProgramTime;
					absMean[i] = absNominal[i] = t == ISResource.EBS_UNDEF_TIME ? MAX_FIRING_TIME : t;
					inholeVar[i] = 0.0;
					relMean = t;
				}
				else
				{
					double delay = sel?.NomDelay ?? 0.0;
					maxInholeDelay = Math.Max( maxInholeDelay, delay );
					inholeVar[i] = sel?.Variance ?? 0.0;
					absMean[i] = surfaceTimed ? meanTime + delay : MAX_FIRING_TIME;
					absNominal[i] = surfaceTimed ? nominalTime + delay : MAX_FIRING_TIME;
					relMean = delay;
				}
				sectionInitInfo[i] = new InitPointInfo { InitPt = ip, EBS = ebs, CordInit = cord, MeanTime = relMean };
				if ( absMean[i] < MAX_FIRING_TIME )
				{
					firstInitTime = Math.Min( firstInitTime, absMean[i] );
					lastInitTime = Math.Max( lastInitTime, absMean[i] );
				}
			}

			foreach ( ChargeInfo c in charges )
			{
				double best = MAX_FIRING_TIME, bestNom = MAX_FIRING_TIME, bestVar = 0.0;
				int bestIndex = -1;
				// A charge split off at an intercept with no point of its own is fired by its neighbour's point.
				bool ownPoint = inits.Any( ip => ip.Depth >= c.StartDepth - 0.001 && ip.Depth <= c.EndDepth + 0.001 );
				for ( int i = 0; i < inits.Count; i++ )
				{
					bool inCharge = inits[i].Depth >= c.StartDepth - 0.001 && inits[i].Depth <= c.EndDepth + 0.001;
					if ( ownPoint ? !inCharge : !ReferenceEquals( inits[i], c.FiringPoint ) )
						continue;
					// With no surface time yet, the charge still takes its first point for the in-hole delay.
					if ( absMean[i] < best || bestIndex < 0 )
					{
						best = absMean[i];
						bestNom = absNominal[i];
						bestVar = inholeVar[i];
						bestIndex = i;
					}
				}
				if ( bestIndex >= 0 )
					c.FiringPoint = inits[bestIndex];
				c.MeanTime = best;
				c.NominalTime = bestNom;
				c.MeanInholeTime = bestIndex >= 0 ? sectionInitInfo[bestIndex].MeanTime : 0.0;
				c.VarianceInholeTime = bestVar;
			}
			if ( firstInitTime >= MAX_FIRING_TIME )
				firstInitTime = 0.0;
		}

		private static int HorizonOfDeck( ChargeInfo[] charges, double depth )
		{
			foreach ( ChargeInfo c in charges )
				if ( depth >= c.StartDepth - 0.001 && depth <= c.EndDepth + 0.001 )
					return c.Horizon;
			return 0;
		}

		/// <summary>True when some explosive charge has no initiation that fires it.</summary>
		public bool HasAnyNonFiringCharges()
		{
			return HasAnyNonFiringCharges( _Charges );
		}

		public bool HasAnyNonFiringCharges( ChargeInfo[] charges )
		{
			return charges != null && charges.Any( c => c.ExplWeight > 0 && c.MeanTime >= MAX_FIRING_TIME );
		}

		/// <summary>A hole fires from a surface connection, or from its own programmed electronic detonators.</summary>
		public override bool HasFiringEvent()
		{
			return base.HasFiringEvent() || ( _Loading.ContainsEBS() && !ContainsUnProgrammedEBS() );
		}

		public override bool HasFiringEvent( DesignStateType designState )
		{
			if ( base.HasFiringEvent() )
				return true;
			HoleLoading l = GetDesignStateLoading( designState );
			return l.ContainsEBS() && !l.InitPoints.Any( ip => ip.IsEBS && ip.ProgramTime == ISResource.EBS_UNDEF_TIME );
		}

		/// <summary>Every charge of the design loading is initiated.</summary>
		public override bool HasInHoleFiringEvent()
		{
			return _Loading.InitPoints.Count > 0 && !HasAnyNonFiringCharges();
		}

		public override bool HasInHoleFiringEvent( DesignStateType designState )
		{
			HoleLoading l = GetDesignStateLoading( designState );
			if ( ReferenceEquals( l, _Loading ) )
				return HasInHoleFiringEvent();
			double m = _MeanTime, n = _NominalTime, v = _Variance;
			CalcInholeTiming( l, HasIntercepts(), _HorizonProgramState, ref m, ref n, ref v, out ChargeInfo[] ch, out _, out _, out _, out _, out _, out _ );
			return l.InitPoints.Count > 0 && !HasAnyNonFiringCharges( ch );
		}

		/// <summary>Two charges of the hole fire within 8 ms of each other.</summary>
		public bool HoleFiringOverlap
		{
			get
			{
				var times = _Charges.Where( c => c.ExplWeight > 0 && c.MeanTime < MAX_FIRING_TIME ).Select( c => c.MeanTime ).OrderBy( t => t ).ToList();
				for ( int i = 1; i < times.Count; i++ )
					if ( times[i] - times[i - 1] < 8.0 )
						return true;
				return false;
			}
		}

		/// <summary>How the hole is initiated (for the timing view).</summary>
		public HoleFiringType HoleFiringState
		{
			get
			{
				var inits = _Loading.InitPoints;
				bool hasCharge = _Charges.Any( c => c.ExplWeight > 0 );
				if ( inits.Count == 0 )
					return HoleFiringType.NoInit;
				if ( inits.Any( ip => ip.Selector != null && ip.Selector.IsEBS() ) )
					return hasCharge ? HoleFiringType.EBS : HoleFiringType.ELNoCharges;
				var types = inits.Select( ip => ip.Selector?.CordResource?.TieType ?? 0 ).ToList();
				bool cord = types.Contains( ISResource.TIE_CORD );
				bool tube = types.Any( t => t == ISResource.TIE_INHOLE || t == ISResource.TIE_DUAL );
				if ( cord && tube ) return HoleFiringType.ShockTubeCord;
				if ( cord ) return HoleFiringType.Cord;
				if ( types.Contains( ISResource.TIE_PYRO_DET ) ) return HoleFiringType.Detonator;
				if ( types.Contains( ISResource.TIE_DUAL ) ) return HoleFiringType.ShockTube;
				if ( types.Contains( ISResource.TIE_INHOLE ) ) return HoleFiringType.Delay;
				return HoleFiringType.NonEL;
			}
		}

		#endregion

		#region Electronic detonator times

		/// <summary>Keeps the programmed times of the electronic detonators (by depth) before the loading is rebuilt.</summary>
		public void SaveInitiatorTimes()
		{
			_SavedInitiatorTimes = _Loading.InitPoints
				.Where( ip => ip.Selector != null && ip.Selector.IsEBS() && ip.ProgramTime != ISResource.EBS_UNDEF_TIME )
				.Select( ip => new KeyValuePair<double, double>( ip.Depth, ip.ProgramTime ) ).ToList();
		}

		/// <summary>Gives the electronic detonators back the saved times: closest pairs first, each time to the point nearest the depth it was saved at.</summary>
		public void RestoreInitiatorTimes()
		{
			if ( _SavedInitiatorTimes.Count == 0 )
				return;
			var points = _Loading.InitPoints.Where( x => x.Selector != null && x.Selector.IsEBS() ).ToList();
			var pairs = from s in Enumerable.Range( 0, _SavedInitiatorTimes.Count )
						from p in Enumerable.Range( 0, points.Count )
						orderby Math.Abs( _SavedInitiatorTimes[s].Key - points[p].Depth )
						select new { s, p };
			var usedSaved = new HashSet<int>();
			var usedPoints = new HashSet<int>();
			foreach ( var pair in pairs.ToList() )
			{
				if ( usedSaved.Contains( pair.s ) || usedPoints.Contains( pair.p ) )
					continue;
				points[pair.p].ProgramTime = _SavedInitiatorTimes[pair.s].Value;
				usedSaved.Add( pair.s );
				usedPoints.Add( pair.p );
			}
		}

		public void ClearInitiatorTimes()
		{
			_SavedInitiatorTimes.Clear();
		}

		/// <summary>Times the electronic detonators with no time from the hole's program time, then the charges.</summary>
		public void SetUnassignedTimes()
		{
			if ( _ProgramTime != ISResource.EBS_UNDEF_TIME && _Loading.ContainsEBS() )
				_Loading.SetEBSTimes( _ProgramTime, true, 0.0, 0.0 );
			// The charges and initiation points are timed again from the times now set.
			CalcInholeTiming();
		}

		/// <summary>The first electronic detonator (after the given one) that has no programmed time, or null.</summary>
		public InitiationPoint GetUnassignedGolddet( InitiationPoint after )
		{
			bool passed = after == null;
			foreach ( InitiationPoint ip in _Loading.InitPoints )
			{
				if ( !passed )
				{
					passed = ReferenceEquals( ip, after );
					continue;
				}
				if ( ip.Selector != null && ip.Selector.IsEBS() && ip.ProgramTime == ISResource.EBS_UNDEF_TIME )
					return ip;
			}
			return null;
		}

		/// <summary>After a loading edit: times new electronic detonators from the hole's time and re-times the charges.</summary>
		public void UpdateGolddetsAfterEdit( bool provUndo )
		{
			if ( provUndo && GetUnassignedGolddet( null ) != null )
				BlastContext.Context?.UndoManager.MarkForEditUndo( this );
			SetUnassignedTimes();
			CalcInholeTiming();
		}

		#endregion

		#region Charges in horizons

		/// <summary>Charges whose middle lies in the part of the hole from fromH to toH (fractions of the length).</summary>
		public int NumChargesHorizonLoc( ChargeInfo[] charges, double fromH, double toH )
		{
			if ( charges == null )
				return 0;
			int n = 0;
			for ( int i = 0; i < charges.Length; i++ )
				if ( ChargeInHorizonLoc( charges, i, fromH, toH ) )
					n++;
			return n;
		}

		public int NumChargesHorizonLoc( double fromH, double toH )
		{
			return NumChargesHorizonLoc( _Charges, fromH, toH );
		}

		public bool ChargeInHorizonLoc( ChargeInfo[] charges, int iCharge, double fromH, double toH )
		{
			if ( charges == null || iCharge < 0 || iCharge >= charges.Length )
				return false;
			double mid = charges[iCharge].MidLocation;
			return mid >= fromH && ( mid < toH || ( toH >= 1.0 && mid <= 1.0 ) );
		}

		public bool ChargeInHorizonLoc( int iCharge, double fromH, double toH )
		{
			return ChargeInHorizonLoc( _Charges, iCharge, fromH, toH );
		}

		/// <summary>
		/// Middle of a charge (x, y, z) and its length (eW), along the hole of a design state: the
		/// design track for the design states, the working hole otherwise.
		/// </summary>
		public void CalcNotionalChargeCoord( DesignStateType designState, ChargeInfo[] charges, int iCharge, out double x, out double y, out double z, out double eW )
		{
			ChargeInfo c = charges[iCharge];
			double mid = 0.5 * ( c.StartDepth + c.EndDepth );
			bool design = designState == DesignStateType.Design || designState == DesignStateType.Label;
			T3DVector p = design ? GetDesignPointDownHole( mid, false ) : GetPointDownHole( mid, false );
			x = p.X;
			y = p.Y;
			z = p.Z;
			eW = Math.Max( 0.0, c.EndDepth - c.StartDepth );
		}

		public void CalcNotionalChargeCoord( int iCharge, out double x, out double y, out double z, out double eW )
		{
			CalcNotionalChargeCoord( DesignStateType.Clear, _Charges, iCharge, out x, out y, out z, out eW );
		}

		/// <summary>Middle of a charge of the hole and its explosive weight.</summary>
		public T3DVector CalcNotionalChargeCoord( int iCharge, out double weight )
		{
			ChargeInfo c = _Charges[iCharge];
			weight = c.ExplWeight;
			return GetPointDownHole( 0.5 * ( c.StartDepth + c.EndDepth ), false );
		}

		#endregion
	}
}

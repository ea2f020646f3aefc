// Galmevo.SPCommon: the members of SPHole the other pieces call but none holds: labels, states, averages, intercepts, history, copying and XML.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Classes;
using Galmevo.Utils;
using Galmevo.WinForms;

namespace Galmevo.SPCommon
{
	public partial class SPHole
	{
		/// <summary>Holes always taken into a markout triangulation, however far they are.</summary>
		private const int MIN_NEIGHBOURS = 8;

		/// <summary>Colours of the loading accuracy bits: 1 over (deeper or heavier), 2 under, LoadingModes.InTolerance within.</summary>
		private static readonly Color[] LoadingExceptionColours = { Color.Red, BaseHole.ExceptionColoursBlastIQ[0], BaseHole.ExceptionColoursBlastIQ[2] };

		#region Entity

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPHoleViewObj(this, viewer);
			return null;
		}

		/// <summary>The exception (analytics) view of the hole in the mode and submode (an SPHoleException and its option).</summary>
		public IViewObject GetExceptionViewObject(IDataView viewer, int mode, int submode, bool voronoiMode, bool showAbandoned, bool showNotDrilled,
			SPExceptionViewObj.DrawElements drawElements, string strataName, bool showPotentialMisfire)
		{
			return new SPExceptionViewObj(this, viewer, (SPHoleException)mode, submode, voronoiMode, showAbandoned, showNotDrilled, drawElements, strataName, showPotentialMisfire);
		}

		/// <summary>ID of the hole's row ("" when in no row).</summary>
		public string RowID => Row?.ID ?? "";

		/// <summary>The length measured in the field: dipped, else drilled; null when neither.</summary>
		public double? ActualLength => MeasuredLength ?? DrilledLength;

		/// <summary>
		/// On top of its layer, a hole in a blast follows the blast's hole filter: hole and material
		/// type, abandonment, encoder group (it stays shown while one of its groups is) and state.
		/// </summary>
		public override bool IsVisible()
		{
			if (!base.IsVisible())
				return false;
			SPHoleVisibility mgr = (Owner as SPBaseBlast)?.HoleVisibilityMgr;
			if (mgr == null)
				return true;
			int gid = -1;
			foreach (SPEncoderLink link in _NextEncoderLinks.Concat(_PrevEncoderLinks))
			{
				gid = link.Encoder;
				if (mgr.IsGIDVisible(gid))
					break;
			}
			return mgr.IsHoleVisible(HoleType, MaterialType, _IsAbandoned, gid, GetHoleStateFlags());
		}

		/// <summary>Puts the hole in the group (taking it out of its previous one); null takes it out of any.</summary>
		private void SetHoleGroup(SPHoleGroup group)
		{
			if (group == _HoleGroup)
				return;
			_HoleGroup?.RemoveHole(this);
			group?.AddHole(this);
		}

		#endregion

		#region States

		/// <summary>The hole's states: those the cloud service tagged it with, else those of its own data.</summary>
		private CosmosHoleStateFlags GetHoleStateFlags()
		{
			if (_CosmosMeasurements != null && _CosmosMeasurements.HasStates)
				return _CosmosMeasurements.HoleState;
			var s = CosmosHoleStateFlags.None;
			if (HoleStateIsDesigned) s |= CosmosHoleStateFlags.Designed;
			if (HoleStateIsDrilled) s |= CosmosHoleStateFlags.Drilled;
			if (HoleStateIsNotDrilled) s |= CosmosHoleStateFlags.NotDrilled;
			if (HoleStateIsAbandoned) s |= CosmosHoleStateFlags.Abandoned;
			if (HoleStateIsDipped) s |= CosmosHoleStateFlags.Dipped;
			if (HoleStateIsPartiallyLoaded) s |= CosmosHoleStateFlags.PartiallyLoaded;
			if (HoleStateIsFullyLoaded) s |= CosmosHoleStateFlags.FullyLoaded;
			if (HoleStateIsRedrilled) s |= CosmosHoleStateFlags.Redrilled;
			if (HoleStateIsRedrillRequired) s |= CosmosHoleStateFlags.RedrillRequired;
			if (HoleStateIsBackfillRequired) s |= CosmosHoleStateFlags.BackfillRequired;
			if (HoleStateIsBackfilled) s |= CosmosHoleStateFlags.Backfilled;
			if (HoleStateIsStemmed) s |= CosmosHoleStateFlags.Stemmed;
			if (HoleStateIsWet) s |= CosmosHoleStateFlags.Wet;
			return s;
		}

		/// <summary>
		/// The state icon (SPHoleBitmaps index) of the hole's most advanced state: abandoned, not
		/// drilled (2), stemmed (10), fully (9) or partially (8) loaded, backfilled (7), backfill
		/// required (6), redrilled (5), redrill required (4), dipped (3), drilled (1), designed (0);
		/// a wet hole takes the wet icon of its state.
		/// </summary>
		public int GetCosmosStateIndex()
		{
			CosmosHoleStateFlags s = GetHoleStateFlags();
			if (s.HasFlag(CosmosHoleStateFlags.Abandoned))
				return GetAbandonedStateIndex();
			int[] order = { 2, 10, 9, 8, 7, 6, 5, 4, 3, 1 };
			CosmosHoleStateFlags[] flags = { CosmosHoleStateFlags.NotDrilled, CosmosHoleStateFlags.Stemmed, CosmosHoleStateFlags.FullyLoaded,
				CosmosHoleStateFlags.PartiallyLoaded, CosmosHoleStateFlags.Backfilled, CosmosHoleStateFlags.BackfillRequired, CosmosHoleStateFlags.Redrilled,
				CosmosHoleStateFlags.RedrillRequired, CosmosHoleStateFlags.Dipped, CosmosHoleStateFlags.Drilled };
			int state = 0;
			for (int i = 0; i < flags.Length; i++)
				if (s.HasFlag(flags[i]))
				{
					state = order[i];
					break;
				}
			return s.HasFlag(CosmosHoleStateFlags.Wet) ? state + SPHoleBitmaps.WetStateOffset : state;
		}

		public int GetNotDrilledStateIndex()
		{
			return HoleStateIsWet ? 2 + SPHoleBitmaps.WetStateOffset : 2;
		}

		public int GetAbandonedStateIndex()
		{
			return SPHoleBitmaps.ABANDONED;
		}

		/// <summary>The colour of the index-th bit set in the loading accuracy category (bit 1 over, bit 2 under, bit 4 within tolerance).</summary>
		public Color GetLoadingExceptionColor(int index)
		{
			int n = 0;
			for (int bit = 0; bit < LoadingExceptionColours.Length; bit++)
			{
				if ((_HoleException & (1 << bit)) == 0)
					continue;
				if (n++ == index)
					return LoadingExceptionColours[bit];
			}
			return Color.White;
		}

		/// <summary>The temperature bands (1 cold to 4 extreme) take the colours chosen in the blast's settings; other checks the BlastIQ scale.</summary>
		public override Color ExceptionColour(int mode)
		{
			SPUserSettings s = (Owner as SPBlast)?.UserSettings;
			if (mode != (int)SPHoleException.TemperatureAll || s == null || _HoleException < 1 || _HoleException > 4)
				return base.ExceptionColour(mode);
			return new[] { s.DipTemperatureColdColor, s.DipTemperatureWarmColor, s.DipTemperatureHotColor, s.DipTemperatureExtremeColor }[_HoleException - 1];
		}

		#endregion

		#region Labels

		private static string Num(double value, string key, UnitType unit)
		{
			return UIEditControlsMgr.DecimalFormatStr(key, value, unit);
		}

		private static string Signed(double value, string key, UnitType unit)
		{
			return (value >= 0 ? "+" : "") + Num(value, key, unit);
		}

		private static string Join<T>(IEnumerable<T> items, Func<T, string> text, string separator)
		{
			return string.Join(separator, items.Select(text));
		}

		/// <summary>
		/// The timing labels left of the hole, in the order of the hole legend: explosive per hole,
		/// firing sequence, explosive per deck, charge sequence, in-hole delay numbers, surface time
		/// and programmed times (surfaceColor), charge firing times (inhole2Color) and in-hole delays
		/// (inholeColor), detonator IDs (also the det IDs of a wireless system).
		/// </summary>
		public TextBlock GetLeftTextBlock(Color foreColor, Color backColor, Color inholeColor, Color inhole2Color, Color surfaceColor)
		{
			TextBlock block = TextBlock.CreateLeftBlock();
			SPBaseBlast blast = Owner as SPBaseBlast;
			if (blast == null)
				return block;
			SPHoleVisibility vis = blast.HoleVisibilityMgr;
			Func<double, string> time = t => t >= MAX_FIRING_TIME ? UNASSIGNED_TIME : t.ToString("F0", CultureInfo.CurrentCulture);
			IEnumerable<InitiationPoint> points = Loading.InitPoints;

			if (vis.IsVisible(SPHoleVisibilityType.ExplosivesPerHole))
				block.Add(Num(Loading.ExplosiveWeight, "DECK_WEIGHT", UnitType.Mass), foreColor, backColor);
			if (vis.IsVisible(SPHoleVisibilityType.Sequence))
				block.Add(HoleFiringSequence > 0 ? HoleFiringSequence.ToString(CultureInfo.CurrentCulture) : UNASSIGNED_TIME, foreColor, backColor);
			if (vis.IsVisible(SPHoleVisibilityType.ExplosivesPerDeck))
				block.Add(Join(Loading.Decks.Where(d => !d.IsNonExplosive), d => Num(d.Weight, "DECK_WEIGHT", UnitType.Mass), TEXT_SEPARATOR2), foreColor, backColor);
			if (vis.IsVisible(SPHoleVisibilityType.ChargeSequence))
				block.Add(Join(Charges, c => c.Sequence < 0 ? UNASSIGNED_TIME : c.Sequence.ToString(CultureInfo.CurrentCulture), TEXT_SEPARATOR), foreColor, backColor);
			if (vis.IsVisible(SPHoleVisibilityType.InholeDelayNumbers))
				block.Add(Join(Charges, c => c.FiringPoint == null ? UNKNOWN_VALUE : c.DelayNum.ToString(CultureInfo.CurrentCulture), TEXT_SEPARATOR), foreColor, backColor);
			if (vis.IsVisible(SPHoleVisibilityType.SurfaceNominal))
				block.Add(time(NominalTime), surfaceColor, backColor);
			if (vis.IsVisible(SPHoleVisibilityType.ProgramTime))
				block.Add(Join(points.Where(p => p.IsEBS), p => p.ProgramTime == ISResource.EBS_UNDEF_TIME ? UNPROGRAMMED_DET : p.ProgramTime.ToString("F0", CultureInfo.CurrentCulture), TEXT_SEPARATOR), surfaceColor, backColor);
			if (vis.IsVisible(SPHoleVisibilityType.InholeNominal))
			{
				block.Add(Join(Charges, c => time(c.NominalTime), TEXT_SEPARATOR), inhole2Color, backColor);
				block.Add(Join(points, p => p.InholeDelay.ToString("F0", CultureInfo.CurrentCulture), TEXT_SEPARATOR), inholeColor, backColor);
			}
			bool wireless = vis.IsVisible(SPHoleVisibilityType.WirelessDetId) && (blast as SPBlast)?.SPDefaultValues?.IsWireless() == true;
			if (vis.IsVisible(SPHoleVisibilityType.IkonDetonatorIds) || wireless)
				block.Add(Join(points.Where(p => p.IsEBS), p => p.IkonID == ISResource.EBS_UNDEF_ID ? UNPROGRAMMED_DET : p.IkonID.ToString(CultureInfo.InvariantCulture), TEXT_SEPARATOR), foreColor, backColor);
			return block;
		}

		/// <summary>
		/// The exception view's label of the hole: its ID, then the value the exception mode judges
		/// it by (the lines the exception legend names for the mode).
		/// </summary>
		public TextBlock GetExceptionLegendText(Color foreColor, Color backColor, int mode, int submode)
		{
			TextBlock block = TextBlock.CreateTopBlock();
			block.Add(HoleID, foreColor, backColor);
			string value = ExceptionValueText((SPHoleException)mode, submode);
			if (value != null)
				block.Add(value, foreColor, backColor);
			return block;
		}

		/// <summary>The value shown under the hole ID for the exception mode; null for modes that show only the ID.</summary>
		private string ExceptionValueText(SPHoleException mode, int submode)
		{
			SPBlast blast = Owner as SPBlast;
			SPUserSettings settings = blast?.UserSettings;
			HoleDesignData typeData = blast?.SPDesignData?.HoleDefaults[HoleType];
			switch (mode)
			{
				case SPHoleException.TemperatureAll:
					return Temperature.HasValue ? Num(Temperature.Value, "TEMPERATURE", UnitType.Temperature) : UNKNOWN_VALUE;
				case SPHoleException.DrillingAccuracy:
					{
						if (blast == null || !blast.ExceptionDrillingAccuracyShowVariance)
							return null;
						double? length = GetDrillingAccuracyLength(submode);
						if (length == null)
							return UNKNOWN_VALUE;
						double reference = BlastContext.Context?.SPDesignData?.CalcTolerancesUsingAdjDesignLength == true && AdjustedDesignLength.HasValue ? AdjustedDesignLength.Value : DesignLength ?? Length;
						return Signed(length.Value - reference, "HOLE_LENGTH", UnitType.Depth);
					}
				case SPHoleException.WaterDepth:
					return AmtWater.HasValue ? Num(AmtWater.Value, "HOLE_LENGTH", UnitType.Depth) : UNKNOWN_VALUE;
				case SPHoleException.WaterRecharge:
					{
						// Rise of the water between the last two readings, per hour (per day when so set).
						List<ExceptionHistoryItem> water = HasHistory(SPHoleException.WaterDepth);
						if (water == null || water.Count < 2)
							return UNKNOWN_VALUE;
						ExceptionHistoryItem a = water[water.Count - 2], b = water[water.Count - 1];
						double hours = (b._Timestamp - a._Timestamp).TotalHours;
						if (hours <= 0)
							return UNKNOWN_VALUE;
						double per = settings != null && settings.ExceptionRechargeInDays ? hours / 24.0 : hours;
						return Signed((b._Value - a._Value) / per, "WATER_RECHARGE", UnitType.Depth);
					}
				case SPHoleException.PowderFactor:
				case SPHoleException.EnergyFactor:
					{
						bool pf = mode == SPHoleException.PowderFactor;
						int m = settings == null ? 0 : pf ? settings.ExceptionPowderFactorMode : settings.ExceptionEnergyFactorMode;
						string key = pf ? "POWDER_FACTOR" : "ENERGY_FACTOR";
						UnitType unit = pf ? UnitType.PowderFactor : UnitType.EnergyFactor;
						string design = Num(pf ? DesignPowderFactor() : DesignEnergyFactor(), key, unit);
						string actual = Num(pf ? ActualPowderFactor() : ActualEnergyFactor(), key, unit);
						return m == 0 ? design : m == 1 ? actual : design + TEXT_SEPARATOR2 + actual;
					}
				case SPHoleException.StemmingAccuracy:
					{
						double? actual = ActualLoading.GetActualHorizon(1);
						if (actual == null || FinalLoading.NumDecks < 2)
							return UNKNOWN_VALUE;
						return Signed(actual.Value - FinalLoading.Decks[1].DeckStart, "DECK_LENGTH", UnitType.Depth);
					}
				case SPHoleException.CollarProximity:
					{
						double d;
						if (blast?.ProximityCalc != null && blast.ProximityCalc.NearestDistances.TryGetValue(this, out d))
							return Num(d, "HOLE_MEASURE", UnitType.Distance);
						return UNKNOWN_VALUE;
					}
				case SPHoleException.DrillingBearing:
					return Num(Bearing, "BEARING", UnitType.Bearing);
				case SPHoleException.DrillingDiameter:
					return Num(Diameter, "DIAMETER", UnitType.DIA);
				case SPHoleException.DrillingDrillToMethod:
					if (blast != null && _HoleException > 0 && _HoleException <= blast.Exception_DrillTo_Names.Count)
						return blast.Exception_DrillTo_Names[_HoleException - 1].ShortName;
					return UNKNOWN_VALUE;
				case SPHoleException.DrillingVarianceXY:
				case SPHoleException.DrillingVarianceZ:
					{
						bool collar = settings == null || settings.ExceptionDrillingVarianceCollar || (mode == SPHoleException.DrillingVarianceXY && settings.ExceptionDrillingVarianceUseTolerances);
						T3DVector design = collar ? DesignCoords : _DesignToe;
						T3DVector drilled = collar ? DrilledCoords : DrilledToe;
						if (design == null || drilled == null)
							return UNKNOWN_VALUE;
						if (mode == SPHoleException.DrillingVarianceZ)
							return Signed(drilled.Z - design.Z, "HOLE_MEASURE", UnitType.Distance);
						return Num(T3DVector.Distance2D(design, drilled), "HOLE_MEASURE", UnitType.Distance);
					}
				case SPHoleException.MwdValue:
					{
						// The first trace of the log, at the depth where the hole passes the chosen elevation.
						HoleLogData trace = _GammaLog?.LogData.FirstOrDefault(t => t.Data.Count > 0);
						if (trace == null || blast == null)
							return UNKNOWN_VALUE;
						double depth = (Coords.Z - blast.ExceptionMwdElevation) / Math.Max(0.05, Math.Cos(Angle));
						HoleLogDataItem item = trace.Data.OrderBy(x => Math.Abs(x.Depth - depth)).First();
						return item.Value.ToString("F1", CultureInfo.CurrentCulture);
					}
				case SPHoleException.LoadingAccuracy:
					{
						if (blast == null)
							return null;
						HoleLoading cmp = settings.ExceptionHorizonIsDesign ? GetDesignStateLoading(DesignStateType.Clear) : (GetUpdatedLoading() ?? FinalLoading);
						double? diff = null;
						if (submode == 0)
						{
							if (ActualLoading.NumDecks > 1 && cmp.NumDecks > 1)
								diff = ActualLoading.Decks[0].DeckEnd - cmp.Decks[0].DeckEnd;
						}
						else
						{
							int i = blast.ExceptionLoadingDeckIndex;
							if (i >= 0 && i < ActualLoading.NumDecks && i < cmp.NumDecks)
								diff = ActualLoading.Decks[ActualLoading.NumDecks - i - 1].DeckStart - cmp.Decks[cmp.NumDecks - i - 1].DeckStart;
						}
						string text = diff == null ? UNKNOWN_VALUE : Signed(Math.Round(diff.Value, 3), "DECK_LENGTH", UnitType.Depth);
						if (settings.ExceptionLoadingShowHorzTols && typeData != null)
							text += string.Format(" (+{0}{1}-{2})", Tol(typeData.OverstemmedTolerance, UnitType.Depth), TEXT_SEPARATOR2, Tol(typeData.UnderstemmedTolerance, UnitType.Depth));
						return text;
					}
				case SPHoleException.LoadingAccuracyMass:
					{
						if (blast == null)
							return null;
						HoleLoading cmp = settings.ExceptionLoadingIsDesign ? GetDesignStateLoading(DesignStateType.Clear) : Loading;
						ChargeInfo[] design = cmp.GetCharges(Intercepts), actual = ActualLoading.GetCharges(Intercepts);
						bool percent = submode == 1 || submode == 3;
						double? d = null, a = null;
						if (submode == 0 || submode == 1)
						{
							d = design.Sum(x => x.ExplWeight);
							a = actual.Sum(x => x.ExplWeight);
						}
						else
						{
							int i = blast.ExceptionLoadingDeckIndex;
							if (i >= 0 && i < design.Length && i < actual.Length)
							{
								d = design[design.Length - i - 1].ExplWeight;
								a = actual[actual.Length - i - 1].ExplWeight;
							}
						}
						string text;
						if (d == null)
							text = UNKNOWN_VALUE;
						else if (percent)
							text = d.Value > 0 ? (a.Value - d.Value >= 0 ? "+" : "") + ((a.Value - d.Value) / d.Value * 100).ToString("F0", CultureInfo.CurrentCulture) + "%" : UNKNOWN_VALUE;
						else
							text = Signed(a.Value - d.Value, "DECK_WEIGHT", UnitType.Mass);
						if (settings.ExceptionLoadingShowTols)
						{
							double? limit = settings.ExceptionLoadingUserTolerances ? (percent ? settings.ExceptionLoadingTolerancePc : settings.ExceptionLoadingToleranceKg)
								: (percent ? typeData?.UnderweightPCTolerance : typeData?.UnderweightKgTolerance);
							text += " (±" + (limit == null ? UNKNOWN_VALUE : percent ? (limit.Value * 100).ToString("F0", CultureInfo.CurrentCulture) + "%" : Num(limit.Value, "DECK_WEIGHT", UnitType.Mass)) + ")";
						}
						return text;
					}
				default:
					return null;
			}
		}

		private static string Tol(double? value, UnitType unit)
		{
			return value.HasValue ? Num(value.Value, "DECK_LENGTH", unit) : UNKNOWN_VALUE;
		}

		#endregion

		#region Exception data

		/// <summary>The length the drilling accuracy check compares with the design: 0 drilled, 1 first dipped, else (last) dipped.</summary>
		private double? GetDrillingAccuracyLength(int submode)
		{
			switch (submode)
			{
				case 0:
					return DrilledLength;
				case 1:
					return FirstLength;
				default:
					return MeasuredLength;
			}
		}

		/// <summary>
		/// The recorded values of the exception mode over time, from the hole's snapshots where the
		/// value changed: temperature, water in the hole, or the drilled (compare index 0 and 3) or
		/// dipped hole length. Null for modes that keep no history.
		/// </summary>
		public List<ExceptionHistoryItem> HasHistory(SPHoleException mode)
		{
			Func<HoleParamsSnapshot, double?> value;
			HoleParamChangeMask mask;
			switch (mode)
			{
				case SPHoleException.TemperatureAll:
					value = s => s.Temperature;
					mask = HoleParamChangeMask.Temperature;
					break;
				case SPHoleException.WaterDepth:
					value = s => s.AmtWater;
					mask = HoleParamChangeMask.Amount;
					break;
				case SPHoleException.DrillingHoleDepth:
					int index = (Owner as SPBlast)?.UserSettings.ExceptionDrillDepthCompareIndex ?? 0;
					bool drilled = index == 0 || index == 3;
					value = s => drilled ? s.DrilledLength : s.MeasuredLength;
					mask = drilled ? HoleParamChangeMask.DrillLength : HoleParamChangeMask.DippedLength;
					break;
				default:
					return null;
			}
			return _Tracking.Snapshots
				.Where(s => s.ChangeMask.HasFlag(mask) && value(s).HasValue)
				.Select(s => new ExceptionHistoryItem { _Timestamp = s.Timestamp, _Value = value(s).Value })
				.ToList();
		}

		#endregion

		#region Encoder paths

		/// <summary>
		/// True when an encoder path (of the encoder given, or any with -1) on the horizon and
		/// charge starts at this hole: the hole links on to a next hole but no hole links to it.
		/// </summary>
		public bool IsEncodingPathStart(int encoder, int horizon, int charge, out int pathEncoder)
		{
			foreach (SPEncoderLink link in _NextEncoderLinks)
			{
				if ((encoder != -1 && link.Encoder != encoder) || link.Horizon != horizon || link.ChargeNum != charge)
					continue;
				if (_PrevEncoderLinks.Any(p => p.Encoder == link.Encoder && p.Horizon == horizon && p.ChargeNum == charge))
					continue;
				pathEncoder = link.Encoder;
				return true;
			}
			pathEncoder = -1;
			return false;
		}

		#endregion

		#region Intercepts

		/// <summary>True when some stratum intercept lies within the hole's range and they do not decrease with depth.</summary>
		public bool HasValidIntercepts()
		{
			double last = MIN_INTERCEPT;
			bool any = false;
			for (int i = 0; i < CDDefinitions.MAX_INTERCEPTS && i < _Intercepts.Length; i++)
			{
				double v = _Intercepts[i];
				if (v <= MIN_INTERCEPT || v >= MAX_INTERCEPT)
					continue;
				if (v < last - 0.001)
					return false;
				last = v;
				any = true;
			}
			return any;
		}

		/// <summary>
		/// Marks the intercepts of the strata before strata (0 based) as met at the collar, so the
		/// hole starts in that stratum; the later ones come from the strata surfaces (or stay as
		/// entered).
		/// </summary>
		public void SetTopIntercept(int strata)
		{
			strata = Math.Max(0, Math.Min(strata, CDDefinitions.MAX_INTERCEPTS));
			Owner?.UndoManager.MarkForEditUndo(this);
			_IgnoreInterceptsAbove = strata;
			for (int i = 0; i < CDDefinitions.MAX_INTERCEPTS; i++)
			{
				if (i < strata)
				{
					_Intercepts[i] = 0.0;
					_ActualIntercepts[i] = true;
				}
				else if (_ActualIntercepts[i] && _Intercepts[i] == 0.0)
					_ActualIntercepts[i] = false;   // met at the collar by an earlier top intercept
			}
			_UseManualIntercepts = _ActualIntercepts.Any(x => x);
			CalcIntercepts();
			AfterInterceptChange();
		}

		/// <summary>
		/// Puts the whole hole in the horizon (1 based): the intercepts above it are met at the
		/// collar and the ones below are never met. Horizon 0 (all horizons) drops the set horizon
		/// and takes the intercepts from the strata surfaces again.
		/// </summary>
		public void SetHorizon(int horizon)
		{
			horizon = Math.Max(0, Math.Min(horizon, CDDefinitions.MAX_INTERCEPTS));
			Owner?.UndoManager.MarkForEditUndo(this);
			if (horizon == 0)
			{
				_UseManualIntercepts = false;
				for (int i = 0; i < _ActualIntercepts.Length; i++)
					_ActualIntercepts[i] = false;
				ClearIntercepts(false);
				CalcIntercepts();
			}
			else
			{
				for (int i = 0; i < CDDefinitions.MAX_INTERCEPTS; i++)
				{
					_Intercepts[i] = i < horizon ? 0.0 : MAX_INTERCEPT;
					_ActualIntercepts[i] = true;
				}
				_UseManualIntercepts = true;
			}
			AfterInterceptChange();
		}

		private void AfterInterceptChange()
		{
			CalcInholeTiming();
			HoleDataUpdated();
			if (Owner != null)
			{
				Owner.Invalidate(SPInvalidationSet.INVLD_TIMING);
				Owner.IsDirty = true;
			}
		}

		#endregion

		#region Profiles, burdens and spacings

		/// <summary>Drops the face profiles (they depend on the slice direction and position) and the averages taken from them.</summary>
		public void DeleteProfiles()
		{
			_BaseProfile = null;
			_DevProfile = null;
			_ProfileIsCalced = false;
			_AverageData = null;
		}

		/// <summary>
		/// This hole first, then the other holes of the blast by plan distance from the collar: the
		/// nearest MIN_NEIGHBOURS and any others within three design burdens or spacings.
		/// </summary>
		public List<SPHole> GetNearestHoleList()
		{
			var list = new List<SPHole> { this };
			SPBlast blast = Owner as SPBlast;
			if (blast == null)
				return list;
			GetDesignBurdenAndSpacing(out double burden, out double spacing);
			double range = 3.0 * Math.Max(1.0, Math.Max(burden, spacing));
			var others = blast.GetHoleList().Where(h => h != this)
				.Select(h => new { Hole = h, Dist = T3DVector.Distance2D(Coords, h.Coords) })
				.OrderBy(x => x.Dist).ToList();
			list.AddRange(others.Where((x, i) => i < MIN_NEIGHBOURS || x.Dist <= range).Select(x => x.Hole));
			return list;
		}

		/// <summary>
		/// Averages the front and back burdens down the hole to grade (every StepDownHole) from the
		/// markout among the nearest holes, along the working track (useDevData) or the design
		/// track, and keeps the smallest burden and spacings with their depths. A hole with a face
		/// profile (front row) takes its front burdens from the profile.
		/// </summary>
		public void CalculateAverageHoleData(bool useDevData)
		{
			var data = new SPHoleAverageData();
			double step = (Owner as SPBlast)?.UserSettings.StepDownHole ?? SPProfile.PROFILE_STEP;
			if (step <= 0)
				step = SPProfile.PROFILE_STEP;
			double bottom = Math.Max(0, (useDevData ? Length : GetHoleDepth(true)) - SubDrill);
			List<SPHole> holes = GetNearestHoleList();
			double sumF = 0, sumB = 0;
			int nF = 0, nB = 0;
			double minF = double.MaxValue, minL = double.MaxValue, minR = double.MaxValue;
			for (double depth = 0; depth <= bottom + 1e-6 && holes.Count > 3; depth += step)
			{
				CalculateMarkout(new SPBHoleDelaunay(holes, depth, null, !useDevData), SliceDir, out SPMarkoutRecord rec);
				if (rec.FBurden > -1)
				{
					sumF += rec.FBurden;
					nF++;
					if (rec.FBurden < minF)
					{
						minF = rec.FBurden;
						data.MinBurdenDepth = depth;
					}
				}
				if (rec.BBurden > -1)
				{
					sumB += rec.BBurden;
					nB++;
				}
				if (rec.LSpace > -1 && rec.LSpace < minL)
				{
					minL = rec.LSpace;
					data.MinLeftSpacingDepth = depth;
				}
				if (rec.RSpace > -1 && rec.RSpace < minR)
				{
					minR = rec.RSpace;
					data.MinRightSpacingDepth = depth;
				}
			}
			data.FrontBurden = nF > 0 ? sumF / nF : 0;
			data.BackBurden = nB > 0 ? sumB / nB : 0;
			data.MinBurden = nF > 0 ? minF : 0;
			data.MinLeftSpacing = minL < double.MaxValue ? minL : 0;
			data.MinRightSpacing = minR < double.MaxValue ? minR : 0;
			data.FrontRow = nF == 0 || IsFrontRow();

			SPProfile profile = useDevData && _DevProfile != null ? _DevProfile : _BaseProfile;
			if (profile != null && profile.EditVertBurdenStat.AvgBurden > 0)
			{
				BurdenValRec stat = profile.EditVertBurdenStat;
				data.FrontBurden = stat.AvgBurden;
				data.MinBurden = stat.MinPBurden;
				data.MinBurdenDepth = stat.MinPBDepth;
			}
			_AverageData = data;
		}

		/// <summary>
		/// Moves the hole forward (in its slice direction) by distance in plan. Draped on the bench
		/// when there is one, the design length is reworked so the hole still reaches its grade
		/// (the design grade, else benchHeight below the old collar).
		/// </summary>
		private void MultiChange(double distance, double benchHeight)
		{
			if (Math.Abs(distance) < 1e-6)
				return;
			Owner?.UndoManager.MarkForEditUndo(this);
			double gradeRL = DesignGradeRL ?? (Coords.Z - benchHeight);
			Move(new T3DVector(Math.Sin(SliceDir) * distance, Math.Cos(SliceDir) * distance, 0), -1);
			ISurfaceMgr surfaces = BlastContext.Context?.SurfaceMgr;
			if (_DesignCoords != null && surfaces != null && surfaces.BenchSurfaceAvailable)
			{
				T3DVector collar = new T3DVector(_DesignCoords);
				if (surfaces.DrapePointOnBench(collar) && Math.Abs(collar.Z - _DesignCoords.Z) > 0.001)
				{
					_DesignCoords.AssignData(collar);
					double cos = Math.Max(0.05, Math.Cos(DesignAngle ?? Angle));
					DesignLength = Math.Max(0, (collar.Z - gradeRL) / cos + SubDrill);
				}
			}
			_NotionalCoords.AssignData(Coords);
			UpdateBestAvailableData(true, false);
			Owner?.Invalidate(SPInvalidationSet.INVLD_MARKOUT);
			Owner?.Invalidate(SPInvalidationSet.INVLD_VOLUME_CALC);
		}

		/// <summary>The markout at the collar: from the blast's markout calculation when it holds the hole, else worked out among the nearest holes.</summary>
		private SPMarkoutRecord CollarMarkout()
		{
			SPMarkoutRecord rec;
			Dictionary<SPHole, SPMarkoutRecord> markout = (Owner as SPBlast)?.MarkoutDelaunayCalc?.Markout;
			if (markout != null && markout.TryGetValue(this, out rec))
				return rec;
			CalculateMarkout(new SPBHoleDelaunay(GetNearestHoleList(), 0, null, false), SliceDir, out rec);
			return rec;
		}

		private bool UseDesignBurdenSpacing => (Owner as SPBlast)?.UserSettings.UseDesignBurdenSpacing ?? false;

		/// <summary>Front burden at the collar; the design burden when the blast uses design values or no hole is in front.</summary>
		private double GetBurden()
		{
			GetDesignBurdenAndSpacing(out double burden, out _);
			burden = Math.Max(0, burden);
			if (UseDesignBurdenSpacing)
				return burden;
			SPMarkoutRecord rec = CollarMarkout();
			return rec.FBurden > -1 ? rec.FBurden : burden;
		}

		/// <summary>Spacing at the collar: the mean of the left and right spacings, a missing side taking the design spacing.</summary>
		private double GetSpacing()
		{
			GetDesignBurdenAndSpacing(out _, out double spacing);
			spacing = Math.Max(0, spacing);
			if (UseDesignBurdenSpacing)
				return spacing;
			SPMarkoutRecord rec = CollarMarkout();
			if (rec.LSpace > -1 && rec.RSpace > -1)
				return (rec.LSpace + rec.RSpace) / 2.0;
			if (rec.LSpace > -1)
				return (rec.LSpace + spacing) / 2.0;
			if (rec.RSpace > -1)
				return (rec.RSpace + spacing) / 2.0;
			return spacing;
		}

		private double GetHoleArea()
		{
			return GetBurden() * GetSpacing();
		}

		#endregion

		#region Averages along the surveyed track

		/// <summary>The track of the hole: the collar then the surveyed points (just collar and toe without a survey).</summary>
		private List<T3DVector> TrackPoints()
		{
			var pts = new List<T3DVector> { Coords };
			if (HasBoretrakData() && _Boretrack.TrakPolyline.Count > 0)
				pts.AddRange(_Boretrack.TrakPolyline);
			else
				pts.Add(ToePt);
			return pts;
		}

		/// <summary>Length of the hole along its surveyed track (the working length without a survey).</summary>
		private double GetAverageDepth()
		{
			return HasBoretrakData() && _Boretrack.TrakPolyline.Count > 0 ? EVGeometricAlgor.Get3DLength(TrackPoints()) : Length;
		}

		/// <summary>Angle from vertical of the surveyed track, its segments weighted by length (the working angle without a survey).</summary>
		private double GetAverageAngle()
		{
			List<T3DVector> pts = TrackPoints();
			double sum = 0, total = 0;
			for (int i = 1; i < pts.Count; i++)
			{
				double len = T3DVector.Distance3D(pts[i - 1], pts[i]);
				if (len < 1e-6)
					continue;
				sum += Math.Acos(Math.Max(-1, Math.Min(1, (pts[i - 1].Z - pts[i].Z) / len))) * len;
				total += len;
			}
			return total > 0 ? sum / total : Angle;
		}

		/// <summary>Bearing of the surveyed track's overall plan direction (the working bearing when it is vertical or not surveyed).</summary>
		private double GetAverageBearing()
		{
			List<T3DVector> pts = TrackPoints();
			double dx = 0, dy = 0;
			for (int i = 1; i < pts.Count; i++)
			{
				dx += pts[i].X - pts[i - 1].X;
				dy += pts[i].Y - pts[i - 1].Y;
			}
			if (Math.Sqrt(dx * dx + dy * dy) < 1e-6)
				return Bearing;
			return EVVectorLib.LimitAngleRange2PI(Math.Atan2(dx, dy));
		}

		#endregion

		#region Copy and serialisation

		private static HoleLoadingTracking CopyTracking(HoleLoadingTracking src)
		{
			var res = new HoleLoadingTracking();
			foreach (HoleParamsSnapshot s in src.Snapshots)
			{
				var c = (HoleParamsSnapshot)s.Clone();
				c.Loading = (HoleLoading)s.Loading.Clone();
				res.Snapshots.Add(c);
			}
			return res;
		}

		private SPProfile OwnCopy(SPProfile profile)
		{
			if (profile == null)
				return null;
			var p = (SPProfile)profile.Clone();
			p.SetOwner(this, true);
			return p;
		}

		/// <summary>Copies the hole's own data too: intercepts, survey, profiles, logs, history and measurements (group and encoder links stay with their entities).</summary>
		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPHole src = anObj as SPHole;
			if (src == null || ReferenceEquals(src, this))
				return;
			_CosmosGuid = src._CosmosGuid;
			_DipOrder = src._DipOrder;
			_LoadingOrder = src._LoadingOrder;
			_PositionOptimized = src._PositionOptimized;
			_UseManualIntercepts = src._UseManualIntercepts;
			Array.Copy(src._Intercepts, _Intercepts, Math.Min(src._Intercepts.Length, _Intercepts.Length));
			Array.Copy(src._ActualIntercepts, _ActualIntercepts, Math.Min(src._ActualIntercepts.Length, _ActualIntercepts.Length));
			Array.Copy(src._CosmosIntercepts, _CosmosIntercepts, Math.Min(src._CosmosIntercepts.Length, _CosmosIntercepts.Length));
			_IgnoreInterceptsAbove = src._IgnoreInterceptsAbove;
			_NotionalCoords.AssignData(src._NotionalCoords);
			_MarkoutDelIndex = src._MarkoutDelIndex;
			Array.Copy(src._Flags, _Flags, Math.Min(src._Flags.Length, _Flags.Length));
			_Boretrack = (SPBoreTrack)src._Boretrack?.Clone();
			_BaseProfile = OwnCopy(src._BaseProfile);
			_DevProfile = OwnCopy(src._DevProfile);
			_GammaLog = (SPGammaLog)src._GammaLog?.Clone();
			_Tracking = CopyTracking(src._Tracking);
			_CosmosMeasurements = (SPCosmosMeasurements)src._CosmosMeasurements?.Clone() ?? new SPCosmosMeasurements();
			_AverageData = null;
			CalcInholeTiming();
		}

		private static void ReadInto<T>(XmlExtendedReader rdr, string name, T[] target)
		{
			T[] values = null;
			rdr.ReadArray(name, ref values);
			if (values != null)
				Array.Copy(values, target, Math.Min(values.Length, target.Length));
		}

		public override void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml(reader);
			Guid g = rdr.ReadGuid("CosmosGuid");
			_CosmosGuid = g == Guid.Empty ? (Guid?)null : g;
			_DipOrder = rdr.ReadInt("DipOrder");
			_LoadingOrder = rdr.ReadInt("LoadingOrder");
			_PositionOptimized = rdr.ReadBool("PositionOptimized");
			_UseManualIntercepts = rdr.ReadBool("UseManualIntercepts");
			ReadInto(rdr, "Intercepts", _Intercepts);
			ReadInto(rdr, "ActualIntercepts", _ActualIntercepts);
			ReadInto(rdr, "CosmosIntercepts", _CosmosIntercepts);
			_IgnoreInterceptsAbove = rdr.ReadInt("IgnoreInterceptsAbove");
			T3DVector notional = rdr.ReadObjectValue("NotionalCoords") as T3DVector;
			_NotionalCoords.AssignData(notional ?? Coords);
			_MarkoutDelIndex = rdr.ReadInt("MarkoutDelIndex", -1);
			ReadInto(rdr, "Flags", _Flags);
			_Boretrack = rdr.ReadObjectValue("Boretrack") as SPBoreTrack;
			_BaseProfile = rdr.ReadObjectValue("BaseProfile") as SPProfile;
			_BaseProfile?.SetOwner(this, true);
			_DevProfile = rdr.ReadObjectValue("DevProfile") as SPProfile;
			_DevProfile?.SetOwner(this, true);
			_GammaLog = rdr.ReadObjectValue("GammaLog") as SPGammaLog;
			_Tracking = rdr.ReadObjectValue("Tracking") as HoleLoadingTracking ?? new HoleLoadingTracking();
			_CosmosMeasurements = rdr.ReadObjectValue("CosmosMeasurements") as SPCosmosMeasurements ?? new SPCosmosMeasurements();
			// The charges' horizons come from the intercepts, read only now.
			CalcInholeTiming();
		}

		public override void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml(writer);
			wrt.WriteValue("CosmosGuid", _CosmosGuid ?? Guid.Empty);
			wrt.WriteValue("DipOrder", _DipOrder);
			wrt.WriteValue("LoadingOrder", _LoadingOrder);
			wrt.WriteValue("PositionOptimized", _PositionOptimized);
			wrt.WriteValue("UseManualIntercepts", _UseManualIntercepts);
			wrt.WriteArray("Intercepts", _Intercepts);
			wrt.WriteArray("ActualIntercepts", _ActualIntercepts);
			wrt.WriteArray("CosmosIntercepts", _CosmosIntercepts);
			wrt.WriteValue("IgnoreInterceptsAbove", _IgnoreInterceptsAbove);
			wrt.WriteValue("NotionalCoords", _NotionalCoords);
			wrt.WriteValue("MarkoutDelIndex", _MarkoutDelIndex);
			wrt.WriteArray("Flags", _Flags);
			wrt.WriteValue("Boretrack", _Boretrack);
			wrt.WriteValue("BaseProfile", _BaseProfile);
			wrt.WriteValue("DevProfile", _DevProfile);
			wrt.WriteValue("GammaLog", _GammaLog);
			wrt.WriteValue("Tracking", _Tracking);
			wrt.WriteValue("CosmosMeasurements", _CosmosMeasurements);
		}

		#endregion
	}
}

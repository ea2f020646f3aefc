/*
 * Works out a per-hole exception code for the exception view and a trend direction for temperature
 * history. SetHoleException is called with an exception kind and a submode, and stores a small
 * integer in _HoleException. To get it, the code compares the hole's design, updated, final and
 * actual loading, its lengths, coordinates and hole states against tolerances from the owning
 * SPBlast's user settings or hole-type defaults. Every call starts from 0, so a case that returns
 * early, or finds no usable data, leaves 0. ExceptionTrend reads only the stored history and does
 * not use _HoleException.
 */
using Adapa.Utils.IO;
using Newtonsoft.Json;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.EVLibrary.Classes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galmevo.SPCommon
{
    public partial class SPHole : BaseHole, ILoadingRulesHoleData, IInitiationRulesHoleData, IBlastHoleData, IHoleLoading, IHoleSnapshotData, IHoleParameters, IVoronoiHole
    {
        /// <summary>
        /// Sets _HoleException for one exception kind, given as an SPHoleException value cast from
        /// exceptionType. Submode selects a variant only for drilling accuracy, loading accuracy
        /// and loading mass; the other cases ignore it. Owner is cast to SPBlast throughout, so it
        /// must be an SPBlast when a case reads settings or design data.
        /// </summary>
        public override void SetHoleException(int exceptionType, int submode)
        {
            // Clearing the value first means a case that breaks early, or matches no branch,
            // reports 0 and not the previous hole's code.
            _HoleException = 0;
            // Only the stemming accuracy case reads this final loading.
            HoleLoading holeLoading = FinalLoading;
            switch ((SPHoleException)exceptionType)
            {
                // Sorts the dipped temperature into bands by the warm, hot and extreme thresholds,
                // tested in that order. With thresholds of 30, 50 and 80, a reading of 60 gives 3
                // and a reading of 85 gives 4. A hole with no temperature gives 0.
                case SPHoleException.TemperatureAll:
                    if (Temperature == null)
                        _HoleException = 0;
                    else if (Temperature.Value < (Owner as SPBlast).UserSettings.DipTemperatureWarm)
                        _HoleException = 1;
                    else if (Temperature.Value < (Owner as SPBlast).UserSettings.DipTemperatureHot)
                        _HoleException = 2;
                    else if (Temperature.Value < (Owner as SPBlast).UserSettings.DipTemperatureExtreme)
                        _HoleException = 3;
                    else
                        _HoleException = 4;
                    break;
                // Checks the measured length against a band around the design length. Overdrill
                // and underdrill tolerances are used when ExceptionDrillingAccuracyType is 0;
                // backfill and redrill tolerances are used otherwise.
                case SPHoleException.DrillingAccuracy:
                    SPUserSettings userSettings = (Owner as SPBlast).UserSettings;
                    HoleDesignData holeType = (Owner as SPBlast).SPDesignData.HoleDefaults.HoleTypes[HoleType];
                    int mask = userSettings.ExceptionDrillingAccuracyShow;
                    // A mask of 0 is replaced by 7 before the mode bits below are tested.
                    if (mask == 0)
                        mask = 7;

                    double? length = GetDrillingAccuracyLength(submode);
                    // The reference length is the adjusted design length when the design data asks
                    // for it and the hole has one. Otherwise it is DesignLength, or Length when
                    // DesignLength is null.
                    double x = BlastContext.Context.SPDesignData.CalcTolerancesUsingAdjDesignLength && AdjustedDesignLength.HasValue ? AdjustedDesignLength.Value : DesignLength ?? Length;

                    if (length != null)
                    {
                        double? bias = userSettings.ExceptionDrillingAccuracyType == 0 ? holeType.OverdrillTolerance : holeType.BackfillTolerance;
                        // Long holes give 3. With a reference of 10 and a bias of 0.5, a length of
                        // 10.7 gives a diff of 0.2, so the code is 3.
                        if ((mask & (byte)DrillingAccuracyModes.CloseAfter) == (byte)DrillingAccuracyModes.CloseAfter && bias != null)
                        {
                            double diff = length.Value - (x + bias.Value);
                            if (diff > 0)
                                _HoleException = 3;
                        }

                        double? tol = userSettings.ExceptionDrillingAccuracyType == 0 ? holeType.UnderdrillTolerance : holeType.RedrillTolerance;
                        // Short holes give 2. With a reference of 10 and a tolerance of 0.3, a
                        // length of 9.6 gives 9.6 - 9.7 = -0.1, so the code is 2.
                        if ((mask & (byte)DrillingAccuracyModes.CloseBefore) == (byte)DrillingAccuracyModes.CloseBefore && tol != null)
                        {
                            double diff = length.Value - (x - tol.Value);
                            if (diff < 0)
                                _HoleException = 2;
                        }

                        // Inside the band, both ends inclusive, the code is 1 and the break leaves
                        // the switch. For 10 ± 0.5/0.3, a length of 10.2 gives 1. This test needs
                        // both tolerances, so when either is null an in-band hole stays at 0.
                        if ((mask & (byte)DrillingAccuracyModes.Spot) == (byte)DrillingAccuracyModes.Spot && bias != null && tol != null)
                        {
                            double diffBias = length.Value - (x + bias.Value);
                            double diffTol = length.Value - (x - tol.Value);
                            if (diffBias <= 0 && diffTol >= 0)
                            {
                                _HoleException = 1;
                                break;
                            }
                        }
                    }
                    else
                        _HoleException = 4;
                    break;
                case SPHoleException.LoadingAccuracy:
                    {
                        _HoleException = 0;
                        SPBlast blast = Owner as SPBlast;
                        // The reference loading is the clear-state design loading when the setting
                        // asks for design. Otherwise it is the updated loading, or FinalLoading
                        // when that is null.
                        HoleLoading updatedLoading = blast.UserSettings.ExceptionHorizonIsDesign ? GetDesignStateLoading(DesignStateType.Clear) : (GetUpdatedLoading() ?? FinalLoading);
                        double? overTolerance = blast.SPDesignData.HoleDefaults[HoleType].UnderstemmedTolerance;
                        double? underTolerance = blast.SPDesignData.HoleDefaults[HoleType].OverstemmedTolerance;

                        // Submode 0 compares where the first deck ends. It requires more than one
                        // deck in both loadings and an entered actual depth on the second deck, so
                        // the boundary was measured. Otherwise the code stays 0.
                        if (submode == 0)
                        {
                            if (ActualLoading.NumDecks > 1 && updatedLoading.NumDecks > 1 && ActualLoading.Decks[1].ActualsEnteredForProperties.HasFlag(DeckProperties.Depth))
                            {
                                // Rounding to three decimals stops floating-point noise from
                                // crossing a tolerance. A positive diff means the actual deck ends
                                // deeper than the reference.
                                double diff = Math.Round(ActualLoading.Decks[0].DeckEnd - updatedLoading.Decks[0].DeckEnd, 3);
                                // A positive diff above underTolerance gives 1, and a negative
                                // diff below -overTolerance gives 2. With underTolerance 0.1, an
                                // actual end of 3.2 against 3.0 gives 1. A null tolerance disables
                                // its side.
                                if (((diff > underTolerance) && (underTolerance != null)) ||
                                    ((diff < -overTolerance) && (overTolerance != null)))
                                {
                                    if (diff > 0)
                                        _HoleException = 1;
                                    else
                                        _HoleException = 2;
                                }
                                else
                                    _HoleException = (int)LoadingModes.InTolerance;
                            }
                        }
                        else
                        {
                            // The deck index is counted from the bottom of the hole. An index of 0
                            // picks the last deck, and with four decks an index of 1 picks deck 2.
                            // The index must exist in both loadings, and the chosen actual deck
                            // must have an entered depth.
                            int holeException = (Galmevo.CommonDesign.BlastContext.Context as SPBlast).ExceptionLoadingDeckIndex;
                            if ((holeException >= 0) &&
                                (holeException <= (ActualLoading.NumDecks - 1)) &&
                                (holeException <= (updatedLoading.NumDecks - 1)) &&
                                ActualLoading.Decks[ActualLoading.NumDecks - holeException - 1].ActualsEnteredForProperties.HasFlag(DeckProperties.Depth))
                            {
                                // This compares the start of the chosen deck, not its end as
                                // submode 0 does, and uses the same rounding and tolerance rules.
                                double diff = Math.Round(ActualLoading.Decks[ActualLoading.NumDecks - holeException - 1].DeckStart - updatedLoading.Decks[updatedLoading.NumDecks - holeException - 1].DeckStart, 3);
                                if (((diff > underTolerance) && (underTolerance != null)) ||
                                    ((diff < -overTolerance) && (overTolerance != null)))
                                {
                                    if (diff > 0)
                                        _HoleException = 1;
                                    else
                                        _HoleException = 2;
                                }
                                else
                                    _HoleException = (int)LoadingModes.InTolerance;
                            }
                        }
                        break;
                    }
                // Compares explosive mass. Submodes 0 and 1 use the whole hole, and submodes 2 and
                // 3 use one charge. Submodes 1 and 3 treat the limits as fractions of the design
                // weight, while 0 and 2 treat them as absolute weight differences.
                case SPHoleException.LoadingAccuracyMass:
                    {
                        _HoleException = 0;
                        SPBlast blast = Owner as SPBlast;
                        // The reference loading is the clear-state design loading when the setting
                        // asks for design, else Loading. Both charge sets are built against the
                        // same intercepts, so their charges line up by position.
                        HoleLoading updatedLoading = blast.UserSettings.ExceptionLoadingIsDesign ? GetDesignStateLoading(DesignStateType.Clear) : Loading;
                        ChargeInfo[] designChargeSet = updatedLoading.GetCharges(Intercepts);
                        ChargeInfo[] actualChargeSet = ActualLoading.GetCharges(Intercepts);
                        bool charge = (submode == 1) || (submode == 3);
                        // Limits come from the user settings when user tolerances are enabled,
                        // otherwise from the hole-type defaults. The charge flag picks between the
                        // percentage and kilogram sources.
                        double? pcLimit = blast.UserSettings.ExceptionLoadingUserTolerances ? (charge ? blast.UserSettings.ExceptionLoadingTolerancePc : blast.UserSettings.ExceptionLoadingToleranceKg) : (charge ? blast.SPDesignData.HoleDefaults[HoleType].UnderweightPCTolerance : blast.SPDesignData.HoleDefaults[HoleType].UnderweightKgTolerance);
                        double? kgLimit = blast.UserSettings.ExceptionLoadingUserTolerances ? (charge ? blast.UserSettings.ExceptionLoadingTolerancePc : blast.UserSettings.ExceptionLoadingToleranceKg) : (charge ? blast.SPDesignData.HoleDefaults[HoleType].UnderweightPCTolerance : blast.SPDesignData.HoleDefaults[HoleType].UnderweightKgTolerance);

                        if (submode == 0 || submode == 1)
                        {
                            double designWeight = designChargeSet.Sum(x => x.ExplWeight);
                            double actualWeight = actualChargeSet.Sum(x => x.ExplWeight);
                            double difference = actualWeight - designWeight;

                            // The totals are judged only when every actual deck has an entered
                            // mass or is non-explosive. A deck whose mass was never recorded would
                            // make the total misleading.
                            bool hasMetrics = true;
                            for (int deckIndex = 0; deckIndex < ActualLoading.NumDecks; ++deckIndex)
                            {
                                HoleLoadingDeck deck = ActualLoading.Decks[deckIndex];
                                if (!(deck.ActualsEnteredForProperties.HasFlag(DeckProperties.Mass) || deck.IsNonExplosive))
                                {
                                    hasMetrics = false;
                                    break;
                                }
                            }

                            // An actual explosive weight under 0.001 counts as unloaded, so no
                            // code beyond 0 is set.
                            if (hasMetrics && ActualLoading.ExplosiveWeight >= 0.001)
                            {
                                bool limitExceeded = false;
                                // In fractional mode, a design weight of 100 kg, an actual of 112
                                // kg and a limit of 0.1 give 12 > 10, so the limit is exceeded.
                                if (charge)
                                {
                                    if (kgLimit != null && difference > kgLimit * designWeight)
                                        limitExceeded = true;
                                    if (pcLimit != null && difference < -pcLimit * designWeight)
                                        limitExceeded = true;
                                }
                                else
                                {
                                    // In absolute mode the limit is compared directly, so a limit
                                    // of 5 is exceeded by a difference of 12.
                                    if (pcLimit != null && difference > pcLimit)
                                        limitExceeded = true;
                                    if (kgLimit != null && difference < -kgLimit)
                                        limitExceeded = true;
                                }

                                // Heavier than allowed gives 1 and lighter gives 2. The OR onto
                                // the cleared value acts as a plain assignment here.
                                if (limitExceeded)
                                {
                                    if (difference > 0)
                                        _HoleException |= 1;
                                    else
                                        _HoleException |= 2;
                                }
                                else
                                    _HoleException |= (int)LoadingModes.InTolerance;
                            }
                        }
                        else if (submode == 2 || submode == 3)
                        {
                            // The charge index counts from the bottom, as the deck index does for
                            // loading accuracy, and must exist in both charge sets.
                            int holeException = (Galmevo.CommonDesign.BlastContext.Context as SPBlast).ExceptionLoadingDeckIndex;
                            if ((holeException >= 0) &&
                                (holeException <= (actualChargeSet.Length - 1)) &&
                                (holeException <= (designChargeSet.Length - 1)))
                            {
                                double difference = actualChargeSet[actualChargeSet.Length - holeException - 1].ExplWeight - designChargeSet[designChargeSet.Length - holeException - 1].ExplWeight;

                                bool hasMetrics = true;
                                ChargeInfo actualCharge = actualChargeSet[actualChargeSet.Length - holeException - 1];
                                // Every deck that makes up the chosen actual charge must have an
                                // entered mass. Non-explosive decks are not exempt here, unlike in
                                // the whole-hole check.
                                for (int deckIndex = actualCharge.FirstDeck; deckIndex <= actualCharge.LastDeck; ++deckIndex)
                                {
                                    HoleLoadingDeck deck = ActualLoading.Decks[deckIndex];
                                    if (!deck.ActualsEnteredForProperties.HasFlag(DeckProperties.Mass))
                                    {
                                        hasMetrics = false;
                                        break;
                                    }
                                }

                                if (hasMetrics)
                                {
                                    ChargeInfo designCharge = designChargeSet[designChargeSet.Length - holeException - 1];

                                    difference = actualChargeSet[actualChargeSet.Length - holeException - 1].ExplWeight - designChargeSet[designChargeSet.Length - holeException - 1].ExplWeight;

                                    // For a single charge, the over-limit test comes first, so a
                                    // result of 1 wins over 2. Fractional limits scale by that
                                    // charge's own design weight.
                                    if (charge)
                                    {
                                        double designWeight = designCharge.ExplWeight;
                                        if (kgLimit != null && difference > kgLimit * designWeight)
                                            _HoleException |= 1;
                                        else if (pcLimit != null && difference < -pcLimit * designWeight)
                                            _HoleException |= 2;
                                        else
                                            _HoleException |= (int)LoadingModes.InTolerance;
                                    }
                                    else
                                    {
                                        if (pcLimit != null && difference > pcLimit)
                                            _HoleException |= 1;
                                        else if (kgLimit != null && difference < -kgLimit)
                                            _HoleException |= 2;
                                        else
                                            _HoleException |= (int)LoadingModes.InTolerance;
                                    }
                                }
                            }
                        }
                        break;

                    }
                case SPHoleException.WaterDepth:
                    // Only a wet hole is flagged.
                    _HoleException = WetState == WetStateType.Wet ? 1 : 0;
                    break;
                case SPHoleException.HoleType:
                    // The hole type enum value is shifted up by one to form the code.
                    _HoleException = (int)HoleType + 1;
                    break;
                case SPHoleException.MaterialType:
                    // The material type enum value is shifted up by one in the same way.
                    _HoleException = (int)MaterialType + 1;
                    break;
                case SPHoleException.PowderFactor:
                    // Mode 0 flags holes with design loading, mode 1 flags holes with actual
                    // loading, and any other mode flags holes with either.
                    if ((Owner as SPBlast).UserSettings.ExceptionPowderFactorMode == 0)
                        _HoleException = DesignLoading.IsHoleEmpty() ? 0 : 1;
                    else if ((Owner as SPBlast).UserSettings.ExceptionPowderFactorMode == 1)
                        _HoleException = ActualLoading.IsHoleEmpty() ? 0 : 1;
                    else
                        _HoleException = (ActualLoading.IsHoleEmpty() && DesignLoading.IsHoleEmpty()) ? 0 : 1;
                    break;
                case SPHoleException.EnergyFactor:
                    // This uses the same three modes as the powder factor case, driven by the
                    // energy factor setting.
                    if ((Owner as SPBlast).UserSettings.ExceptionEnergyFactorMode == 0)
                        _HoleException = DesignLoading.IsHoleEmpty() ? 0 : 1;
                    else if ((Owner as SPBlast).UserSettings.ExceptionEnergyFactorMode == 1)
                        _HoleException = ActualLoading.IsHoleEmpty() ? 0 : 1;
                    else
                        _HoleException = (ActualLoading.IsHoleEmpty() && DesignLoading.IsHoleEmpty()) ? 0 : 1;
                    break;
                case SPHoleException.StemmingAccuracy:
                    {
                        // The stemming deck is taken as deck 1 of the final loading, so at least
                        // two decks are needed.
                        if (holeLoading.Decks.Count > 1)
                        {
                            HoleLoadingDeck stemmingDeck = holeLoading.Decks[1];
                            double? actualHorizon = ActualLoading.GetActualHorizon(1);

                            // A missing actual horizon becomes 0, and a 0 horizon is never
                            // flagged. Otherwise the hole is flagged when the horizon differs from
                            // the deck start by more than the deck's tolerance, in either
                            // direction. A start of 4.0, a horizon of 4.6 and a tolerance of 0.5
                            // give 1.
                            double diff = actualHorizon ?? 0;
                            if (diff != 0 && (stemmingDeck.DeckStart - diff > stemmingDeck.Tolerance || diff - stemmingDeck.DeckStart > stemmingDeck.Tolerance))
                                _HoleException = 1;
                            else
                                _HoleException = 0;
                        }
                        else
                            _HoleException = 0;
                    }
                    break;
                case SPHoleException.CollarProximity:
                    // Every hole gets 1 for this kind.
                    _HoleException = 1;
                    break;
                case SPHoleException.HoleState:
                    // Every hole gets 1 for this kind.
                    _HoleException = 1;
                    break;
                case SPHoleException.HoleStateDrillHole:
                    // States are tested in priority order: not drilled, dipped, drilled, designed.
                    // A wet hole's code is raised by WetStateOffset, so wet and dry holes in the
                    // same state give different codes.
                    if (HoleStateIsNotDrilled)
                        _HoleException = HoleStateIsWet ? 2 + SPHoleBitmaps.WetStateOffset : 2;
                    else if (HoleStateIsDipped)
                        _HoleException = HoleStateIsWet ? 3 + SPHoleBitmaps.WetStateOffset : 3;
                    else if (HoleStateIsDrilled)
                        _HoleException = HoleStateIsWet ? 1 + SPHoleBitmaps.WetStateOffset : 1;
                    else if (HoleStateIsDesigned)
                        _HoleException = HoleStateIsWet ? 0 + SPHoleBitmaps.WetStateOffset : 0;
                    else
                        _HoleException = 0;
                    break;
                case SPHoleException.HoleStateRedrill:
                    // Redrilled is tested before redrill required. Neither state gives 0.
                    if (HoleStateIsRedrilled)
                        _HoleException = HoleStateIsWet ? 5 + SPHoleBitmaps.WetStateOffset : 5;
                    else if (HoleStateIsRedrillRequired)
                        _HoleException = HoleStateIsWet ? 4 + SPHoleBitmaps.WetStateOffset : 4;
                    else
                        _HoleException = 0;
                    break;
                case SPHoleException.HoleStateBackfill:
                    // Backfilled is tested before backfill required. Neither state gives 0.
                    if (HoleStateIsBackfilled)
                        _HoleException = HoleStateIsWet ? 7 + SPHoleBitmaps.WetStateOffset : 7;
                    else if (HoleStateIsBackfillRequired)
                        _HoleException = HoleStateIsWet ? 6 + SPHoleBitmaps.WetStateOffset : 6;
                    else
                        _HoleException = 0;
                    break;
                case SPHoleException.HoleStateDesignLoading:
                    // An empty design loading gives 11, a manually edited one gives 13, and any
                    // other gives 12. The wet offset applies as above.
                    if (Loading.IsEmpty)
                        _HoleException = HoleStateIsWet ? 11 + SPHoleBitmaps.WetStateOffset : 11;
                    else if (Loading.ManuallyEditted)
                        _HoleException = HoleStateIsWet ? 13 + SPHoleBitmaps.WetStateOffset : 13;
                    else
                        _HoleException = HoleStateIsWet ? 12 + SPHoleBitmaps.WetStateOffset : 12;
                    break;
                case SPHoleException.HoleStateActualLoading:
                    // Stemmed is tested before fully loaded. The partially loaded test is a
                    // separate if, so when it holds, its code 8 replaces either earlier result. No
                    // matching state leaves 0.
                    if (HoleStateIsStemmed)
                        _HoleException = HoleStateIsWet ? 10 + SPHoleBitmaps.WetStateOffset : 10;
                    else if (HoleStateIsFullyLoaded)
                        _HoleException = HoleStateIsWet ? 9 + SPHoleBitmaps.WetStateOffset : 9;
                    if (HoleStateIsPartiallyLoaded)
                        _HoleException = HoleStateIsWet ? 8 + SPHoleBitmaps.WetStateOffset : 8;
                    break;
                case SPHoleException.DrillingHoleDepth:
                {
                    // The setting picks which pair of lengths to compare: the reference d and the
                    // measured a. Index 0, and any value not listed, compares design length with
                    // drilled length.
                    int holeDrillCompareIndex = (Owner as SPBlast).UserSettings.ExceptionDrillDepthCompareIndex;
                    double? d = null;
                    double? a = null;
                    switch (holeDrillCompareIndex)
                    {
                        case 1:
                            d = DesignLength;
                            a = FirstLength;
                            break;
                        case 2:
                            d = DesignLength;
                            a = MeasuredLength;
                            break;
                        case 3:
                            d = DrilledLength;
                            a = FirstLength;
                            break;
                        case 4:
                            d = DrilledLength;
                            a = MeasuredLength;
                            break;
                        case 5:
                            d = FirstLength;
                            a = MeasuredLength;
                            break;
                        default:
                            d = DesignLength;
                            a = DrilledLength;
                            break;
                    }

                    // When either length of the pair is missing, the code is 4.
                    if (d is null || a is null)
                    {
                        _HoleException = 4;
                        break;
                    }

                    // A positive diff means a is longer than d. The range test is strict at both
                    // ends.
                    double diff = (double)a - (double)d;
                    bool inSpec = ((diff > (Owner as SPBlast).UserSettings.ExceptionDrillDepthMin) && (diff < (Owner as SPBlast).UserSettings.ExceptionDrillDepthMax));

                    // A diff under 0.05 in size gives 5, even when it lies outside the min and max
                    // range. Beyond that, out of range gives 2, short gives 1 and long gives 3.
                    // With a range of -0.5 to 0.5 and a design length of 10, a drilled length of
                    // 9.8 gives 1, and 10.03 gives 5.
                    if (Math.Abs(diff) < 0.05)
                        _HoleException = 5;
                    else if (!inSpec)
                        _HoleException = 2;
                    else if (diff < 0)
                        _HoleException = 1;
                    else
                        _HoleException = 3;
                    break;
                }
                case SPHoleException.DrillingBearing:
                    // Every hole gets 1 for this kind.
                    _HoleException = 1;
                    break;
                case SPHoleException.DrillingDiameter:
                     // The code is the one-based position of the rounded diameter among the
                     // blast's sorted diameters. Math.Round rounds to even on .5, so 114.5 becomes
                     // 114.
                     _HoleException = (Owner as SPBlast).Consumption.GetSortedHoleDiameters().IndexOf(Math.Round(Diameter)) + 1;
                    break;
                case SPHoleException.DrillingDrillToMethod:
                    // Drilling methods not listed here leave 0. Drill to surface uses the
                    // surface's index in the blast, plus one.
                    switch (DrillMethod)
                    {
                        case DrillingMethodType.FOB:
                            _HoleException = 1;
                            break;
                        case DrillingMethodType.Grade:
                            _HoleException = 2;
                            break;
                        case DrillingMethodType.StepDrilled:
                            _HoleException = 3;
                            break;
                        case DrillingMethodType.DrillToSurface:
                            _HoleException = ((Owner as SPBlast).GetDrillToSurfaceIndex(DrillSurface) + 1);
                            break;
                    }
                    break;
                case SPHoleException.DrillingVarianceXY:
                {
                    double? tol = null;
                    // There are three ways to test the horizontal offset. The first uses collar
                    // positions with the hole type's XY tolerance. The second uses collar
                    // positions with the user variance. The third uses toe positions with the user
                    // variance. Distance2D ignores the height. A missing position on either side
                    // leaves 0.
                    if ((Owner as SPBlast).UserSettings.ExceptionDrillingVarianceUseTolerances)
                    {
                        if (DrilledCoords is null || DesignCoords is null)
                            break;
                        double diff = T3DVector.Distance2D(DesignCoords, DrilledCoords);
                        tol = (Owner as SPBlast).SPDesignData.HoleDefaults.HoleTypes[HoleType].CollarXYTolerance;
                        // A null tolerance makes this comparison false, so the hole is not
                        // flagged.
                        if (diff > tol)
                            _HoleException = 1;
                    }
                    else if ((Owner as SPBlast).UserSettings.ExceptionDrillingVarianceCollar)
                    {
                        if (DrilledCoords is null || DesignCoords is null)
                            break;
                        double diff = T3DVector.Distance2D(DesignCoords, DrilledCoords);
                        if (diff > (Owner as SPBlast).UserSettings.ExceptionDrillingVariance)
                            _HoleException = 1;
                    }
                    else
                    {
                        if (DrilledToe is null || _DesignToe is null)
                            break;
                        double diff = T3DVector.Distance2D(_DesignToe, DrilledToe);
                        if (diff > (Owner as SPBlast).UserSettings.ExceptionDrillingVariance)
                            _HoleException = 1;
                    }
                    break;
                }
                case SPHoleException.DrillingVarianceZ:
                    // This checks the height difference at the collars or at the toes, chosen by
                    // the same collar setting. It flags at a difference equal to the variance,
                    // unlike the XY test, which needs the difference to exceed it.
                    if ((Owner as SPBlast).UserSettings.ExceptionDrillingVarianceCollar)
                    {
                        if (DrilledCoords is not null && DesignCoords is not null)
                            if (Math.Abs(DesignCoords.Z - DrilledCoords.Z) >= (Owner as SPBlast).UserSettings.ExceptionDrillingVariance)
                                _HoleException = 1;
                    }
                    else
                    {
                        if (DrilledToe is not null && _DesignToe is not null)
                            if (Math.Abs(DesignToe.Z - DrilledToe.Z) >= (Owner as SPBlast).UserSettings.ExceptionDrillingVariance)
                                _HoleException = 1;
                    }
                    break;
                case SPHoleException.StrataDefinition:
                    // These four kinds set nothing, so each of them reports the cleared value 0.
                    break;
                case SPHoleException.WaterRecharge:
                    break;
                case SPHoleException.ToeBurden:
                    break;
                case SPHoleException.MwdValue:
                    break;

            }
        }


        /// <summary>
        /// Gives a trend only for temperature, by comparing the last two history entries. Fewer
        /// than two entries, or a null history, give Level. Every other kind gives None.
        /// </summary>
        public SPExceptionViewObj.TrendLine ExceptionTrend(int exceptionMode)
        {
            switch ((SPHoleException)exceptionMode)
            {
                case SPHoleException.TemperatureAll:
                    // The list is assumed to be in time order, since its last two items are read
                    // as the newest and the one before it.
                    List<ExceptionHistoryItem> items = HasHistory((SPHoleException)exceptionMode);
                    if (items is null || items.Count < 2)
                        return SPExceptionViewObj.TrendLine.Level;
                    else if (items[items.Count - 1]._Value > items[items.Count - 2]._Value)
                        return SPExceptionViewObj.TrendLine.Up;
                    else if (items[items.Count - 1]._Value < items[items.Count - 2]._Value)
                        return SPExceptionViewObj.TrendLine.Down;
                    else
                        return SPExceptionViewObj.TrendLine.Level;
                default:
                    return SPExceptionViewObj.TrendLine.None;
            }
        }
    }



}

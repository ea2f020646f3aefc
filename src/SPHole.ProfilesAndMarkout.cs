/*
 * Builds a hole's side-label text, its burden profiles and markout records, its strata intercepts,
 * and its areas, volumes, powder and energy factors. Most methods cast Owner to SPBlast to reach
 * user settings, surfaces, design defaults and the volume calculator. Markout and area work build
 * an SPBHoleDelaunay of neighbouring holes at one depth and read burden and spacing from it
 * through CalculateMarkout. CalculateProfile creates the base profile that IsFrontRow and
 * OptimizePosition later test. OptimizePosition and MarkoutOptimize share the cached _AverageData
 * and the _PositionOptimized flag. CalcIntercepts fills _Intercepts, which CheckIntercepts can
 * then tidy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.CommonDesign.Controls;
using Galmevo.EVLibrary;
using Galmevo.EVLibrary.Classes;
using Galmevo.SPCommon.Classes;
using Galmevo.Utils;
using Galmevo.WinForms;
using static Galmevo.CommonDesign.CDDefinitions;

namespace Galmevo.SPCommon
{
    public partial class SPHole : BaseHole, ILoadingRulesHoleData, IInitiationRulesHoleData, IHoleSnapshotData, IVoronoiHole
    {
        /// <summary>
        /// Adds lines in a fixed order, and each visible item adds exactly one line, even when its
        /// value is missing. If the owner is not an SPBlast, the block comes back empty.
        /// </summary>
        public TextBlock GetRightTextBlock(System.Drawing.Color foreColor, System.Drawing.Color backColor, System.Drawing.Color actualsColor)
        {
            var blast = Owner as SPBlast;
            var block = TextBlock.CreateRightBlock();

            if (blast == null) return block;

            var subdrillStr = string.Empty;

            if (blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Angle))
                block.Add(UIEditControlsMgr.DecimalFormatStr("HOLE_ANGLE", this.Angle, UnitType.Angle), foreColor, backColor);

            if (blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleLabels) ||
                blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.MwdIndicator))
            {
                string holeLabel = blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleLabels) ? this.HoleID : string.Empty;
                // The gamma marker needs both a gamma log with data and the MWD indicator turned
                // on. With labels hidden but the indicator on, the line is just the marker.
                if (_GammaLog != null && (_GammaLog.LogData.Count > 0) && blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.MwdIndicator))
                {
                    holeLabel += "(γ)";
                }
                block.Add(holeLabel, foreColor, backColor);
            }

            if (blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Elevation))
                block.Add(UIEditControlsMgr.DecimalFormatStr("COORD", this.Coords.Z, UnitType.Depth), foreColor, backColor);

            if (blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleToeRL))
                block.Add(UIEditControlsMgr.DecimalFormatStr("COORD", this.ToePt.Z, UnitType.Depth), foreColor, backColor);

            if (blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Diameter))
                block.Add(UIEditControlsMgr.DecimalFormatStr("DIAMETER", this.Diameter, UnitType.Small), foreColor, backColor);

            if (blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Depth))
                block.Add(UIEditControlsMgr.DecimalFormatStr("HOLE_LENGTH", this.Length, UnitType.Depth) + subdrillStr, foreColor, backColor);

            if (blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Bearing))
                block.Add(UIEditControlsMgr.DecimalFormatStr("BEARING", this.Bearing, UnitType.Bearing), foreColor, backColor);

            if (blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Subdrill))
            {
                // Subdrill is shown only when both design length and design subdrill are set.
                // Otherwise an empty line keeps its slot.
                if (DesignLength != null && DesignSubDrill != null)
                    block.Add(UIEditControlsMgr.DecimalFormatStr("HOLE_LENGTH", DesignSubDrill.Value, UnitType.Depth), foreColor, backColor);
                else
                    block.Add("", foreColor, backColor);
            }

            if (blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Temperature))
            {
                if (Temperature != null)
                    block.Add(UIEditControlsMgr.DecimalFormatStr("TEMPERATURE", Temperature.Value, UnitType.Temperature), foreColor, backColor);
                else
                    block.Add("?", foreColor, backColor);
            }

            if (blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.FragmentationPrediction))
            {
                string r = (this.Owner as SPBlast)?.FragmentationModelling?.Results?.GetValueForHoleWithUnits(this.Guid) ?? "?";
                block.Add(r, foreColor, backColor);
            }

            if (blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.StemmingAmt))
            {
                // Actual stemming is drawn in actualsColor. With no actual loading, the final
                // loading's stemming is drawn in foreColor instead, and the line is empty when
                // neither has a value.
                var sideColor = actualsColor;
                var stemmingAmount = ActualLoading?.GetAmountStemming();
                if (stemmingAmount == null)
                {
                    sideColor = foreColor;
                    stemmingAmount = FinalLoading.GetAmountStemming();
                }
                var stemmingAmountStr = stemmingAmount == null ? "" : UIEditControlsMgr.DecimalFormatStr("DECK_LENGTH", stemmingAmount.Value, UnitType.Depth);
                block.Add(stemmingAmountStr, sideColor, backColor);
            }

            return block;
        }

        /// <summary>
        /// A null face leaves everything unchanged. On the first call the base profile is built
        /// with its last argument true. Later calls pass false when boretrack data is used,
        /// otherwise the caller's clearEditedProfiles. The deviation profile is built only when
        /// useDevData is set and boretrack data exists.
        /// </summary>
        public void CalculateProfile(EVDelaunay AFace, bool useDevData, bool clearEditedProfiles)
        {
            if (AFace == null) return;
            if (_BaseProfile == null)
            {
                _BaseProfile = new SPProfile();
                _BaseProfile.SetOwner(this, true);
                //	Always create the base profile along the true hole.
                //	Beware changing the use base profile flag.
                _BaseProfile.CalcProfile(AFace, false, true);
            }

            else
            {
                // The non-short-circuit & evaluates both operands every time.
                if (HasBoretrakData() & useDevData)
                    _BaseProfile.CalcProfile(AFace, false, false);
                else
                    _BaseProfile.CalcProfile(AFace, false,clearEditedProfiles);
            }


            //  Create some data for the edit screen.
            if (_BaseProfile.EditVertProfile == null)
                _BaseProfile.CreateEditVertBurdenProfile();

            if (useDevData & HasBoretrakData())
            {
                if (_DevProfile == null)
                {
                    _DevProfile = new SPProfile();
                    _DevProfile.SetOwner(this, true);
                    _DevProfile.CalcProfile(AFace, true, true);
                }
                else
                {
                    _DevProfile.CalcProfile(AFace, true, clearEditedProfiles);
                }

                //  Create some data for the edit screen.
                if (_DevProfile.EditVertProfile == null)
                    _DevProfile.CreateEditVertBurdenProfile();
            }

            // Marking the owner dirty and invalidating the display happens on every non-null call,
            // even when nothing else changed.
            _ProfileIsCalced = true;
            Owner.IsDirty = true;
            InvalidateDisplay();
        }

        /// <summary>
        /// Replaces markoutData with one record per step from the collar down to Length minus
        /// design subdrill, triangulating the holes afresh at each depth. Example: Length 12,
        /// subdrill 1.5 and step 0.5 give depths 0, 0.5 … 10.5, which is 22 records. A depth with
        /// no design point is skipped.
        /// </summary>
        public void CalculateMarkoutDataset(List<SPHole> holes, double direction, SPMarkoutCollection markoutData)
        {
            double LStep;

            double LLength = Length - (DesignSubDrill ?? 0);

            LStep = ((Owner as SPBlast).UserSettings.StepDownHole);
            // A zero step setting falls back to half a unit, so the loop still advances.
            if (LStep == 0) LStep = 0.5;

            double i = 0;

            markoutData.Data.Clear();

            while (i <= LLength)
            {
                var tPt = GetDesignPointDownHole(i, true);
                if (tPt != null)
                {
                    var markoutDelauunay = new SPBHoleDelaunay(holes, i, null, false);
                    CalculateMarkout(markoutDelauunay, direction, out var markout);
                    markout.Depth = i;
                    markoutData.Data.Add(markout);
                }

                i += LStep;
            }
        }

        /// <summary>
        /// The record stays new when the triangulation has three or fewer points. Burden, spacing
        /// and nearest-hole values are copied only when GetMarkOut2 succeeds. Otherwise they keep
        /// whatever the constructor and FillMarkoutRec left.
        /// </summary>
        public void CalculateMarkout(SPBHoleDelaunay markoutDelauunay, double direction, out SPMarkoutRecord markout)
        {
            markout = new SPMarkoutRecord();

            if (markoutDelauunay.NumPoints <= 3)
                return;

            markoutDelauunay.FillMarkoutRec(0, markout);

            if (markoutDelauunay.GetMarkOut2(0, direction,
                    out double aFBurden, out double aBBurden, out double aLSpace, out double aRSpace,
                    out var nearestDistance, out var nearestIndex))
            {
                markout.FBurden = aFBurden;
                markout.BBurden = aBBurden;
                markout.LSpace = aLSpace;
                markout.RSpace = aRSpace;
                markout.NearestHoleDistance = nearestDistance;
                markout.NearestHoleIndex = nearestIndex;
            }
        }

        /// <summary>
        /// Returns the design point at atDepth when one exists. Otherwise it retries higher up, at
        /// the hole depth minus the subdrill or minus lRange, whichever is larger.
        /// </summary>
        public T3DVector GetMarkoutToePt(double atDepth)
        {
            T3DVector lPt = GetDesignPointDownHole(atDepth, true);

            if (lPt != null) return lPt;

            // lRange is the design spacing scaled by the MarkoutBlastHoleBottom setting. For
            // example, spacing 4 and a setting of 0.5 give 2.
            var lRange = GetDesignData().Spacing * (Owner as SPBlast).UserSettings.MarkoutBlastHoleBottom;

            if (Length >= (DesignLength - lRange))
                lPt = new T3DVector(ToePt);

            // A null DesignSubDrill makes this comparison false, so lRange is used. Example: hole
            // depth 15, subdrill 1 and range 2 give depth 13.
            if (DesignSubDrill > lRange)
                atDepth = GetHoleDepth(true) - (DesignSubDrill ?? 0);

            else
                atDepth = GetHoleDepth(true) - lRange;

            // Clamped so a short hole still queries the collar rather than a negative depth.
            if (atDepth < 0)
                atDepth = 0;

            lPt = GetDesignPointDownHole(atDepth, true);

            return lPt;
        }

        /// <summary>
        /// noOptimize just marks the hole as done and drops the cache. Otherwise the hole is
        /// shifted by front minus the mean of front and back burden, with bench height defaulting
        /// to 12. Example: front 5 and back 3 give 5 − 4 = 1.
        /// </summary>
        public void MarkoutOptimize(bool noOptimize, double burden, double maxBurden, double minBurden)
        {
            if (noOptimize)
            {
                _PositionOptimized = true;
                _AverageData = null;
                return;
            }

            if (_AverageData == null)
                CalculateAverageHoleData(HasBoretrakData());

            // When the front burden is not positive, neither the flag nor the cache is reset, so a
            // later call tries again.
            if (_AverageData.FrontBurden > 0)
            {
                if (_AverageData.FrontBurden > 0.1 && _AverageData.BackBurden > 0.1)
                    MultiChange(_AverageData.FrontBurden - (_AverageData.FrontBurden + _AverageData.BackBurden) / 2, (DesignBenchHeight == null ? 12 : DesignBenchHeight.Value));

                _PositionOptimized = true;

                _AverageData = null;
            }
        }

        /// <summary>
        /// Does nothing once the position is optimized. It hands on to MarkoutOptimize, with the
        /// flag inverted, only for holes that are not front row by either test.
        /// </summary>
        public void OptimizePosition(bool optimize, double burden, double maxBurden, double minBurden)
        {
            if (_PositionOptimized) return;

            if (_AverageData == null)
                CalculateAverageHoleData(HasBoretrakData());

            if (!_AverageData.FrontRow && _BaseProfile == null)
                // I know the markout optimise is backwards but a bad idea to change it at this stage
                MarkoutOptimize(!optimize, burden, maxBurden, minBurden);
        }

        public void SetGuid(Guid guid)
        {
            _Guid = guid;
        }

        public bool HasBoretrakData()
        {
            return _Boretrack != null;
        }

        /// <summary>
        /// Prefers the owning blast's defaults for this hole type. Without an owning blast it uses
        /// the shared context, giving null when the context or its design data is null.
        /// </summary>
        public HoleDesignData GetDesignData()
        {
            var blast = Owner as SPBlast;
            if (blast != null)
                return blast.SPDesignData.HoleDefaults[HoleType];

            return BlastContext.Context?.SPDesignData?.HoleDefaults[HoleType];
        }

        /// <summary>
        /// True once CalculateProfile has run with a non-null face, since only that creates
        /// _BaseProfile.
        /// </summary>
        public bool IsFrontRow()
        {
            return _BaseProfile != null;
        }

        /// <summary>
        /// Both values stay -999 when no design data is found.
        /// </summary>
        public void GetDesignBurdenAndSpacing(out double burden, out double spacing)
        {
            burden = -999;
            spacing = -999;

            var holeDesignData = GetDesignData();
            if (holeDesignData != null)
            {
                burden = holeDesignData.Burden;
                spacing = holeDesignData.Spacing;
            }

            // Note - use EOH data if available and not first row
            if (Row != null && Row is SPRow)
            {
                // The row burden overrides only past the first row of a row with a baseline. The
                // row spacing below overrides whenever it is positive, whatever the row number.
                if (Row.Baseline != null && Row.GetRowNum() > 1)
                    if (((SPRow)Row).Burden > 0)
                        burden = ((SPRow)Row).Burden;
                if (((SPRow)Row).Spacing > 0)
                    spacing = ((SPRow)Row).Spacing;
            }
        }

        /// <summary>
        /// Intersects the surface with the hole line from the collar along Bearing, at angle π −
        /// Angle, for Length. Returns the 3D distance to the hit, made negative when the hit lies
        /// above the collar. tri is passed on by reference as the surface's search seed.
        /// MAX_INTERCEPT comes back for a null surface, no hit, a nonzero result code or an
        /// exception. Only the last two set problem.
        /// </summary>
        public double GetHoleIntercept(ISurface aSurf, out bool problem, ref int tri)
        {
            problem = false;

            if (aSurf == null)
            {
                return MAX_INTERCEPT;
            }

            PolarVector aHoleLine = new PolarVector(Coords, Bearing, Math.PI-Angle, Length);

            T3DVector aResult = null;
            int lRes; // result code for now ignored.

            try
            {
                lRes = aSurf.FindLineIntercept(aHoleLine, false, out aResult, ref tri);
                if (lRes != 0) problem = true;
            }
            catch
            {
                problem = true;
            }

            if (problem || aResult == null)
            {
                return MAX_INTERCEPT;
            }
            else
            {
                double lRes2 = T3DVector.Distance3D(Coords, aResult);
                if (aResult.Z > this.Coords.Z) lRes2 = -lRes2;
                return lRes2;
            }
        }

        /// <summary>
        /// Returns false when there is no owning blast or surface manager. It returns true without
        /// changes when a gamma log exists but the intercepts are not valid. Otherwise the result
        /// is false if any surface lookup reported a problem.
        /// </summary>
        public bool CalcIntercepts()
        {
            ISurface lSurf;
            bool problem = false;

            if (Owner == null) return false;
            var surfaceMgr = (Owner as SPBlast)?.SurfaceMgr;
            if (surfaceMgr == null) return false;

            if ((_GammaLog?.Count ?? 0) > 0 && !HasValidIntercepts())
                return true;

            bool result = true;
            double lastValue = MAX_INTERCEPT;

            // Works from the last strata back to the first, so each strata can be capped by the
            // one after it. This keeps intercepts non-decreasing by index. Example: strata 2 at 10
            // and strata 1 hitting at 12 leave strata 1 at 10.
            for (int strata = MAX_STRATA - 1; strata >= 0; strata--)
            {
                //	Manual override all others.
                if (ActualIntercepts[strata] && UseManualIntercepts)
                {
                    // A manual value is kept and becomes the cap for earlier strata.
                    lastValue = _Intercepts[strata];
                    continue;
                }

                // A strata with no surface inherits the carried value, which is MAX_INTERCEPT
                // until a later strata sets one.
                _Intercepts[strata] = lastValue;
                lSurf = surfaceMgr.SurfaceByID(surfaceMgr.GetStrataSurfaceID(strata));
                if (lSurf != null)
                {
                    double nis = GetHoleIntercept(lSurf, out problem, ref _TriLocSeed[strata]);
                    if (nis < MIN_INTERCEPT) nis = MIN_INTERCEPT;
                    if (nis > MAX_INTERCEPT) nis = MAX_INTERCEPT;

                    if (strata == MAX_STRATA - 1 || nis <= _Intercepts[strata + 1])
                    {
                        _Intercepts[strata] = nis;
                        lastValue = nis;
                    }
                    else
                    {
                        _Intercepts[strata] = lastValue;
                    }

                    if (problem)
                        result = false;
                }

                // Clears the actual flag on every strata that was not manually kept.
                _ActualIntercepts[strata] = false;
            }

            // Working forward from the first strata, it sets each strata with no surface or a
            // failed lookup to MIN_INTERCEPT. It stops at the first manual strata or the first
            // successful lookup, whose value is not written here.
            lastValue = MIN_INTERCEPT;
            for (int strata = 0; strata < MAX_STRATA; strata++)
            {
                //	Manual override all others.
                if (ActualIntercepts[strata] && UseManualIntercepts)
                    break;

                lSurf = surfaceMgr.SurfaceByID(surfaceMgr.GetStrataSurfaceID(strata));
                if (lSurf == null)
                {
                    _Intercepts[strata] = lastValue;
                    continue;
                }

                double nis = GetHoleIntercept(lSurf, out problem, ref _TriLocSeed[strata]);
                if (!problem)
                    break;
                _Intercepts[strata] = lastValue;
            }

            return result;
        }

        /// <summary>
        /// The forward pass raises an intercept that lies below its predecessor, unless that
        /// predecessor is MAX_INTERCEPT. It also sets a negative value after a positive one to
        /// MAX_INTERCEPT. The backward pass then fills a MAX_INTERCEPT gap with the next real
        /// value. Example: [3, MAX, 7] becomes [3, 7, 7].
        /// </summary>
        public void CheckIntercepts()
        {
            for (int intercept = 1; intercept < MAX_INTERCEPTS; intercept++)
            {
                //	Check for overlapping intercepts.
                if (_Intercepts[intercept] < _Intercepts[intercept - 1] && _Intercepts[intercept - 1] != MAX_INTERCEPT)
                    _Intercepts[intercept] = _Intercepts[intercept - 1];

                //	Check for going around corners.
                if (_Intercepts[intercept] < 0.0 && _Intercepts[intercept - 1] > 0.0)
                    _Intercepts[intercept] = MAX_INTERCEPT;
            }

            for (int intercept = MAX_INTERCEPTS - 1; intercept > 0; intercept--)
            {
                if (_Intercepts[intercept] < MAX_INTERCEPT && _Intercepts[intercept - 1] == MAX_INTERCEPT)
                    _Intercepts[intercept - 1] = _Intercepts[intercept];
            }
        }

        /// <summary>
        /// Returns design burden × spacing when the blast is set to use design values. Otherwise it
        /// triangulates the nearest holes at this horizon along SliceDir. Markout values above −1
        /// count as measured, and any that are missing fall back to design.
        /// </summary>
        public double HorizonArea(double horizon)
        {
            GetDesignBurdenAndSpacing(out var designBurden, out var designSpacing);

            if ((Owner as SPBlast).UserSettings.UseDesignBurdenSpacing)
                return designBurden * designSpacing;

            var holeList = GetNearestHoleList();
            var markoutDelaunay = new SPBHoleDelaunay(holeList, horizon, null, false);
            CalculateMarkout(markoutDelaunay, SliceDir, out var markout);

            double rValBurden = designBurden;
            if (markout.FBurden > -1.0)
                rValBurden = markout.FBurden;

            double rValSpacing = designSpacing;
            // Spacing averages the two sides, or one side with the design spacing. Example: left
            // 4, right missing and design 5 give 4.5.
            if (markout.LSpace > -1.0 && markout.RSpace > -1.0)
            {
                rValSpacing = (markout.LSpace + markout.RSpace) / 2.0;
            }
            else if (markout.LSpace > -1.0)
            {
                rValSpacing = (markout.LSpace + designSpacing) / 2.0;
            }
            else if (markout.RSpace > -1.0)
            {
                rValSpacing = (markout.RSpace + designSpacing) / 2.0;
            }

            // A non-positive product, for example when design values are still -999 and only one
            // is replaced, falls back to the design product.
            if (rValBurden * rValSpacing > 0)
                return rValBurden * rValSpacing;
            return designBurden * designSpacing;
        }

        /// <summary>
        /// Takes the mean area from the blast's design volume unless design values are set. A
        /// result of exactly zero, or no owning blast, falls back to design burden × spacing.
        /// </summary>
        public double HoleDesignMeanArea()
        {
            double meanArea = 0.0;

            var blast = Owner as SPBlast;
            if (blast != null && blast.UserSettings.UseDesignBurdenSpacing == false)
                meanArea = blast.VolumeCalc.DesignVolume.AreaInstance.GetMeanArea(this);

            if (meanArea == 0.0)
            {
                double designBurden, designSpacing;
                GetDesignBurdenAndSpacing(out designBurden, out designSpacing);
                meanArea = designBurden * designSpacing;
            }

            return meanArea;
        }

        public double DesignHoleVolume()
        {
            return (Owner as SPBlast).VolumeCalc.DesignHoleVolume(this);
        }

        public double ActualHoleVolume()
        {
            return (Owner as SPBlast).VolumeCalc.ActualHoleVolume(this);
        }

        /// <summary>
        /// Explosive weight per design hole volume. Volumes under 0.0001 return 9999 instead of
        /// dividing by a near-zero value. The three factor methods below follow the same pattern.
        /// </summary>
        public double DesignPowderFactor()
        {
            double lHoleVolume = DesignHoleVolume();
            if (lHoleVolume < 0.0001)
                return 9999;

            return DesignLoading.ExplosiveWeight / lHoleVolume;
        }

        /// <summary>
        /// Uses the actual loading's weight, but still divides by DesignHoleVolume.
        /// </summary>
        public double ActualPowderFactor()
        {
            double lHoleVolume = DesignHoleVolume();
            if (lHoleVolume < 0.0001)
                return 9999;

            return ActualLoading.ExplosiveWeight / lHoleVolume;
        }

        public double DesignEnergyFactor()
        {
            double lHoleVolume = DesignHoleVolume();
            if (lHoleVolume < 0.0001)
                return 9999;

            return DesignLoading.ExplosiveEnergy / lHoleVolume;
        }

        public double ActualEnergyFactor()
        {
            double lHoleVolume = DesignHoleVolume();
            if (lHoleVolume < 0.0001)
                return 9999;

            return ActualLoading.ExplosiveEnergy / lHoleVolume;
        }

        public double BlastedVolume()
        {
            SPBlast owner = Owner as SPBlast;
            return owner.VolumeCalc.DesignBlastedHoleVolume(this);
        }

        public double ExcavatedVolume()
        {
            SPBlast owner = Owner as SPBlast;
            return owner.VolumeCalc.DesignExcavatedHoleVolume(this);
        }

        /// <summary>
        /// Nothing is drawn when the range lies wholly outside the hole. Each end inside 0…Length
        /// gets a boundary line with its depth label one text line above. The bar between tabs[1]
        /// and tabs[2] is then filled for the part clamped to the hole. Example: Length 10, start
        /// −2 and end 4 draw only the end line and a bar from 0 to 4.
        /// </summary>
        private void DrawStrata(Graphics canvas, int[] tabs, int[] vtabs, Font font, double lengthScale, double startDepth,
            double endDepth)
        {
            if (startDepth > Length || endDepth < 0)
                return;

            if (startDepth >= 0 && startDepth <= Length)
            {
                canvas.DrawLine(Pens.Black, 0, vtabs[2] + (float)Math.Round(startDepth*lengthScale), tabs[2], vtabs[2] + (float)(startDepth*lengthScale));
                canvas.DrawString(startDepth.DisplayStrWithUnits(UnitType.Depth, "f1"), font, Brushes.Black, tabs[0], vtabs[2] + (float)(startDepth*lengthScale) - canvas.MeasureString("0", font).Height);

            }

            if (endDepth >= 0 && endDepth <= Length)
            {
                canvas.DrawLine(Pens.Black, 0, vtabs[2] + (float)(endDepth * lengthScale), tabs[2], vtabs[2] + (float)(endDepth * lengthScale));
                canvas.DrawString(endDepth.DisplayStrWithUnits(UnitType.Depth, "f1"), font, Brushes.Black, tabs[0], vtabs[2] + (float)(endDepth * lengthScale) - canvas.MeasureString("0", font).Height);
            }

            if (startDepth < 0) startDepth = 0;
            if (endDepth > Length) endDepth = Length;

            canvas.FillRectangle(Brushes.Black, tabs[1], vtabs[2] + (float)(startDepth * lengthScale), tabs[2] - tabs[1], (float) ((endDepth-startDepth)*lengthScale));
            canvas.DrawRectangle(Pens.Black, tabs[1], vtabs[2] + (float)(startDepth * lengthScale), tabs[2] - tabs[1], (float)((endDepth - startDepth) * lengthScale));
        }

        /// <summary>
        /// Returns metafile bytes when the static SPBlast flag is set, and the base class's JPEG
        /// stream otherwise.
        /// </summary>
        public byte[] GetHoleDiagram(int height, int width, LoadingChartPrefs chartPrefs)
        {
            if (SPBlast.USE_METAFILE_DIAGRAMS)
                return GetHoleDiagramMetafile(height, width, chartPrefs);

            return base.GetHoleDiaJpegStream(height, width, chartPrefs);
        }

        /// <summary>
        /// Renders through LoadingChart with this hole's _CosmosIntercepts, using the same call
        /// pattern as the metafile path.
        /// </summary>
        public override Bitmap GetHoleDiagramBitmapStream(int aheight, int awidth, LoadingChartPrefs chartPrefs)
        {
            return LoadingChart.GetImage(this, chartPrefs, awidth, aheight, _CosmosIntercepts);
        }


        private byte[] GetHoleDiagramMetafile(int height, int width, LoadingChartPrefs chartPrefs)
        {
            return LoadingChart.GetMetafileArray(this, chartPrefs, width, height, _CosmosIntercepts);
        }
    }
}

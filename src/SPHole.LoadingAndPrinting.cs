/*
 * Decides whether a blast-design hole counts as misfired or pyro-connected, draws its printed
 * symbol, labels and tracks, keeps its loading in step with the loading rules, and creates new
 * holes. Printing reads the owning blast's visibility manager, and each enabled feature is drawn
 * with its own pen or brush over the same viewport mapping. Rule reapplication uses a fixed
 * sequence: save initiator times, apply rules, restore times, set unassigned times, then update
 * detonators. Backfill is added as a trailing stemming deck, and the manual-loading path resizes a
 * copy of the loading template to the hole length.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using DevExpress.XtraPrinting;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.EVLibrary.Classes;
using Galmevo.RMLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
    public partial class SPHole : BaseHole, ILoadingRulesHoleData, IInitiationRulesHoleData, IBlastHoleData, IHoleLoading, IHoleSnapshotData, IHoleParameters, IVoronoiHole
    {
        /// <summary>
        /// True only when an origin node exists and either its lead-in is an SPLeadin or at least
        /// one of its backward ties reports IsEBS.
        /// </summary>
        public override bool HasPyroSurface()
        {
            return OriginNode != null && ((OriginNode.Leadin != null && OriginNode.Leadin is SPLeadin) || OriginNodeEBSFired());
        }

        /// <summary>
        /// With no origin node the null-conditional chain gives null and the method returns true;
        /// HasPyroSurface checks for null before calling it. With no backward ties at all it
        /// returns false.
        /// </summary>
        private bool OriginNodeEBSFired()
        {
            return OriginNode?.BackwardTies.Where(x => x.IsEBS()).Any() ?? true;
        }

        /// <summary>
        /// Checks run in a set order: the electronic-detonator checks, then the pyro check, then
        /// the loading's own check. A hole passing the first two still falls through to
        /// Loading.ContainsMisfire.
        /// </summary>
        public override bool ContainsMisfire()
        {
            if (ContainsEBS())
            {
                // An electronic hole counts as misfired as soon as any of its electronic
                // detonators is unprogrammed, whatever the blaster model.
                if (ContainsUnProgrammedEBS())
                    return true;

                // For any blaster model other than BlasterT0 or BlasterBAno, an electronic hole
                // also needs an SPEBSLeadin on its origin node; a missing node, a missing lead-in
                // or another lead-in type each give a misfire.
                if (BlastContext.Context.SPDefaultValues.EBSBlasterModel != CDDefinitions.EBSBlasterType.BlasterT0
                    && BlastContext.Context.SPDefaultValues.EBSBlasterModel != CDDefinitions.EBSBlasterType.BlasterBAno
                    && (OriginNode?.Leadin == null || !(OriginNode.Leadin is SPEBSLeadin)))
                    return true;
            }
            else if (Loading.HasPyroDet() && !HasPyroSurface())
            {
                // This is reached only for holes without electronic detonators: pyro detonators
                // with no pyro surface connection count as a misfire.
                return true;
            }

            return Loading.ContainsMisfire();
        }

        /// <summary>
        /// Removes every use of the selector from this hole in two passes: ties first, then
        /// initiation points.
        /// </summary>
        public override void DeleteSelector(RMISSelector selector)
        {

            // First delete ties using selector
            for (int i = _ForwardTies.Count - 1; i >= 0; i--)
            {
                // The loop runs from the last index down, so the indices still to visit stay valid
                // if deleting a tie shrinks _ForwardTies.
                if (_ForwardTies[i] is SPTie && (_ForwardTies[i] as SPTie).Selector == selector)
                    _ForwardTies[i].Delete();
            }

            // Now if any of my init points use that selector, remove them
            bool found = false;
            // This first pass only looks for a match, so the undo entry is recorded once and only
            // when an initiation point is actually removed.
            foreach (InitiationPoint ip in Loading.InitPoints)
            {
                if (ip.Selector == selector)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                // The edit is marked for undo before any initiation point is deleted.
                BlastContext.Context.UndoManager.MarkForEditUndo(this);
                // The loop runs from the last index down, so the indices still to visit stay valid
                // as DeleteInitPt removes entries.
                for (int i = Loading.InitPoints.Count - 1; i >= 0; i--)
                {
                    InitiationPoint ip = Loading.InitPoints[i];
                    if (ip.Selector == selector)
                    {
                        Loading.DeleteInitPt(ip);
                    }
                }
            }

        }

        /// <summary>
        /// Draws nothing when the hole has no owner or is hidden. Every feature except labels also
        /// needs the owner to be an SPBlast whose visibility manager enables that feature.
        /// </summary>
        public override void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
        {

            if (Owner == null || !IsVisible())
                return;

            // The base collar radius is 1 mm in display units; it is enlarged 2.5 times when
            // screenPrint is zero.
            float circleradius = GraphicsUnitConverter.Convert(1, GraphicsUnit.Millimeter, GraphicsUnit.Display);

            if (screenPrint == 0)
            {
                circleradius = circleradius * 2.5f;
            }

            // The grade-point cross arm is always 1 mm in display units, with no screenPrint
            // scaling.
            float crossradius = GraphicsUnitConverter.Convert(1, GraphicsUnit.Millimeter, GraphicsUnit.Display); ;

            // Dash pattern works in display mode - but not in multiply by a 1000 printer mode
            float[] dashPattern = { 10, 10 };

            SPBlast b = Owner as SPBlast;

            // A locked layer overrides the layer colour with red for the collar outline and the
            // default charge pen.
            Color layercol = viewport.CheckPrintColor(_Layer.LayerColor);
            if (_Layer.Locked)
                layercol = viewport.CheckPrintColor(Color.Red);

            // Fill colour: white for an empty hole, green for manually edited loading, aqua for
            // other loaded holes.
            Color innerColor = Color.White;
            if (!Loading.IsHoleEmpty())
                innerColor = Loading.ManuallyEditted ? Color.Green : Color.Aqua;

            // The flag or type indicator is drawn before the collar circle, so the collar circle
            // is painted on top of it; the indicator shows only where it is larger than the
            // collar.
            if (b != null && b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleCollar))
            {
                PrintRenderHoleColourCircle(gr, rect, viewport, screenPrint);
            }

            using (Pen pen = new Pen(layercol))
            {
                if (b != null && b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleCollar))
                {
                    Point ptb = viewport.WorldToRect(_Coords, rect);
                    using (Brush brush = new SolidBrush(viewport.CheckPrintColor(innerColor)))
                    {
                        // The extra 1 in width and height makes the fill and outline share the
                        // same box. Example: a 4-unit radius gives a 9 by 9 box starting 4 units
                        // up and left of the collar point.
                        gr.FillEllipse(brush,
                                       ptb.X - circleradius,
                                       ptb.Y - circleradius,
                                       2 * circleradius + 1,
                                       2 * circleradius + 1
                                       );
                    }
                    gr.DrawEllipse(pen,
                                   ptb.X - circleradius,
                                   ptb.Y - circleradius,
                                   2 * circleradius + 1,
                                   2 * circleradius + 1
                                   );
                }

                // The grade point is drawn as a plus-shaped cross, 2 × crossradius wide and tall,
                // centred on GradePt.
                if (b != null && b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.GradePoint))
                {
                    using (Pen p2 = new Pen(viewport.CheckPrintColor(Color.Black)))
                    {
                        Point pt = viewport.WorldToRect(GradePt, rect);
                        gr.DrawLine(p2, pt.X - crossradius, pt.Y, pt.X + crossradius, pt.Y);
                        gr.DrawLine(p2, pt.X, pt.Y - crossradius, pt.X, pt.Y + crossradius);
                    }
                }

                // The dashed design track is skipped unless both the design collar and the design
                // toe are set.
                if (b != null && b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDesignTrack) && DesignCoords != null && DesignToe != null)
                {
                    using (Pen p3 = new Pen(viewport.CheckPrintColor(Color.Black)))
                    {
                        p3.DashStyle = DashStyle.Custom;
                        p3.DashPattern = dashPattern;
                        gr.DrawLine(p3, viewport.WorldToRect(DesignCoords, rect), viewport.WorldToRect(DesignToe, rect));
                    }
                }

                if (b != null && b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.DippedTrack))
                {
                    // The dipped track, from the collar to ToePt, is drawn only once a measured
                    // length exists.
                    if (MeasuredLength != null)
                    {
                        using (Pen p4 = new Pen(viewport.CheckPrintColor(Color.Blue)))
                        {
                            p4.DashStyle = DashStyle.Custom;
                            p4.DashPattern = dashPattern;
                            gr.DrawLine(p4, viewport.WorldToRect(_Coords, rect), viewport.WorldToRect(ToePt, rect));
                        }
                    }
                }

                // Design decks use the shared pen, reset to the layer line weight when it is above
                // 3 and to 2 otherwise. Each deck gets its own loading colour, drawn between its
                // start and end depths down the hole.
                if (b != null && Charges.Length != 0 && b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Charges))
                {
                    pen.Width = _Layer.LineWeight > 3 ? _Layer.LineWeight : 2;
                    foreach (HoleLoadingDeck d in Loading.Decks)
                    {
                        pen.Color = viewport.CheckPrintColor(LoadingColourLookup.GetDeckColor(d));
                        T3DVector start = GetPointDownHole(d.DeckStart);
                        T3DVector finish = GetPointDownHole(d.DeckEnd);
                        gr.DrawLine(pen, viewport.WorldToRect(start, rect), viewport.WorldToRect(finish, rect));
                    }

                }

                // The actual loading is drawn in red at width 2, and non-explosive decks are
                // skipped, so gaps in the line show inert decks.
                if (b != null && Charges.Length != 0 && b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.ActualChargeTrack))
                {
                    using (Pen p5 = new Pen(viewport.CheckPrintColor(Color.Red), 2))
                    {
                        foreach (HoleLoadingDeck d in ActualLoading.Decks)
                        {
                            if (!d.IsNonExplosive)
                            {
                                T3DVector start = GetPointDownHole(d.DeckStart);
                                T3DVector finish = GetPointDownHole(d.DeckEnd);
                                gr.DrawLine(p5, viewport.WorldToRect(start, rect), viewport.WorldToRect(finish, rect));
                            }
                        }
                    }
                }

                // The deviation line starts at the collar and then follows every survey polyline
                // point in order.
                if (b != null && b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDeviation) && HasBoretrakData() && _Boretrack.TrakPolyline.Count > 0)
                {
                    using (Pen pen1 = new Pen(viewport.CheckPrintColor(Color.Blue), 2))
                    {
                        pen1.DashStyle = DashStyle.Solid;
                        List<Point> points = new List<Point>();
                        points.Add(viewport.WorldToRect(_Coords, rect));
                        foreach (T3DVector pt in _Boretrack.TrakPolyline)
                        {
                            points.Add(viewport.WorldToRect(pt, rect));
                        }
                        gr.DrawLines(pen1, points.ToArray());
                    }
                }

            }

            // Labels depend only on the layer setting, not on the visibility manager, and are
            // drawn after all geometry so they sit on top.
            if (_Layer.ShowLabels)
            {
                Color labelColor = viewport.CheckPrintColor(Color.Black);
                TextBlock textblock = GetLeftTextBlock(labelColor, Color.White, viewport.CheckPrintColor(Color.Blue), viewport.CheckPrintColor(Color.Purple), viewport.CheckPrintColor(Color.Red));
                TextBlock textblock1 = GetRightTextBlock(labelColor, Color.White, viewport.CheckPrintColor(Color.Blue));

                Point pt2;
                // Labels anchor on the grade point only when the collar is hidden and the grade
                // point is shown; otherwise they anchor on the collar.
                if (b != null && !b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleCollar) && b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.GradePoint))
                {
                    pt2 = viewport.WorldToRect(GradePt, rect);
                }
                else
                {
                    pt2 = viewport.WorldToRect(_Coords, rect);
                }

                // Offsets are measured in character cells: the width and height of "A" in the
                // print font, times the configured offset, halved. Example: width 10 and
                // TextXOffset 3 give a 15-unit horizontal offset.
                SizeF size = gr.MeasureString("A", viewport.TextPrintFont);
                int textxoffset = Convert.ToInt32(size.Width * System.Convert.ToSingle(((SPBaseBlast)Owner).HoleVisibilityMgr.TextXOffset) / 2);
                int textyoffset = Convert.ToInt32(size.Height * System.Convert.ToSingle(((SPBaseBlast)Owner).HoleVisibilityMgr.TextYOffset) / 2);

                // The right block gets the negated horizontal offset, so the two blocks mirror
                // each other about the anchor point.
                textblock.PrintRender(gr, viewport, pt2, textxoffset, textyoffset, ((SPBaseBlast)Owner).HoleVisibilityMgr.TextAngle, screenPrint);
                textblock1.PrintRender(gr, viewport, pt2, -textxoffset, textyoffset, ((SPBaseBlast)Owner).HoleVisibilityMgr.TextAngle, screenPrint);
            }
        }

        /// <summary>
        /// Counts the flags that are both set on the hole and enabled for display, from 0 to 4.
        /// This count sets how many pie slices the indicator is split into.
        /// </summary>
        private int CountSegments()
        {
            SPBlast b = Owner as SPBlast;
            int retval = 0;

            if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.FlagBlue) && _Flags[0])
                retval++;
            if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.FlagGreen) && _Flags[1])
                retval++;
            if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.FlagOrange) && _Flags[2])
                retval++;
            if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.FlagRed) && _Flags[3])
                retval++;

            return retval;
        }

        /// <summary>
        /// Draws the coloured indicator under the collar using the first display mode that is
        /// enabled, checked in this order: generic flags, hole types, material types,
        /// electronic-detonator logging exceptions.
        /// </summary>
        private void PrintRenderHoleColourCircle(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
        {
            SPBlast b = Owner as SPBlast;

            // The radius is the user's indicator size times 50 when screenPrint is zero and times
            // 13 otherwise.
            float circleradius = b.UserSettings.HoleFlagsIndicatorSize * 50;
            if (screenPrint != 0)
            {
                circleradius = b.UserSettings.HoleFlagsIndicatorSize * 13;
            }

            // The segment count must use the same flag tests as the loop below, because angles are
            // worked out from it.
            int n = CountSegments();

            Point ptb = viewport.WorldToRect(_Coords, rect);
            RectangleF bounds = new RectangleF(ptb.X - circleradius, ptb.Y - circleradius, 2 * circleradius, 2 * circleradius);

            // The loop maps flag index j to visibility type FlagBlue + j, so flag order and enum
            // order must match.
            if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.FlagsUseGeneric))
            {
                if (n != 0)
                {
                    int i = 0;
                    for (int j = 0; j < _Flags.Length; j++)
                    {
                        SPHoleVisibilityType hvt = (SPHoleVisibilityType)((int)SPHoleVisibilityType.FlagBlue + j);
                        if (b.HoleVisibilityMgr.IsVisible(hvt) && _Flags[j])
                        {
                            // A single visible flag fills the whole disc, and the method then
                            // returns.
                            if (n == 1)
                            {
                                using (Brush brush = new SolidBrush(viewport.CheckPrintColor(b.HoleVisibilityMgr.HoleColors[hvt])))
                                {
                                    gr.FillEllipse(brush, bounds);
                                }
                                // DevUltron:229 - exit on first match
                                return;
                            }
                            else
                            {
                                // The slices are equal and start at 0°. Example: three visible
                                // flags give 0°, 120° and 240°, each 120° wide. Integer arithmetic
                                // is exact here because n is at most 4.
                                float angle = 360 * i / n;
                                float width = 360 / n;
                                using (Brush brush = new SolidBrush(viewport.CheckPrintColor(b.HoleVisibilityMgr.HoleColors[hvt])))
                                {
                                    gr.FillPie(brush, Rectangle.Truncate(bounds), angle, width);
                                }
                                ++i;
                            }
                        }
                    }
                }
            }
            else if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.FlagsUseHoleTypes))
            {
                // The colour key is HoleColourPrim offset by the hole type, so hole-type values
                // must line up with that range of the enum.
                SPHoleVisibilityType hvt = (SPHoleVisibilityType)((int)SPHoleVisibilityType.HoleColourPrim + HoleType);
                if (b.HoleVisibilityMgr.IsVisible(hvt))
                {
                    using (Brush brush = new SolidBrush(viewport.CheckPrintColor(b.HoleVisibilityMgr.HoleColors[hvt])))
                    {
                        gr.FillEllipse(brush, bounds);
                    }
                }
            }
            else if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.FlagsUseMaterialTypes))
            {
                // The colour key is HoleColourBenchrock offset by the material type.
                SPHoleVisibilityType hvt = (SPHoleVisibilityType)((int)SPHoleVisibilityType.HoleColourBenchrock + (int)MaterialType);
                if (b.HoleVisibilityMgr.IsVisible(hvt))
                {
                    using (Brush brush = new SolidBrush(viewport.CheckPrintColor(b.HoleVisibilityMgr.HoleColors[hvt])))
                    {
                        gr.FillEllipse(brush, bounds);
                    }
                }
            }
            else if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.FlagsUseEbsExceptions))
            {
                // The triangle's vertices lie on the indicator circle at 90°, 330° and 210° (0.87
                // ≈ sin 60°), so it is equilateral and points up.
                PointF[] ptfEBS = new PointF[3];
                ptfEBS[0].X = 0;
                ptfEBS[0].Y = -circleradius;
                ptfEBS[1].X = circleradius * 0.87f;
                ptfEBS[1].Y = circleradius / 2;
                ptfEBS[2].X = -circleradius * 0.87f;
                ptfEBS[2].Y = circleradius / 2;
                // Each exception bit draws the same triangle, rotated a further 20° (0°, 20°, …
                // 120°). Before each one the transform is reset to the saved matrix, so rotations
                // never add up.
                Matrix orig_matrix = gr.Transform;
                try
                {
                    // LoggingException is a bit set, and each triangle needs both its bit and its
                    // visibility option.
                    if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.LogExBlockedHole) && (LoggingException & (int)CSCm000EntriesHoleLoggingService.EBSValidationErrorType.BlockedDetonator) != 0)
                    {
                        gr.TranslateTransform(ptb.X, ptb.Y);
                        gr.FillPolygon(Brushes.Purple, ptfEBS);
                    }
                    if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.LogExExtraDet) && (LoggingException & (int)CSCm000EntriesHoleLoggingService.EBSValidationErrorType.ExtraDetonator) != 0)
                    {
                        gr.Transform = orig_matrix;
                        gr.TranslateTransform(ptb.X, ptb.Y);
                        gr.RotateTransform(20, MatrixOrder.Prepend);
                        gr.FillPolygon(Brushes.Green, ptfEBS);
                    }
                    if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.LogExExtraHole) && (LoggingException & (int)CSCm000EntriesHoleLoggingService.EBSValidationErrorType.ExtraHole) != 0)
                    {
                        gr.Transform = orig_matrix;
                        gr.TranslateTransform(ptb.X, ptb.Y);
                        gr.RotateTransform(40, MatrixOrder.Prepend);
                        gr.FillPolygon(Brushes.DarkGreen, ptfEBS);
                    }
                    if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.LogExMissingDet) && (LoggingException & (int)CSCm000EntriesHoleLoggingService.EBSValidationErrorType.MissingDetonator) != 0)
                    {
                        gr.Transform = orig_matrix;
                        gr.TranslateTransform(ptb.X, ptb.Y);
                        gr.RotateTransform(60, MatrixOrder.Prepend);
                        gr.FillPolygon(Brushes.Orange, ptfEBS);
                    }
                    if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.LogExNoLog) && (LoggingException & (int)CSCm000EntriesHoleLoggingService.EBSValidationErrorType.Unlogged) != 0)
                    {
                        gr.Transform = orig_matrix;
                        gr.TranslateTransform(ptb.X, ptb.Y);
                        gr.RotateTransform(80, MatrixOrder.Prepend);
                        gr.FillPolygon(Brushes.Red, ptfEBS);
                    }
                    if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.LogExNotDrilled) && (LoggingException & (int)CSCm000EntriesHoleLoggingService.EBSValidationErrorType.NotDrilled) != 0)
                    {
                        gr.Transform = orig_matrix;
                        gr.TranslateTransform(ptb.X, ptb.Y);
                        gr.RotateTransform(100, MatrixOrder.Prepend);
                        gr.FillPolygon(Brushes.Blue, ptfEBS);
                    }
                    if (b.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.LogExDeleted) && (LoggingException & (int)CSCm000EntriesHoleLoggingService.EBSValidationErrorType.Deleted) != 0)
                    {
                        gr.Transform = orig_matrix;
                        gr.TranslateTransform(ptb.X, ptb.Y);
                        gr.RotateTransform(120, MatrixOrder.Prepend);
                        gr.FillPolygon(Brushes.Red, ptfEBS);
                    }
                }
                finally
                {
                    // Restoring the transform in finally keeps later drawing on this Graphics
                    // unrotated even if a fill throws.
                    gr.Transform = orig_matrix;
                }
            }

        }

        public override void BeforePaste()
        {
            base.BeforePaste();
            // Force new guid
            _Guid = new Guid();
        }

        public override void AfterPaste()
        {
            base.AfterPaste();
            // Only an identifier that is still the default value gets a freshly generated Guid;
            // one assigned after BeforePaste is kept.
            if (_Guid == new Guid())
                _Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Re-runs the loading rules after a deck edit, with initiator times saved before and
        /// restored after, so rule changes do not lose the timing set on initiation points.
        /// </summary>
        public void AfterDeckEdit()
        {
            SaveInitiatorTimes();
            BlastContext.Context.SPDesignData.LoadingRules.ApplyRules(this.Loading, this, false, true, out _, out _);
            RestoreInitiatorTimes();
            this.SetUnassignedTimes();
            this.UpdateGolddetsAfterEdit(true);
        }

        /// <summary>
        /// Abandoned or undrilled holes are emptied outright. Otherwise the design-data ReapplyRule
        /// switch picks between checking the rules on a copy and rewriting the loading itself.
        /// </summary>
        public override void ReapplyRules(bool applyToEmpty, bool overwriteManual)
        {
            if (IsAbandoned || NotDrilled)
            {
                Loading.EmptyHole();
                return;
            }

            // With reapplication off, manual loading is still rebuilt from its template, while
            // rule-driven loading is only checked.
            if (!BlastContext.Context.SPDesignData.ReapplyRule)
            {
                if (Loading.ManuallyEditted)
                {
                    ApplyManualLoadingRule(overwriteManual);
                    RuleApplied();
                    return;
                }
                AddBackFill(Backfill);
                // The rules run on a clone, so the hole's loading is not changed; if the outcome
                // differs, HoleDataUpdated is called.
                HoleLoading loadingTest = (HoleLoading)Loading.Clone();
                bool applied = BlastContext.Context.SPDesignData.LoadingRules.ApplyRules(loadingTest, this, true, true, out _, out _);
                if (applied)
                {
                    if (!Loading.IsSame(loadingTest))
                    {
                        HoleDataUpdated();
                    }
                }
            }
            else
                if (BlastContext.Context.SPDesignData.ReapplyRule && (!Loading.IsEmpty || applyToEmpty))
            {
                // Exempt holes containing loggging data
                if (!Loading.ContainsLoggedDets())
                {
                    if (Loading.ManuallyEditted)
                    {
                        ApplyManualLoadingRule(overwriteManual);
                    }
                    else
                    {
                        SaveInitiatorTimes();
                        // Initiator times are saved before the rules rewrite the loading and
                        // restored afterwards, as in AfterDeckEdit.
                        bool applied = BlastContext.Context.SPDesignData.LoadingRules.ApplyRules(this.Loading, this, true, true, out _, out _);
                        if (applied)
                        {
                            // After a successful rule pass the manual template is emptied, then
                            // the loading is checked and any backfill beyond the tolerance for
                            // this hole type is trimmed.
                            LoadingTemplate.EmptyHole();
                            CheckForValidLoadingElseClear(false);
                            if (UseBackfill)
                            {
                                this.Loading.RemoveExcessBackfill(BlastContext.Context.SPDesignData.GetBackfillTolerance(HoleType));
                            }
                        }
                        RestoreInitiatorTimes();
                        this.SetUnassignedTimes();
                        this.UpdateGolddetsAfterEdit(true);
                    }
                    CalcInholeTiming();
                }
                else
                {
                    AddBackFill(Backfill);
                }

            }
        }

        /// <summary>
        /// Does nothing unless a non-empty loading template exists. Otherwise it copies the
        /// template into the loading, marks it manual with the hole's diameter, and fits its length
        /// to the hole.
        /// </summary>
        private void ApplyManualLoadingRule(bool overwriteManual)
        {
            if (LoadingTemplate != null && !LoadingTemplate.IsEmpty)
            {
                // Save times of initiation points, loading will be wiped
                SaveInitiatorTimes();
                // AssignData replaces the loading with the template, which is why initiator times
                // are saved just before it.
                this.Loading.AssignData(LoadingTemplate);
                if (overwriteManual)
                {
                    BlastContext.Context.SPDesignData.LoadingRules.ApplyRules(this.Loading, this, false, true, out _, out _);
                    // Unprogram holes because ALC/Atlas DLL sets logging times while KBE always sets 0s, we should do it here for consistency
                    this.Loading.UnProgramEBS();
                }

                RestoreInitiatorTimes();
                this.SetUnassignedTimes();
                this.Loading.LoadingType = HoleLoadingType.ltManual;
                this.Loading.Diameter = this.Diameter;
                this.Loading.SetManualLoading();
                this.UpdateGolddetsAfterEdit(true);
                // Lengths are compared with a 0.001 tolerance. Example: template 10, hole 9.5
                // means truncating to 9.5 and re-running the rules; hole 12 means stretching the
                // loading to 12 and adding 2 of backfill if that passes the tolerance; a hole
                // between 9.999 and 10.001 is left as it is.
                if (this.Length < this.LoadingTemplate.Length - 0.001)
                {
                    // loading too long, truncate
                    SaveInitiatorTimes();
                    this.Loading.TruncateWithoutDelete(this.Length);
                    BlastContext.Context.SPDesignData.LoadingRules.ApplyRules(this.Loading, this, false, true, out _, out _);
                    RestoreInitiatorTimes();
                    this.SetUnassignedTimes();
                    this.UpdateGolddetsAfterEdit(true); ;
                    // Decks shortened to under 0.001 by the truncation are removed.
                    this.Loading.DeleteZeroDecks(0.001);
                }
                else if (this.Length >= this.LoadingTemplate.Length + 0.001)
                {
                    // Loading shorter than hole, resize loading 
                    this.Loading.Length = this.Length;
                    if (UseBackfill && this.Length - this.LoadingTemplate.Length > GetBackfillTol())
                    {
                        AddBackFill(this.Length - this.LoadingTemplate.Length);
                    }
                }
            }
        }

        /// <summary>
        /// The water depth and wet sides are cleared together when the water depth is within 0.01
        /// of the bottom or below it. Example: length 10 and depth 9.995 clear both; depth 9.98
        /// keeps them.
        /// </summary>
        public override void AfterLengthChange(bool applyToEmpty = true, bool applyToManual = true)
        {
            // make sure dewatering length is also shorter
            if (this.DepthToWaterEx != null)
            {
                if (this.DepthToWaterEx.Value > this.Length - 0.01)
                {
                    this.DepthToWaterEx = null;
                    this.WetSidesEx = null;
                }
            }

            // Rules are re-run after the water data is adjusted, with the given flags.
            ReapplyRules(applyToEmpty, applyToManual);
            CalcInholeTiming();
        }

        private void SpecialManualLoadedBackFillRule()
        {
            // Not manual loaded, or not using backfill
            if (!(this.Loading.ManuallyEditted && this.UseBackfill))
                return;
            AddBackFill(Backfill);
        }

        /// <summary>
        /// Lengths that are negative or below the backfill tolerance become 0.
        /// </summary>
        private void AddBackFill(double alen)
        {
            if (alen < 0)
                alen = 0;
            if (alen < GetBackfillTol())
                alen = 0;

            string template = Loading.TemplateName;

            // If last deck is backfill - just set length
            HoleLoadingDeck d;
            // A trailing stemming deck is reused and set to the new length, even 0. A new deck is
            // appended only for a positive length, so a zero request never adds a deck.
            if (Loading.NumDecks > 0 && Loading.Decks[Loading.NumDecks - 1].IsStemming && Loading.Decks[Loading.NumDecks - 1].DeckType == HoleDeckType.Stemming)
            {
                d = Loading.Decks[Loading.NumDecks - 1];
                d.Length = alen;
            }
            else
            {
                if (alen > 0)
                {
                    d = Loading.AddDeck(Loading.NumDecks, HoleDeckType.Stemming);
                    // The backfill resource is applied only when a backfill resource ID is
                    // configured.
                    if (BlastContext.Context.BaseDesignData.BackfillRID != "")
                    {
                        // DevUltron:1356 - Should always be set on this, not just when deck resized
                        d.Explosive = ((RMResourceMgr)BlastContext.Context.Resources).GetResource(BlastContext.Context.BaseDesignData.BackfillRID) as ExplResource;
                    }
                    d.Length = alen;
                }
            }
            // The template name read before the deck edit is written back, so the call leaves it
            // unchanged; deck positions are then updated after the length change.
            Loading.TemplateName = template;
            Loading.UpdatePositions();
        }

        /// <summary>
        /// Finds the down-hole point for a charge counted upwards from the last charge on a
        /// horizon, where charge 0 means the same as 1.
        /// </summary>
        public T3DVector GetEncoderPathPosition(int horizon, int charge)
        {
            double measured_distance = 0;
            if (charge == 0)
                charge = 1;

            int seg = -1;
            // The search runs backwards, so seg is the highest-index charge on the horizon.
            for (int i = Charges.Length - 1; i >= 0; i--)
            {
                if (Charges[i].Horizon == horizon)
                {
                    seg = i;
                    break;
                }
            }
            // Steps back charge − 1 entries from seg, without checking that the entry is on the
            // same horizon. MidLocation is scaled by hole length. Example: horizons [1,1,2,2,2],
            // horizon 2, charge 2 give index 3, and a MidLocation of 0.6 on a 20 m hole gives 12.
            // With no match, or an index below zero, the distance stays 0.
            if ((seg > -1) && (seg - charge + 1 >= 0))
                measured_distance = Charges[seg - charge + 1].MidLocation * Length;

            return GetPointDownHole(measured_distance, false);
        }

        /// <summary>
        /// Creates a hole at a collar point from design data, gives it the next hole ID, adds it to
        /// the owner, drills it and records the add for undo.
        /// </summary>
        public static SPHole AddHole(IEntityOwner owner, T3DVector location, HoleDesignData holeData, Guid guid, bool useRL = false)
        {
            SPHole hole;
            hole = new SPHole(location, holeData, guid);
            // New holes go on the layer with ID 2, and the shared next hole ID is advanced by one
            // after it is taken.
            hole.Layer = owner.LayerManager.LayerByID(2);
            hole.HoleID = BlastContext.Context.SPDesignData.NextHoleID;
            BlastContext.Context.SPDesignData.NextHoleID = ChangeHoleIDHole(BlastContext.Context.SPDesignData.NextHoleID, 1);

            // The collar elevation is replaced by the design RL only when advanced drilling is
            // enabled and the caller asks for it.
            if (SPFeatures.AdvDrilling && useRL)
                hole.Coords.Z = holeData.RL;
            owner.AddEntity(hole);
            // The design grade is the collar Z minus the vertical drop of the length without
            // subdrill, and never above the collar. Example: Z 100, angle 0, length 12, subdrill 1
            // give 89.
            if (hole.DrillMethod != DrillingMethodType.TrackDrill)
                hole.DesignGradeRL = Math.Min(hole.Coords.Z, hole.Coords.Z - Math.Cos(hole.DesignAngle.Value) * (hole.DesignLength.Value - (hole.DesignSubDrill == null ? 0f : hole.DesignSubDrill.Value)));

            // With both options set, the hole is drilled first with both turned off and then again
            // with both on.
            if (holeData.MaintainTrack && holeData.DrillFromBench)
            {
                hole.DrillFromBench = false;
                hole.MaintainTrack = false;
                hole.DrillHole();
                hole.DrillFromBench = true;
                hole.MaintainTrack = true;
                hole.DrillHole();
            }
            else
            {
                hole.DrillHole();
            }
            hole.Invalidate();
            owner.UndoManager.MarkForAddUndo(hole);
            return hole;
        }

        /// <summary>
        /// Creates a hole from its collar and toe, and returns null when they are less than 0.1
        /// apart.
        /// </summary>
        public static SPHole AddHole(IEntityOwner owner, T3DVector location, T3DVector toeLocation, HoleDesignData holeData, Guid guid)
        {
            if (T3DVector.Distance3D(location, toeLocation) < 0.1)
                return null;

            // Discover holeangle
            SPHole hole = new SPHole(location, holeData, guid);
            hole.Layer = owner.LayerManager.LayerByID(2);
            hole.HoleID = BlastContext.Context.SPDesignData.NextHoleID;
            BlastContext.Context.SPDesignData.NextHoleID = ChangeHoleIDHole(BlastContext.Context.SPDesignData.NextHoleID, 1);

            // The design length and the actual length are both set to the collar-to-toe distance.
            hole.DrillMethod = DrillingMethodType.MarkCollarDipSurvey;
            hole.DesignLength = T3DVector.Distance3D(location, toeLocation);
            hole.Length = T3DVector.Distance3D(location, toeLocation);
            // The angle from vertical is the arc cosine of the height drop over length: collar Z
            // 100 and toe Z 90, 10 apart, give 0. Bearing, set next, is π/2 − atan2(dy, dx): 0 for
            // a toe due north, π/2 for due east. It is not wrapped, so a toe due west gives −π/2.
            hole.DesignAngle = Math.Acos((location.Z - toeLocation.Z) / hole.Length);
            //DevUltron:534 - the convention for bearing is that it is 90 degrees off the Y axis.
            //Bearing east/west = 90/270
            //Bearing north/south = 0/180
            hole.DesignBearing = Math.PI / 2 - Math.Atan2(toeLocation.Y - location.Y, toeLocation.X - location.X);
            owner.AddEntity(hole);
            hole.DrillHole();
            // Best-available data is refreshed before SliceDir copies Bearing, so SliceDir matches
            // the bearing after the refresh.
            hole.UpdateBestAvailableData(false, false);
            //DevUltron:534 - the fix to define the bearing properly, makes the slicedir be incorrect
            //any snapshots being taken on this hole will see it off by 90 degrees so set slicedir = bearing
            hole.SliceDir = hole.Bearing;
            hole.Invalidate();
            // This add is recorded on the global context's undo manager; the other overload uses
            // the owner's.
            BlastContext.Context.UndoManager.MarkForAddUndo(hole);
            return hole;
        }
    }
}

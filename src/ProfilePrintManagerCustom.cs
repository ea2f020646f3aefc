/*
 * Builds a DevExpress print document for a blast: a front page with a summary table and a scaled
 * plan overview, then a page block for every hole in the list. Each block holds a properties strip
 * plus whichever of the profile, face, horizontal slice and data-table elements the caller chose.
 * The constructor fixes units, orientation and margins, then builds the document once; margin and
 * page-setting change events rebuild it through CreateDocument until Dispose detaches them. Layout
 * walks a page-sized rectangle down the document and inserts a page break at its bottom after each
 * block, and data-table overflow pushes it further pages down. The view methods share _PrintScale,
 * which the image helpers read afterwards.
 */
using Galmevo.EVLibrary;
using Galmevo.CommonDesign;
using Galmevo.RMLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using DevExpress.XtraPrinting;
using DevExpress.Utils;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Data;
using System.Linq;
using System.IO;
using Adapa.Utils;
using Galmevo.SPCommon.Printing;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
    /// <summary>
    /// The constructor stores the lists, option sets and printing system as given references, so
    /// the next rebuild reads their current contents; Dispose leaves the printing system itself for
    /// the caller to dispose.
    /// </summary>
    public class ProfilePrintManagerCustom : IDisposable
    {
        /// <summary>
        /// Each member switches on one per-hole block in CreateDetail_Holes, and the set of chosen
        /// members also decides how the page width and height are shared out.
        /// </summary>
        public enum ProfilePrintCustomElements
        {
            ProfileView,
            FaceView,
            HorizontalSliceView,
            DataTable
        }

        /// <summary>
        /// Printed in list order, one page block per hole after the front page.
        /// </summary>
        private readonly List<SPHole> _Holes;
        
        private readonly SPBlast _Blast;
        private readonly EVOpenGLControl _Viewport;
        private readonly List<EVPolyline> _Contours;
        /// <summary>
        /// Text size handed to every print viewport; the constructor replaces the initial 3.5 with
        /// its argument.
        /// </summary>
        private readonly double _TextSize = 3.5;
        /// <summary>
        /// When true and a hole has a DevProfile, the properties strip and data table read that
        /// profile instead of BaseProfile.
        /// </summary>
        private readonly bool _UseHoleDev;
        private readonly bool _BlackAndWhite;
        /// <summary>
        /// Scale of the most recent profile, face or horizontal view drawn. Each view overwrites
        /// it, and CreateProfileImage and CreateProfileImageMF draw with whatever value it holds at
        /// that moment.
        /// </summary>
        private double _PrintScale;
        private readonly Set<ProfilePrintOptions> _UserOptionsProfile;
        private readonly Set<ProfilePrintOptions> _UserOptionsFace;
        private readonly Set<ProfilePrintOptions> _UserOptionsHorizontal;
        /// <summary>
        /// Chosen per-hole elements, tested again and again in CreateDetail_Holes to size and place
        /// each rectangle.
        /// </summary>
        private readonly Set<ProfilePrintCustomElements> _Elements;
        public PaperKind _PaperKind;

        /// <summary>
        /// Both the target of all drawing and the source of the change events that start a rebuild.
        /// </summary>
        private readonly PrintingSystem _PrintingSystem;
        public ProfilePrintManagerCustom(PrintingSystem ps, EVOpenGLControl viewport, double textSize, bool blackAndWhite, bool useHoleDev, List<SPHole> holes, SPBlast blast, List<EVPolyline> contours, Set<ProfilePrintOptions> userOptionsProfile, Set<ProfilePrintOptions> userOptionsFace, Set<ProfilePrintOptions> userOptionsHorizontal, Set<ProfilePrintCustomElements> elements)
        {
            _PrintingSystem = ps;
            _Viewport = viewport;
            _TextSize = textSize;
            _BlackAndWhite = blackAndWhite;
            _UseHoleDev = useHoleDev;

            _Holes = holes;
            _Blast = blast;
            _Contours = contours;
            _UserOptionsProfile = userOptionsProfile;
            _UserOptionsFace = userOptionsFace;
            _UserOptionsHorizontal = userOptionsHorizontal;
            _Elements = elements;

            // Document units must be set before any layout, because MM converts millimetres into
            // the same Document units the graph uses.
            _PrintingSystem.Graph.PageUnit = GraphicsUnit.Document;
            _PrintingSystem.PageSettings.Landscape = true;
            // The handlers are attached only after this call, so any change events raised while
            // the defaults are applied don't start a rebuild before the first explicit
            // CreateDocument.
            DefaultSettings();

            _PrintingSystem.AfterMarginsChange += printingSystem1_AfterMarginsChange;
            _PrintingSystem.PageSettingsChanged += printingSystem1_PageSettingsChanged;

            // Builds the first version of the document; later versions come from the two change
            // handlers.
            CreateDocument();
        }

        /// <summary>
        /// Has no body; DefaultSettings and both change handlers call it just before a rebuild.
        /// </summary>
        public void SettingsChanged()
        {
        }

        protected void DefaultSettings()
        {
            // Sets a margin of 40 on every side and keeps the landscape orientation the
            // constructor already set.
            if (_PrintingSystem != null)
            {
                _PrintingSystem.PageSettings.LeftMargin = 40;
                _PrintingSystem.PageSettings.TopMargin = 40;
                _PrintingSystem.PageSettings.RightMargin = 40;
                _PrintingSystem.PageSettings.BottomMargin = 40;
                _PrintingSystem.PageSettings.LeftMargin = 40;
                _PrintingSystem.PageSettings.Landscape = true;
            }
            SettingsChanged();
        }

        private void CreateDocument()
        {
            // Begin and End bracket every brick drawn through Graph, and each call lays out the
            // whole document again from the current fields.
            _PrintingSystem.Begin();
            BrickGraphics gr = _PrintingSystem.Graph;
            BrickStringFormat sf = new BrickStringFormat(System.Drawing.StringAlignment.Near, System.Drawing.StringAlignment.Center);
            gr.StringFormat = sf;
            gr.BorderColor = System.Drawing.SystemColors.ControlDark;
            // Default font for bricks that don't set their own. DrawSummaryTable replaces it with
            // an 8 pt font, which stays on the graph afterwards.
            gr.Font = new Font("Tahoma", 10, FontStyle.Regular);
            CreateDetail(gr);
            _PrintingSystem.End();
        }

        private void CreateDetail(BrickGraphics gr)
        {
            // Bricks below are placed by absolute Y in the detail area, and later pages are
            // reached by adding whole page heights to Y.
            gr.Modifier = BrickModifier.Detail;

            // pageRect is the printable area of one page at the origin and never moves. drawRect
            // starts as a copy and is shifted down one page height at a time as each block is
            // finished.
            RectangleF pageRect = new RectangleF(new PointF(0.0F, 0.0F), _PrintingSystem.Graph.ClientPageSize);
            RectangleF drawRect = new RectangleF(pageRect.Location, pageRect.Size);

            // drawRect is passed by ref so the hole pages start where the front page left off.
            CreateDetail_FrontPage(gr, pageRect, ref drawRect);
            CreateDetail_Holes(gr, pageRect, ref drawRect);
        }

        private void CreateDetail_FrontPage(BrickGraphics gr, RectangleF pageRect, ref RectangleF drawRect)
        {
            // The summary block is fixed at 100 by 36 mm in the top-left corner, which fits the
            // six 6 mm rows that DrawSummaryTable draws.
            RectangleF summaryRectangle = new RectangleF(drawRect.Left, drawRect.Top, MM(100), MM(36));

            DrawSummaryTable(gr, summaryRectangle);

            // The overview takes the full remaining height under the summary and the page width
            // less one unit.
            SizeF overviewSize = new SizeF(drawRect.Width - 1, drawRect.Height - summaryRectangle.Height);
            RectangleF overviewRectangle = new RectangleF(new PointF(drawRect.Left, drawRect.Top + summaryRectangle.Height), overviewSize);

            // The hole argument is null here, while DrawOverview passes one. Baseline is cleared
            // before the extents are taken, and the grid is then set from those extents.
            var owner = new ProfileOverviewOwner(_Blast, _Contours, null);
            owner.Baseline = null;
            var ext = owner.GetExtents();
            owner.SetGrid(ext);

            // Picks the axis that fills its side first and scales to 90% of that side. Example: a
            // 2000 by 1500 unit area with extents X 200 and Y 100 gives ratios of 0.0667 for Y and
            // 0.1 for X. Y is smaller, so the scale is 2000 / 200 * 0.90 = 9, which fills 1800 of
            // the width and 900 of the height.
            double dScale = ext.YExtent / overviewRectangle.Height < ext.XExtent / overviewRectangle.Width ? overviewRectangle.Width / ext.XExtent * 0.90 : overviewRectangle.Height / ext.YExtent * 0.90;
            OverviewPrintScaleViewport viewport = new OverviewPrintScaleViewport(Convert.ToInt32(overviewSize.Width), Convert.ToInt32(overviewSize.Height), owner.GetTransform(), dScale, _TextSize, _BlackAndWhite);
            PrintablePanelBrick overviewBrick = new PrintablePanelBrick(owner, viewport, null, AfterBrickPaint, null);
            gr.DrawBrick(overviewBrick, overviewRectangle);
            // Breaks at the bottom of the front page, then moves drawRect down exactly one page
            // for the first hole.
            _PrintingSystem.InsertPageBreak(drawRect.Bottom);
            drawRect.Offset(0f, pageRect.Height);
        }

        private void CreateDetail_Holes(BrickGraphics gr, RectangleF pageRect, ref RectangleF drawRect)
        {
            // Each pass lays out one hole from drawRect's current top, and the end of the loop
            // moves drawRect to the next page, plus any data-table overflow pages.
            foreach (var hole in _Holes)
            {
                // 15 mm holds the three 5 mm rows of DrawPropertiesTable. Every other element
                // starts at its bottom and uses the page height less this amount.
                float propertiesHeight = MM(15);
                RectangleF propertiesRect = new RectangleF(drawRect.Left, drawRect.Top, pageRect.Width, propertiesHeight);
                DrawPropertiesTable(gr, propertiesRect, hole);

                float dataTableWidth = MM(70);
                // When chosen, the data table is a 70 mm column against the right edge, one unit
                // in, running from the strip to the page bottom. Otherwise it is an empty
                // rectangle, which the face and horizontal widths then ignore.
                var dataTableRect = _Elements.Contains(ProfilePrintCustomElements.DataTable)
                    ? new RectangleF(
                        drawRect.Right - dataTableWidth - 1,
                        propertiesRect.Bottom,
                        dataTableWidth,
                        pageRect.Height - propertiesHeight)
                    : RectangleF.Empty;

                RectangleF profileRect = RectangleF.Empty;
                if (_Elements.Contains(ProfilePrintCustomElements.ProfileView))
                {
                    //this width includes the tables, i.e. without the tables the width would be 140mm
                    var profileWidth = _Elements.Contains(ProfilePrintCustomElements.DataTable) ? MM(70) : MM(140);
                    // There are three cases. Next to a face or horizontal view, the profile takes
                    // a fixed 70 mm (140 mm without a data table). With only the data table, it
                    // fills up to the table's left edge. On its own, it spans the full page width.
                    if (_Elements.Contains(ProfilePrintCustomElements.FaceView) || _Elements.Contains(ProfilePrintCustomElements.HorizontalSliceView))
                    {
                        profileRect = new RectangleF(
                            drawRect.Left,
                            propertiesRect.Bottom,
                            profileWidth,
                            pageRect.Height - propertiesHeight);
                    }
                    else if (_Elements.Contains(ProfilePrintCustomElements.DataTable))
                    {
                        profileRect = new RectangleF(
                            drawRect.Left,
                            propertiesRect.Bottom,
                            dataTableRect.Left - drawRect.Left,
                            pageRect.Height - propertiesHeight);
                    }
                    else
                    {
                        profileRect = new RectangleF(
                            drawRect.Left,
                            propertiesRect.Bottom,
                            pageRect.Width,
                            pageRect.Height - propertiesHeight);
                    }
                }

                RectangleF faceRect = RectangleF.Empty;
                RectangleF horizontalRect = RectangleF.Empty;
                // The face and horizontal views share one column. It starts after the profile (or
                // at the page's left edge) and ends at the table's left edge (or the page's right
                // edge). Example on a 3000 unit wide page with all four elements: MM(70) is about
                // 827, so the table starts near 2172, the profile covers 0 to 827 and the column
                // is about 1345 wide. When both views are chosen, each gets half the height.
                if (_Elements.Contains(ProfilePrintCustomElements.FaceView) || _Elements.Contains(ProfilePrintCustomElements.HorizontalSliceView))
                {
                    //x offset depends on whether profile view is also shown
                    var x = _Elements.Contains(ProfilePrintCustomElements.ProfileView) ? profileRect.Right : pageRect.Left;

                    //width depends on whether data table is also shown
                    var width = _Elements.Contains(ProfilePrintCustomElements.DataTable) ? dataTableRect.Left - x : pageRect.Right - x;

                    //height depends on whether both face and horizontal views are shown
                    var height = _Elements.Contains(ProfilePrintCustomElements.FaceView) && _Elements.Contains(ProfilePrintCustomElements.HorizontalSliceView)
                        ? (pageRect.Height - propertiesHeight) / 2
                        : (pageRect.Height - propertiesHeight);

                    if (_Elements.Contains(ProfilePrintCustomElements.FaceView))
                    {
                        faceRect = new RectangleF(x, propertiesRect.Bottom, width, height);
                    }

                    //y offset depends on whether face view is also shown
                    var y = _Elements.Contains(ProfilePrintCustomElements.FaceView) ? (propertiesRect.Bottom + drawRect.Bottom) / 2 : propertiesRect.Bottom;
                    // When the face view is present, y is the midpoint between the strip bottom
                    // and the page bottom, which puts the horizontal view directly under a
                    // half-height face view; otherwise y starts at the strip.
                    if (_Elements.Contains(ProfilePrintCustomElements.HorizontalSliceView))
                    {
                        horizontalRect = new RectangleF(x, y, width, height);
                    }
                }

                // Rectangles of unchosen elements stay Empty, and each drawing method also returns
                // early on an empty rectangle.
                if (_Elements.Contains(ProfilePrintCustomElements.ProfileView))
                {
                    DrawProfileView(gr, profileRect, hole);
                }

                if (_Elements.Contains(ProfilePrintCustomElements.FaceView))
                {
                    DrawFaceView(gr, faceRect, hole);
                }

                if (_Elements.Contains(ProfilePrintCustomElements.HorizontalSliceView))
                {
                    DrawHorizontalSliceView(gr, horizontalRect, hole);
                }

                if (_Elements.Contains(ProfilePrintCustomElements.DataTable))
                {
                    // overflow counts the extra pages the table ran onto. Moving drawRect that
                    // many pages makes the page break below land after the table's last page.
                    // Example: a table filling two and a half pages returns 2, so the next hole
                    // begins three pages down.
                    DrawDataTableView(gr, dataTableRect, pageRect, hole, out var overflow);
                    if (overflow > 0)
                    {
                        drawRect.Offset(0f, overflow * pageRect.Height);
                    }
                }
                // Every hole ends with a break and a one-page move, even when only the strip was
                // drawn.
                _PrintingSystem.InsertPageBreak(drawRect.Bottom);
                drawRect.Offset(0f, pageRect.Height);
            }
        }

        private void DrawPropertiesTable(BrickGraphics gr, RectangleF rect, SPHole hole)
        {
            if (rect.IsEmpty)
            {
                return;
            }
            // Called with the _UseHoleDev choice before any of the hole's values are read below.
            hole.CalculateAverageHoleData(_UseHoleDev);
            float height = MM(5);
            // A narrow ID column takes one fifteenth of the width, then four equal groups follow,
            // each split 60/40 between label and value cells. Example: a width of 3000 gives
            // firstWidth 200, w 700, label cells of 420 and value cells of 280.
            float firstWidth = rect.Width / 15;
            float w = (rect.Width - firstWidth) / 4;
            float colWidth = w * 0.6f;

            //store the current font
            var originalFont = new Font(gr.Font, gr.Font.Style);
            //set the favoured font for the properties table
            gr.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            // The union rectangle groups the cells drawn up to EndUnionRect. The original font was
            // copied first so it can be restored after this 8 pt table.
            gr.BeginUnionRect();
            DrawCentredString(gr, rect, Properties.StrResources.stHoleId, 0f, 0f, firstWidth, height);
            // The hole ID sits under its heading and spans the two lower rows (height * 2).
            DrawCentredString(gr, rect, hole.HoleID, 0f, height, firstWidth, height * 2);

            //column 1
            var x = firstWidth + 0 * w;
            DrawCentredString(gr, rect, Properties.StrResources.stProfilePrintHeading57, x, 0 * height, colWidth, height);
            DrawCentredString(gr, rect, Properties.StrResources.stProfilePrintHeading58, x, 1 * height, colWidth, height);
            DrawCentredString(gr, rect, Properties.StrResources.stProfilePrintHeading59, x, 2 * height, colWidth, height);
            //column 2
            x = firstWidth + 1 * w;
            DrawCentredString(gr, rect, Properties.StrResources.stProfilePrintHeading60, x, 0 * height, colWidth, height);
            DrawCentredString(gr, rect, Properties.StrResources.stProfilePrintHeading61, x, 1 * height, colWidth, height);
            DrawCentredString(gr, rect, Properties.StrResources.stProfilePrintHeading44, x, 2 * height, colWidth, height);

            //column 3
            x = firstWidth + 2 * w;
            DrawCentredString(gr, rect, Properties.StrResources.stProfilePrintHeading62, x, 0 * height, colWidth, height);
            DrawCentredString(gr, rect, Properties.StrResources.stProfilePrintHeading63, x, 1 * height, colWidth, height);
            DrawCentredString(gr, rect, Properties.StrResources.stProfilePrintHeading64, x, 2 * height, colWidth, height);

            //column 4
            x = firstWidth + 3 * w;
            DrawCentredString(gr, rect, Properties.StrResources.stProfilePrintHeading65, x, 0 * height, colWidth, height);
            DrawCentredString(gr, rect, Properties.StrResources.stProfilePrintHeading66, x, 1 * height, colWidth, height);
            DrawCentredString(gr, rect, Properties.StrResources.stProfilePrintHeading67, x, 2 * height, colWidth, height);

            // Value cells take the remaining 40% of each group and are placed right after the
            // label cell.
            float validColWidth = w - colWidth;

            //column 1
            x = firstWidth + 0 * w + colWidth;
            DrawCentredString(gr, rect, UnitsMgr.DisplayStrWithUnits(hole.GetDesignData().MinBurden, UnitType.Distance, "f1"), x, 0 * height, validColWidth, height);
            DrawCentredString(gr, rect, UnitsMgr.DisplayStrWithUnits(hole.GetDesignData().Burden, UnitType.Distance, "f1"), x, 1 * height, validColWidth, height);
            DrawCentredString(gr, rect, UnitsMgr.DisplayStrWithUnits(hole.GetDesignData().MaxBurden, UnitType.Distance, "f1"), x, 2 * height, validColWidth, height);

            //column 2
            x = firstWidth + 1 * w + colWidth;
            DrawCentredString(gr, rect, UnitsMgr.DisplayStrWithUnits(hole.GetDesignData().BenchHeight, UnitType.Distance, "f1"), x, 0 * height, validColWidth, height);
            DrawCentredString(gr, rect, UnitsMgr.DisplayStrWithUnits(hole.Length, UnitType.Distance, "f1"), x, 1 * height, validColWidth, height);
            DrawCentredString(gr, rect, UnitsMgr.DisplayStrWithUnits(hole.SliceDir, UnitType.Degree, "f0"), x, 2 * height, validColWidth, height);

            double localX, localY;
            // Position relative to the hole's row; a hole without a row shows 0.0 for both values.
            if (hole.Row != null)
            {
                hole.Row.GetLocalCoords(hole.Coords, out localX, out localY, out _);
            }
            else
            {
                localX = 0.0;
                localY = 0.0;
            }

            //column 3
            x = firstWidth + 2 * w + colWidth;
            DrawCentredString(gr, rect, UnitsMgr.DisplayStrWithUnits(localX, UnitType.Distance, "f1"), x, 0 * height, validColWidth, height);
            DrawCentredString(gr, rect, UnitsMgr.DisplayStrWithUnits(localY, UnitType.Distance, "f1"), x, 1 * height, validColWidth, height);
            DrawCentredString(gr, rect, UnitsMgr.DisplayStrWithUnits(hole.HoleDesignMeanArea(), UnitType.Area, "f1"), x, 2 * height, validColWidth, height);

            //column 4
            var profile = hole.DevProfile != null && _UseHoleDev ? hole.DevProfile : hole.BaseProfile;
            // profile is DevProfile only when it exists and _UseHoleDev is set, otherwise
            // BaseProfile. Average burden comes from the edited statistics when the edited array
            // has entries, else from the plain vertical statistics. With no profile, the cell
            // shows 0.
            BurdenValRec burdenStatRec = null;
            if (profile != null)
            {
                burdenStatRec = profile.EditVertBurdenArray.Count > 0
                    ? profile.EditVertBurdenStat
                    : profile.VertBurdenStat;
            }

            double newToeBurden = 0.0, newToeBurdenDist = 0.0, maxBurden = 0.0, maxDist = 0.0;
            // Passes the hole's stemming depth, falling back to the design stemming when that
            // depth is zero, together with the collar height above the grade point.
            double dBenchHeight = hole.StemmingDepth() == 0 ? hole.GetDesignData().Stemming : hole.StemmingDepth();
            double dStartHt = hole.Coords.Z - hole.GradePt.Z;
            // Uses the same profile choice as above. If the chosen profile is missing, all four
            // values stay 0.0. They are filled in the order maxBurden, maxDist, newToeBurden,
            // newToeBurdenDist.
            if (hole.DevProfile == null || !_UseHoleDev)
            {
                if (hole.BaseProfile != null)
                {
                    hole.BaseProfile.SetMaxMinValues(out maxBurden, out maxDist, out newToeBurden, out newToeBurdenDist, dBenchHeight, dStartHt);
                }
            }
            else if (hole.DevProfile != null)
            {
                hole.DevProfile.SetMaxMinValues(out maxBurden, out maxDist, out newToeBurden, out newToeBurdenDist, dBenchHeight, dStartHt);
            }
            x = firstWidth + 3 * w + colWidth;
            // Values go into the fourth group: average burden first, then the toe and maximum rows
            // as "burden at distance" text.
            DrawCentredString(gr, rect, UnitsMgr.DisplayStrWithUnits(burdenStatRec != null ? burdenStatRec.AvgBurden : 0, UnitType.Distance, "f1"), x, 0 * height, validColWidth, height);
            DrawCentredString(gr, rect, $"{UnitsMgr.DisplayStrWithUnits(newToeBurden, UnitType.Distance, "f1")} at {UnitsMgr.DisplayStrWithUnits(newToeBurdenDist, UnitType.Distance, "f1")}", x, 1 * height, validColWidth, height);
            DrawCentredString(gr, rect, $"{UnitsMgr.DisplayStrWithUnits(maxBurden, UnitType.Distance, "f1")} at {UnitsMgr.DisplayStrWithUnits(maxDist, UnitType.Distance, "f1")}", x, 2 * height, validColWidth, height);

            // Closes the union group; restoring the saved font means the following bricks keep the
            // report font.
            gr.EndUnionRect();
            //reset to the rest of the report's font
            gr.Font = originalFont;
        }

        private void DrawCentredString(BrickGraphics gr, RectangleF rect, string s, float left, float top, float width, float height)
        {
            // left and top are offsets inside rect. Every cell gets black text, borders on all
            // sides and centring in both directions.
            TextBrick txtbrickHeading26 = gr.DrawString(s, Color.Black, new RectangleF(rect.Left + left, rect.Top + top, width, height), BorderSide.All);
            txtbrickHeading26.HorzAlignment = HorzAlignment.Center;
            txtbrickHeading26.VertAlignment = VertAlignment.Center;
        }

        private void DrawProfileView(BrickGraphics gr, RectangleF rect, SPHole hole)
        {
            #region "Profile View"
            if (rect.IsEmpty)
            {
                return;
            }

            // The owner is built from this view's own option set, title resource and grid flag,
            // with the perpendicular burden type.
            var owner = frmProfileToolWorkbox.ProfileImageOwner(hole, _UserOptionsProfile, BurdenValRec.BurdenType.Perpendicular, Properties.StrResources.stProfilePrintCustomProfile, _UserOptionsProfile.Contains(ProfilePrintOptions.ShowGrid));

            var ext = owner.GetExtents();

            // Uses the same 90% fit as the front page, with HorizExtent across and ZExtent down.
            // The result goes into the shared _PrintScale rather than a local.
            _PrintScale = (ext.ZExtent / rect.Height) < (ext.HorizExtent / rect.Width) ? rect.Width / ext.HorizExtent * 0.90 : rect.Height / ext.ZExtent * 0.90;

            // Apart from the options and title, orientation is the only argument that differs
            // between the three view methods.
            ProfilePrintScaleViewport viewport = frmProfileToolWorkbox.ProfileImageViewport(hole, rect.Width, rect.Height, _PrintScale, _TextSize, _BlackAndWhite, frmProfileToolWorkbox.ProfileViewOrientation.Profile);

            // AfterBrickPaint frames the view with a black rectangle; BeforeBrickPaint draws
            // nothing.
            PrintablePanelBrick ProfileBrick = new PrintablePanelBrick(owner, viewport, BeforeBrickPaint, AfterBrickPaint, null);
            gr.DrawBrick(ProfileBrick, rect);
            #endregion
        }

        private void DrawFaceView(BrickGraphics gr, RectangleF rect, SPHole hole)
        {
            #region "Face View"
            if (rect.IsEmpty)
            {
                return;
            }

            // Follows the same steps as DrawProfileView, using the face option set, its title and
            // the Face orientation; it also overwrites _PrintScale.
            var owner = frmProfileToolWorkbox.ProfileImageOwner(hole, _UserOptionsFace, BurdenValRec.BurdenType.Perpendicular, Properties.StrResources.stProfilePrintCustomFace, _UserOptionsFace.Contains(ProfilePrintOptions.ShowGrid));

            var ext = owner.GetExtents();

            _PrintScale = (ext.ZExtent / rect.Height) < (ext.HorizExtent / rect.Width) ? rect.Width / ext.HorizExtent * 0.90 : rect.Height / ext.ZExtent * 0.90;

            ProfilePrintScaleViewport viewport = frmProfileToolWorkbox.ProfileImageViewport(hole, rect.Width, rect.Height, _PrintScale, _TextSize, _BlackAndWhite, frmProfileToolWorkbox.ProfileViewOrientation.Face);

            PrintablePanelBrick ProfileBrick = new PrintablePanelBrick(owner, viewport, BeforeBrickPaint, AfterBrickPaint, null);
            gr.DrawBrick(ProfileBrick, rect);
            #endregion
        }

        private void DrawHorizontalSliceView(BrickGraphics gr, RectangleF rect, SPHole hole)
        {
            #region "Horizontal Slice View"
            if (rect.IsEmpty)
            {
                return;
            }

            // Horizontal counterpart of the same pattern. Views are drawn profile, face,
            // horizontal, so when several are shown, _PrintScale keeps the horizontal view's
            // value.
            var owner = frmProfileToolWorkbox.ProfileImageOwner(hole, _UserOptionsHorizontal, BurdenValRec.BurdenType.Perpendicular, Properties.StrResources.stProfilePrintCustomHorizontal, _UserOptionsHorizontal.Contains(ProfilePrintOptions.ShowGrid));

            var ext = owner.GetExtents();

            _PrintScale = (ext.ZExtent / rect.Height) < (ext.HorizExtent / rect.Width) ? rect.Width / ext.HorizExtent * 0.90 : rect.Height / ext.ZExtent * 0.90;

            ProfilePrintScaleViewport viewport = frmProfileToolWorkbox.ProfileImageViewport(hole, rect.Width, rect.Height, _PrintScale, _TextSize, _BlackAndWhite, frmProfileToolWorkbox.ProfileViewOrientation.Horizontal);

            PrintablePanelBrick ProfileBrick = new PrintablePanelBrick(owner, viewport, BeforeBrickPaint, AfterBrickPaint, null);
            gr.DrawBrick(ProfileBrick, rect);
            #endregion
        }

        private void DrawOverview(BrickGraphics gr, RectangleF overviewRect, SPHole hole)
        {
            #region "Overview"
            // Same steps as the front-page overview, but the owner receives a hole and Baseline is
            // not cleared.
            var owner = new ProfileOverviewOwner(_Blast, _Contours, hole);
            var ext = owner.GetExtents();
            owner.SetGrid(ext);

            double dScale = ext.YExtent / overviewRect.Height < ext.XExtent / overviewRect.Width ? overviewRect.Width / ext.XExtent * 0.90 : overviewRect.Height / ext.YExtent * 0.90;
            // Convert.ToInt32 rounds each float size to the nearest integer, with halves going to
            // even, for the viewport's pixel size.
            OverviewPrintScaleViewport viewport = new OverviewPrintScaleViewport(Convert.ToInt32(overviewRect.Width), Convert.ToInt32(overviewRect.Height), owner.GetTransform(), dScale, _TextSize, _BlackAndWhite);
            PrintablePanelBrick overviewBrick = new PrintablePanelBrick(owner, viewport, null, AfterBrickPaint, null);
            gr.DrawBrick(overviewBrick, overviewRect);
            #endregion
        }

        private float MM(float mm)
        {
            // Document units are 1/300 inch, so MM(25.4) returns 300 and MM(5) about 59.06.
            return GraphicsUnitConverter.Convert(mm, GraphicsUnit.Millimeter, GraphicsUnit.Document);
        }

        #region Front Page   
        private void DrawSummaryTable(BrickGraphics gr, RectangleF rect)
        {
            // Keeps the same font family at 8 pt. This font remains on the graph after the method
            // returns, so DrawPropertiesTable saves and restores this one.
            gr.Font = new Font(gr.Font.FontFamily, 8.0f, FontStyle.Regular);
            gr.BeginUnionRect();
            // Two columns: 25 mm labels, and values in the rest of rect (75 mm for the front
            // page); six rows, each 6 mm high.
            float labelWidth = MM(25);
            float valueWidth = rect.Width - labelWidth;
            float firstColX = rect.Left;
            float secondColX = firstColX + labelWidth;
            float rowHeight = MM(6);
            float currentRowY = rect.Top;

            gr.DrawString(Properties.StrResources.stProfilePrintHeading36, new RectangleF(firstColX, currentRowY, labelWidth, rowHeight));
            // Only the file name part of the blast's data file path is printed.
            gr.DrawString(Path.GetFileName(_Blast.DataFileMgr.Filename), new RectangleF(secondColX, currentRowY, valueWidth, rowHeight));

            currentRowY += rowHeight;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading37, new RectangleF(firstColX, currentRowY, labelWidth, rowHeight));
            // A missing survey time prints as an empty cell; "D" is the long date pattern of the
            // current culture.
            gr.DrawString(_Blast.BlastHeader.SurveyTime == null ? "" : _Blast.BlastHeader.SurveyTime.Value.ToString("D"), new RectangleF(secondColX, currentRowY, valueWidth, rowHeight));

            currentRowY += rowHeight;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading38, new RectangleF(firstColX, currentRowY, labelWidth, rowHeight));
            gr.DrawString(_Blast.BlastHeader.Surveyer, new RectangleF(secondColX, currentRowY, valueWidth, rowHeight));

            currentRowY += rowHeight;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading39, new RectangleF(firstColX, currentRowY, labelWidth, rowHeight));
            gr.DrawString(_Blast.BlastHeader.Mine, new RectangleF(secondColX, currentRowY, valueWidth, rowHeight));

            currentRowY += rowHeight;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading40, new RectangleF(firstColX, currentRowY, labelWidth, rowHeight));
            gr.DrawString(_Blast.FileHeader.Title, new RectangleF(secondColX, currentRowY, valueWidth, rowHeight));

            currentRowY += rowHeight;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading41, new RectangleF(firstColX, currentRowY, labelWidth, rowHeight));
            gr.DrawString(_Blast.BlastHeader.ProfileComment, new RectangleF(secondColX, currentRowY, valueWidth, rowHeight));

            // Closes the union group of the twelve label and value bricks.
            gr.EndUnionRect();
        }
        #endregion

        #region DrawDataTablePage
        private void DrawDataTableView(BrickGraphics gr, RectangleF rect, RectangleF pageRect, SPHole hole, out int overflow)
        {
            // overflow starts at 0, so the early return reports no extra pages.
            overflow = 0;
            RectangleF recttable = rect;
            float lineheight = MM(5);
            //adjust down 5mm to make room for the page headings
            var adjustedRect = new RectangleF(rect.Left, rect.Top + lineheight, rect.Width, rect.Height - lineheight);
            // Rows that fit below the heading row, by integer division of truncated sizes.
            // Example: a table 2200 units high gives (int)2140 / (int)59 = 36 rows.
            var linesperpage = (int)adjustedRect.Height / (int)lineheight;

            //header
            var headerWidth = MM(15);
            // Four headings, each 15 mm wide, on the first line of the table; only the table's
            // first page carries them.
            gr.DrawString(Properties.StrResources.stProfilePrintHeading20, new RectangleF(rect.Left + MM(0), rect.Top + MM(0), headerWidth, MM(5)));
            gr.DrawString(Properties.StrResources.stProfilePrintHeading22, new RectangleF(rect.Left + 1 * headerWidth, rect.Top + MM(0), headerWidth, MM(5))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading26, new RectangleF(rect.Left + 2 * headerWidth, rect.Top + MM(0), headerWidth, MM(5))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading30, new RectangleF(rect.Left + 3 * headerWidth, rect.Top + MM(0), headerWidth, MM(5))).HorzAlignment = HorzAlignment.Center;

            double fMinBurdenDef = hole.GetDesignData().MinBurden;
            double fMaxBurdenDef = hole.GetDesignData().MaxBurden;
            var profile = hole.DevProfile != null && _UseHoleDev ? hole.DevProfile : hole.BaseProfile;
            var items = profile?.EditVertBurdenArray;
            // With no edited burden array, only the headings are printed.
            if (items == null)
            {
                return;
            }
            // Rows start one line down, under the headings, measured from rect.Top.
            float currentRowYAsPrinted = lineheight;
            for (int i = 0; i < items.Count; i++)
            {
                string strDistance = "";
                double fDistance = items[i].Dist;
                // Distances within 0.001 of zero are left blank.
                if (Math.Abs(fDistance) > 0.001)
                {
                    strDistance = UnitsMgr.Convert(fDistance, UnitType.Distance).ToString("F1");
                }
                double fBurden = profile.EditVertBurdenArray[i].Burden;
                double fBurdenBelow = profile.EditVertBurdenArray[i].VertMinDist;
                double fBurdenAbove = profile.EditVertBurdenArray[i].AbsVertMinDist;

                gr.DrawString(strDistance, new RectangleF(rect.Left + MM(0), rect.Top + currentRowYAsPrinted, MM(15), MM(5)));
                // All three burden columns pass alwaysDraw as true, so in-range values print
                // without highlighting instead of being left out.
                DrawActualBurdenString(gr, fBurden, fMinBurdenDef, fMaxBurdenDef, true, new RectangleF(rect.Left + 1 * headerWidth, rect.Top + currentRowYAsPrinted, MM(15), MM(5)));
                DrawActualBurdenString(gr, fBurdenBelow, fMinBurdenDef, fMaxBurdenDef, true, new RectangleF(rect.Left + 2 * headerWidth, rect.Top + currentRowYAsPrinted, MM(15), MM(5)));
                DrawActualBurdenString(gr, fBurdenAbove, fMinBurdenDef, fMaxBurdenDef, true, new RectangleF(rect.Left + 3 * headerWidth, rect.Top + currentRowYAsPrinted, MM(15), MM(5)));
                currentRowYAsPrinted += lineheight;

                //if we have gone off the page, then stop drawing on this page and draw the rest on the next page
                if (currentRowYAsPrinted + lineheight > rect.Height)
                {
                    // When the next row would not fit inside rect.Height, rect moves one page down
                    // and rows restart under the heading line. Example: with a height of 2000 and
                    // a 59.06 line, 32 rows print before the move and overflow becomes 1.
                    rect.Offset(0, pageRect.Height);
                    currentRowYAsPrinted = lineheight;
                    overflow++;
                }
            }

            // Vertical text, centred both ways, for the deck labels.
            BrickStringFormat bsf = new BrickStringFormat(System.Drawing.StringFormatFlags.DirectionVertical, System.Drawing.StringAlignment.Center, System.Drawing.StringAlignment.Center);

            // Skips decks whose clipped rectangle is empty. Stemming decks, and every deck in
            // black-and-white mode, print black; others print red.
            void drawExplosiveDeckString(HoleLoadingDeck bs, RectangleF rr)
            {
                if (rr.IsEmpty)
                {
                    return;
                }
                Color color = bs.Explosive.Stemming || _BlackAndWhite ? Color.Black : Color.Red;

                TextBrick textBrick = gr.DrawString(bs.Explosive.Name, color, rr, BorderSide.All);
                textBrick.StringFormat = bsf;
            }
            if (items.Count > 0)
            {
                // toe is the distance of the last row. fFirstCol is the first row's distance and
                // serves as the distance per printed line when converting deck distances to Y.
                double toe = items[items.Count - 1].Dist;
                double fFirstCol = items[0].Dist;
                foreach (var bs in hole.FinalLoading.Decks)
                {

                    // Decks are read in order, and the loop stops at the first one starting past
                    // the toe, so any decks after it are not drawn.
                    if (bs.DeckStart > toe) break;
                    // Example: with fFirstCol 0.5 and a 59.06 line, a deck starting at 3.0 lands 6
                    // lines down, at Y of about 354. Its length is clamped so it ends at the toe.
                    float dStartY = (float)(bs.DeckStart * lineheight / fFirstCol);
                    double dBottom = Math.Min(toe, bs.DeckEnd);
                    float dLength = (float)((dBottom - bs.DeckStart) * lineheight / fFirstCol);
                    // Integer division by the row-area height gives the table page holding the
                    // deck's top and its bottom, so a deck crossing a page boundary is drawn on
                    // each page it touches.
                    int topCol = (int)dStartY / (int)adjustedRect.Height;
                    int bottomCol = (int)(dStartY + dLength) / (int)adjustedRect.Height;
                    for (int j = topCol; j <= bottomCol; j++)
                    {
                        #region draw charge text
                        // The distance at which page j begins is linesperpage lines of fFirstCol
                        // each; for example, with 36 lines at 0.5 spacing, page 1 starts at 18.0.
                        float dPageAdjust = (float)(j * linesperpage * fFirstCol);
                        float dStartYAdjusted = (float)((bs.DeckStart - dPageAdjust) * lineheight / fFirstCol);
                        // rr is the deck on page j, in a 10 mm column to the right of the four
                        // data columns. rect2 is that page's row area, and Intersect clips rr to
                        // it, leaving an empty rectangle when they don't overlap.
                        RectangleF rr = new RectangleF(rect.Left + 4 * headerWidth, adjustedRect.Top + j * pageRect.Height + dStartYAdjusted, MM(10), dLength);
                        RectangleF rect2 = new RectangleF(rect.Left + 4 * headerWidth, adjustedRect.Top + j * pageRect.Height, MM(10), linesperpage * lineheight);
                        rr.Intersect(rect2);
                        drawExplosiveDeckString(bs, rr);
                        #endregion
                    }
                }
            }
        }

        private void DrawActualBurdenString(BrickGraphics gr, double actual, double fMinBurdenDef, double fMaxBurdenDef, bool alwaysDraw, RectangleF rect)
        {
            string strActual;
            // 9999 draws an empty brick, and -999 counts as no value. Any value at or below 0.001
            // prints as blank text.
            if (actual == 9999)
            {
                TextBrick textBrick = gr.DrawString("", rect);
            }
            else
            {
                strActual = actual != -999 && actual > 0.001 ? UnitsMgr.Convert(actual, UnitType.Distance).ToString("F1") : "";
                // Below the design minimum the cell is yellow, or light gray in black-and-white.
                // Example with a minimum of 3.0 and a maximum of 4.5: 2.8 is highlighted, 5.0 gets
                // the above-maximum colour, and 4.0 prints plain only when alwaysDraw is true. A
                // zero value still takes this branch, with blank text, when the minimum is
                // positive.
                if (actual != -999 && actual < fMinBurdenDef)
                {
                    TextBrick textBrick = gr.DrawString(strActual, rect);
                    textBrick.HorzAlignment = HorzAlignment.Far; // Drawing Actual Toe Burden values above the grid that are less than the def min burden;
                    textBrick.BackColor = _BlackAndWhite ? Color.LightGray : Color.Yellow;
                }
                else if (actual != -999 && actual > fMaxBurdenDef)
                {
                    // Above the design maximum the cell is light blue, or gray in black-and-white.
                    // A -999 value with alwaysDraw false draws no brick at all.
                    TextBrick textBrick = gr.DrawString(strActual, rect);
                    textBrick.HorzAlignment = HorzAlignment.Far; // Drawing Actual Toe Burden values that are greater than the def max burden;
                    textBrick.BackColor = _BlackAndWhite ? Color.Gray : Color.LightBlue;
                }
                else if (alwaysDraw)
                {
                    TextBrick textBrick = gr.DrawString(strActual, rect);
                    textBrick.HorzAlignment = HorzAlignment.Far; // Drawing Actual Toe Burden values within the limits
                }
            }
        }
        #endregion

        #region Profile Page 1
        private void DrawProfileSummary(BrickGraphics gr, RectangleF rect, SPHole hole)
        {
            // Draws a three-column block: labels in the first 35 mm, design values up to x25, and
            // actual values from x25 to the right edge.
            gr.Font = new Font(gr.Font.FontFamily, 8.0f, FontStyle.Regular);
            TextBrick textBrick;
            float x1 = rect.Left;
            float x2 = rect.Left + MM(35);
            float x25 = (x2 + rect.Right) / 2;
            float x3 = rect.Right;
            // Row tops: a 7 mm heading row, then nine 5 mm rows from 7 mm to 47 mm.
            float r1 = rect.Top, r2 = rect.Top + MM(7), r3 = rect.Top + MM(12), r4 = rect.Top + MM(17), r5 = rect.Top + MM(22), r6 = rect.Top + MM(27), r7 = rect.Top + MM(32), r8 = rect.Top + MM(37), r9 = rect.Top + MM(42), r10 = rect.Top + MM(47);
            float height1 = MM(7);
            float height2 = MM(5);
            // Heading row; the middle heading is kept on one line with NoWrap and centred.
            gr.BeginUnionRect(); gr.DrawString(Properties.StrResources.stProfilePrintHeading35, new RectangleF(x1, r1, x2 - x1, height1)); textBrick = gr.DrawString(Properties.StrResources.stProfilePrintHeading21, new RectangleF(x2, r1, x25 - x2, height1)); textBrick.StringFormat = textBrick.StringFormat.ChangeFormatFlags(System.Drawing.StringFormatFlags.NoWrap); textBrick.HorzAlignment = HorzAlignment.Center; gr.DrawString(Properties.StrResources.stProfilePrintHeading23, new RectangleF(x25, r1, rect.Right - x25, height1)).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading12, new RectangleF(x1, r2, x2 - x1, height2));
            gr.DrawString(Properties.StrResources.stProfilePrintHeading11, new RectangleF(x1, r3, x2 - x1, height2));
            gr.DrawString(Properties.StrResources.stProfilePrintHeading9, new RectangleF(x1, r4, x2 - x1, height2));
            gr.DrawString(Properties.StrResources.stProfilePrintHeading10a, new RectangleF(x1, r5, x2 - x1, height2));
            gr.DrawString(Properties.StrResources.stProfilePrintHeading42, new RectangleF(x1, r6, x2 - x1, height2));
            gr.DrawString(Properties.StrResources.stProfilePrintHeading43, new RectangleF(x1, r7, x2 - x1, height2));
            gr.DrawString(Properties.StrResources.stProfilePrintHeading45, new RectangleF(x1, r8, x2 - x1, height2));
            gr.DrawString(Properties.StrResources.stProfilePrintHeading46, new RectangleF(x1, r9, x2 - x1, height2));
            gr.DrawString(Properties.StrResources.stProfilePrintHeading44, new RectangleF(x1, r10, x2 - x1, height2));
            gr.Font = new Font(gr.Font.FontFamily, 14.0f);
            // The hole ID is drawn in 14 pt over the first heading cell, right aligned, with a
            // transparent background and border so the heading underneath stays visible. The font
            // is then set to 10 pt and stays there.
            textBrick = gr.DrawString(hole.HoleID, new RectangleF(x1, r1, x2 - x1, height1)); textBrick.HorzAlignment = HorzAlignment.Far; textBrick.Style.BackColor = Color.Transparent; textBrick.Style.BorderColor = Color.Transparent;
            gr.Font = new Font(gr.Font.FontFamily, 10.0f);
            double localX, localY;
            if (hole.Row != null)
            {
                hole.Row.GetLocalCoords(hole.Coords, out localX, out localY, out _);
            }
            else
            {
                localX = 0.0;
                localY = 0.0;
            }
            // Design length and angle print blank when the hole has none.
            gr.DrawString(hole.DesignLength != null ? UnitsMgr.Convert((double)hole.DesignLength, UnitType.Distance).ToString("f1") : "", new RectangleF(x2, r2, x25 - x2, height2)).HorzAlignment = HorzAlignment.Far;
            gr.DrawString(hole.DesignAngle != null ? UnitsMgr.Convert((double)hole.DesignAngle, UnitType.Angle).ToString("f1") : "", new RectangleF(x2, r3, x25 - x2, height2)).HorzAlignment = HorzAlignment.Far;
            gr.DrawString(UnitsMgr.Convert(localX, UnitType.Distance).ToString("f1"), new RectangleF(x2, r4, x25 - x2, height2)).HorzAlignment = HorzAlignment.Far;
            gr.DrawString(UnitsMgr.Convert(localY, UnitType.Distance).ToString("f1"), new RectangleF(x2, r5, x25 - x2, height2)).HorzAlignment = HorzAlignment.Far;
            gr.DrawString(UnitsMgr.DisplayStrWithUnits(hole.SliceDir, UnitType.Degree, "f0"), new RectangleF(x2, r10, x25 - x2, height2)).HorzAlignment = HorzAlignment.Far;

            double validToeBurden, validNewToeBurden, maxBurden, toeBurdenDist;
            validToeBurden = 0;
            validNewToeBurden = 0;
            maxBurden = 0;
            toeBurdenDist = 0;
            validToeBurden = 0;
            double dBenchHeight = hole.StemmingDepth() == 0 ? hole.GetDesignData().Stemming : hole.StemmingDepth();
            double dStartHt = hole.Coords.Z - hole.GradePt.Z;
            // Here DevProfile is used whenever it exists, regardless of _UseHoleDev; with neither
            // profile, the values stay 0.
            if (hole.DevProfile == null)
            {
                if (hole.BaseProfile != null)
                {
                    hole.BaseProfile.SetMaxMinValues(out maxBurden, out validToeBurden, out validNewToeBurden, out toeBurdenDist, dBenchHeight, dStartHt);
                }
            }
            else if (hole.DevProfile != null)
            {
                hole.DevProfile.SetMaxMinValues(out maxBurden, out validToeBurden, out validNewToeBurden, out toeBurdenDist, dBenchHeight, dStartHt);
            }

            // These two rows span both value columns, each printed as "value @ distance".
            gr.DrawString(string.Format("{0} @ {1}", UnitsMgr.DisplayStrWithUnits(validNewToeBurden, UnitType.Distance, "f1"), UnitsMgr.DisplayStrWithUnits(toeBurdenDist, UnitType.Distance, "f1")), new RectangleF(x2, r6, x3 - x2, height2)).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(string.Format("{0} @ {1}", UnitsMgr.DisplayStrWithUnits(maxBurden, UnitType.Distance, "f1"), UnitsMgr.DisplayStrWithUnits(validToeBurden, UnitType.Distance, "f1")), new RectangleF(x2, r7, x3 - x2, height2)).HorzAlignment = HorzAlignment.Center;

            // The absolute values from the workbox reuse the same variables for the next two rows.
            frmProfileToolWorkbox.SetAbsoluteMaxMinValues(hole, out maxBurden, out validToeBurden, out validNewToeBurden, out toeBurdenDist, dBenchHeight, dStartHt);
            gr.DrawString(string.Format("{0} @ {1}", UnitsMgr.DisplayStrWithUnits(validNewToeBurden, UnitType.Distance, "f1"), UnitsMgr.DisplayStrWithUnits(toeBurdenDist, UnitType.Distance, "f1")), new RectangleF(x2, r8, x3 - x2, height2)).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(string.Format("{0} @ {1}", UnitsMgr.DisplayStrWithUnits(maxBurden, UnitType.Distance, "f1"), UnitsMgr.DisplayStrWithUnits(validToeBurden, UnitType.Distance, "f1")), new RectangleF(x2, r9, x3 - x2, height2)).HorzAlignment = HorzAlignment.Center;

            // Measured length and angle fill the actual column only when HasBoretrakData is true;
            // otherwise empty bricks keep those cells in the union group.
            if (hole.HasBoretrakData())
            {
                gr.DrawString(UnitsMgr.Convert(hole.Length, UnitType.Distance).ToString("f1"), new RectangleF(x25, r2, x3 - x25, height2)).HorzAlignment = HorzAlignment.Far;
                gr.DrawString(UnitsMgr.Convert(hole.Angle, UnitType.Angle).ToString("f1"), new RectangleF(x25, r3, x3 - x25, height2)).HorzAlignment = HorzAlignment.Far;
            }
            else
            {
                gr.DrawString("", new RectangleF(x25, r2, x3 - x25, height2));
                gr.DrawString("", new RectangleF(x25, r3, x3 - x25, height2));
            }

            // Empty bricks complete the remaining actual-column cells.
            gr.DrawString("", new RectangleF(x25, r4, x3 - x25, height2));
            gr.DrawString("", new RectangleF(x25, r5, x3 - x25, height2));
            gr.DrawString("", new RectangleF(x25, r10, x3 - x25, height2)).HorzAlignment = HorzAlignment.Far;
            gr.EndUnionRect();
        }

        private void DrawProfileTable(BrickGraphics gr, SPHole hole, ref Rectangle rect, int pageRectHeight)
        {
            TextBrick textBrick;

            // rTable keeps the starting position, because rect is moved by the page break and the
            // deck labels must line up with the first page.
            var rTable = rect;
            float lineHeight = MM(5);
            // Two heading rows: distance first, then three 30 mm groups, each split into two 15 mm
            // sub-columns.
            gr.DrawString(Properties.StrResources.stProfilePrintHeading20, new RectangleF(rect.Left + MM(0), rect.Top + MM(5), MM(15), MM(5)));
            gr.DrawString(Properties.StrResources.stProfilePrintHeading22, new RectangleF(rect.Left + MM(15), rect.Top + MM(0), MM(30), MM(5))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading26, new RectangleF(rect.Left + MM(45), rect.Top + MM(0), MM(30), MM(5))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading30, new RectangleF(rect.Left + MM(75), rect.Top + MM(0), MM(30), MM(5))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading21, new RectangleF(rect.Left + MM(15), rect.Top + MM(5), MM(15), MM(5))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading23, new RectangleF(rect.Left + MM(30), rect.Top + MM(5), MM(15), MM(5))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading21, new RectangleF(rect.Left + MM(45), rect.Top + MM(5), MM(15), MM(5))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading23, new RectangleF(rect.Left + MM(60), rect.Top + MM(5), MM(15), MM(5))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading21, new RectangleF(rect.Left + MM(75), rect.Top + MM(5), MM(15), MM(5))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(Properties.StrResources.stProfilePrintHeading23, new RectangleF(rect.Left + MM(90), rect.Top + MM(5), MM(15), MM(5))).HorzAlignment = HorzAlignment.Center;

            double fMinBurdenDef = hole.GetDesignData().MinBurden;
            double fMaxBurdenDef = hole.GetDesignData().MaxBurden;

            int iProfileRecNumber = 0;
            if (hole.BaseProfile != null)
            {
                iProfileRecNumber = hole.BaseProfile.EditVertBurdenArray.Count;
            }
            int iDevProfileRecNumber = 0;
            if (hole.DevProfile != null)
            {
                iDevProfileRecNumber = hole.DevProfile.EditVertBurdenArray.Count;
            }
            // Rows follow whichever profile has more records; on a tie, the base profile's
            // distances are used.
            int iNumber = iDevProfileRecNumber > iProfileRecNumber ? iDevProfileRecNumber : iProfileRecNumber;
            var items = iDevProfileRecNumber > iProfileRecNumber ? hole.DevProfile.EditVertBurdenArray : hole.BaseProfile.EditVertBurdenArray;

            // When the records don't fit, only floor((height - 30) / line) - 1 rows come before
            // the break. Example: a height of 1500 and a 59.06 line give floor(24.9) - 1 = 23, so
            // with 40 records the break comes after row index 23.
            int iNumberOfValidItem = iNumber > Math.Floor((double)((rect.Height - 30) / lineHeight)) ? Convert.ToInt32(Math.Floor((double)((rect.Height - 30) / lineHeight))) - 1 : iNumber;

            float currentRowYAsPrinted = lineHeight;
            for (int i = 0; i < iNumber; i++)
            {
                string strDistance = "", strBurden = "", strBurdenAbove = "", strBurdenBelow = "";
                double fBurdenAbove;
                double fBurdenBelow;
                double fBurden;
                double fDistance = items[i].Dist;
                if (Math.Abs(fDistance) > 0.001)
                {
                    strDistance = UnitsMgr.Convert(fDistance, UnitType.Distance).ToString("F1");
                }
                // Base columns: burden shows when above 0.001. The two minimum distances show only
                // below the design minimum, the second also only above 0.001, and -999 never
                // prints.
                if (i < iProfileRecNumber)
                {
                    fBurden = hole.BaseProfile.EditVertBurdenArray[i].Burden;
                    if (fBurden != -999 && fBurden > 0.001)
                    {
                        strBurden = UnitsMgr.Convert(fBurden, UnitType.Distance).ToString("F1");
                    }
                    fBurdenAbove = hole.BaseProfile.EditVertBurdenArray[i].VertMinDist;
                    if (fBurdenAbove != -999 && fBurdenAbove < fMinBurdenDef)
                    {
                        strBurdenAbove = UnitsMgr.Convert(fBurdenAbove, UnitType.Distance).ToString("F1");
                    }
                    fBurdenBelow = hole.BaseProfile.EditVertBurdenArray[i].AbsVertMinDist;
                    if (fBurdenBelow != -999 && fBurdenBelow < fMinBurdenDef && fBurdenBelow > 0.001)
                    {
                        strBurdenBelow = UnitsMgr.Convert(fBurdenBelow, UnitType.Distance).ToString("F1");
                    }
                }
                // Deviation values fall back to -999 beyond the deviation record count, which
                // DrawActualBurdenString turns into a blank cell or no cell.
                double fToeBurdenAbove = i < iDevProfileRecNumber ? hole.DevProfile.EditVertBurdenArray[i].Burden : -999;
                double fToeBurdenBelow = i < iDevProfileRecNumber ? hole.DevProfile.EditVertBurdenArray[i].VertMinDist : -999;
                double fToeBurdenAboveAbs = i < iDevProfileRecNumber ? hole.DevProfile.EditVertBurdenArray[i].AbsVertMinDist : -999;
                // Y is advanced before drawing, so the first data row sits two lines down, under
                // both heading rows.
                currentRowYAsPrinted += lineHeight;

                gr.DrawString(strDistance, new RectangleF(rect.Left + MM(0), rect.Top + currentRowYAsPrinted, MM(15), MM(5)));
                gr.DrawString(strBurden, new RectangleF(rect.Left + MM(15), rect.Top + currentRowYAsPrinted, MM(15), MM(5)));
                DrawActualBurdenString(gr, fToeBurdenAbove, fMinBurdenDef, fMaxBurdenDef, true, new RectangleF(rect.Left + MM(30), rect.Top + currentRowYAsPrinted, MM(15), MM(5)));

                gr.DrawString(strBurdenAbove, new RectangleF(rect.Left + MM(45), rect.Top + currentRowYAsPrinted, MM(15), MM(5)));
                DrawActualBurdenString(gr, fToeBurdenBelow, fMinBurdenDef, fMaxBurdenDef, false, new RectangleF(rect.Left + MM(60), rect.Top + currentRowYAsPrinted, MM(15), MM(5)));

                gr.DrawString(strBurdenBelow, new RectangleF(rect.Left + MM(75), rect.Top + currentRowYAsPrinted, MM(15), MM(5)));
                DrawActualBurdenString(gr, fToeBurdenAboveAbs, fMinBurdenDef, fMaxBurdenDef, false, new RectangleF(rect.Left + MM(90), rect.Top + currentRowYAsPrinted, MM(15), MM(5)));

                // Breaks at most once: rect moves one page down and rows restart at the top of the
                // next page, without headings.
                if (iNumberOfValidItem != iNumber && i == iNumberOfValidItem)
                {
                    rect.Offset(0, pageRectHeight);
                    currentRowYAsPrinted = 0;
                }
            }

            if (items.Count > 0)
            {
                BrickStringFormat bsf = new BrickStringFormat(System.Drawing.StringFormatFlags.DirectionVertical, System.Drawing.StringAlignment.Center, System.Drawing.StringAlignment.Center);

                double dFirstCol = items[0].Dist;
                foreach (var bs in hole.FinalLoading.Decks)
                {
                    // Deck labels are placed from rTable plus the 10 mm of headings, scaled by the
                    // first distance per line, and are not split across pages. Stemming decks, or
                    // every deck in black-and-white, use the default colour and border; the others
                    // are red with borders.
                    float dStartY = rTable.Top + MM(10) + (float)(bs.DeckStart * lineHeight / dFirstCol);
                    float dLength = (float)(bs.Length * lineHeight / dFirstCol);
                    RectangleF rr = new RectangleF(rect.Left + MM(105), dStartY, MM(10), dLength);
                    if (bs.Explosive.Stemming || _BlackAndWhite)
                    {
                        textBrick = gr.DrawString(bs.Explosive.Name, rr);
                    }
                    else
                    {
                        textBrick = gr.DrawString(bs.Explosive.Name, Color.Red, rr, BorderSide.All);
                    }

                    textBrick.StringFormat = bsf;
                }
            }
            // Leaves rect one page lower, so the caller's next content starts on a fresh page.
            rect.Offset(0, pageRectHeight);
        }
        #endregion

        #region Functions for creating MetaFiles and Images for inclusion in Grid
        private Image CreateProfileImage(SPHole hole, int width, int height, bool showGrid)
        {
            // 32 bpp raster image; the caller owns the returned image and must dispose it.
            Bitmap profileImage = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            using (Graphics imageGraphics = System.Drawing.Graphics.FromImage(profileImage))
            {
                // Draws with the shared _PrintScale, so the result depends on which view method
                // ran last.
                frmProfileToolWorkbox.ProfileImage(imageGraphics, hole, width, height, _UserOptionsProfile, _PrintScale, _TextSize, _BlackAndWhite, showGrid);
            }
            return profileImage;
        }

        private Image CreateProfileImageMF(SPHole hole, int width, int height, bool showGrid)
        {
            try
            {
                // The screen's resolution in pixels and its size in millimetres give the
                // millimetres per pixel needed for the metafile frame, which GDI takes in 0.01 mm
                // units. Example: 1920 pixels over 508 mm with a width of 800 give (int)211.67 =
                // 211, times 100 = 21100.
                var hdcScreen = Adapa.WinForms.MiscWin32Api.GetDC(IntPtr.Zero);
                float horzRes = Adapa.WinForms.MiscWin32Api.GetDeviceCaps(hdcScreen, (int)Adapa.WinForms.MiscWin32Api.DeviceCap.HORZRES);
                float vertRes = Adapa.WinForms.MiscWin32Api.GetDeviceCaps(hdcScreen, (int)Adapa.WinForms.MiscWin32Api.DeviceCap.VERTRES);
                float horzSize = Adapa.WinForms.MiscWin32Api.GetDeviceCaps(hdcScreen, (int)Adapa.WinForms.MiscWin32Api.DeviceCap.HORZSIZE);
                float vertSize = Adapa.WinForms.MiscWin32Api.GetDeviceCaps(hdcScreen, (int)Adapa.WinForms.MiscWin32Api.DeviceCap.VERTSIZE);
                Adapa.WinForms.RECT bounds = new Adapa.WinForms.RECT(0, 0, 100 * (int)(width * horzSize / horzRes), 100 * (int)(height * vertSize / vertRes));
                // The EMF is created in memory (null file name) against the screen DC, which is
                // released straight after.
                var hdcMeta = Adapa.WinForms.MiscWin32Api.CreateEnhMetaFile(hdcScreen, null, ref bounds, "");
                Adapa.WinForms.MiscWin32Api.ReleaseDC(IntPtr.Zero, hdcScreen);

                using (Graphics gMeta = Graphics.FromHdc(hdcMeta))
                {
                    // Same drawing call as the bitmap path, recorded as vector commands instead of
                    // pixels.
                    frmProfileToolWorkbox.ProfileImage(gMeta, hole, width, height, _UserOptionsProfile, _PrintScale, _TextSize, _BlackAndWhite, showGrid);
                }

                var hEmfNew = Adapa.WinForms.MiscWin32Api.CloseEnhMetaFile(hdcMeta);
                // Closing the recorder returns the EMF handle, which is wrapped as a Metafile.
                return new Metafile(hEmfNew, false);
            }
            catch (Exception)
            {
                Adapa.WinForms.AppUtils.LogError("Error creating metafile in profile print");
                // Any failure is logged and the bitmap path is used instead.
                return CreateProfileImage(hole, width, height, showGrid);
            }
        }
        #endregion

        #region Printing methods
        private void printingSystem1_AfterMarginsChange(object sender, MarginsChangeEventArgs e)
        {
            // Margins changed: the whole document is built again so the layout uses the new
            // printable area.
            SettingsChanged();
            CreateDocument();
        }

        private void printingSystem1_PageSettingsChanged(object sender, EventArgs e)
        {
            // Page settings changed, for example orientation or paper: the document is rebuilt the
            // same way.
            SettingsChanged();
            CreateDocument();
        }

        void AfterBrickPaint(Graphics gr, RectangleF rect, object data)
        {
            // The rectangle is truncated and shrunk one unit on each side so the black frame falls
            // inside the brick.
            Rectangle r = Rectangle.Truncate(rect);
            r.Inflate(-1, -1);
            gr.DrawRectangle(Pens.Black, r);
        }

        /// <summary>
        /// Draws nothing; it is passed as the before-paint callback for the profile, face and
        /// horizontal bricks.
        /// </summary>
        void BeforeBrickPaint(Graphics gr, RectangleF rect, object data)
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            // Detaching both handlers stops the printing system from rebuilding through this
            // instance; the printing system itself is not disposed here.
            _PrintingSystem.AfterMarginsChange -= printingSystem1_AfterMarginsChange;
            _PrintingSystem.PageSettingsChanged -= printingSystem1_PageSettingsChanged;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}

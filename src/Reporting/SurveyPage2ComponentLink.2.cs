/*
 * Builds one page of a survey assessment report for the DevExpress printing system, drawing every
 * element as bricks in document units (1/300 inch). The constructor computes a per-hole table
 * once. Each point of the SLOPE_GUESS surface triangulation is given to the nearest hole, each
 * hole's points are triangulated again, and the largest point spacing and a depth are stored by
 * hole Guid. CreateArea then sends the Detail, MarginalHeader and MarginalFooter areas to three
 * drawing methods. The detail page shows the supplied image, surface-wide statistics from the full
 * triangulation, and a two-column hole table read from the stored table.
 */
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Properties;
using Galmevo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRectF = System.Drawing.RectangleF;
using DImage = System.Drawing.Image;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using GS = DevExpress.XtraPrinting.GraphicsUnitConverter;


namespace Galmevo.SPCommon.Reporting
{
    /// <summary>
    /// IPrintable implementation; only CreateArea produces output, and the other interface members
    /// either do nothing or report that no editor or help is offered.
    /// </summary>
    public class SurveyPage2ComponentLink : IPrintable
    {
        public UserControl PropertyEditorControl
        {
            // A new, empty control is returned on every read; HasPropertyEditor reports false
            // alongside it.
            get
            {
                return new UserControl();
            }
        }

        public bool CreatesIntersectedBricks
         {
             get { return false; }
         }

        /// <summary>
        /// The per-hole spacing table is built here, so the whole point-to-hole search runs during
        /// construction, before any area is drawn. CreateDetail and GetString5 read only the cached
        /// result.
        /// </summary>
        public SurveyPage2ComponentLink(SPBlast blast, DImage image)
        {
            _Blast = blast;
            _Image = image;
            _MaxDistanceBetweenPoints = MaxDistanceBetweenPoints();
        }

        public void AcceptChanges()
        {

        }

        /// <summary>
        /// The area name is matched by exact, case-sensitive string comparison; any other area name
        /// draws nothing.
        /// </summary>
        public void CreateArea(string areaName, IBrickGraphics graph)
        {
            if (areaName.Equals("Detail"))
                CreateDetail(graph);
            else if (areaName.Equals("MarginalHeader"))
                CreatePageHeader(graph);
            else if (areaName.Equals("MarginalFooter"))
                CreatePageFooter(graph);
        }

        public void Initialize(IPrintingSystem ps, ILink link)
        {
        }

        public void Finalize(IPrintingSystem ps, ILink link)
        {
        }

        public bool HasPropertyEditor()
        {
            return false;
        }

        public void RejectChanges()
        {
        }

        public void ShowHelp()
        {
        }

        public bool SupportsHelp()
        {
            return false;
        }

        /// <summary>
        /// Lays out the detail page. The image fills the top 60% of the page, and below it sit
        /// three columns. The left column (tab0–tab1, 20% of the width) holds four title/value
        /// boxes. The middle band (tab1–tab5) holds a summary box and a two-column hole table. The
        /// right column (tab5–tab6) holds three labelled empty boxes.
        /// </summary>
        private void CreateDetail(IBrickGraphics graph)
        {

            BrickGraphics gr = graph as BrickGraphics;
            // Document units make every coordinate below 1/300 inch, including the fixed offsets
            // of 15 and 5.
            gr.PageUnit = GraphicsUnit.Document;
            gr.BorderColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;

            SizeF sizeDocument = gr.ClientPageSize;
            DRectF rectDoc = new DRectF(new PointF(), sizeDocument);


            float imageHeight = rectDoc.Height * 0.6f;
            ImageBrick imageBrick = gr.DrawImage(_Image, new System.Drawing.RectangleF(rectDoc.Left, rectDoc.Top, rectDoc.Width, imageHeight), BorderSide.All, Color.White);
            imageBrick.SizeMode = ImageSizeMode.ZoomImage;
            imageBrick.Padding = new PaddingInfo(5, 5, 5, 5);

            // Column stops as fractions of the page width. For a width of 1000, gutter = 10, tab1
            // = 200, tab2 = 347.5, tab3 = 500, tab4 = 647.5, tab5 = 800 and tab6 = 1000. Each
            // table column pair therefore splits its 30% band into a hole-ID cell and a distance
            // cell.
            float gutter = 0.01f * rectDoc.Width;
            float tab0 = rectDoc.Left;
            float tab1 = tab0 + 0.2f * rectDoc.Width;
            float tab2 = tab1 + 0.15f * rectDoc.Width - gutter / 4f;
            float tab3 = tab1 + 0.30f * rectDoc.Width;
            float tab4 = tab3 + 0.15f * rectDoc.Width - gutter / 4f;
            float tab5 = tab3 + 0.30f * rectDoc.Width;
            float tab6 = rectDoc.Right;

            Font fontNormal = _SmallFont;
            Font fontBold = _SmallFontBold;
            // One table row is 1.2 times the height of a capital letter in the small font; every
            // vertical step below is a multiple of this.
            float strSizeSmall = gr.MeasureString("X", fontNormal).Height * 1.2f;

            float yPosition = rectDoc.Top + imageHeight + 15;
            TextBrick tb = gr.DrawString(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReport1, new DRectF(tab0, yPosition, tab1 - tab0 - gutter, 2 * strSizeSmall));
            tb.Font = _TableFont;
            tb.BackColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;
            tb.ForeColor = Color.White;
            tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
            tb.VertAlignment = DevExpress.Utils.VertAlignment.Center;
            tb.BorderColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;

            yPosition += 2 * strSizeSmall;

            // Counts the rows that fit between the column headers and the page bottom, less one.
            // With 100 units left and a row height of 5, floor(20) − 1 = 19 rows.
            int NUM_ROWS = (int)Math.Floor((rectDoc.Bottom - yPosition) / strSizeSmall) - 1;
            // The four left-column boxes together span NUM_ROWS + 1 rows. Because the left title
            // and the middle title are each two rows high, both columns end at the same height
            // (with 19 rows and a row height of 5, each box is 25 high).
            float boxHeight = strSizeSmall * (NUM_ROWS + 1) / 4f;

            // These calls use the local function declared further down and advance yPosition by
            // one boxHeight each. The order fixes the top-to-bottom order of the four statistics.
            PrintDoubleBox(StrResources.stSurveyAssessmentReport2, GetString1());
            PrintDoubleBox(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReport3, GetString2());
            PrintDoubleBox(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReport4, GetString3());
            PrintDoubleBox(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReport5, GetString4());

            // The left column has moved yPosition, so it is reset to the top of the middle band
            // before that band is drawn.
            yPosition = rectDoc.Top + imageHeight + 15;
            tb = gr.DrawString(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReport6, Color.Black, new DRectF(tab1, yPosition, tab3 - tab1 - gutter / 2, 2 * strSizeSmall), BorderSide.All);
            tb.Font = fontBold;
            tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
            tb.VertAlignment = DevExpress.Utils.VertAlignment.Center;
            tb.BorderColor = SurveyAssessmentReportManager.COLOR_LIGHT_GRAY;

            // This cell and the next stack into one box: this one is open at the bottom and the
            // next is open at the top, so the label and the largest-spacing summary read as a
            // single bordered cell.
            tb = gr.DrawString(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReport7, Color.Black, new DRectF(tab3 + gutter / 2, yPosition, tab5 - tab3 - gutter / 2, strSizeSmall), BorderSide.Left | BorderSide.Top | BorderSide.Right);
            tb.Font = fontBold;
            tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
            tb.VertAlignment = DevExpress.Utils.VertAlignment.Bottom;
            tb.BorderColor = SurveyAssessmentReportManager.COLOR_LIGHT_GRAY;

            tb = gr.DrawString(GetString5(), Color.Black, new DRectF(tab3 + gutter / 2, yPosition + strSizeSmall, tab5 - tab3 - gutter / 2, strSizeSmall), BorderSide.Left | BorderSide.Right | BorderSide.Bottom);
            tb.Font = fontNormal;
            tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
            tb.VertAlignment = DevExpress.Utils.VertAlignment.Top;
            tb.BorderColor = SurveyAssessmentReportManager.COLOR_LIGHT_GRAY;

            yPosition += 2 * strSizeSmall;

            // Column headers: the same two titles are drawn once over the first hole column
            // (tab1–tab3) and once over the second (tab3–tab5).
            tb = gr.DrawString(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReport8, new DRectF(tab1, yPosition, tab2 - tab1, strSizeSmall));
            tb.Font = _TableFont;
            tb.BackColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;
            tb.ForeColor = Color.White;
            tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
            tb.VertAlignment = DevExpress.Utils.VertAlignment.Center;
            tb.BorderColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;
            tb = gr.DrawString(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReport9, new DRectF(tab2, yPosition, tab3 - tab2 - gutter / 2, strSizeSmall));
            tb.Font = _TableFont;
            tb.BackColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;
            tb.ForeColor = Color.White;
            tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
            tb.VertAlignment = DevExpress.Utils.VertAlignment.Center;
            tb.BorderColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;
            tb = gr.DrawString(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReport8, new DRectF(tab3 + gutter / 2, yPosition, tab4 - tab3 - gutter / 2, strSizeSmall));
            tb.Font = _TableFont;
            tb.BackColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;
            tb.ForeColor = Color.White;
            tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
            tb.VertAlignment = DevExpress.Utils.VertAlignment.Center;
            tb.BorderColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;
            tb = gr.DrawString(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReport9, new DRectF(tab4, yPosition, tab5 - tab4, strSizeSmall));
            tb.Font = _TableFont;
            tb.BackColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;
            tb.ForeColor = Color.White;
            tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
            tb.VertAlignment = DevExpress.Utils.VertAlignment.Center;
            tb.BorderColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;

            yPosition += strSizeSmall;

            // Only holes of type BLASTHOLE are listed, although the spacing table was built
            // against every SPHole.
            var holes = _Blast.Nodes.OfType<SPHole>().Where(x => x.HoleType == SPHole.HoleTypes.BLASTHOLE).ToList();
            // Returns the stored largest spacing for a table cell, converted to display units with
            // two decimals and no unit text. A blank means the cell is past the end of the list.
            // "??" means the hole has no entry, which happens when fewer than three points were
            // given to it or its spacing was not positive.
            string DistString(int iRow, int iCol)
            {
                // Cells fill column by column: column 0 holds list indices 0 to NUM_ROWS−1 and
                // column 1 continues from NUM_ROWS. With 19 rows, cell (2, 1) shows hole 21, and
                // only the first 2 × NUM_ROWS sorted holes can appear.
                if (iRow + iCol * NUM_ROWS > holes.Count - 1)
                    return "";
                if (_MaxDistanceBetweenPoints.ContainsKey(holes[iRow + iCol * NUM_ROWS].Guid))
                {
                    var distTuple = _MaxDistanceBetweenPoints[holes[iRow + iCol * NUM_ROWS].Guid];
                    return UnitsMgr.Convert(distTuple.Item1, UnitType.Distance).ToString("F2");
                }
                return "??";
            }

            string HoleId(int iRow, int iCol)
            {
                if (iRow + iCol * NUM_ROWS > holes.Count - 1)
                    return "";
                return holes[iRow + iCol * NUM_ROWS].HoleID;
            }

            // Draws a very small label and, under it, an empty bordered box two rows high, moving
            // yPosition down three rows in total.
            void PrintPairedValues(string title)
            {
                tb = gr.DrawString(title, Color.Black, new DRectF(tab5 + gutter, yPosition, tab6 - tab5 - gutter, strSizeSmall), BorderSide.None);
                tb.Font = _VerySmallFont;
                tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Near;
                tb.VertAlignment = DevExpress.Utils.VertAlignment.Bottom;
                yPosition += strSizeSmall;
                tb = gr.DrawString("", Color.Black, new DRectF(tab5 + gutter, yPosition, tab6 - tab5 - gutter, 2 * strSizeSmall), BorderSide.All);
                tb.BorderColor = SurveyAssessmentReportManager.COLOR_LIGHT_GRAY;
                tb.Font = _SmallFont;
                yPosition += 2 * strSizeSmall;
            }

            // Splits one boxHeight into a bottom-aligned bold title (60%) and a top-aligned value
            // (40%). The borders are chosen so the two parts look like one box.
            void PrintDoubleBox(string title,  string body)
            {
                // The start is saved so the final position is exactly one boxHeight lower,
                // whatever the two parts do to yPosition.
                var yTemp = yPosition;
                tb = gr.DrawString(title, Color.Black, new DRectF(tab0, yPosition, tab1-tab0 - gutter, boxHeight * 0.6f), BorderSide.Left | BorderSide.Top | BorderSide.Right);
                tb.Font = fontBold;
                tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
                tb.VertAlignment = DevExpress.Utils.VertAlignment.Bottom;
                tb.BorderColor = SurveyAssessmentReportManager.COLOR_LIGHT_GRAY;

                yPosition = yTemp + boxHeight * 0.6f;
                tb = gr.DrawString(body, Color.Black, new DRectF(tab0, yPosition, tab1 - tab0 - gutter, boxHeight * 0.4f), BorderSide.Left | BorderSide.Right | BorderSide.Bottom);
                tb.Font = fontNormal;
                tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
                tb.VertAlignment = DevExpress.Utils.VertAlignment.Top;
                tb.BorderColor = SurveyAssessmentReportManager.COLOR_LIGHT_GRAY;

                yPosition = yTemp + boxHeight;
            }

            // Sorting happens here, before any row is drawn. HoleId and DistString index the list
            // when called, so they see the sorted order.
            holes.Sort(SPHole.HoleIDComparison);
            for (int i = 0; i < NUM_ROWS; i++)
            {
                tb = gr.DrawString(HoleId(i, 0), new DRectF(tab1, yPosition, tab2 - tab1, strSizeSmall));
                tb.Font = fontNormal;
                tb.BorderColor = SurveyAssessmentReportManager.COLOR_LIGHT_GRAY;
                tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
                tb.VertAlignment = DevExpress.Utils.VertAlignment.Center;
                tb = gr.DrawString(DistString(i, 0), new DRectF(tab2, yPosition, tab3 - tab2 - gutter / 2, strSizeSmall));
                tb.Font = fontNormal;
                tb.BorderColor = SurveyAssessmentReportManager.COLOR_LIGHT_GRAY;
                tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
                tb.VertAlignment = DevExpress.Utils.VertAlignment.Center;
                tb = gr.DrawString(HoleId(i, 1), new DRectF(tab3 + gutter / 2, yPosition, tab4 - tab3 - gutter / 2, strSizeSmall));
                tb.Font = fontNormal;
                tb.BorderColor = SurveyAssessmentReportManager.COLOR_LIGHT_GRAY;
                tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
                tb.VertAlignment = DevExpress.Utils.VertAlignment.Center;
                tb = gr.DrawString(DistString(i, 1), new DRectF(tab4, yPosition, tab5 - tab4, strSizeSmall));
                tb.Font = fontNormal;
                tb.BorderColor = SurveyAssessmentReportManager.COLOR_LIGHT_GRAY;
                tb.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
                tb.VertAlignment = DevExpress.Utils.VertAlignment.Center;
                yPosition = yPosition + strSizeSmall;
            }

            // The right column starts over at 5 units below the image, separate from the middle
            // band's yPosition. Each label box is separated from the next by a further 5 units.
            yPosition = rectDoc.Top + imageHeight + 5;
            PrintPairedValues(StrResources.stSurveyAssessmentReport10);
            yPosition += 5;
            PrintPairedValues(StrResources.stSurveyAssessmentReport11);
            yPosition += 5;
            PrintPairedValues(StrResources.stSurveyAssessmentReport12);
        }

        /// <summary>
        /// Draws the report title with the data file name on the left and a logo on the right, both
        /// sized to the space above the page margin.
        /// </summary>
        private void CreatePageHeader(IBrickGraphics graph)
        {
            BrickGraphics gPrinter = graph as BrickGraphics;
            gPrinter.PageUnit = GraphicsUnit.Document;

            SizeF sizeDocument = gPrinter.ClientPageSize;
            DRectF rectDoc = new DRectF(new PointF(), sizeDocument);


            DImage logoImage = Resources.Shot_Plus_LOGO;

            // Logo height equals the top margin minus the printer's minimum margin. Both values
            // are in hundredths of an inch, so the difference is divided by 100 and converted to
            // document units. A margin of 100 with a minimum of 25 gives 0.75 inch, which is 225
            // units.
            float logoHeight = GraphicsUnitConverter.Convert((float)((float)gPrinter.PrintingSystem.PageMargins.Top - gPrinter.PrintingSystem.PageSettings.MinMargins.Top) / 100, GraphicsUnit.Inch, GraphicsUnit.Document);

            // The width is scaled to keep the logo's aspect ratio at the computed height.
            float logoWidth = (logoImage.Width * logoHeight) / logoImage.Height;

            // The title's width is reduced by the logo width so the two never overlap, and its
            // height is 5 units less than the logo's.
            TextBrick b = gPrinter.DrawString(StrResources.stSurveyAssessmentReportHeader + " - " + Path.GetFileName(_Blast.DataFileMgr.Filename),
                SurveyAssessmentReportManager.COLOR_GALMEVO_NAVY, new RectangleF(rectDoc.Left, rectDoc.Top, rectDoc.Width - logoWidth - 1, logoHeight - 5), BorderSide.None);

            b.Font = SurveyAssessmentReportManager.MarginalHeaderFont;
            b.VertAlignment = DevExpress.Utils.VertAlignment.Bottom;
            b.HorzAlignment = DevExpress.Utils.HorzAlignment.Near;


            ImageBrick iBrick = gPrinter.DrawImage(logoImage, new Rectangle((int)(rectDoc.Width - logoWidth), 0, (int)logoWidth, (int)logoHeight), BorderSide.None, Color.White);
            iBrick.SizeMode = ImageSizeMode.ZoomImage;
        }

        /// <summary>
        /// Draws a logo at the right edge, sized from the bottom margin in the same way as the
        /// header. At the left it draws a page-number field.
        /// </summary>
        private void CreatePageFooter(IBrickGraphics graph)
        {
            BrickGraphics gPrinter = graph as BrickGraphics;
            gPrinter.PageUnit = GraphicsUnit.Document;

            Font fontMarginal = SurveyAssessmentReportManager.MarginalFooterFont;

            DImage logoImage = Resources.Oricalogo;
            float logoHeight = GraphicsUnitConverter.Convert((float)((float)gPrinter.PrintingSystem.PageMargins.Bottom - gPrinter.PrintingSystem.PageSettings.MinMargins.Bottom) / 100, GraphicsUnit.Inch, GraphicsUnit.Document);

            float logoWidth = (logoImage.Width * logoHeight) / logoImage.Height;

            // The logo is inset 2 units from the top and made 4 units shorter than the available
            // height.
            ImageBrick iBrick = gPrinter.DrawImage(logoImage,
                new Rectangle((int)(gPrinter.ClientPageSize.Width - logoWidth), 2, (int)logoWidth, (int)logoHeight - 4),
                BorderSide.None, Color.White);
            iBrick.SizeMode = ImageSizeMode.ZoomImage;

            // "Page 99" only sets the starting width of the page field; AutoWidth then lets the
            // brick fit its actual text.
            SizeF size = gPrinter.MeasureString("Page 99", fontMarginal);
            // Uses the NumberOfTotal page-info kind, with the resource text followed by {0} as the
            // format.
            PageInfoBrick gBrickPage = gPrinter.DrawPageInfo(PageInfo.NumberOfTotal, StrResources.stPage + " {0}",
                Color.Black, new DRectF(0, 4, size.Width, logoHeight - 8), BorderSide.None);
            gBrickPage.Alignment = BrickAlignment.Center;
            gBrickPage.AutoWidth = true;
            gBrickPage.VertAlignment = DevExpress.Utils.VertAlignment.Center;
            gBrickPage.Font = fontMarginal;
        }

        /// <summary>
        /// Returns null when no SLOPE_GUESS surface exists or it is not an SPSurfaceClass. Every
        /// caller treats null as "no data".
        /// </summary>
        private EVDelaunay GetDelaunay()
        {
            var surface = _Blast.SurfaceMgr.SurfaceByID(SPSurfaceType.SLOPE_GUESS) as SPSurfaceClass;
            return surface?.Delaunay;
        }

        /// <summary>
        /// Point count of the surface triangulation with thousands separators, or "0" when there is
        /// none.
        /// </summary>
        private string GetString1()
        {
            var del = GetDelaunay();
            return (del?.NumPoints.ToString("N0")) ?? "0";
        }
        /// <summary>
        /// Point density converted to display units with no decimals; the literal "points/" is
        /// joined to the unit string. A missing surface gives a density of 0.
        /// </summary>
        private string GetString2()
        {
            var del = GetDelaunay();
            double pointDensity = del?.PointDensity() ?? 0F;
            return $"{UnitsMgr.Convert(pointDensity, UnitType.Density):F0} points/{UnitsMgr.UnitStr(UnitType.Density)}";
        }
        /// <summary>
        /// GetString3 and GetString4 report the triangulation's minimum and maximum point spacing
        /// with units and two decimals, or zero when the surface is missing.
        /// </summary>
        private string GetString3()
        {
            var del = GetDelaunay();
            double dist = del?.MinDistanceBetweenPoints() ?? 0;
            return UnitsMgr.DisplayStrWithUnits(dist, UnitType.Distance, "F2");
        }
        private string GetString4()
        {
            var del = GetDelaunay();
            double distMax = del?.MaxDistanceBetweenPoints(out _) ?? 0;
            return UnitsMgr.DisplayStrWithUnits(distMax, UnitType.Distance, "F2");
        }
        /// <summary>
        /// Finds the entry with the largest spacing over all holes and reports it with its depth
        /// and hole ID. It returns an empty string when the table is empty, and "unknown" when the
        /// Guid no longer resolves to a hole.
        /// </summary>
        private string GetString5()
        {
            if (_MaxDistanceBetweenPoints.Count == 0)
                return "";
            // Starting at Double.MinValue ensures the first entry replaces it, so with a non-empty
            // table some hole is normally chosen.
            double tempDist = Double.MinValue;
            double tempDepth = 0;
            Guid tempGuid = Guid.Empty;
            foreach (var pair in _MaxDistanceBetweenPoints)
            {
                if (pair.Value.Item1 > tempDist)
                {
                    tempDist = pair.Value.Item1;
                    tempDepth = pair.Value.Item2;
                    tempGuid = pair.Key;
                }
            }
            if (tempGuid != Guid.Empty)
                return UnitsMgr.DisplayStrWithUnits(tempDist, UnitType.Distance, "F2") + " at depth " + UnitsMgr.DisplayStrWithUnits(tempDepth, UnitType.Distance, "F2") + " on hole " + (_Blast.FindHoleByGUID(tempGuid)?.HoleID ?? "unknown");
            return "";
        }

        /// <summary>
        /// Two passes. First, each world point of the surface triangulation is given to the hole
        /// whose collar-to-toe segment FindClosestApproach3D reports as closest. Second, each hole
        /// with at least three points gets its own triangulation. Only holes whose largest spacing
        /// is positive are stored. Each value holds that spacing and the depth reported for the
        /// point where it occurs, in raw, unconverted units.
        /// </summary>
        private Dictionary<Guid, Tuple<double, double>> MaxDistanceBetweenPoints()
        {
            var del = GetDelaunay();
            // With no surface the result is an empty table, which makes GetString5 return "" and
            // every DistString cell "??".
            if (del == null)
                return new Dictionary<Guid, Tuple<double, double>>();

            // A single vector instance is passed as the fourth argument on every call in both
            // passes.
            T3DVector toePoint = new T3DVector();
            var appliedFaults = new List<Tagged3DVectorPayload>();
            var holeIdTable = new Dictionary<Guid, List<T3DVector>>();
            int count = 0;
            // The cost is points × holes, because every point is tested against every SPHole.
            foreach (var wp in del.WorldPoints())
            {
                var closestApproach = double.MaxValue;
                SPHole closestHole = null;
                foreach (var hole in _Blast.Holes().OfType<SPHole>())
                {
                    var dist = EVGeometricAlgor.FindClosestApproach3D(wp, hole.Coords, hole.ToePt, toePoint, out _);
                    // Strict less-than means that on equal distances the first hole in the
                    // enumeration keeps the point.
                    if (dist < closestApproach)
                    {
                        closestApproach = dist;
                        closestHole = hole;
                    }
                }
                if (closestHole != null)
                {
                    appliedFaults.Add(new Tagged3DVectorPayload(wp, closestHole) { FieldID = DelPointID.FAULT });
                    //Build dictionary 
                    if(holeIdTable.ContainsKey(closestHole.Guid))
                    {
                        holeIdTable[closestHole.Guid].Add(wp);
                    }
                    else
                    {
                        holeIdTable.Add(closestHole.Guid, new List<T3DVector>() { wp }); 
                    }
                }
                count++;
                // Pumps the Windows message queue once every 100 points while this loop runs on
                // the calling thread.
                if (count % 100 == 0)
                    Application.DoEvents();
            }

            var resTable = new Dictionary<Guid, Tuple<double, double>>();
            foreach (var curHole in _Blast.Holes().OfType<SPHole>())
            {
                if (holeIdTable.ContainsKey(curHole.Guid))
                {
                    var holePointsList = holeIdTable[curHole.Guid];
                    // Holes with fewer than three points get no entry.
                    if (holePointsList.Count >= 3)
                    {
                        EVDelaunay calcDelaunay;
                        // When the source triangulation is a rotated one, the per-hole
                        // triangulation is built with the same transformer, so its spacing is
                        // measured in the same frame.
                        if (del is EVRotatedDelaunay rotatedDel)
                        {
                            calcDelaunay = new EVRotatedDelaunay(rotatedDel.Transformer, holePointsList);
                        }
                        else
                        {
                            calcDelaunay = new EVDelaunay(holePointsList, true);
                        }
                        var maxDist = calcDelaunay.MaxDistanceBetweenPoints(out T3DVector maxDistPt);
                        if (maxDist > 0)
                        {
                            // Only the depth output of this call is stored; the returned approach
                            // distance is not used.
                            var closestApproach = EVGeometricAlgor.FindClosestApproach3D(maxDistPt, curHole.Coords, curHole.ToePt, toePoint, out double depth);
                            resTable.Add(curHole.Guid, new Tuple<double, double>(maxDist, depth));
                        }
                    }
                }
            }
            return resTable;
        }

        /// <summary>
        /// Shared static fonts: 9 pt for header cells, 7 pt for right-column labels, and 8 pt
        /// regular and bold for body text.
        /// </summary>
        public static readonly Font _TableFont = new Font(SurveyAssessmentReportManager.FONT_NAME, 9, FontStyle.Regular);
        public static readonly Font _VerySmallFont = new Font(SurveyAssessmentReportManager.FONT_NAME, 7, FontStyle.Regular);
        public static readonly Font _SmallFont = new Font(SurveyAssessmentReportManager.FONT_NAME, 8, FontStyle.Regular);
        public static readonly Font _SmallFontBold = new Font(SurveyAssessmentReportManager.FONT_NAME, 8, FontStyle.Bold);
        private readonly SPBlast _Blast;
        private readonly DImage _Image;
        /// <summary>
        /// Filled once by the constructor; it maps a hole Guid to a tuple of (largest spacing,
        /// depth).
        /// </summary>
        private readonly Dictionary<Guid, Tuple<double, double>> _MaxDistanceBetweenPoints;
    }
}

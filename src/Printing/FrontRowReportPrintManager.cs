/*
 * Builds a DevExpress print document with a front-row report: for each row that has holes it
 * renders side and top views of that row, with the spacing lines coloured by tolerance, then
 * prints a summary block and a table of hole-to-hole distances. The constructor stores the
 * settings, hooks the margin and page-settings events, applies defaults and builds the document at
 * once, and each of those events rebuilds the whole document. _DrawRect is shared drawing state
 * that moves down one client page height after every page break. BuildBaselineModel must run
 * before DrawBaselineFromSide for each row, because it sets the _AverageHoleDepth that the side
 * view uses. The file also defines a viewport that maps transformed Y and Z coordinates onto a
 * print rectangle.
 */
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Preview;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Classes;
using Galmevo.SPCommon.Properties;
using Galmevo.Utils;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Galmevo.SPCommon.Printing
{
    /// <summary>
    /// Owns event subscriptions on the printing system it is given; Dispose removes them but leaves
    /// the printing system itself for the caller to dispose.
    /// </summary>
    internal class FrontRowReportPrintManager : IDisposable
    {
        /// <summary>
        /// Summary block size, passed through MMToDocument wherever it is used; the block is split
        /// into a grid of SUMMARY_WIDTH_CELLS columns by SUMMARY_HEIGHT_CELLS rows.
        /// </summary>
        private const float SUMMARY_HEIGHT = 25.0f;
        private const float SUMMARY_WIDTH = 130.0f;
        private const int SUMMARY_WIDTH_CELLS = 2;
        private const int SUMMARY_HEIGHT_CELLS = 5;
        /// <summary>
        /// Width of the bold heading part of each summary cell; the value text starts right after
        /// it.
        /// </summary>
        private const float SUMMARY_TEXT_INDENT = 18.0f;
        /// <summary>
        /// Values longer than this are cut to this many characters plus "...".
        /// </summary>
        private const int SUMMARY_MAX_LENGTH = 30;

        /// <summary>
        /// Width of one distance-table column, which is split into three equal sub-columns, and the
        /// height of every table row.
        /// </summary>
        private const float DISTANCE_WIDTH = 65.0f;
        private const float CELL_HEIGHT = 6.5f;

        private readonly PrintingSystem _PrintingSystem;
        private readonly EVOpenGLControl _Viewport;
        private readonly SPBlast _Blast;
        private readonly System.Collections.Generic.IEnumerable<SPRow> _Rows;

        /// <summary>
        /// Current page area in document units. It is reset from the client page size on each
        /// rebuild, and offset downward by one page height after every page break so later bricks
        /// land on the new page.
        /// </summary>
        private Rectangle _DrawRect;

        /// <summary>
        /// Zero means fit the views to the paper; any other value is used as the scale divisor in
        /// SetPrintScale.
        /// </summary>
        private readonly double _UserPrintScale;
        private double _PrintScale;
        private readonly double _TextSize;
        /// <summary>
        /// Mean absolute Z difference between Coords and ToePt over the holes of the row being
        /// printed, recomputed by BuildBaselineModel for each row.
        /// </summary>
        private double _AverageHoleDepth;
        private readonly bool _BlackAndWhite;
        private readonly bool _AllSteps;
        private readonly double _StepSize;
        private readonly bool _DesignTrack;

        // Holetype or user settings
        private readonly bool _UseHoleTypeTolerances;
        /// <summary>
        /// Only used when _UseHoleTypeTolerances is false; otherwise the limits come from the
        /// blast's hole defaults.
        /// </summary>
        private readonly double _MinTolerance;
        private readonly double _MaxTolerance;

        public FrontRowReportPrintManager(PrintingSystem ps, EVOpenGLControl viewport, SPBlast blast, System.Collections.Generic.IEnumerable<SPRow> rows,
            double printScale,double textSize, bool blackAndWhite, bool allSteps, double step, bool designTrack, bool useHoleTypeTolerances, 
            double minTolerance, double maxTolerance)
        {
            _PrintingSystem = ps;
            _Viewport = viewport;
            _Blast = blast;
            _Rows = rows;
            _UserPrintScale = printScale;
            _TextSize = textSize;
            _BlackAndWhite = blackAndWhite;
            _AllSteps = allSteps;
            _StepSize = step;
            _DesignTrack = designTrack;
            _UseHoleTypeTolerances = useHoleTypeTolerances;
            _MinTolerance = minTolerance;
            _MaxTolerance = maxTolerance;

            // Switches the graph to document units, so every rectangle, offset and MMToDocument
            // result below is measured in the same units.
            ps.Graph.PageUnit = GraphicsUnit.Document;
            _PrintingSystem.AfterMarginsChange += new MarginsChangeEventHandler(printingSystem1_AfterMarginsChange);
            _PrintingSystem.PageSettingsChanged += new System.EventHandler(printingSystem1_PageSettingsChanged);

            // Margins and landscape are applied before the first build, so the first document
            // already uses the landscape client page size.
            DefaultSettings();
            CreateDocument();
        }

        public void Show(IWin32Window owner)
        {
            // Its possible the system already has pages available / printed and
            // it doesn't need to change as its just another preview

            if (!_PrintingSystem.PreviewFormEx.Visible)
                _PrintingSystem.PreviewFormEx.ShowDialog(owner);
        }

        /// <summary>
        /// Sets _PrintScale. In auto mode the limiting side decides the scale. For example, with
        /// paper 1000x500 (aspect 2) and a viewport of 800x600 (aspect 1.33), bmpAspect is not
        /// smaller, so the height is used: PixelsPerMetre * 500 / 600.
        /// </summary>
        public void SetPrintScale(Size paperSize)
        {
            if (_UserPrintScale == 0)
            {
                double bmpAspect = (double)paperSize.Width / (double)paperSize.Height;
                double viewportAspect = (double)_Viewport.Width / _Viewport.Height;

                if (bmpAspect < viewportAspect)
                    _PrintScale = (_Viewport.PixelsPerMetre() * paperSize.Width) / _Viewport.Width;
                else
                    _PrintScale = (_Viewport.PixelsPerMetre() * paperSize.Height) / _Viewport.Height;
            }
            else
            {
                // 1000 mm is one metre converted to pixels, so a user scale of 500 gives the
                // pixels per metre at 1:500.
                _PrintScale = GraphicsUnitConverter.Convert(1000, GraphicsUnit.Millimeter, GraphicsUnit.Pixel) / _UserPrintScale;
            }
        }

        /// <summary>
        /// Forces landscape orientation; when the page is already landscape nothing changes.
        /// </summary>
        public void SettingsChanged()
        {
            if (_PrintingSystem == null) return;

            if (_PrintingSystem.PageSettings.Landscape == false)
            {
                _PrintingSystem.PageSettings.Landscape = true;
                return;
            }
        }

        /// <summary>
        /// Sets all margins to 40 and then forces landscape through SettingsChanged, which has its
        /// own null check.
        /// </summary>
        protected void DefaultSettings()
        {
            if (_PrintingSystem != null)
            {
                _PrintingSystem.PageSettings.LeftMargin = 40;
                _PrintingSystem.PageSettings.TopMargin = 40;
                _PrintingSystem.PageSettings.RightMargin = 40;
                _PrintingSystem.PageSettings.BottomMargin = 40;
                _PrintingSystem.PageSettings.LeftMargin = 40;
            }
            SettingsChanged();
        }

        /// <summary>
        /// Rebuilds the whole document between Begin and End. Each row with holes gets one page
        /// holding the two views and the summary block, followed by one or more pages for its
        /// distance table.
        /// </summary>
        private void CreateDocument()
        {
            _PrintingSystem.Begin();

            _PrintingSystem.ExportOptions.Pdf.DocumentOptions.Author = Environment.UserName;
            _PrintingSystem.ExportOptions.Pdf.DocumentOptions.Application = Application.ProductName;
            _PrintingSystem.ExportOptions.Pdf.DocumentOptions.Subject = StrResources.stPdfPropertiesSubject;
            _PrintingSystem.ExportOptions.Pdf.DocumentOptions.Title = StrResources.stFrontRowView;
  
            BrickGraphics g = _PrintingSystem.Graph;
            // Text is placed near the left edge horizontally and centred vertically in each brick.
            BrickStringFormat format = new BrickStringFormat(StringAlignment.Near, StringAlignment.Center);

            g.StringFormat = format;
            g.BorderColor = SystemColors.ControlDark;
            g.Font = new Font("Tahoma", 10, FontStyle.Regular);
            g.Modifier = BrickModifier.Detail;

            Rectangle documentRect = new Rectangle(0, 0, (int)_PrintingSystem.Graph.ClientPageSize.Width, (int)_PrintingSystem.Graph.ClientPageSize.Height);
            _DrawRect = new Rectangle(documentRect.Location, documentRect.Size);
            // The scale is fitted to half the page height because each view gets half of the page;
            // it is computed once and shared by every row.
            SetPrintScale(Size.Round(new SizeF(_DrawRect.Width, _DrawRect.Height / 2)));

            // Skipping rows without holes also keeps BuildBaselineModel from dividing by a zero
            // hole count.
            foreach(var row in _Rows.Where((SPRow x) => x.Holes.Count > 0))
            {
                // Must run before the side view, since it sets _AverageHoleDepth.
                var model1 = BuildBaselineModel(row);

                DrawBaselineFromSide(g, Rectangle.Round(new RectangleF(_DrawRect.Left, _DrawRect.Top, _DrawRect.Width, _DrawRect.Height / 2)), model1, row);
                DrawBaselineFromTop(g, Rectangle.Round(new RectangleF(_DrawRect.Left, _DrawRect.Top + _DrawRect.Height/2, _DrawRect.Width, _DrawRect.Height / 2)), model1, row);

                // Draws into the bottom-right corner of the current page, over the lower view
                // image.
                DrawSummaryBlock(g);

                // Ends the views page; the offset moves _DrawRect onto the next page before the
                // table is drawn.
                _PrintingSystem.InsertPageBreak(_DrawRect.Bottom);
                _DrawRect.Offset(0, (int)_PrintingSystem.Graph.ClientPageSize.Height);

                // May insert further page breaks of its own when the table needs more than four
                // columns.
                DrawDistanceTable(g, row);

                _PrintingSystem.InsertPageBreak(_DrawRect.Bottom);
                _DrawRect.Offset(0, (int)_PrintingSystem.Graph.ClientPageSize.Height);
            }

            _PrintingSystem.End();
        }

        /// <summary>
        /// Builds a separate model from clones, so the layers and owners of the row's own holes
        /// stay untouched. It holds the holes on the hole-track layer, one tagged line per
        /// calculated distance on the lines layer, and a clone of the row.
        /// </summary>
        private FrontRowViewEntityOwner BuildBaselineModel(SPRow row)
        {

            var model = new FrontRowViewEntityOwner();

            double avgHoleDepth = 0;
            foreach (SPHole hole in row.Holes)
            {
                var holeNew = (SPHole)hole.Clone();
                holeNew.Layer = null;
                holeNew.Layer = model.LayerManager.LayerByID(FrontRowViewEntityOwner.LAYER_HOLETRACK_DATA);
                holeNew.Owner = _Blast;
                model.AddEntity(holeNew, false);
                avgHoleDepth += Math.Abs(holeNew.Coords.Z - holeNew.ToePt.Z);
            }

            // For example, holes with depths of 10 and 12 give an average of 11.
            _AverageHoleDepth = avgHoleDepth / row.Holes.Count;

            // Built with the same arguments as the calculator in DrawDistanceTable.
            var distanceCalculator = new DistanceCalculator(row.Holes.OfType<SPHole>().ToList(), _AllSteps, _StepSize, _DesignTrack, true);

            foreach (var distance in distanceCalculator.Distances)
            {
                var tagLine = new TaggedLineClass(distance.From, distance.To, model.LayerManager.LayerByID(FrontRowViewEntityOwner.LAYER_LINES_DATA));

                tagLine.DisplayText = string.Format("{0:0.0}@{1:0.0}", UnitsMgr.Convert(distance.Distance, UnitType.Distance), UnitsMgr.Convert(distance.Depth, UnitType.Distance));
                tagLine.DrawColor = ColorFromDistance(distance.FromHole, distance.ToHole, distance.Distance);
                model.AddEntity(tagLine, false);
            }

            model.AddEntity((BaseEntity)row.Clone(), false);

            return model;
        }

        /// <summary>
        /// Red when the distance is below the minimum, black from the minimum up to but not
        /// including the maximum, and blue otherwise. With min 3 and max 5: 2.9 is red, 4 is black,
        /// 5 is blue.
        /// </summary>
        private Color ColorFromDistance(SPHole from, SPHole to, double distance)
        {
            double maxT;
            double minT;

            if (_UseHoleTypeTolerances)
            {
                // Looks up the hole defaults of both hole types and takes the smaller value of
                // each pair as the limit.
                minT = Math.Min(_Blast.SPDesignData.HoleDefaults[from.HoleType].MinSpacing, _Blast.SPDesignData.HoleDefaults[to.HoleType].MinSpacing);
                maxT = Math.Min(_Blast.SPDesignData.HoleDefaults[from.HoleType].MaxSpacing, _Blast.SPDesignData.HoleDefaults[to.HoleType].MaxSpacing);
            }
            else
            {
                minT = _MinTolerance;
                maxT = _MaxTolerance;
            }

            if(distance < minT)
            {
                return Color.Red;
            }

            if (distance < maxT)
            {
                return  Color.Black;
            }


            return Color.Blue;
        }

        /// <summary>
        /// True when the distance is below the minimum or above the maximum, with the limits chosen
        /// the same way as in ColorFromDistance.
        /// </summary>
        private bool OutsideTolerance(SPHole from, SPHole to, double distance)
        {
            double maxT;
            double minT;

            if (_UseHoleTypeTolerances)
            {
                minT = Math.Min(_Blast.SPDesignData.HoleDefaults[from.HoleType].MinSpacing, _Blast.SPDesignData.HoleDefaults[to.HoleType].MinSpacing);
                maxT = Math.Min(_Blast.SPDesignData.HoleDefaults[from.HoleType].MaxSpacing, _Blast.SPDesignData.HoleDefaults[to.HoleType].MaxSpacing);
            }
            else
            {
                minT = _MinTolerance;
                maxT = _MaxTolerance;
            }

            return distance < minT || distance > maxT;
        }

        /// <summary>
        /// Renders the model into a bitmap of the rectangle's size and places it as an image brick.
        /// The transform moves the row midpoint to the origin, rotates by the row's horizontal
        /// angle about Z, then shifts Z by half the average hole depth.
        /// </summary>
        private void DrawBaselineFromSide(BrickGraphics brick, Rectangle rect, FrontRowViewEntityOwner model, SPRow row)
        {
            // Setup a transform to bring it to a reasonable view
            var transform = new T3DTransform();
            var midPoint = T3DVector.FindIntermediate(row.StartCoords, row.EndCoords, 0.5);
            transform.Translate(-midPoint.X, -midPoint.Y, -midPoint.Z);
            transform.RotateAboutZ(row.HorizontalAngle);
            transform.Translate(0, 0, _AverageHoleDepth / 2);
            transform.ReadyToUse();

            // The print scale and text settings are shared by both views, so the two images use
            // the same scale.
            var exportViewport = new DefaultReportViewport(rect.Width, rect.Height, transform, _PrintScale, _TextSize, _BlackAndWhite);

            var itemImage = new Bitmap(rect.Width, rect.Height); // create an empty Bitmap image
            using (Graphics graphics = Graphics.FromImage(itemImage)) // Create a graphics object
            {
                model.PrintRender(graphics, new Rectangle(new Point(0, 0), rect.Size), exportViewport, 0f);
            }

            // Left, top and right borders here, and left, right and bottom borders on the top
            // view, frame the two halves as one box.
            brick.DrawImage(itemImage, rect, BorderSide.Left | BorderSide.Top | BorderSide.Right, Color.White);
        }

        private void DrawBaselineFromTop(BrickGraphics brick, Rectangle rect, FrontRowViewEntityOwner model, SPRow row)
        {
            // Setup a transform to bring it to a reasonable view
            var transform = new T3DTransform();
            var midPoint = T3DVector.FindIntermediate(row.StartCoords, row.EndCoords, 0.5);
            transform.Translate(-midPoint.X, -midPoint.Y, -midPoint.Z);
            transform.RotateAboutZ(row.HorizontalAngle);
            // An added quarter-turn about Y changes the viewing direction for the lower image;
            // unlike the side view there is no depth offset.
            transform.RotateAboutY(Math.PI/2);
            transform.ReadyToUse();

            var exportViewport = new DefaultReportViewport(rect.Width, rect.Height, transform, _PrintScale, _TextSize, _BlackAndWhite);

            var itemImage = new Bitmap(rect.Width, rect.Height); // create an empty Bitmap image
            using (Graphics graphics = Graphics.FromImage(itemImage)) // Create a graphics object
            {
                model.PrintRender(graphics, new Rectangle(new Point(0, 0), rect.Size), exportViewport, 0f);
            }

            brick.DrawImage(itemImage, rect, BorderSide.Left | BorderSide.Right | BorderSide.Bottom, Color.White);
        }

        /// <summary>
        /// Draws one cell of the summary grid. The cell width is the block width over 2 and the row
        /// height is the block height over 5. Column x and row y pick the cell, and span is its
        /// height in rows. The value goes in regular type right of the indent, and the heading goes
        /// in bold inside the indent; the heading brick is returned.
        /// </summary>
        private TextBrick DrawSummaryBlockCell(BrickGraphics g, Rectangle r, string heading, string value, int x, int y, int span)
        {

            var w = DefaultReportViewport.MMToDocument(SUMMARY_WIDTH) / SUMMARY_WIDTH_CELLS;
            var h = DefaultReportViewport.MMToDocument(SUMMARY_HEIGHT) / SUMMARY_HEIGHT_CELLS;
            var hh = h * span;
            // The bottom row is made one unit shorter than the others.
            if (y == 4) hh -= 1;

            g.Font = new Font(g.Font, FontStyle.Regular);
            // For example, a 35-character value becomes its first 30 characters plus "...", 33
            // characters in all.
            if (value.Length > SUMMARY_MAX_LENGTH) value = value.Substring(0, SUMMARY_MAX_LENGTH) + "...";
            g.DrawString(value, Color.Black, new RectangleF(r.Left + x * w + DefaultReportViewport.MMToDocument(SUMMARY_TEXT_INDENT), r.Top + y * h, w - DefaultReportViewport.MMToDocument(SUMMARY_TEXT_INDENT), hh), BorderSide.All);
            // The graph is left with a bold font after each call.
            g.Font = new Font(g.Font, FontStyle.Bold);
            return g.DrawString(heading, Color.Black, new RectangleF(r.Left + x * w, r.Top + y * h, DefaultReportViewport.MMToDocument(SUMMARY_TEXT_INDENT), hh), BorderSide.All);
        }

        /// <summary>
        /// Places the block at the bottom-right of _DrawRect and groups its bricks in a union rect.
        /// The left column holds an empty two-row cell for the logo, then scale, mine and location.
        /// The right column holds title, author, file name and comment in rows 0 to 3, and its row
        /// 4 is not drawn.
        /// </summary>
        private void DrawSummaryBlock(BrickGraphics g) 
        {
            Rectangle summaryBounds = Rectangle.Round(new RectangleF(_DrawRect.Right - DefaultReportViewport.MMToDocument(SUMMARY_WIDTH), _DrawRect.Bottom - DefaultReportViewport.MMToDocument(SUMMARY_HEIGHT), DefaultReportViewport.MMToDocument(SUMMARY_WIDTH), DefaultReportViewport.MMToDocument(SUMMARY_HEIGHT)));

            g.Font = new Font("Tahoma", 8, FontStyle.Bold);

            g.BeginUnionRect();
            g.BorderColor = Color.Black;

            Version v = new Version(Application.ProductVersion);
            // The user scale appears in the text only when one was given; both forms include the
            // variant and the major.minor product version.
            var scaleString = _UserPrintScale == 0 ? string.Format(StrResources.stProfilePrintNoScale, Utils.SPFeatures.Variant.ToString(), v.ToString(2))
                : string.Format(StrResources.stProfilePrintScale, _UserPrintScale, Utils.SPFeatures.Variant.ToString(), v.ToString(2));

            DrawSummaryBlockCell(g, summaryBounds, "", "", 0, 0, 2);
            DrawSummaryBlockCell(g, summaryBounds, StrResources.stProfilePrintHeading1, scaleString, 0, 2, 1);
            DrawSummaryBlockCell(g, summaryBounds, StrResources.stProfilePrintHeading2, BlastContext.Context.BlastHeader.Mine, 0, 3, 1);
            DrawSummaryBlockCell(g, summaryBounds, StrResources.stProfilePrintHeading3, BlastContext.Context.BlastHeader.Location, 0, 4, 1);

            DrawSummaryBlockCell(g, summaryBounds, StrResources.stProfilePrintHeading4, BlastContext.Context.FileHeader.Title, 1, 0, 1);
            DrawSummaryBlockCell(g, summaryBounds, StrResources.stProfilePrintHeading5, BlastContext.Context.FileHeader.Author, 1, 1, 1);
            DrawSummaryBlockCell(g, summaryBounds, StrResources.stProfilePrintHeading6, Path.GetFileName(BlastContext.Context.FileName), 1, 2, 1);
            DrawSummaryBlockCell(g, summaryBounds, StrResources.stProfilePrintHeading7, BlastContext.Context.BlastHeader.ProfileComment, 1, 3, 1);

            // The logo is optional. It is fitted with its aspect ratio kept into a box one
            // SUMMARY_HEIGHT wide and two rows high less 2, pushed against the right edge of the
            // left column's top cell.
            var companyLogo = PrintOptions.Image1();
            if (companyLogo != null)
            {
                if (_BlackAndWhite) companyLogo = BaseScalePrintManager.ConvertToGreyScale(companyLogo);

                float w = DefaultReportViewport.MMToDocument(SUMMARY_WIDTH) / SUMMARY_WIDTH_CELLS;
                float h = DefaultReportViewport.MMToDocument(SUMMARY_HEIGHT) / SUMMARY_HEIGHT_CELLS * 2;
                var destRect = Utilities.FitRectWithAspect(Rectangle.Round(new RectangleF(summaryBounds.Left + w - DefaultReportViewport.MMToDocument(SUMMARY_HEIGHT) - 1, summaryBounds.Top + 1, DefaultReportViewport.MMToDocument(SUMMARY_HEIGHT), h - 2)), new Rectangle(0, 0, companyLogo.Width, companyLogo.Height));
                g.DrawImage(companyLogo, destRect, BorderSide.None, Color.White);
            }

            g.EndUnionRect();
        }

        /// <summary>
        /// Draws three equal cells across DISTANCE_WIDTH for holes, distance and depth; the last
        /// cell is one unit narrower.
        /// </summary>
        private void DrawDistanceRow(BrickGraphics g, float x, float y, string holes, string distance, string depth)
        {
            var columnWidth = DefaultReportViewport.MMToDocument(DISTANCE_WIDTH) / 3;
            var rowHeight = DefaultReportViewport.MMToDocument(CELL_HEIGHT);

            var distanceBounds = Rectangle.Round(new RectangleF(x, y, columnWidth, rowHeight));
            g.DrawString(holes, Color.Black, distanceBounds, BorderSide.All);

            distanceBounds = Rectangle.Round(new RectangleF(x + DefaultReportViewport.MMToDocument(DISTANCE_WIDTH) / 3, y, columnWidth, rowHeight));
            g.DrawString(distance, Color.Black, distanceBounds, BorderSide.All);

            distanceBounds = Rectangle.Round(new RectangleF(x + DefaultReportViewport.MMToDocument(DISTANCE_WIDTH) * 2 / 3, y, columnWidth - 1, rowHeight));
            g.DrawString(depth, Color.Black, distanceBounds, BorderSide.All);
        }

        /// <summary>
        /// Lists the distances in columns down the page. Each column starts with a title row and a
        /// header row. A new column starts when the next row would pass the page bottom, and a page
        /// break follows after the fourth column. With no distances nothing is drawn, but the
        /// caller still breaks the page.
        /// </summary>
        private void DrawDistanceTable(BrickGraphics g, SPRow row)
        {

            g.BeginUnionRect();
            g.BorderColor = Color.Black;

            using (var containerFontBold = new Font("Tahoma", 8, FontStyle.Bold))
            using (var containerFont = new Font("Tahoma", 8, FontStyle.Regular))
            {
                var distanceCalculator = new DistanceCalculator(row.Holes.OfType<SPHole>().ToList(), _AllSteps, _StepSize, _DesignTrack, true);

                int rowCount = 0;
                int colCount = -1;

                // Local functions read the current colCount, rowCount and _DrawRect each time, so
                // positions follow page offsets; y() leaves one empty row at the top.
                float x() { return _DrawRect.Left + DefaultReportViewport.MMToDocument(DISTANCE_WIDTH) * colCount; }
                float y() { return _DrawRect.Top + DefaultReportViewport.MMToDocument(CELL_HEIGHT) * (rowCount + 1); }

                for (int i = 0; i < distanceCalculator.Distances.Count; i++)
                {
                    // colCount starts at -1, so the first distance always opens column 0 with its
                    // headings.
                    if (colCount < 0 || y() + DefaultReportViewport.MMToDocument(CELL_HEIGHT) > _DrawRect.Bottom)
                    {
                        colCount++;
                        // Columns 0 to 3 fit on a page; a fifth column moves to a new page and
                        // restarts at column 0.
                        if (colCount > 3)
                        {
                            _PrintingSystem.InsertPageBreak(_DrawRect.Bottom);
                            _DrawRect.Offset(0, (int)_PrintingSystem.Graph.ClientPageSize.Height);
                            colCount = 0;
                        }

                        rowCount = 0;

                        // Draw the Heading.
                        g.Font = containerFontBold;
                        var rowHeadingRect = Rectangle.Round(new RectangleF(x(), y(), DefaultReportViewport.MMToDocument(DISTANCE_WIDTH), DefaultReportViewport.MMToDocument(CELL_HEIGHT)));
                        g.DrawString(string.Format(StrResources.stFrontRowReportDistanceHeading, UnitsMgr.UnitStr(UnitType.Distance)), Color.Black, rowHeadingRect, BorderSide.All);
                        rowCount++;

                        // Draw the Headers.
                        DrawDistanceRow(g, x(), y(), StrResources.stFrontRowReportDistanceHoles, StrResources.stFrontRowReportDistanceDistance, StrResources.stFrontRowReportDistanceDepth);
                        rowCount++;
                    }

                    var distance = distanceCalculator.Distances[i];

                    g.Font = containerFont;
                    // Holes are shown as FromID-ToID, with distance and depth to two decimals in
                    // display units.
                    DrawDistanceRow(g, x(), y(), string.Format("{0}-{1}", distance.FromHole.HoleID, distance.ToHole.HoleID), string.Format("{0:0.00}", UnitsMgr.Convert(distance.Distance, UnitType.Distance)), string.Format("{0:0.00}", UnitsMgr.Convert(distance.Depth, UnitType.Distance)));
                    rowCount++;
                }
            }

            g.EndUnionRect();
        }

        /// <summary>
        /// Rebuilds the document after margins change, keeping it in landscape first.
        /// </summary>
        private void printingSystem1_AfterMarginsChange(object sender, MarginsChangeEventArgs e)
        {
            SettingsChanged();
            CreateDocument();
        }

        /// <summary>
        /// Rebuilds the document after page settings change; SettingsChanged first puts the
        /// orientation back to landscape.
        /// </summary>
        private void printingSystem1_PageSettingsChanged(object sender, EventArgs e)
        {
            SettingsChanged();
            CreateDocument();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Removing a new delegate instance works because delegates with the same target and
            // method compare equal.
            _PrintingSystem.AfterMarginsChange -= new MarginsChangeEventHandler(printingSystem1_AfterMarginsChange);
            _PrintingSystem.PageSettingsChanged -= new System.EventHandler(printingSystem1_PageSettingsChanged);
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    /// <summary>
    /// Projects transformed Y onto the horizontal axis and Z onto the vertical axis, scaled by the
    /// print scale and centred in the rectangle. Z is negated because screen Y grows downward. For
    /// example, transformed Y 2 and Z 1 at scale 10 in a 200x100 rectangle give the point (120,
    /// 40).
    /// </summary>
    public class ProfilePrintScaleViewport : DefaultReportViewport
    {
        public ProfilePrintScaleViewport(int width, int height, T3DTransform transform, double printScale, double textSize, bool blackAndWhite)
        {
            _DrawRect = new Rectangle(0, 0, width, height);
            _Transform = transform;
            _PrintScale = printScale;
            // The text size is turned into a point size for the font through MMToPoint.
            _PrintFont = new Font("Tahoma", MMToPoint((float)textSize));
            _BlackAndWhite = blackAndWhite;
        }

        public override Point WorldToRect(T3DVector coords, Rectangle rect)
        {
            T3DVector xform = new T3DVector(coords);
            // The transform is applied to a copy, so the caller's coordinates are left unchanged.
            _Transform.ApplyTransform(xform);

            double X = xform.Y * _PrintScale;
            double Y = xform.Z * _PrintScale;

            return new Point(Convert.ToInt32(X + (rect.Left + rect.Right) / 2), Convert.ToInt32(-Y + (rect.Top + rect.Bottom) / 2));
        }
    }
}

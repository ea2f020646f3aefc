/*
 * Draws a summary table of blast figures, either on the OpenGL view or onto a Graphics page, with
 * its rows, columns and content fixed at construction from the blast's user settings. The
 * constructor sizes the grid, and each Draw overload turns that grid into a pixel rectangle and
 * hands a matching IDrawHandler to DoDraw, which writes the cells. DoDraw fills a headline row,
 * then an optional hole-type table with one row per active hole type, then a label row and a value
 * row of blast totals. Both handlers share one cell layout: column c of row r starts at c/columns
 * across and r/rows down the rectangle, and text is centred in its column. Drawing errors are
 * caught and logged at most once per sampling period, and that timing is held in static state
 * shared by every instance.
 */
using System;
using System.Drawing;
using System.Linq;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Properties;
using Adapa.WinForms;

namespace Galmevo.SPCommon.Classes
{
    public class SPSummaryBlock
    {
        /// <summary>
        /// Cast directly from the integer user setting, so 0 maps to None, 1 to Top and 2 to
        /// Bottom; None makes DoDraw draw nothing.
        /// </summary>
        private enum Position
        {
            None,
            Top,
            Bottom
        }

        #region Constants

        public const string SETTING_POSITION = "summaryblock/position";
        public const string SETTING_HOLE_TYPE = "summaryblock/holetype";
        /// <summary>
        /// Base font size; the screen handler rescales it by the control's Dpi() for real printers,
        /// and the print handler by 288 over the Graphics DpiX unless printing to screen.
        /// </summary>
        public const int FONT_SIZE = 7;

        /// <summary>
        /// Pixel sizes for the on-screen block, e.g. 4 columns by 3 rows gives a 360 by 48 box
        /// placed 10 pixels from the top or bottom edge.
        /// </summary>
        private const int MARGIN = 10;
        private const int COL_WIDTH = 90;
        private const int COL_HEIGHT = 16;

        /// <summary>
        /// Print cell sizes in Graphics page units; the print Draw replaces them with 100 by 13 for
        /// screen prints.
        /// </summary>
        private const int PRINT_COL_WIDTH = 300;
        private const int PRINT_COL_HEIGHT = 40;
        private const float PRINT_MARGIN = 10.0f;

        /// <summary>
        /// The number of rows to display
        /// </summary>
        private readonly int _NumRows = 3;

        /// <summary>
        /// The number of columns to display
        /// </summary>
        private readonly int _NumColumns = 9;

        #endregion

        #region Data

        /// <summary>
        /// Our blast
        /// </summary>
        private readonly SPBlast _Blast;

        /// <summary>
        /// The position to show
        /// </summary>
        private readonly Position _Position;

        /// <summary>
        /// True if the blast volumes should be shown
        /// </summary>
        private readonly bool _ShowVolume;

        /// <summary>
        /// True if the blast tonnage should be shown
        /// </summary>
        private readonly bool _ShowTonnage;

        /// <summary>
        /// True if user wants to use manual volumes
        /// </summary>
        private readonly bool _ManualVolumes;

        /// <summary>
        /// True if user wants to show hole type data
        /// </summary>
        private readonly bool _ShowHoleTypeData;

        /// <summary>
        /// True if user wants to show final loading weight
        /// </summary>
        private readonly bool _ShowDesignChargeWeight;

        /// <summary>
        /// True if user wants to show average design bench height
        /// </summary>
        private readonly bool _ShowAverageBenchHeight;

        /// <summary>
        /// True if user wants to average design hole length
        /// </summary>
        private readonly bool _ShowAverageDesignHoleLength;

        /// <summary>
        /// True if user wants to show average actual hole length
        /// </summary>
        private readonly bool _ShowAverageActualHoleLength;

        /// <summary>
        /// True if user wants to show total number of holes
        /// </summary>
        private readonly bool _ShowNumHoles;

        /// <summary>
        /// True if user wants to show total drilled metres
        /// </summary>
        private readonly bool _ShowDrilledMetres;

        /// <summary>
        /// Type of hole data to show
        /// </summary>
        private readonly SPUserSettings.SummaryBlockHoleTypeDataType _HoleTypeData;

        /// <summary>
        /// The hole types with data (excludes blanks etc.)
        /// </summary>
        private readonly int[] _ActiveHoleTypes = new int[0];

        /// <summary>
        /// True if we're outputting to screen, not a printer
        /// </summary>
        private bool _ScreenPrint;
        #endregion

        #region Error Logging

        /// <summary>
        /// DoDraw logs errors at most once per this period; the timestamp is static, so the limit
        /// spans every instance.
        /// </summary>
        private static readonly TimeSpan SUMMARY_ERROR_SAMPLING_PERIOD = TimeSpan.FromMinutes(15);
        private static DateTime? lastSummaryErrorLogged;

        /// <summary>
        /// Reset the logging sampling period so the next error WILL be logged.
        /// Odd that this is needed, as this is a new instance each blast unload, but does happen.
        /// </summary>
        public static void ResetErrorSampling() => lastSummaryErrorLogged = null;
        #endregion

        #region Constructor

        /// <summary>
        /// Create a summary block with its position and content based on the user settings.
        /// All drawing is done in normal screen display coordinates.
        /// </summary>
        public SPSummaryBlock(SPBlast blast)
        {
            _Blast = blast;
            // All settings are copied into readonly fields once, so later changes to the user
            // settings take effect only in a new SPSummaryBlock.
            _Position = (Position)blast.UserSettings.SummaryBlockPosition;
            _ShowVolume = blast.UserSettings.SummaryBlockShowVolumes;
            _ManualVolumes = blast.UserSettings.SummaryBlockVolumeManualEntry;
            _ShowTonnage = blast.UserSettings.SummaryBlockShowTonnage;
            _ShowHoleTypeData = blast.UserSettings.SummaryBlockShowHoleTypeData;
            _ShowDesignChargeWeight = blast.UserSettings.SummaryBlockShowDesignChargeWeight;
            _ShowAverageBenchHeight = blast.UserSettings.SummaryBlockShowAverageBenchHeight;
            _ShowAverageDesignHoleLength = blast.UserSettings.SummaryBlockShowAverageDesignHoleLength;
            _ShowAverageActualHoleLength = blast.UserSettings.SummaryBlockShowAverageActualHoleLength;
            _ShowNumHoles = blast.UserSettings.SummaryBlockShowNumHoles;
            _ShowDrilledMetres = blast.UserSettings.SummaryBlockShowDrilledMetres;
            _HoleTypeData = blast.UserSettings.SummaryBlockHoleTypeData;
            // Indices into HoleDefaults.HoleTypes; DoDraw draws one table row per entry.
            _ActiveHoleTypes = blast.NumActiveHoleTypes();

            // Counts the footer columns, one for each enabled item in the label and value rows
            // that DoDraw draws.
            int numCols = 0;
            if (_ShowVolume)
                numCols++;
            if (_ShowTonnage)
                numCols++;
            // The extra column is the rock density cell that DoDraw draws before volume and
            // tonnage; with volume and tonnage both on, the count is 3.
            if (_ShowVolume || _ShowTonnage)
                numCols++; //The input field
            if (_ShowDesignChargeWeight)
                numCols++;
            if (_ShowAverageBenchHeight)
                numCols++;
            if (_ShowAverageDesignHoleLength)
                numCols++;
            if (_ShowAverageActualHoleLength)
                numCols++;
            if (_ShowNumHoles)
                numCols++;
            if (_ShowDrilledMetres)
                numCols++;

            // Rows are the headline, the hole-type header, one row per active hole type, then the
            // footer label and value rows, so 2 active types give 6 rows.
            if (_ShowHoleTypeData)
            {
                _NumRows = 4 + _ActiveHoleTypes.Length;
                // NumHoleTypeDataColumns counts the set bits in the flags value, so Diameter,
                // Burden and Angle selected gives 3, plus 1 for the name column, giving 4 unless
                // the footer needs more.
                _NumColumns = Math.Max(NumHoleTypeDataColumns + 1, numCols);
            }
            else
            {
                // Headline, label row and value row.
                _NumRows = 3;
                _NumColumns = numCols;
            }
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// The number of user selected hole type columns to show
        /// </summary>
        private int NumHoleTypeDataColumns => new System.Collections.BitArray(new[] { (int)_HoleTypeData }).OfType<bool>().Count(x => x);

        #endregion

        #region Public Methods

        /// <summary>
        /// Sizes the block from the fixed cell size, centres it horizontally on the control and
        /// puts it MARGIN from the top, or from the bottom for any position other than Top.
        /// Example: 4 columns and 3 rows at the bottom of an 800 by 600 control give x 220, y 542
        /// and a 360 by 48 box.
        /// </summary>
        public void Draw(EVOpenGLControl target)
        {
            int w = COL_WIDTH * _NumColumns;
            int h = COL_HEIGHT * _NumRows;

            int x = target.Width / 2 - w / 2;
            int y = _Position == Position.Top ? MARGIN : target.Height - h - MARGIN;

            var rect = new Rectangle(x, y, w, h);

            DoDraw(new ScreenDrawHandler(target, rect, _NumRows, _NumColumns));
        }

        /// <summary>
        /// Stores screenPrint for DoDraw, which hands it to SetFont. The block is then centred
        /// horizontally on the page and placed PRINT_MARGIN below the page top or above its bottom.
        /// Example: 3 columns and 3 rows, not a screen print, on a page with Left 50 and Right 1050
        /// give a 900 by 120 block whose left edge is at 100.
        /// </summary>
        public void Draw(Graphics gr, RectangleF page, bool screenPrint)
        {
            _ScreenPrint = screenPrint;

            int w = PRINT_COL_WIDTH * _NumColumns;
            int h = PRINT_COL_HEIGHT * _NumRows;

            if (screenPrint)
            {
                w = 100 * _NumColumns;
                h = 13 * _NumRows;
            }

            var rect = Rectangle.Round(new RectangleF(page.Left + (page.Right - page.Left) / 2 - w / 2,
                page.Top + (
                _Position == Position.Top ? PRINT_MARGIN : (page.Bottom - page.Top) - h - PRINT_MARGIN),
                w, h));
            DoDraw(new PrintDrawHandler(gr, rect, _NumRows, _NumColumns, screenPrint));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Writes every cell through the handler in a fixed order. The footer items here must keep
        /// the same set and count as the constructor's column tally, or cells land past the
        /// rectangle or leave gaps.
        /// </summary>
        private void DoDraw(IDrawHandler drawer)
        {
            // Returns before any drawing, so a None block draws nothing even though Draw has
            // already computed its rectangle.
            if (_Position == Position.None)
                return;

            try
            {
                // _ScreenPrint is set only by the print Draw overload; on-screen draws pass its
                // current value, which stays false until a print has run.
                drawer.SetFont(_ScreenPrint);

                drawer.DrawBorder();

                int row = 0, column = 0;

                // Row 0 holds the headline centred across the whole block, and row then moves to
                // 1.
                drawer.DrawCentredString(row++, StrResources.stSummaryBlockHeadline);

                // With no active hole types the table is skipped, but the constructor still
                // reserves 4 rows; the footer then starts at row 1 and the last reserved row stays
                // empty.
                if (_ShowHoleTypeData && _ActiveHoleTypes.Length > 0)
                {
                    // Column 0 of the header row labels the hole-name column, and each selected
                    // flag then takes the next column, in the same order as the value cells below.
                    drawer.DrawString(0, row, StrResources.stSummaryBlockHoleType);
                    column = 1;
                    if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.Diameter))
                    {
                        drawer.DrawString(column++, row, StrResources.stSummaryBlockHoleDiameter);
                    }
                    if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.Burden))
                    {
                        drawer.DrawString(column++, row, StrResources.stSummaryBlockBurden);
                    }
                    if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.Spacing))
                    {
                        drawer.DrawString(column++, row, StrResources.stSummaryBlockSpacing);
                    }
                    if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.Subdrill))
                    {
                        drawer.DrawString(column++, row, StrResources.stSummaryBlockSubdrill);
                    }
                    if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.Stemming))
                    {
                        drawer.DrawString(column++, row, StrResources.stSummaryBlockStemming);
                    }
                    if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.Angle))
                    {
                        drawer.DrawString(column++, row, StrResources.stSummaryBlockAngle);
                    }
                    if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.NumHoles))
                    {
                        drawer.DrawString(column++, row, StrResources.stSummaryBlockNumHoles);
                    }
                    if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.DrillMetres))
                    {
                        drawer.DrawString(column++, row, StrResources.stSummaryBlockDrillMetres);
                    }

                    row++;

                    // One row per active hole type: the name goes in column 0, and the values
                    // follow in header order.
                    for (int i = 0; i < _ActiveHoleTypes.Length; i++)
                    {
                        var hole = _Blast.SPDesignData.HoleDefaults.HoleTypes[_ActiveHoleTypes[i]];

                        drawer.DrawString(0, row, hole.Name);
                        column = 1;
                        if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.Diameter))
                        {
                            // Diameters and lengths are converted to the current display units and
                            // given one decimal plus their unit string; angles are shown with no
                            // decimals.
                            drawer.DrawString(column++, row, $"{Utils.UnitsMgr.Convert(hole.DrillDiameter, Utils.UnitType.Diameter):0.0}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Diameter)}");
                        }
                        if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.Burden))
                        {
                            drawer.DrawString(column++, row, $"{Utils.UnitsMgr.Convert(hole.Burden, Utils.UnitType.Length):0.0}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Length)}");
                        }
                        if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.Spacing))
                        {
                            drawer.DrawString(column++, row, $"{Utils.UnitsMgr.Convert(hole.Spacing, Utils.UnitType.Length):0.0}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Length)}");
                        }
                        if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.Subdrill))
                        {
                            drawer.DrawString(column++, row, $"{Utils.UnitsMgr.Convert(hole.Subdrill, Utils.UnitType.Length):0.0}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Length)}");
                        }
                        if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.Stemming))
                        {
                            drawer.DrawString(column++, row, $"{Utils.UnitsMgr.Convert(hole.Stemming, Utils.UnitType.Length):0.0}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Length)}");
                        }
                        if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.Angle))
                        {
                            drawer.DrawString(column++, row, $"{Utils.UnitsMgr.Convert(hole.Angle, Utils.UnitType.HoleAngle):0.}{Utils.UnitsMgr.UnitStr(Utils.UnitType.HoleAngle)}");
                        }
                        if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.NumHoles))
                        {
                            // Counts every SPHole node in the blast with this hole type; the count
                            // is computed again for each row.
                            drawer.DrawString(column++, row, $"{_Blast.Nodes.OfType<SPHole>().Where(x => x.HoleType == _ActiveHoleTypes[i]).Count()}");
                        }
                        if (_HoleTypeData.HasFlag(SPUserSettings.SummaryBlockHoleTypeDataType.DrillMetres))
                        {
                            // Sums Length over the holes of this type, then converts the total to
                            // display length units.
                            drawer.DrawString(column++, row, $"{Utils.UnitsMgr.Convert(_Blast.Nodes.OfType<SPHole>().Where(x => x.HoleType == _ActiveHoleTypes[i]).Sum(x => x.Length), Utils.UnitType.Length):0.0}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Length)}");
                        }

                        row++;
                    }
                }

                // In the footer, labels go in row and values in row + 1, and column advances only
                // for enabled items.
                column = 0;

                if (_ShowVolume || _ShowTonnage)
                {
                    drawer.DrawString(column, row, StrResources.stSummaryBlockRockDensity);
                    // Density is shown as stored, with two decimals, and no unit conversion.
                    drawer.DrawString(column, row + 1, $"{_Blast.UserSettings.RockDensity:0.00}g/cc");
                    column++;
                }

                // Computed even when neither volume nor tonnage is shown; manual entry uses the
                // stored volume instead of calculating one from the holes.
                var blastVolume = _ManualVolumes
                  ? _Blast.UserSettings.ManualBlastVolume
                  : _Blast.CalculateBlastVolume(_Blast.UserSettings.UseSubDrillInVolumes);

                if (_ShowVolume)
                {
                    drawer.DrawString(column, row, StrResources.stSummaryBlockBlastedVolume);
                    drawer.DrawString(column, row + 1, $"{Utils.UnitsMgr.Convert(blastVolume , Utils.UnitType.Volume):0.0}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Volume)}");
                    column++;
                }

                if (_ShowTonnage)
                {
                    // Example: 1000 m³ at 2.5 g/cc gives 1000 × 2.5 × 1000 = 2,500,000 kg before
                    // conversion to display tonnage, which is formatted with thousands separators
                    // and no decimals.
                    drawer.DrawString(column, row, StrResources.stSummaryBlockBlastedTonnage);
                    // The volume is in cubic meters, and the density's measured in grams per cc (the same as kg per cubic decimetre).
                    // So grams per cc times 1000 = kilograms per cubic meter.
                    drawer.DrawString(column, row + 1, $"{Utils.UnitsMgr.Convert(blastVolume * _Blast.UserSettings.RockDensity * 1000, Utils.UnitType.Tonnage):n0}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Tonnage)}");
                    column++;
                }

                if (_ShowDesignChargeWeight)
                {
                    drawer.DrawString(column, row, StrResources.stSummaryBlockDesignChargeWeight);
                    // Each hole adds the ExplosiveWeight of its last available final loading, or 0
                    // when it has no final loading.
                    drawer.DrawString(column, row + 1, $"{Utils.UnitsMgr.Convert(_Blast.Holes().OfType<SPHole>().Sum(x => x.AvailableFinalLoadings().LastOrDefault()?.Loading.ExplosiveWeight ?? 0), Utils.UnitType.Mass):n0}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Mass)}");
                    column++;
                }

                if (_ShowNumHoles)
                {
                    drawer.DrawString(column, row, StrResources.stSummaryBlockNumHoles);
                    // Counts SPHole nodes in Nodes, while the averages below work over Holes().
                    drawer.DrawString(column, row + 1, $"{_Blast.Nodes.OfType<SPHole>().Count()}");
                    column++;
                }

                if (_ShowDrilledMetres)
                {
                    drawer.DrawString(column, row, StrResources.stSummaryBlockTotalDrilled);
                    drawer.DrawString(column, row + 1, $"{Utils.UnitsMgr.Convert(_Blast.DrilledLength(), Utils.UnitType.Length):0.0}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Length)}");
                    column++;
                }

                if (_ShowAverageBenchHeight)
                {
                    drawer.DrawString(column, row, StrResources.stSummaryBlockAverageBenchHeight);
                    // Average throws InvalidOperationException when Holes() is empty; the catch
                    // below then handles it, and the remaining cells are not drawn.
                    drawer.DrawString(column, row + 1, $"{Utils.UnitsMgr.Convert(_Blast.Holes().Average(x => x.DesignBenchHeight), Utils.UnitType.Length):n1}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Length)}");
                    column++;
                }

                if (_ShowAverageDesignHoleLength)
                {
                    drawer.DrawString(column, row, StrResources.stSummaryBlockAverageDesignHoleLength);
                    drawer.DrawString(column, row + 1, $"{Utils.UnitsMgr.Convert(_Blast.Holes().Average(x => x.DesignLength), Utils.UnitType.Length):n1}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Length)}");
                    column++;
                }

                if (_ShowAverageActualHoleLength)
                {
                    drawer.DrawString(column, row, StrResources.stSummaryBlockAverageActualHoleLength);
                    // Only holes with a recorded ActualLength are averaged; if none have one,
                    // Average throws, and the catch handles it as above.
                    drawer.DrawString(column, row + 1, $"{Utils.UnitsMgr.Convert(_Blast.Holes().OfType<SPHole>().Where(x => x.ActualLength != null).Average(x => x.ActualLength.Value), Utils.UnitType.Length):n1}{Utils.UnitsMgr.UnitStr(Utils.UnitType.Length)}");
                    column++;
                }

                // Undoes SetFont; on the screen handler this puts back the control's previous
                // print font size.
                drawer.RestoreFont();
            }
            catch (Exception ex)
            {
                // It would be nice to put this in the blast error log, but this object is created/destroyed every blast unload/load.
                // We don't want to lose the log - we need it to be sent by the log display form. So log to a session log.
                // (We're in the Shotplus DLL so can't use KErrLog.error.)
                var now = DateTime.Now;
                // Logs when nothing has been logged yet or when the last log is older than the
                // sampling period; errors in between are dropped. ResetErrorSampling clears the
                // timestamp so the next error is logged.
                if (lastSummaryErrorLogged == null ||
                    now.Subtract(lastSummaryErrorLogged.Value) > SUMMARY_ERROR_SAMPLING_PERIOD)
                {
                    AppUtils.LogSession($"An error occurred drawing the Summary Block:{Environment.NewLine}{ex}");
                    lastSummaryErrorLogged = now;
                }
            }
        }
        #endregion
    }

    #region Drawing Support Classes
    /// <summary>
    /// Draws the block on an EVOpenGLControl. Rows are laid out downward from _Rect.Top, then
    /// converted to a y measured from the control's Height by subtraction.
    /// </summary>
    class ScreenDrawHandler : IDrawHandler
    {
        private readonly Color BACKGROUND = Color.Cornsilk;

        private readonly EVOpenGLControl _Target;
        private readonly Rectangle _Rect;

        private float _OldFontSize;

        private readonly int _NumRows, _NumColumns;

        public ScreenDrawHandler(EVOpenGLControl target, Rectangle rect, int numRows, int numColumns) =>
          (_Target, _Rect, _NumRows, _NumColumns) = (target, rect, numRows, numColumns);

        /// <summary>
        /// Fills the rectangle with BACKGROUND first, then outlines it 2 wide in black, so the
        /// outline stays on top of the fill.
        /// </summary>
        public void DrawBorder()
        {
            var points = new System.Collections.Generic.List<Point> { new Point(_Rect.Left, _Rect.Top), new Point(_Rect.Left + _Rect.Width, _Rect.Top), new Point(_Rect.Left + _Rect.Width, _Rect.Top + _Rect.Height), new Point(_Rect.Left, _Rect.Top + _Rect.Height) };

            _Target.Fill2DPolygon(points, BACKGROUND);
            _Target.DrawPolyline(points, 2, Color.Black, BaseLayer.LayerLineStyle.SG_Solid);
        }

        /// <summary>
        /// Example: a 360-wide block with 4 columns puts column 2 at Left + 180, and a 50-wide
        /// string shifts right by (90 - 50) / 2 = 20 to centre it. Text wider than the column gives
        /// a negative shift.
        /// </summary>
        public void DrawString(int column, int row, string s)
        {
            float colWidth = _Rect.Width / _NumColumns;
            RectangleF sz = _Target.MeasureString(s);

            var ptr = new Point(_Rect.Left + column * _Rect.Width / _NumColumns,
              _Target.Height - (_Rect.Top + row * _Rect.Height / _NumRows));

            ptr += new Size((int)((colWidth - sz.Width) / 2), 0);

            _Target.DrawString(s, ptr, Color.Black);
        }

        /// <summary>
        /// Centres the text across the full block width rather than within one column.
        /// </summary>
        public void DrawCentredString(int row, string s)
        {
            RectangleF sz = _Target.MeasureString(s);

            var ptr = new Point(_Rect.Left + (_Rect.Width - (int)sz.Width) / 2,
              _Target.Height - (_Rect.Top + row * _Rect.Height / _NumRows));

            _Target.DrawString(s, ptr, Color.Black);
        }

        /// <summary>
        /// Saves the control's font size for RestoreFont. It then sets FONT_SIZE for screen prints,
        /// or FONT_SIZE scaled by 96 over the control's Dpi() otherwise; at 192 dpi that gives 3.5.
        /// </summary>
        public void SetFont(bool screenPrint)
        {
            _OldFontSize = _Target.PrintFontSize;
            // We might as well use the screen we've got when printing to screen, but in Print Preview that doesn't apply!!!
            if (screenPrint)
                _Target.PrintFontSize = SPSummaryBlock.FONT_SIZE;
            else  // Print to real printer :-/
                _Target.PrintFontSize = 96.0f * SPSummaryBlock.FONT_SIZE / _Target.Dpi();
        }

        public void RestoreFont() => _Target.PrintFontSize = _OldFontSize;
    }

    /// <summary>
    /// Draws the same grid layout with GDI+ onto a Graphics, with y running downward from
    /// _Rect.Top. Its Tahoma font is fixed in the constructor, so SetFont and RestoreFont do
    /// nothing.
    /// </summary>
    class PrintDrawHandler : IDrawHandler
    {
        private readonly Graphics _gr;
        private readonly Rectangle _Rect;

        private readonly Font _Font;

        private readonly int _NumRows, _NumColumns;

        public PrintDrawHandler(Graphics gr, Rectangle rect, int numRows, int numColumns, bool screenPrint)
        {
            _gr = gr;
            _Rect = rect;
            // Font size is FONT_SIZE times 288 over DpiX, e.g. 7 × 288 / 600 = 3.36 at 600 dpi;
            // screen prints keep 7.
            var scale = 288.0f / gr.DpiX;
            if (screenPrint)
                scale = 1.0f; // based on observations between drawing to screen and print preview - approximately 88 / 79.2 (ratio of dpi for standard 96 dpi screen and 72dpi printer?) for scale and 79.2 / 72 for Font size
            _Font = new Font("Tahoma", SPSummaryBlock.FONT_SIZE * scale);
            _NumRows = numRows;
            _NumColumns = numColumns;
        }

        /// <summary>
        /// Draws only an outline with the stock black pen, with no background fill.
        /// </summary>
        public void DrawBorder()
        {
            _Rect.Inflate(1, 1);
            using (new Pen(Color.Black, 2.0f))
            {
                _gr.DrawRectangle(Pens.Black, _Rect);
            }
            _Rect.Inflate(-1, -1);
        }

        /// <summary>
        /// Uses the same column centring as the screen handler, but rows go downward from the top
        /// of the rectangle.
        /// </summary>
        public void DrawString(int column, int row, string s)
        {
            float colWidth = _Rect.Width / _NumColumns;
            SizeF sz = _gr.MeasureString(s, _Font);

            var ptr = new Point(_Rect.Left + column * _Rect.Width / _NumColumns,
              _Rect.Top + row * _Rect.Height / _NumRows);

            ptr += new Size((int)((colWidth - sz.Width) / 2), 0);

            _gr.DrawString(s, _Font, Brushes.Black, ptr);
        }

        public void DrawCentredString(int row, string s)
        {
            SizeF sz = _gr.MeasureString(s, _Font);

            var ptr = new Point(_Rect.Left + (_Rect.Width - (int)sz.Width) / 2,
              _Rect.Top + row * _Rect.Height / _NumRows);

            _gr.DrawString(s, _Font, Brushes.Black, ptr);
        }

        /// <summary>
        /// The font is fixed in the constructor, so there is nothing to switch or restore.
        /// </summary>
        public void SetFont(bool screen)
        {
        }

        public void RestoreFont()
        {
        }
    }
    #endregion
}

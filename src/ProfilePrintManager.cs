/*
 * Lays out a multi-page DevExpress print document of blast hole profiles: for each hole a summary
 * block, a vector drawing of the profile, a title block and a row-by-row burden table. The
 * constructor stores the options, applies page defaults, works out the drawing scale and builds
 * the document once. After that, margin or page-setting changes on the PrintingSystem rebuild the
 * whole document through the two event handlers. CreateDetail walks the holes and places each part
 * either one hole per portrait page or four holes across a landscape page, moving a page-sized
 * rectangle down by whole page heights to start new pages. Profile pictures are recorded as
 * enhanced metafiles, with a bitmap fallback, both drawn by frmProfileToolWorkbox.ProfileImage
 * using the shared scale, text size and colour options, and all layout is given in millimetres and
 * converted by MM.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using Galmevo.CommonDesign;
using Adapa.Utils;
using Adapa.WinForms;
using Galmevo.Utils;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Printing;
using Galmevo.SPCommon.Properties;
using System.IO;

namespace Galmevo.SPCommon
{
    /// <summary>
    /// Owns the five fonts and detaches from the PrintingSystem events in Dispose. The
    /// PrintingSystem, viewport and hole list are held by reference and are not disposed here.
    /// </summary>
    public class ProfilePrintManager : IDisposable 
    {
        /// <summary>
        /// Supplies PixelsPerMetre and its on-screen width and height when no user scale is given,
        /// so the printed picture follows what the viewport shows.
        /// </summary>
        private EVOpenGLControl _Viewport;
        private List<SPHole> _Holes;
        private bool _BlackAndWhite;
        private bool _SingleProfilePerPage = true;
        /// <summary>
        /// Zero selects the viewport-fitted scale in SetPrintScale and the no-scale text in the
        /// title box; any other value divides the pixel length of 1000 mm.
        /// </summary>
        private double _UserPrintScale;       // printScale set by the user, not per-viewport
        /// <summary>
        /// Passed unchanged to ProfileImage; the default is always overwritten by the constructor
        /// argument.
        /// </summary>
        private double _TextSize = 3.5;
        /// <summary>
        /// Scale handed to every ProfileImage call. It is set once in the constructor, and the
        /// rebuilds triggered by page-setting events reuse it unchanged.
        /// </summary>
        private double _PrintScale;
        /// <summary>
        /// Picture size in millimetres, width then height. In single-profile pages it is also the
        /// width of the right-hand column, and it is the size the scale is fitted to.
        /// </summary>
        private SizeF pictureSize = new SizeF(70f, 110f);
        /// <summary>
        /// These fonts are created here and disposed in Dispose(bool); CreateDocument and the draw
        /// methods switch gr.Font between them as they go.
        /// </summary>
        private Font _TableFont = new Font("Tahoma", 10f, FontStyle.Regular);
        private Font _SummaryFont = new Font("Tahoma", 10f, FontStyle.Regular);
        private Font _LegendFont = new Font("Tahoma", 8f, FontStyle.Regular);
        private Font _BoldLegendFont = new Font("Tahoma", 8f, FontStyle.Bold);
        private Font _LargeFont = new Font("Tahoma", 14f, FontStyle.Regular);
        /// <summary>
        /// Checked for ShowGrid when pictures are created and passed whole to ProfileImage.
        /// </summary>
        private Set<ProfilePrintOptions> _UserOptions;
        public PaperKind _PaperKind; //base printer paper type

        private PrintingSystem _PrintingSystem;
        /// <summary>
        /// The four-per-page layout prints landscape and the single-profile layout prints portrait;
        /// DefaultSettings applies the same rule again.
        /// </summary>
        private bool Landscape { get { return !_SingleProfilePerPage; } }

        /// <summary>
        /// The order of steps matters. Page settings come first so that ClientPageSize already
        /// reflects orientation and margins when CreateDetail reads it. Handlers are attached after
        /// DefaultSettings, so its assignments cannot reach them. The scale is set before
        /// CreateDocument because every picture reads it.
        /// </summary>
        public ProfilePrintManager(PrintingSystem ps, EVOpenGLControl viewport, bool singleProfilePerPage, double printScale, double textSize, bool blackAndWhite, List<SPHole> holes, Set<ProfilePrintOptions> userOptions)
        {
            _PrintingSystem = ps;
            _Viewport = viewport;
            _SingleProfilePerPage = singleProfilePerPage;
            _UserPrintScale = printScale;
            _TextSize = textSize;
            _BlackAndWhite = blackAndWhite;
            _Holes = holes;
            _UserOptions = userOptions;
            _PrintingSystem.PageSettings.Landscape = Landscape;

            DefaultSettings();

            _PrintingSystem.AfterMarginsChange += printingSystem1_AfterMarginsChange;
            _PrintingSystem.PageSettingsChanged += printingSystem1_PageSettingsChanged;

            // Converts the 70 x 110 mm picture to pixels and fits the scale to that. The same
            // scale is used for every hole, whatever width the picture finally gets.
            SetPrintScale(new Size(System.Convert.ToInt32(DevExpress.XtraPrinting.GraphicsUnitConverter.Convert(pictureSize.Width, GraphicsUnit.Millimeter, GraphicsUnit.Pixel)), System.Convert.ToInt32(DevExpress.XtraPrinting.GraphicsUnitConverter.Convert(pictureSize.Height, GraphicsUnit.Millimeter, GraphicsUnit.Pixel))));
            // Builds the document once now; later rebuilds come only from the two event handlers.
            CreateDocument();
        }

        /// <summary>
        /// Same rule as the sized overload but without fitting. Zero keeps the viewport's own
        /// pixels per metre; otherwise the scale is the pixel length of one metre drawn at 1:scale.
        /// </summary>
        private void SetPrintScale()
        {
            if (_UserPrintScale == 0.0)
            {
                _PrintScale = (float)_Viewport.PixelsPerMetre();
            }
            else
            {
                _PrintScale = (DevExpress.XtraPrinting.GraphicsUnitConverter.Convert(1000.0f, GraphicsUnit.Millimeter, GraphicsUnit.Pixel)) / _UserPrintScale;
            }
        }

        // Calculates scale for the printed image to achieve what you see is what you get
        private void SetPrintScale(Size paperSize)
        {
            // When zero, the viewport picture is fitted into paperSize along whichever side limits
            // it. Example: 70 x 110 mm paper gives pv of about 0.64 and an 800 x 600 viewport
            // gives vv of about 1.33. Since pv < vv the width limits, and the scale becomes
            // PixelsPerMetre times the paper width in pixels over 800.
            if (_UserPrintScale == 0.0)
            {
                double pv = (double)paperSize.Width / (double)paperSize.Height;
                double vv = (double)_Viewport.Width / (double)_Viewport.Height;
                if (pv < vv)
                    _PrintScale = _Viewport.PixelsPerMetre() * paperSize.Width / _Viewport.Width;
                else
                    _PrintScale = _Viewport.PixelsPerMetre() * paperSize.Height / _Viewport.Height;
            }
            else
            {
                // A fixed user scale ignores paperSize. Example: at 500, 1000 mm over 500 is 2 mm
                // of paper per metre, expressed in pixels.
                _PrintScale = (DevExpress.XtraPrinting.GraphicsUnitConverter.Convert(1000f, GraphicsUnit.Millimeter, GraphicsUnit.Pixel)) / _UserPrintScale;
            }
        }

        public void SettingsChanged()
        {
            if (_PrintingSystem != null)
            {
            }
        }

        /// <summary>
        /// Sets all four margins to 40 and the orientation to match Landscape. When no
        /// PrintingSystem is set, the page is left untouched.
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
                _PrintingSystem.PageSettings.Landscape = !_SingleProfilePerPage;
            }
            SettingsChanged();
        }

        /// <summary>
        /// Builds the whole document between Begin and End from the current page size. The string
        /// format, border colour and table font set here are starting defaults that the draw
        /// methods change as they go.
        /// </summary>
        private void CreateDocument()
        {
            _PrintingSystem.Begin();
            BrickGraphics gr = _PrintingSystem.Graph;
            BrickStringFormat bsf = new BrickStringFormat(StringAlignment.Near, StringAlignment.Center);
            gr.StringFormat = bsf;
            gr.BorderColor = SystemColors.ControlDark;
            gr.Font = _TableFont;

            CreateDetail(gr);
            _PrintingSystem.End();
        }

        /// <summary>
        /// rect is the current page's client area within one tall vertical strip. Moving it down by
        /// pageRect.Height places later bricks on the next page, which is how both layouts and
        /// DrawProfileTable start new pages.
        /// </summary>
        private void CreateDetail(BrickGraphics gr)
        {
            gr.Modifier = BrickModifier.Detail;
            Rectangle pageRect = new Rectangle(0, 0,
                (int)_PrintingSystem.Graph.ClientPageSize.Width,
                (int)_PrintingSystem.Graph.ClientPageSize.Height);
            Rectangle rect = new Rectangle(pageRect.Location, pageRect.Size);

            // One hole per page. The summary and picture fill a 70 mm column at the right edge and
            // the title box sits at the bottom right. The table on the left then moves rect to the
            // next page, or further if its rows overflow, before the next hole.
            if (_SingleProfilePerPage)
            {
                foreach (var hole in  _Holes)
                {
                    // The summary is 57 mm tall and the picture starts right under it and is 110
                    // mm tall, so the column fills the top 167 mm.
                    DrawProfileSummary(gr, new RectangleF(rect.Right - MM(pictureSize.Width), rect.Top, MM(pictureSize.Width), MM(57.0f)), hole);
                    ImageBrick ib = gr.DrawImage(CreateProfileImageMF(hole,
                                                Convert.ToInt32(MM(pictureSize.Width)), Convert.ToInt32(MM(pictureSize.Height)), _UserOptions.Contains(ProfilePrintOptions.ShowGrid)), new RectangleF(rect.Right - MM(pictureSize.Width), rect.Top + MM(57.0f), MM(pictureSize.Width), MM(pictureSize.Height)));
                    // The title box starts 70 mm in from the right edge and 50 mm up from the
                    // bottom, inside 65 x 50 mm.
                    DrawProfileTitleBox(gr, Rectangle.Round(new RectangleF(rect.Right - MM(70.0f), rect.Bottom - MM(50.0f), MM(65.0f), MM(50.0f))));
                    // rect is passed by ref because the table moves it down by at least one page.
                    // Everything above was placed relative to rect before that move.
                    DrawProfileTable(gr, hole, ref rect, pageRect.Height);
                }
            }
            else
            {
                // nPage is the 1-based column on the current page, not a page count; left is that
                // column's offset from the page's left edge.
                int nPage = 1;
                float left = 0f;
                // Each page holds four equal columns. Example: a client width of 1000 gives 250,
                // and each summary and picture uses 249, which leaves a one-unit gap.
                float width = (rect.Right - rect.Left) / 4f;
                foreach (var hole in  _Holes)
                {
                    DrawProfileSummary(gr, new RectangleF(rect.Left + left, rect.Top, width - 1f, MM(57.0f)), hole);
                    gr.DrawImage(CreateProfileImageMF(hole, Convert.ToInt32(width - 1f), Convert.ToInt32(MM(pictureSize.Height)), _UserOptions.Contains(ProfilePrintOptions.ShowGrid)), new RectangleF(rect.Left + left, rect.Top + MM(57.0f), width - 1f, MM(pictureSize.Height)));
                    // Only the first column of each page adds the title box, 140 x 30 mm at the
                    // bottom right, so each page gets exactly one.
                    if (nPage == 1)
                    {
                        DrawProfileTitleBox(gr, Rectangle.Round(new RectangleF(rect.Right - MM(140.5f), rect.Bottom - MM(30.5f), MM(140.0f), MM(30.0f))));
                    }
                    if (!_SingleProfilePerPage)
                    {
                        // Optional logo, fitted with its aspect ratio into 25 x 10 mm. Only the
                        // fitted size is kept from dest: it is then moved to the bottom-left
                        // corner of the current page, one unit in from the edges.
                        var bmp = PrintOptions.Image1();
                        if (bmp != null)
                        {
                            Rectangle dest = Rectangle.Round(new RectangleF(rect.Left + MM(110), rect.Top + MM(0), MM(25), MM(10.0f)));
                            Rectangle src = new Rectangle(0, 0, bmp.Width, bmp.Height);
                            Rectangle rd = Utilities.FitRectWithAspect(dest, src);
                            rd.Location = new Point(rect.Left + 1, rect.Bottom - rd.Height - 1);
                            gr.DrawImage(bmp, rd, DevExpress.XtraPrinting.BorderSide.None, Color.White);
                        }
                    }
                    nPage++;
                    // After the fourth column the next hole starts a new page. Example: six holes
                    // put holes 1 to 4 on the first page and holes 5 and 6 in the first two
                    // columns of the second.
                    if (nPage > 4)
                    {
                        nPage = 1;
                        left = 0f;
                        rect.Offset(0, pageRect.Height);
                        // Keeps the left edge at the page's left, since Offset only moved rect
                        // vertically.
                        rect.Location = new Point(pageRect.Left, rect.Top);
                    }
                    else
                    {
                        left += width;
                    }
                }
            }
        }

        /// <summary>
        /// Raster fallback for CreateProfileImageMF. It makes the same ProfileImage call, drawn
        /// into a 32-bit bitmap of exactly width x height.
        /// </summary>
        private Image CreateProfileImage(SPHole hole, int width, int height, bool showGrid)
        {
            Bitmap bm = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            // Disposing the Graphics before returning makes sure all drawing has reached the
            // bitmap.
            using (Graphics gx = Graphics.FromImage(bm))
            {
                frmProfileToolWorkbox.ProfileImage(gx, hole, width, height, _UserOptions, _PrintScale, _TextSize, _BlackAndWhite, showGrid);
            }
            return bm;
        }

        /// <summary>
        /// Records the profile as an enhanced metafile so it prints as vector output. Any exception
        /// is logged and replaced by the bitmap from CreateProfileImage with the same arguments.
        /// </summary>
        private Image CreateProfileImageMF(SPHole hole, int width, int height, bool showGrid)
        {
            try
            {
                IntPtr hDC = MiscWin32Api.GetDC(IntPtr.Zero);
                // The four values are the screen's size in pixels (HORZRES, VERTRES) and in
                // millimetres (HORZSIZE, VERTSIZE). So mmX / dpiX is millimetres per pixel,
                // whatever the names say.
                float dpiX = MiscWin32Api.GetDeviceCaps(hDC, 8);      // HORZRES
                float dpiY = MiscWin32Api.GetDeviceCaps(hDC, 10);      // VERTRES
                float mmX = MiscWin32Api.GetDeviceCaps(hDC, 4);      // HORZSIZE
                float mmY = MiscWin32Api.GetDeviceCaps(hDC, 6);      // VERTSIZE

                // we scale the rect when we create to have more detail
                RECT rect = new RECT(0, 0, 100 * (int)((width * mmX) / dpiX), 100 * (int)((height * mmY) / dpiY));

                // The frame rect built above is in hundredths of a millimetre, as
                // CreateEnhMetaFile takes it: pixels times millimetres per pixel, truncated to
                // whole millimetres, times 100. Example: 265 pixels on a 1920-pixel, 527 mm wide
                // screen gives 72.7, truncated to 72, so 7200. A null file name keeps the metafile
                // in memory.
                IntPtr hEmfDC = MiscWin32Api.CreateEnhMetaFile(hDC, null, ref rect, "");
                // The screen DC was needed only as the reference device and for the frame size, so
                // it is released once the metafile DC exists.
                MiscWin32Api.ReleaseDC(IntPtr.Zero, hDC);

                // The Graphics must be disposed before CloseEnhMetaFile so that its drawing is
                // flushed into the recording.
                using (Graphics gx = Graphics.FromHdc(hEmfDC))
                {
                    frmProfileToolWorkbox.ProfileImage(gx, hole, width, height, _UserOptions, _PrintScale, _TextSize, _BlackAndWhite, showGrid);
                }

                IntPtr hemf = MiscWin32Api.CloseEnhMetaFile(hEmfDC);
                // Passing true gives the Metafile ownership of the handle, so the EMF is deleted
                // when the Metafile is disposed.
                return new Metafile(hemf, true);
            }
            catch (Exception)
            {
                AppUtils.LogError("Error creating metafile in profile print");
                return CreateProfileImage(hole, width, height, showGrid);
            }
        }

        /// <summary>
        /// Every layout position and size in this class goes through here, so millimetre constants
        /// map to the printing system's pixel units; MM(0) is 0.
        /// </summary>
        private float MM(float mm)
        {
            return GraphicsUnitConverter.Convert(mm, GraphicsUnit.Millimeter, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Draws a two-row heading at rect's left, then one row per entry of the longer of the base
        /// and Dev burden arrays, with columns every 15 mm. The columns are distance, then base/Dev
        /// pairs for burden, vertical distance and absolute vertical distance, with deck names at
        /// 105 mm. When it returns, rect has moved at least one more page, so the next hole starts
        /// on a fresh page.
        /// </summary>
        private void DrawProfileTable(BrickGraphics gr, SPHole hole, ref Rectangle rect, int pageRectHeight)
        {
            var rectCompare = new Rectangle();

            const float rowTextHeight = 5.0f;
            const float tableOffset = 5.0f;

            // Keeps the table's first-page position; deck labels are placed against it even after
            // rect moves down for overflow.
            rectCompare = rect;
            float rowHeight = MM(rowTextHeight);

            // Heading20 sits on the second heading row over the distance column. The three 30 mm
            // group headings each span the base/Dev pair below them.
            gr.DrawString(StrResources.stProfilePrintHeading20, new RectangleF(rect.Left + MM(0.0f), rect.Top + MM(tableOffset), MM(15.0f), MM(rowTextHeight)));
            gr.DrawString(StrResources.stProfilePrintHeading22, new RectangleF(rect.Left + MM(15.0f), rect.Top + MM(0.0f), MM(30.0f), MM(rowTextHeight))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(StrResources.stProfilePrintHeading26, new RectangleF(rect.Left + MM(45.0f), rect.Top + MM(0.0f), MM(30.0f), MM(rowTextHeight))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(StrResources.stProfilePrintHeading30, new RectangleF(rect.Left + MM(75.0f), rect.Top + MM(0.0f), MM(30.0f), MM(rowTextHeight))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(StrResources.stProfilePrintHeading21, new RectangleF(rect.Left + MM(15.0f), rect.Top + MM(rowTextHeight), MM(15.0f), MM(rowTextHeight))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(StrResources.stProfilePrintHeading23, new RectangleF(rect.Left + MM(30.0f), rect.Top + MM(rowTextHeight), MM(15.0f), MM(rowTextHeight))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(StrResources.stProfilePrintHeading21, new RectangleF(rect.Left + MM(45.0f), rect.Top + MM(rowTextHeight), MM(15.0f), MM(rowTextHeight))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(StrResources.stProfilePrintHeading23, new RectangleF(rect.Left + MM(60.0f), rect.Top + MM(rowTextHeight), MM(15.0f), MM(rowTextHeight))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(StrResources.stProfilePrintHeading21, new RectangleF(rect.Left + MM(75.0f), rect.Top + MM(rowTextHeight), MM(15.0f), MM(rowTextHeight))).HorzAlignment = HorzAlignment.Center;
            gr.DrawString(StrResources.stProfilePrintHeading23, new RectangleF(rect.Left + MM(90.0f), rect.Top + MM(rowTextHeight), MM(15.0f), MM(rowTextHeight))).HorzAlignment = HorzAlignment.Center;

            // The design minimum sets the highlight and visibility thresholds for every row.
            double fMinBurdenDef = hole.GetDesignData().MinBurden;
            double fMaxBurdenDef = hole.GetDesignData().MaxBurden;

            int nBaseLength = 0;
            if (hole.BaseProfile != null)
                nBaseLength = hole.BaseProfile.EditVertBurdenArray.Count;

            int nDevLength = 0;
            if (hole.DevProfile != null)
                nDevLength = hole.DevProfile.EditVertBurdenArray.Count;

            // nArrayLeng is the row count, and the row distances come from the longer array. On a
            // tie they come from BaseProfile, or from an empty list when it is null; in that case
            // both lengths are 0 and no rows are drawn.
            int nArrayLeng = nDevLength > nBaseLength ? nDevLength : nBaseLength;         //the longer one
            List<BurdenValRec> EditVertBurdenArray = nDevLength > nBaseLength ? hole.DevProfile.EditVertBurdenArray : hole.BaseProfile != null ? hole.BaseProfile.EditVertBurdenArray : new List<BurdenValRec>();

            // The rows that fit are floor((rect.Height - 30) / rowHeight). When the table is
            // longer, dwLimitRow becomes that count minus one and marks the last row index of each
            // block. Otherwise it equals nArrayLeng and no break happens. Example: 50 rows fit and
            // there are 80 rows, so dwLimitRow is 49.
            int dwLimitRow = nArrayLeng > Math.Floor((rect.Height - 30) / rowHeight) ? (int)Math.Floor((rect.Height - 30) / rowHeight) - 1 : nArrayLeng;

            // currY starts one row down and is increased before each row is drawn, so the first
            // data row lands below both heading rows, at 2 x rowHeight.
            float currY = rowHeight;

            for (int i = 0; i < nArrayLeng; i++)
            {
                string sDist = "";
                var dw = EditVertBurdenArray[i].Dist;
                // Distances within 0.001 of zero leave the cell blank.
                if (Math.Abs(dw) > 0.001)
                    sDist = UnitsMgr.Convert(dw, UnitType.Distance).ToString("F1");
                string sBaseBurd = "";
                string sBaseVertDist = "";
                string sBaseAbsVertDist = "";

                // -999 marks a missing value. Base burden shows only above 0.001. Vertical
                // distances show only below the design minimum burden, and the absolute one also
                // only above 0.001.
                if (i < nBaseLength)
                {
                    dw = hole.BaseProfile.EditVertBurdenArray[i].Burden;
                    if ((dw != -999) && (dw > 0.001))
                        sBaseBurd = UnitsMgr.Convert(dw, UnitType.Distance).ToString("F1");
                    dw = hole.BaseProfile.EditVertBurdenArray[i].VertMinDist;
                    if ((dw != -999) && (dw < fMinBurdenDef))
                        sBaseVertDist = UnitsMgr.Convert(dw, UnitType.Distance).ToString("F1");
                    dw = hole.BaseProfile.EditVertBurdenArray[i].AbsVertMinDist;
                    if ((dw != -999) && (dw < fMinBurdenDef) && (dw > 0.001))
                        sBaseAbsVertDist = UnitsMgr.Convert(dw, UnitType.Distance).ToString("F1");
                }

                // Rows beyond the Dev array get -999, which DrawActualBurdenString turns into a
                // blank cell or no cell at all.
                double dDevBurd = i < nDevLength ? hole.DevProfile.EditVertBurdenArray[i].Burden : -999;
                double dDevVertDist = i < nDevLength ? hole.DevProfile.EditVertBurdenArray[i].VertMinDist : -999;
                double dDevAbsVertDist = i < nDevLength ? hole.DevProfile.EditVertBurdenArray[i].AbsVertMinDist : -999;

                currY += rowHeight;

                gr.DrawString(sDist, new RectangleF(rect.Left + MM(0.0f), rect.Top + currY, MM(15.0f), MM(rowTextHeight)));
                gr.DrawString(sBaseBurd, new RectangleF(rect.Left + MM(15.0f), rect.Top + currY, MM(15.0f), MM(rowTextHeight)));
                DrawActualBurdenString(gr, dDevBurd, fMinBurdenDef, fMaxBurdenDef, true, new RectangleF(rect.Left + MM(30.0f), rect.Top + currY, MM(15.0f), MM(rowTextHeight)));
                gr.DrawString(sBaseVertDist, new RectangleF(rect.Left + MM(45.0f), rect.Top + currY, MM(15.0f), MM(rowTextHeight)));
                DrawActualBurdenString(gr, dDevVertDist, fMinBurdenDef, fMaxBurdenDef, false, new RectangleF(rect.Left + MM(60.0f), rect.Top + currY, MM(15.0f), MM(rowTextHeight)));
                gr.DrawString(sBaseAbsVertDist, new RectangleF(rect.Left + MM(75.0f), rect.Top + currY, MM(15.0f), MM(rowTextHeight)));
                DrawActualBurdenString(gr, dDevAbsVertDist, fMinBurdenDef, fMaxBurdenDef, false, new RectangleF(rect.Left + MM(90.0f), rect.Top + currY, MM(15.0f), MM(rowTextHeight)));

                // Breaks the page after every dwLimitRow + 1 rows; with 49 that is after rows 49,
                // 99 and so on. rect moves one page down and currY resets to 0, so the next row is
                // drawn one rowHeight below that page's top and the headings are not repeated. The
                // dwLimitRow >= 0 test stops a modulo by zero when not even one row fits (limit
                // -1).
                if (dwLimitRow != nArrayLeng && dwLimitRow >= 0 && i % (dwLimitRow + 1) == dwLimitRow)
                {
                    rect.Offset(0, pageRectHeight);
                    currY = 0.0f;
                }
            }

            if (EditVertBurdenArray.Count > 0)
            {
                TextBrick tb;
                var format = new BrickStringFormat(StringFormatFlags.DirectionVertical, StringAlignment.Center, StringAlignment.Center);
                // The first entry's distance is used as the distance per row: deck start and
                // length are divided by it and multiplied by rowHeight. Example: 0.5 per row and a
                // deck starting at 2.0 gives 4 rows below the first data row.
                double fLastDist = EditVertBurdenArray[0].Dist;
                foreach (var i in hole.FinalLoading.Decks)
                {
                    var vertLabelTop = rectCompare.Top + MM(tableOffset + rowTextHeight) + (float)(i.DeckStart * rowHeight / fLastDist);
                    var vertLabelHeight = (float)(i.Length * rowHeight / fLastDist);

                    // 10 mm column to the right of the table. Its horizontal position uses rect,
                    // which overflow only ever moves vertically.
                    var pos = new RectangleF(rect.Left + MM(105.0f), vertLabelTop, MM(10.0f), vertLabelHeight);

                    // Stemming decks, and every deck in black and white, get a plain label; all
                    // others get red text with a full border. The format below turns all labels
                    // vertical.
                    if ((i.Explosive.Stemming == true) || _BlackAndWhite)
                        tb = gr.DrawString(i.Explosive.Name, pos);
                    else
                        tb = gr.DrawString(i.Explosive.Name, System.Drawing.Color.Red, pos, DevExpress.XtraPrinting.BorderSide.All);
                    tb.StringFormat = format;
                }
            }

            // Pushes rect to the next page so the next hole's layout starts on a fresh page.
            rect.Offset(0, pageRectHeight);
        }

        /// <summary>
        /// Shows text only for values that are not -999 and are above 0.001. A value below the
        /// design minimum (but not -999) gets a highlighted cell, yellow or light grey in black and
        /// white, even when the text is blank, as with 0.0. Otherwise the cell is drawn only when
        /// alwaysDraw is set, which the table does for the burden column but not the distance
        /// columns.
        /// </summary>
        private void DrawActualBurdenString(BrickGraphics gr, double actual, double fMinBurdenDef, double fMaxBurdenDef, bool alwaysDraw, RectangleF rect)
        {
            string sTemp = (actual != -999) && (actual > 0.001) ? UnitsMgr.Convert(actual, UnitType.Distance).ToString("F1") : "";
            if ((actual != -999) && (actual < fMinBurdenDef))
            {
                var brick = (VisualBrick)gr.DrawString(sTemp, rect);
                brick.BackColor = _BlackAndWhite ? Color.LightGray : Color.Yellow;
            }
            else if (alwaysDraw)
            {
                gr.DrawString(sTemp, rect);
            }
        }

        /// <summary>
        /// Three-column block: labels in the first 35 mm, then a design value column and a second
        /// column filled only when HasBoretrakData, split at cent. It has a 7 mm header row and ten
        /// 5 mm lines below it, and everything between BeginUnionRect and EndUnionRect is grouped
        /// into one block.
        /// </summary>
        private void DrawProfileSummary(BrickGraphics gr, RectangleF rect, SPHole hole)
        {
            float left0 = rect.Left;
            float left1 = rect.Left + MM(35.0f);
            // cent halves the space to the right of the labels, so both value columns share one
            // width. Example: a 70 mm rect gives 35 mm of labels and two 17.5 mm columns.
            float cent = (left1 + rect.Right) / 2f;
            float y = rect.Top;

            const int lineCount = 10;                               // number of lines in the summary
            float[] lineOffset = new float[lineCount];              // offset for each line
            for (int i = 0; i < lineCount; i++)
            {
                // Line i starts 7 + 5i mm below the top, from 7 mm to 52 mm, so the ten lines end
                // at 57 mm, the height CreateDetail reserves.
                lineOffset[i] = rect.Top + MM(i * 5f + 7f);
            }

            float separatorHeight = MM(7f);
            float headerHeight = MM(5f);

            gr.BeginUnionRect();

            gr.Font = _SummaryFont;
            gr.DrawString(StrResources.stProfilePrintHeading35, new RectangleF(left0, y, left1 - left0, separatorHeight));
            TextBrick tb = gr.DrawString(StrResources.stProfilePrintHeading21, new RectangleF(left1, y, cent - left1, separatorHeight));
            tb.StringFormat = tb.StringFormat.ChangeFormatFlags(StringFormatFlags.NoWrap);
            tb.HorzAlignment = HorzAlignment.Center;
            gr.DrawString(StrResources.stProfilePrintHeading23, new RectangleF(cent, y, rect.Right - cent, separatorHeight)).HorzAlignment = HorzAlignment.Center;

            gr.DrawString(StrResources.stProfilePrintHeading12, new RectangleF(left0, lineOffset[0], left1 - left0, MM(5f)));
            gr.DrawString(StrResources.stProfilePrintHeading11, new RectangleF(left0, lineOffset[1], left1 - left0, MM(5f)));
            gr.DrawString(StrResources.stProfilePrintHeading47, new RectangleF(left0, lineOffset[2], left1 - left0, MM(5f)));
            gr.DrawString(StrResources.stProfilePrintHeading9, new RectangleF(left0, lineOffset[3], left1 - left0, MM(5f)));
            gr.DrawString(StrResources.stProfilePrintHeading10, new RectangleF(left0, lineOffset[4], left1 - left0, MM(5f)));
            gr.DrawString(StrResources.stProfilePrintHeading14, new RectangleF(left0, lineOffset[5], left1 - left0, MM(5f)));
            gr.DrawString(StrResources.stProfilePrintHeading15, new RectangleF(left0, lineOffset[6], left1 - left0, MM(5f)));
            gr.DrawString(StrResources.stProfilePrintHeading16, new RectangleF(left0, lineOffset[7], left1 - left0, MM(5f)));
            gr.DrawString(StrResources.stProfilePrintHeading17, new RectangleF(left0, lineOffset[8], left1 - left0, MM(5f)));
            gr.DrawString(StrResources.stProfilePrintHeading18, new RectangleF(left0, lineOffset[9], left1 - left0, MM(5f)));

            gr.Font = _LargeFont;
            // The hole ID is drawn in the large font over the same cell as heading 35,
            // right-aligned with transparent fill and border.
            TextBrick tbHead = gr.DrawString(hole.HoleID, new RectangleF(left0, y, left1 - left0, separatorHeight));
            tbHead.HorzAlignment = HorzAlignment.Far;
            tbHead.Style.BackColor = Color.Transparent;
            tbHead.Style.BorderColor = Color.Transparent;

            // Switches back to the summary font because the value rows below must not use the
            // large font.
            gr.Font = _SummaryFont;
            double hx, hy, hz;

            // Local X and Y come from the hole's row; without a row both print as 0.0. hz is never
            // printed.
            if (hole.Row != null)
                hole.Row.GetLocalCoords(hole.Coords, out hx, out hy, out hz);
            else
            { hx = 0.0; hy = 0.0; }

            // Works out the average data on demand; this call may change the hole's state while it
            // is being printed.
            if (!hole.AverageCalculated)
                hole.CalculateAverageHoleData(hole.HasBoretrakData());

            var avg = hole.AverageData;

            // A null design length or angle prints as a blank cell.
            gr.DrawString(((hole.DesignLength != null) ? UnitsMgr.Convert(hole.DesignLength.Value, UnitType.Distance).ToString("f1") : ""),
                     new RectangleF(left1, lineOffset[0], cent - left1, headerHeight));
            gr.DrawString(((hole.DesignAngle != null) ? UnitsMgr.Convert(hole.DesignAngle.Value, UnitType.Angle).ToString("f1") : ""), new RectangleF(left1, lineOffset[1], cent - left1, headerHeight));
            gr.DrawString(UnitsMgr.Convert(hole.Bearing, UnitType.Bearing).ToString("f0"), new RectangleF(left1, lineOffset[2], cent - left1, headerHeight));
            gr.DrawString(UnitsMgr.Convert(hx, UnitType.Distance).ToString("f1"), new RectangleF(left1, lineOffset[3], cent - left1, headerHeight));
            gr.DrawString(UnitsMgr.Convert(hy, UnitType.Distance).ToString("f1"), new RectangleF(left1, lineOffset[4], cent - left1, headerHeight));

            if (hole.BaseProfile != null)
            {
                gr.DrawString(UnitsMgr.Convert(hole.BaseProfile.EditVertBurdenStat.MinPBurden, UnitType.Distance).ToString("f1"), new RectangleF(left1, lineOffset[5], cent - left1, headerHeight));
                gr.DrawString(UnitsMgr.Convert(hole.BaseProfile.EditVertBurdenStat.MinPBDepth, UnitType.Distance).ToString("f1"), new RectangleF(left1, lineOffset[6], cent - left1, headerHeight));
                gr.DrawString(UnitsMgr.Convert(hole.BaseProfile.EditVertBurdenStat.MaxPBurden, UnitType.Distance).ToString("f1"), new RectangleF(left1, lineOffset[7], cent - left1, headerHeight));
                gr.DrawString(UnitsMgr.Convert(hole.BaseProfile.EditVertBurdenStat.MaxPBDepth, UnitType.Distance).ToString("f1"), new RectangleF(left1, lineOffset[8], cent - left1, headerHeight));
                gr.DrawString(UnitsMgr.Convert(hole.BaseProfile.EditVertBurdenStat.AvgBurden, UnitType.Distance).ToString("f1"), new RectangleF(left1, lineOffset[9], cent - left1, headerHeight));
            }
            else
            {
                // Empty bricks keep every cell of the grid present when there is no base profile.
                gr.DrawString("", new RectangleF(left1, lineOffset[5], cent - left1, headerHeight));
                gr.DrawString("", new RectangleF(left1, lineOffset[6], cent - left1, headerHeight));
                gr.DrawString("", new RectangleF(left1, lineOffset[7], cent - left1, headerHeight));
                gr.DrawString("", new RectangleF(left1, lineOffset[8], cent - left1, headerHeight));
                gr.DrawString("", new RectangleF(left1, lineOffset[9], cent - left1, headerHeight));
            }

            if (hole.HasBoretrakData())
            {
                // The width cent - left1 equals rect.Right - cent, so this column matches the
                // design column.
                gr.DrawString(UnitsMgr.Convert(hole.Length, UnitType.Distance).ToString("f1"), new RectangleF(cent, lineOffset[0], cent - left1, headerHeight));
                gr.DrawString(UnitsMgr.Convert(hole.Angle, UnitType.Angle).ToString("f1"), new RectangleF(cent, lineOffset[1], cent - left1, headerHeight));
                // Bearing, X and Y have no second value and stay blank.
                gr.DrawString("", new RectangleF(cent, lineOffset[2], cent - left1, headerHeight));
                gr.DrawString("", new RectangleF(cent, lineOffset[3], cent - left1, headerHeight));
                gr.DrawString("", new RectangleF(cent, lineOffset[4], cent - left1, headerHeight));
                if (hole.DevProfile != null)
                {
                    gr.DrawString(UnitsMgr.Convert(hole.DevProfile.EditVertBurdenStat.MinPBurden, UnitType.Distance).ToString("f1"), new RectangleF(cent, lineOffset[5], cent - left1, headerHeight));
                    gr.DrawString(UnitsMgr.Convert(hole.DevProfile.EditVertBurdenStat.MinPBDepth, UnitType.Distance).ToString("f1"), new RectangleF(cent, lineOffset[6], cent - left1, headerHeight));
                    gr.DrawString(UnitsMgr.Convert(hole.DevProfile.EditVertBurdenStat.MaxPBurden, UnitType.Distance).ToString("f1"), new RectangleF(cent, lineOffset[7], cent - left1, headerHeight));
                    gr.DrawString(UnitsMgr.Convert(hole.DevProfile.EditVertBurdenStat.MaxPBDepth, UnitType.Distance).ToString("f1"), new RectangleF(cent, lineOffset[8], cent - left1, headerHeight));
                    gr.DrawString(UnitsMgr.Convert(hole.DevProfile.EditVertBurdenStat.AvgBurden, UnitType.Distance).ToString("f1"), new RectangleF(cent, lineOffset[9], cent - left1, headerHeight));
                }
                else
                {
                    for (int i = 5; i < lineCount; i++)
                    {
                        gr.DrawString("", new RectangleF(cent, lineOffset[i], cent - left1, headerHeight));
                    }
                }
            }
            else
            {
                // Without Boretrak data all ten cells in the second column are empty bricks.
                for (int i = 0; i < lineCount; i++)
                {
                    gr.DrawString("", new RectangleF(cent, lineOffset[i], cent - left1, headerHeight));
                }
            }

            gr.EndUnionRect();
        }

        /// <summary>
        /// Label/value grid: 18 mm label cells with left, top and bottom borders, and 52 mm value
        /// cells with top, right and bottom borders, so each pair forms one boxed row from 10 mm
        /// below rect's top. Single-profile pages stack seven rows in one 70 mm column with the
        /// logo in the top 10 mm. The four-per-page layout splits the rows into two 70 mm columns
        /// and draws no logo here.
        /// </summary>
        private void DrawProfileTitleBox(BrickGraphics gr, Rectangle rect)
        {
            gr.Font = _LegendFont;

            if (_SingleProfilePerPage)
            {
                gr.BeginUnionRect();
                gr.Font = _BoldLegendFont;
                gr.DrawString(StrResources.stProfilePrintHeading1, Color.Black, new RectangleF(rect.Left + MM(0.0f), rect.Top + MM(10.0f), MM(18.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(StrResources.stProfilePrintHeading2, Color.Black, new RectangleF(rect.Left + MM(0.0f), rect.Top + MM(15.0f), MM(18.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(StrResources.stProfilePrintHeading3, Color.Black, new RectangleF(rect.Left + MM(0.0f), rect.Top + MM(20.0f), MM(18.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(StrResources.stProfilePrintHeading4, Color.Black, new RectangleF(rect.Left + MM(0.0f), rect.Top + MM(25.0f), MM(18.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(StrResources.stProfilePrintHeading5, Color.Black, new RectangleF(rect.Left + MM(0.0f), rect.Top + MM(30.0f), MM(18.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(StrResources.stProfilePrintHeading6, Color.Black, new RectangleF(rect.Left + MM(0.0f), rect.Top + MM(35.0f), MM(18.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                // The last row is 10 mm tall and top-aligned so that longer text starts at its
                // upper edge.
                TextBrick tb = gr.DrawString(StrResources.stProfilePrintHeading7, Color.Black, new RectangleF(rect.Left + MM(0.0f), rect.Top + MM(40.0f), MM(18.0f), MM(10.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                tb.VertAlignment = VertAlignment.Top;

                // The version is shown as major.minor only, via ToString(2).
                Version ver = new Version(Application.ProductVersion);
                gr.Font = _LegendFont;

                // A zero user scale selects the no-scale text, matching the viewport-fitted scale
                // chosen in SetPrintScale.
                string sDefValue = _UserPrintScale != 0.0
                    ? string.Format(StrResources.stProfilePrintScale, _UserPrintScale, Galmevo.Utils.SPFeatures.Variant, ver.ToString(2))
                    : string.Format(StrResources.stProfilePrintNoScale, Galmevo.Utils.SPFeatures.Variant, ver.ToString(2));

                gr.DrawString(sDefValue, Color.Black, new RectangleF(rect.Left + MM(18.0f), rect.Top + MM(10.0f), MM(52.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(BlastContext.Context.BlastHeader.Mine, Color.Black, new RectangleF(rect.Left + MM(18.0f), rect.Top + MM(15.0f), MM(52.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(BlastContext.Context.BlastHeader.Location, Color.Black, new RectangleF(rect.Left + MM(18.0f), rect.Top + MM(20.0f), MM(52.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(BlastContext.Context.FileHeader.Title, Color.Black, new RectangleF(rect.Left + MM(18.0f), rect.Top + MM(25.0f), MM(52.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(BlastContext.Context.FileHeader.Author, Color.Black, new RectangleF(rect.Left + MM(18.0f), rect.Top + MM(30.0f), MM(52.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                // Shows only the file name, without its folder; LineLimit lays out only whole
                // lines that fit the cell.
                tb = gr.DrawString(Path.GetFileName(BlastContext.Context.FileName), Color.Black, new RectangleF(rect.Left + MM(18.0f), rect.Top + MM(35.0f), MM(52.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                tb.StringFormat = new BrickStringFormat(StringFormatFlags.LineLimit);

                tb = gr.DrawString(BlastContext.Context.BlastHeader.ProfileComment, Color.Black, new RectangleF(rect.Left + MM(18.0f), rect.Top + MM(40.0f), MM(52.0f), MM(10.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                tb.VertAlignment = VertAlignment.Top;

                // Logo fitted with its aspect ratio into 25 x 10 mm, then aligned to rect's right
                // edge, one unit above rect's top.
                var bmp = PrintOptions.Image1();
                if (bmp != null)
                {
                    Rectangle dest = Rectangle.Round(new RectangleF(rect.Left + MM(40), rect.Top + MM(0), MM(25), MM(10.0f)));
                    Rectangle src = new Rectangle(0, 0, bmp.Width, bmp.Height);
                    Rectangle rd = Utilities.FitRectWithAspect(dest, src);
                    rd.Location = new Point(rect.Right - rd.Width, rect.Top - 1);
                    gr.DrawImage(bmp, rd, DevExpress.XtraPrinting.BorderSide.None, Color.White);
                }

                gr.EndUnionRect();
            }
            else
            {
                gr.BeginUnionRect();
                gr.Font = _BoldLegendFont;
                // Rows 1 to 4 go in the left column at 0 mm and rows 5 to 7 at 70 mm, with their
                // values at 18 mm and 88 mm.
                gr.DrawString(StrResources.stProfilePrintHeading1, Color.Black, new RectangleF(rect.Left + MM(0.0f), rect.Top + MM(10.0f), MM(18.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(StrResources.stProfilePrintHeading2, Color.Black, new RectangleF(rect.Left + MM(0.0f), rect.Top + MM(15.0f), MM(18.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(StrResources.stProfilePrintHeading3, Color.Black, new RectangleF(rect.Left + MM(0.0f), rect.Top + MM(20.0f), MM(18.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(StrResources.stProfilePrintHeading4, Color.Black, new RectangleF(rect.Left + MM(0.0f), rect.Top + MM(25.0f), MM(18.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(StrResources.stProfilePrintHeading5, Color.Black, new RectangleF(rect.Left + MM(70.0f), rect.Top + MM(10.0f), MM(18.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(StrResources.stProfilePrintHeading6, Color.Black, new RectangleF(rect.Left + MM(70.0f), rect.Top + MM(15.0f), MM(18.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                TextBrick tb = gr.DrawString(StrResources.stProfilePrintHeading7, Color.Black, new RectangleF(rect.Left + MM(70.0f), rect.Top + MM(20.0f), MM(18.0f), MM(10.0f)), DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom);
                tb.VertAlignment = VertAlignment.Top;

                Version ver = new Version(Application.ProductVersion);
                gr.Font = _LegendFont;

                string sDefValue = _UserPrintScale != 0.0
                    ? string.Format(StrResources.stProfilePrintScale, _UserPrintScale, Galmevo.Utils.SPFeatures.Variant, ver.ToString(2))
                    : string.Format(StrResources.stProfilePrintNoScale, Galmevo.Utils.SPFeatures.Variant, ver.ToString(2));

                gr.DrawString(sDefValue, Color.Black, new RectangleF(rect.Left + MM(18.0f), rect.Top + MM(10.0f), MM(52.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(BlastContext.Context.BlastHeader.Mine, Color.Black, new RectangleF(rect.Left + MM(18.0f), rect.Top + MM(15.0f), MM(52.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(BlastContext.Context.BlastHeader.Location, Color.Black, new RectangleF(rect.Left + MM(18.0f), rect.Top + MM(20.0f), MM(52.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                gr.DrawString(BlastContext.Context.FileHeader.Title, Color.Black, new RectangleF(rect.Left + MM(18.0f), rect.Top + MM(25.0f), MM(52.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                // From Author on, the values move to the second column next to the labels at 70
                // mm.
                gr.DrawString(BlastContext.Context.FileHeader.Author, Color.Black, new RectangleF(rect.Left + MM(88.0f), rect.Top + MM(10.0f), MM(52.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                tb = gr.DrawString(Path.GetFileName(BlastContext.Context.FileName), Color.Black, new RectangleF(rect.Left + MM(88.0f), rect.Top + MM(15.0f), MM(52.0f), MM(5.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                tb.StringFormat = new BrickStringFormat(StringFormatFlags.LineLimit);

                tb = gr.DrawString(BlastContext.Context.BlastHeader.ProfileComment, Color.Black, new RectangleF(rect.Left + MM(88.0f), rect.Top + MM(20.0f), MM(52.0f), MM(10.0f)), DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom);
                tb.VertAlignment = VertAlignment.Top;

                gr.EndUnionRect();
            }
        }

        /// <summary>
        /// A margin change rebuilds the whole document so that the layout follows the new client
        /// page size; _PrintScale is not recalculated.
        /// </summary>
        private void printingSystem1_AfterMarginsChange(object sender, DevExpress.XtraPrinting.MarginsChangeEventArgs e)
        {
            SettingsChanged();
            CreateDocument();
        }

        /// <summary>
        /// Page-setting changes, such as orientation or paper, rebuild the document the same way,
        /// also with the scale unchanged.
        /// </summary>
        private void printingSystem1_PageSettingsChanged(object sender, EventArgs e)
        {
            SettingsChanged();
            CreateDocument();
        }

        /// <summary>
        /// Detaches the handlers before disposing the fonts, because the handlers call
        /// CreateDocument, which uses these fonts. The disposing flag is not checked, and the
        /// PrintingSystem, viewport and holes are left to their owners.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _PrintingSystem.AfterMarginsChange -= printingSystem1_AfterMarginsChange;
            _PrintingSystem.PageSettingsChanged -= printingSystem1_PageSettingsChanged;
            _TableFont.Dispose();
            _SummaryFont.Dispose();
            _LegendFont.Dispose();
            _BoldLegendFont.Dispose();
            _LargeFont.Dispose();
            
        }
        
        /// <summary>
        /// After this call, page-setting and margin changes on the PrintingSystem no longer reach
        /// this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}

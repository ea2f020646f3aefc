/*
 * Lays out the first report page: a plan image with a layer table beside it, a header with a title
 * and a logo, and a footer with a logo and a page number. The printing system calls CreateArea for
 * each area, and the area name selects which private drawing method runs. Each drawing method
 * works in document units (1/300 inch) and sizes itself from ClientPageSize or the page margins,
 * so the layout follows the paper and margins set by the manager. The table reads layer names and
 * point counts from the blast's layer manager.
 */
using System.Linq;
using System.Drawing;
using System.ComponentModel;

using DevExpress.Utils;
using DevExpress.XtraPrinting;

using Galmevo.EVLibrary;

namespace Galmevo.SPCommon.Reporting {
  public class SurveyPage1ComponentLink : IPrintable {
    // --- VARIABLES -----
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    private IPrintingSystem _PrintingSystem = null;

    /// <summary>
    /// Font for the table headings and rows; the row height is derived from it.
    /// </summary>
    public static readonly Font _TableFont = new Font(SurveyAssessmentReportManager.FONT_NAME, 10, FontStyle.Regular);

    // --- MEMBER VARS -----
    private readonly SPBlast _Blast;
    private readonly Image _Image;
    private readonly System.Drawing.Printing.PageSettings _PageSettings;

    // --- CONSTRUCTORS -----
    public SurveyPage1ComponentLink(SPBlast blast, Image image, System.Drawing.Printing.PageSettings pageSettings) {
      _Blast = blast;
      _Image = image;
      _PageSettings = pageSettings;
    }

    // ----- PUBLIC -------

    public System.Windows.Forms.UserControl PropertyEditorControl {
      // Returns a new empty control on each call; HasPropertyEditor reports false.
      get {
        return new System.Windows.Forms.UserControl();
      }
    }

    public bool CreatesIntersectedBricks {
      get {
        return false;
      }
    }

    public void AcceptChanges() {
    }

    /// <summary>
    /// Area names are compared exactly; any other area name draws nothing.
    /// </summary>
    public void CreateArea(string areaName, IBrickGraphics graph) {
      if (areaName.Equals("Detail")) {
        this.CreateDetail(graph);
      }
      else if (areaName.Equals("MarginalHeader")) {
        this.CreatePageHeader(graph);
      }
      else if (areaName.Equals("MarginalFooter")) {
        this.CreatePageFooter(graph);
      }
    }

    public void Initialize(IPrintingSystem ps, ILink link) {
      _PrintingSystem = ps;
    }

    public void Finalize(IPrintingSystem ps, ILink link) {
      // not used
    }

    public bool HasPropertyEditor() {
      return false;
    }

    public void RejectChanges() {
    }

    public void ShowHelp() {
    }

    public bool SupportsHelp() {
      return false;
    }

    // ----------------
    // PRIVATE METHODS
    // ----------------
    private void CreateDetail(IBrickGraphics graph) {
      BrickGraphics brickGraphics = (object)graph as BrickGraphics;
      brickGraphics.PageUnit = GraphicsUnit.Document;
      brickGraphics.BorderColor = SurveyAssessmentReportManager.COLOR_SUB_HEADING;

      // The detail area starts at the origin and spans the whole printable client area.
      RectangleF detailRect = new RectangleF(default(PointF), brickGraphics.ClientPageSize);
      // The image takes the left two-thirds, so a client width of 3000 units gives a 2000-unit
      // image box and leaves 1000 units for the gap and the table.
      float imageWidth = detailRect.Width * 2 / 3;
      ImageBrick imageBrick = brickGraphics.DrawImage(_Image, new RectangleF(detailRect.Left, detailRect.Top, imageWidth, detailRect.Height), BorderSide.All, Color.White);
      imageBrick.SizeMode = ImageSizeMode.ZoomImage;
      imageBrick.Padding = new PaddingInfo(5, 5, 5, 5);

      // Layer IDs in the order their rows appear; the table has one row for each entry.
      int[] LAYERS = new int[] {
                23, 22, 16, 18, 17
            };

      // now draw labels and values on the right side of the image
      float gap = GraphicsUnitConverter.Convert(10, GraphicsUnit.Millimeter, GraphicsUnit.Document);
      // 10 mm converts to about 118 document units, so with 1000 units left the table gets about
      // 882 units, split into three columns of about 294 each.
      float rightHalfWidth = detailRect.Width - imageWidth - gap;
      float columnWidth = rightHalfWidth / 3;
      // Each row is one and a half times the height of a capital X in the table font.
      float rowHeight = (brickGraphics.MeasureString("X", _TableFont).Height * 1.5f);
      float left = detailRect.Left + imageWidth + gap;
      // One heading row plus one row per layer; top is chosen so that this block is centred
      // vertically beside the image.
      float height = (LAYERS.Length + 1) * rowHeight;
      float top = detailRect.Top + (detailRect.Height - height) / 2;
      TextBrick textBrick; // record for modification before drawing

      // draw headings
      textBrick = brickGraphics.DrawString(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReportDataType, new RectangleF(left + 0 * columnWidth, top, columnWidth, rowHeight));
      // Each heading cell is filled and bordered in light blue with white centred text; the three
      // heading cells differ only in their text and column offset.
      textBrick.Font = _TableFont;
      textBrick.BackColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;
      textBrick.ForeColor = Color.White;
      textBrick.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
      textBrick.VertAlignment = DevExpress.Utils.VertAlignment.Center;
      textBrick.BorderColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;

      textBrick = brickGraphics.DrawString(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReportStation, new RectangleF(left + 1 * columnWidth, top, columnWidth, rowHeight));
      textBrick.Font = _TableFont;
      textBrick.BackColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;
      textBrick.ForeColor = Color.White;
      textBrick.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
      textBrick.VertAlignment = DevExpress.Utils.VertAlignment.Center;
      textBrick.BorderColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;

      textBrick = brickGraphics.DrawString(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReportNumPoints, new RectangleF(left + 2 * columnWidth, top, columnWidth, rowHeight));
      textBrick.Font = _TableFont;
      textBrick.BackColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;
      textBrick.ForeColor = Color.White;
      textBrick.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
      textBrick.VertAlignment = DevExpress.Utils.VertAlignment.Center;
      textBrick.BorderColor = SurveyAssessmentReportManager.COLOR_GALMEVO_LIGHT_BLUE;

      // draw rows
      float y = top + rowHeight;
      // Rows start one row below the headings and move down by rowHeight for each layer.
      foreach (int layerID in LAYERS) {
        textBrick = brickGraphics.DrawString(_Blast.LayerManager.LayerByID(layerID).Name, Color.Black, new RectangleF(left + 0 * columnWidth, y, columnWidth, rowHeight), BorderSide.All);
        textBrick.Font = _TableFont;
        textBrick.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
        textBrick.VertAlignment = DevExpress.Utils.VertAlignment.Center;

        // The station column shows two dashes in every row.
        textBrick = brickGraphics.DrawString("--", Color.Black, new RectangleF(left + 1 * columnWidth, y, columnWidth, rowHeight), BorderSide.All);
        textBrick.Font = _TableFont;
        textBrick.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
        textBrick.VertAlignment = DevExpress.Utils.VertAlignment.Center;

        // The point count sums the coordinate-list lengths of every entity in the layer that
        // implements ICoordinateList, and other entities add nothing. N0 adds group separators and
        // no decimals, so 12345 shows as 12,345 in an English culture.
        textBrick = brickGraphics.DrawString((_Blast.LayerManager.LayerByID(layerID) as BaseLayer).Entities.OfType<ICoordinateList>().Sum(x => x.CoordsList.Count).ToString("N0"), Color.Black, new RectangleF(left + 2 * columnWidth, y, columnWidth, rowHeight), BorderSide.All);
        textBrick.Font = _TableFont;
        textBrick.HorzAlignment = DevExpress.Utils.HorzAlignment.Center;
        textBrick.VertAlignment = DevExpress.Utils.VertAlignment.Center;

        y += rowHeight;
      }
    }

    private void CreatePageHeader(IBrickGraphics graph) {
      BrickGraphics brickGraphics = (object)graph as BrickGraphics;
      brickGraphics.PageUnit = GraphicsUnit.Document;
      SizeF size = brickGraphics.ClientPageSize;

      // manually draw logo
      Image image = Galmevo.SPCommon.Properties.Resources.Shot_Plus_LOGO;
      // The logo height is the part of the top margin above the minimum margin. Margins are in
      // hundredths of an inch, so a top margin of 100 with a minimum of 25 gives 0.75 inch, or 225
      // document units.
      float height = GraphicsUnitConverter.Convert(((float)brickGraphics.PrintingSystem.PageMargins.Top - brickGraphics.PrintingSystem.PageSettings.MinMargins.Top) / 100, GraphicsUnit.Inch, GraphicsUnit.Document);
      // The width keeps the logo's aspect ratio at that height.
      float width = image.Width * height / image.Height;
      // The title is the header resource plus the data file's name without its folder. It sits
      // left of the logo with 10 units of clearance and is bottom-aligned in a box 5 units shorter
      // than the logo.
      TextBrick textBrick = brickGraphics.DrawString(Galmevo.SPCommon.Properties.StrResources.stSurveyAssessmentReportHeader + " - " + System.IO.Path.GetFileName(_Blast.DataFileMgr.Filename), SurveyAssessmentReportManager.COLOR_GALMEVO_NAVY, new RectangleF(0, 0, size.Width - width - 10, height - 5), BorderSide.None);
      textBrick.Font = SurveyAssessmentReportManager.MarginalHeaderFont;
      textBrick.VertAlignment = VertAlignment.Bottom;
      textBrick.HorzAlignment = HorzAlignment.Near;
      ImageBrick imageBrick = brickGraphics.DrawImage(image, new Rectangle((int)(size.Width - width), 0, (int)width, (int)height), BorderSide.None, Color.White);
      imageBrick.SizeMode = ImageSizeMode.ZoomImage;
    }

    private void CreatePageFooter(IBrickGraphics graph) {
      BrickGraphics brickGraphics = (object)graph as BrickGraphics;
      brickGraphics.PageUnit = GraphicsUnit.Document;

      Font font = SurveyAssessmentReportManager.MarginalFooterFont;

      // draw Galmevo logo at bottom right
      Image image = Galmevo.SPCommon.Properties.Resources.Oricalogo;
      // Same height rule as the header, using the bottom margin and its minimum.
      float height = GraphicsUnitConverter.Convert(((float)brickGraphics.PrintingSystem.PageMargins.Bottom - brickGraphics.PrintingSystem.PageSettings.MinMargins.Bottom) / 100, GraphicsUnit.Inch, GraphicsUnit.Document);
      float width = image.Width * height / image.Height;
      // The logo sits at the right edge, 2 units below the top of the footer and 4 units shorter
      // than the computed height.
      ImageBrick imageBrick = brickGraphics.DrawImage(image, new Rectangle((int)(brickGraphics.ClientPageSize.Width - width), 2, (int)width, (int)height - 4), BorderSide.None, Color.White);
      imageBrick.SizeMode = ImageSizeMode.ZoomImage;
      // The page-number box starts as wide as the text Page 99 in the footer font, and AutoWidth
      // lets it widen for longer text.
      SizeF size = brickGraphics.MeasureString("Page 99", font);
      PageInfoBrick pageInfo = brickGraphics.DrawPageInfo(DevExpress.XtraPrinting.PageInfo.NumberOfTotal, Galmevo.SPCommon.Properties.StrResources.stPage + " {0}", Color.Black, new RectangleF(0, 4, size.Width, height - 8), DevExpress.XtraPrinting.BorderSide.None);
      pageInfo.Alignment = BrickAlignment.Center;
      pageInfo.AutoWidth = true;
      pageInfo.VertAlignment = VertAlignment.Center;
      pageInfo.Font = font;
    }
  }
}

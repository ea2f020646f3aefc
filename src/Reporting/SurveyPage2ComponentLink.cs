/*
 * Renders the second report page as one image filling the printable area. CreateArea responds only
 * to the Detail area, so this page draws no marginal header or footer of its own; the other
 * IPrintable members return fixed values or do nothing.
 */
using System.Drawing;
using System.ComponentModel;

using DevExpress.XtraPrinting;
using DevExpress.Utils;

namespace Galmevo.SPCommon.Reporting {
  public class SurveyPage2ComponentLink : IPrintable {
    // --- VARIABLES -----
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    private IPrintingSystem _PrintingSystem = null;

    public static readonly Font _TableFont = new Font(SurveyAssessmentReportManager.FONT_NAME, 10, FontStyle.Regular);

    // --- MEMBER VARS -----
    private readonly SPBlast _Blast;
    private readonly Image _Image;

    // --- CONSTRUCTORS -----
    public SurveyPage2ComponentLink(SPBlast blast, Image image) {
      _Blast = blast;
      _Image = image;
    }

    // ----- PUBLIC -------

    public System.Windows.Forms.UserControl PropertyEditorControl {
      get {
        // Returns a new empty control on each call; HasPropertyEditor reports false.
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

    public void CreateArea(string areaName, IBrickGraphics graph) {
      if (areaName.Equals("Detail")) {
        this.CreateDetail(graph);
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

      RectangleF detailRect = new RectangleF(default(PointF), brickGraphics.ClientPageSize);
      // The image box covers the whole client page from the origin, with no border. ZoomImage
      // scales the image to fit while keeping its aspect ratio, and any space the image leaves
      // uncovered stays white.
      ImageBrick imageBrick = brickGraphics.DrawImage(_Image, new RectangleF(detailRect.Left, detailRect.Top, detailRect.Width, detailRect.Height), BorderSide.None, Color.White);
      imageBrick.SizeMode = ImageSizeMode.ZoomImage;
    }
  }
}

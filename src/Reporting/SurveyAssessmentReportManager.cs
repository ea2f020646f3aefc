/*
 * Builds a two-part landscape survey report and writes it to PDF. The constructor stores the
 * blast, the two images and the page and paper settings, and creates the PrintingSystem that holds
 * the final pages. ExportDocument sets the PDF metadata and compression, then calls
 * CreateDocument. CreateDocument renders the first page component into that PrintingSystem and the
 * second into a separate one, then appends the second set of pages to the first before export. The
 * static fonts and colors are shared with the page components for headings, tables and marginal
 * areas.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.XtraPrinting;

using Adapa.WinForms;
using Galmevo.SPCommon.Properties;

namespace Galmevo.SPCommon.Reporting {

  public class SurveyAssessmentReportManager {
    public static readonly string FONT_NAME = "Tahoma";
    public static readonly Font MarginalHeaderFont = new Font(FONT_NAME, 12, FontStyle.Bold);
    public static readonly Font MarginalFooterFont = new Font(FONT_NAME, 10, FontStyle.Regular);
    public static Color COLOR_GALMEVO_NAVY = Color.FromArgb(255, 0, 45, 100);
    public static Color COLOR_SUB_HEADING = Color.FromArgb(255, 222, 222, 230);
    public static Color COLOR_LIGHT_GRAY = Color.FromArgb(255, 128, 128, 128);
    public static Color COLOR_VERY_LIGHT_GRAY = Color.FromArgb(255, 238, 238, 238);
    public static Color COLOR_GALMEVO_LIGHT_BLUE = Color.FromArgb(255, 2, 148, 208);

    // -----------
    // Member vars
    // -----------
    private readonly PrintingSystem _PrintingSystem;

    private readonly Image _PlanImage;
    private readonly Image _FrontRowImage;
    private readonly ReportPageSettings _PageSettings;
    private readonly System.Drawing.Printing.PaperKind _PaperKind;
    private readonly SPBlast _Blast;

    // -----------
    // constructor
    // -----------
    public SurveyAssessmentReportManager(SPBlast blast, Image planImage, Image frontRowImage, System.Drawing.Printing.PageSettings pageSettings, System.Drawing.Printing.PaperKind paperKind) {
      _Blast = blast;
      _PlanImage = planImage;
      _FrontRowImage = frontRowImage;
      _PageSettings = pageSettings;
      _PaperKind = paperKind;
      // This PrintingSystem owns the exported pages; CreateDocument renders page 2 elsewhere and
      // copies it in.
      _PrintingSystem = new PrintingSystem();
      _PrintingSystem.PageSettings.PaperKind = _PaperKind;
      _PrintingSystem.Graph.PageUnit = GraphicsUnit.Document;
      _PrintingSystem.AfterMarginsChange += printingSystem1_AfterMarginsChange;
      _PrintingSystem.PageSettingsChanged += this.printingSystem1_PageSettingsChanged;
    }

    // -------------
    // Properties
    // -------------
    public string ExportFileName {
      get {
        return ExportFilename(_Blast.FileName);
      }
    }

    /// <summary>
    /// A named blast keeps its folder and name and only changes the extension, so
    /// C:\data\shot.blast gives C:\data\shot.pdf. An empty name goes to the last-used folder from
    /// user settings, with a file name built from the unnamed-blast resource and the current time
    /// as HHmmss, so 14:05:09 gives 140509.
    /// </summary>
    public static string ExportFilename(string blastFileName) {
      if (blastFileName != "") {
        return System.IO.Path.ChangeExtension(blastFileName, "pdf");
      } else {
        return System.IO.Path.Combine(AppUtils.UserData.asString("Files/LastFilePath", ""), string.Format(Galmevo.SPCommon.Properties.StrResources.stUnnamedBlast, DateTime.Now.ToString("HHmmss")) + ".pdf");
      }
    }

    public void ExportDocument(string filename) {
      // set simple properties
      _PrintingSystem.ExportOptions.Pdf.DocumentOptions.Author = Environment.UserName;
      _PrintingSystem.ExportOptions.Pdf.DocumentOptions.Application = Application.ProductName;
      _PrintingSystem.ExportOptions.Pdf.DocumentOptions.Subject = Galmevo.SPCommon.Properties.StrResources.stPdfPropertiesSubject;
      _PrintingSystem.ExportOptions.Pdf.DocumentOptions.Title = Galmevo.SPCommon.Properties.StrResources.stBlastIqReportTitle;
      _PrintingSystem.ExportOptions.Pdf.Compressed = true;
      _PrintingSystem.ExportOptions.Pdf.ConvertImagesToJpeg = true;
      _PrintingSystem.ExportOptions.Pdf.ImageQuality = DevExpress.XtraPrinting.PdfJpegImageQuality.Highest;
      // Any failure while building or writing the document is shown in a message box and not
      // rethrown, so callers see no exception.
      try {
        CreateDocument();
        _PrintingSystem.ExportToPdf(filename);
      } catch (Exception ex) {
        DevExpress.XtraEditors.XtraMessageBox.Show(Galmevo.SPCommon.Properties.StrResources.stErrorDuringPrinting + ex.Message, Galmevo.SPCommon.Properties.StrResources.stError);
      }
    }

    private void printingSystem1_AfterMarginsChange(object sender, MarginsChangeEventArgs e) {
      SettingsChanged();
    }

    private void printingSystem1_PageSettingsChanged(object sender, EventArgs e) {
      SettingsChanged();
    }

    public void SettingsChanged() {
      PrintingSystem ps = _PrintingSystem;
    }

    public void CreateDocument() {
      // The user's page settings are copied first, then paper kind and size are set again from the
      // constructor values, so these take precedence over what Assign copied.
      _PrintingSystem.Graph.PageUnit = GraphicsUnit.Document;
      _PrintingSystem.PageSettings.Assign(_PageSettings);
      _PrintingSystem.PageSettings.PaperKind = _PaperKind;
      _PrintingSystem.PageSettings.PageSettings.PaperSize = _PageSettings.PaperSize;
      SettingsChanged();
      PrintableComponentLink printableComponentLink1 = new PrintableComponentLink(_PrintingSystem);
      printableComponentLink1.Component = new SurveyPage1ComponentLink(_Blast, _PlanImage, _PageSettings);
      SetPageSettings(printableComponentLink1);
      // Landscape is set after SetPageSettings, so the orientation copied from the page settings
      // does not apply to either page.
      printableComponentLink1.Landscape = true;
      printableComponentLink1.PaperKind = _PaperKind;
      printableComponentLink1.CreateDocument();
      // Page 2 gets its own PrintingSystem, set up by GetPrintingSystem the same way as the main
      // one, and its pages are copied across afterwards.
      PrintableComponentLink printableComponentLink2 = new PrintableComponentLink(GetPrintingSystem());
      printableComponentLink2.Component = new SurveyPage2ComponentLink(_Blast, _FrontRowImage);
      SetPageSettings(printableComponentLink2);
      printableComponentLink2.Landscape = true;
      printableComponentLink2.PaperKind = _PaperKind;
      printableComponentLink2.CreateDocument();
      // printableComponentLink1.PrintingSystem is _PrintingSystem, so page 2's pages are appended
      // after page 1's in the document that ExportToPdf writes.
      printableComponentLink1.PrintingSystem.Pages.AddRange(printableComponentLink2.PrintingSystem.Pages);
      PrintingSystem GetPrintingSystem() {
        PrintingSystem printingSystem = new PrintingSystem();
        printingSystem.PageSettings.Assign(_PageSettings);
        printingSystem.PageSettings.PaperKind = _PaperKind;
        printingSystem.PageSettings.PageSettings.PaperSize = _PageSettings.PaperSize;
        printingSystem.Graph.PageUnit = GraphicsUnit.Document;
        return printingSystem;
      }

      // Margins are in hundredths of an inch, the same unit the page components divide by 100 when
      // they size the header and footer.
      void SetPageSettings(PrintableComponentLink link) {
        link.Landscape = _PageSettings.Landscape;
        link.Margins.Left = _PageSettings.Margins.Left;
        link.Margins.Top = _PageSettings.Margins.Top;
        link.Margins.Right = _PageSettings.Margins.Right;
        link.Margins.Bottom = _PageSettings.Margins.Bottom;
      }
    }
  }
}

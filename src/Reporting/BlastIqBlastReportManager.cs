/*
 * Builds a multi-page blast report with the DevExpress printing system and exports it as a PDF.
 * The constructor stores the blast, its metadata, the chosen report sections and the page
 * settings, and creates one main PrintingSystem. CreateDocument renders the front page into that
 * main PrintingSystem. For each other section whose flag is set, it renders the section into its
 * own fresh PrintingSystem and appends the resulting pages to the main one, in a fixed order.
 * ExportDocument sets the PDF properties, runs CreateDocument and writes the accumulated pages to
 * a file. Margin or page-setting changes on the main system go through SettingsChanged, which
 * resizes the viewport's print region.
 */
using DevExpress.XtraPrinting;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Forms;
using Galmevo.SPCommon.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

namespace Galmevo.SPCommon.Reporting
{
    public class BlastIqBlastReportManager
    {
        /// <summary>
        /// Bit flags that callers OR together to choose report sections, e.g. BlastNotes |
        /// Temperature = 0x4 | 0x8 = 0xC. Page order comes from the order of the if-blocks in
        /// CreateDocument, not from these values. For example, CalculationsQuantities (0x200)
        /// prints after CalculationsTimeEnvelope (0x2000).
        /// </summary>
        [Flags]
        public enum ReportElements
        {
            /// <summary>
            /// With None only the front page is produced, because CreateDocument renders it
            /// unconditionally.
            /// </summary>
            None = 0x0,
            /// <summary>
            /// No section of its own in CreateDocument; the whole flag set is handed to the front
            /// page component, which receives this flag along with the rest.
            /// </summary>
            BlastTags = 0x1,
            BlastKpis = 0x2,
            BlastNotes = 0x4,

            Temperature = 0x8,
            WaterDepth = 0x10,

            DrillingAccuracyDrilledVsDesign = 0x20,
            DrillingAccuracyFirstLengthVsDesign = 0x40,
            DrillingAccuracyMeasuredVsDesign = 0x80,

            LoadingHoleWeightPrecent = 0x100,

            CalculationsQuantities = 0x200,
            CalculationsAngleOfInitiation = 0x400,
            CalculationsFirstMovement = 0x800,
            CalculationsBurdenRelief = 0x1000,
            CalculationsTimeEnvelope = 0x2000,
            QuantitiesByHoleType = 0x4000,
            BulkExplosivesQuantities = 0x8000,
            PackagedExplosivesQuantities = 0x10000,
            InertQuantities = 0x20000,
            InitiatingQuantities = 0x40000,
            AccessoriesQuantities = 0x80000,
            WebGenQuantities = 0x100000
        }


        /// <summary>
        /// Accumulator for the whole report. The front page renders into it directly and every
        /// other section's pages are appended to it, so it holds what ExportDocument writes out.
        /// </summary>
        private readonly PrintingSystem _PrintingSystem;
        /// <summary>
        /// Receives the print region from SettingsChanged and is handed to the analytics and timing
        /// views, so those views draw into the region set here.
        /// </summary>
        private readonly IScalePrintViewport _Viewport;
        /// <summary>
        /// Passed only to the timing views (angle of initiation, first movement, burden relief).
        /// </summary>
        private readonly EVOpenGLControl _glControl;
        private readonly SPBlast _Blast;
        private readonly Cosmos.PlanMetadata.Contracts.Get.KpiArray _BlastKpis;
        private readonly Cosmos.PlanMetadata.Contracts.Get.PlanTags _BlastTags;
        private readonly Cosmos.Holes.Contracts.Get.PlanNoteArray _PlanNotes;
        private readonly Cosmos.SiteConfig.Contracts.Get.KpiSiteConfig _KpiSiteConfig;
        private readonly Cosmos.SiteConfig.Contracts.Get.PlanTagSiteConfig _TagSiteConfig;
        private readonly DateTime? _DateFired;
        /// <summary>
        /// Decides which sections CreateDocument adds; fixed for the lifetime of the manager.
        /// </summary>
        private readonly ReportElements _ReportElements;
        /// <summary>
        /// Source of orientation, margins and paper size for every section's printing system.
        /// Margins are System.Drawing values in hundredths of an inch.
        /// </summary>
        private readonly ReportPageSettings _PageSettings;
        private readonly PaperKind _PaperKind;
        /// <summary>
        /// Forwarded to every analytics and timing view.
        /// </summary>
        private readonly bool _ShowNorth;
        /// <summary>
        /// Printable client area of the main page in document units (1/300 inch), rounded to whole
        /// units; refreshed by SettingsChanged.
        /// </summary>
        private SizeF _DrawSize;
        private static readonly string FONT_NAME = "Tahoma";
        /// <summary>
        /// Static fonts, created once when the class is first used and exposed publicly.
        /// </summary>
        public static readonly Font _LargeHeadingFont = new Font(FONT_NAME, 24, FontStyle.Bold);
        public static readonly Font _SmallHeadingFont = new Font(FONT_NAME, 12, FontStyle.Bold);
        public static readonly Font _SmallHeadingValueFont = new Font(FONT_NAME, 12, FontStyle.Regular);
        public static readonly Font _FrontPageTableHeadingFont = new Font(FONT_NAME, 11, FontStyle.Bold);
        public static readonly Font _FrontPageTableFont = new Font(FONT_NAME, 11, FontStyle.Regular);
        public static readonly Font _ViewHeadingFont = new Font(FONT_NAME, 18, FontStyle.Bold);
        /// <summary>
        /// Opaque colours given as alpha 255 followed by red, green and blue components.
        /// </summary>
        public static Color COLOR_GALMEVO_NAVY = Color.FromArgb(255, 0x00, 0x2D, 0x64);
        public static Color COLOR_SUB_HEADING = Color.FromArgb(255, 222, 222, 230);
        public static Color COLOR_VERY_LIGHT_GRAY = Color.FromArgb(255, 238, 238, 238);

        public const bool SHOW_ZONE_OF_INFLUENCE = true;
        public const bool SHOW_NOTDRILLED = false;
        public const bool SHOW_ABANDONED = false;

        /// <summary>
        /// Only stores the inputs and prepares the main printing system; nothing is rendered until
        /// CreateDocument. The page unit is set to Document so later size readings are in 1/300
        /// inch.
        /// </summary>
        public BlastIqBlastReportManager(SPBlast blast,
                                         EVOpenGLControl glControl,
                                         Cosmos.PlanMetadata.Contracts.Get.KpiArray blastKpis,
                                         Cosmos.PlanMetadata.Contracts.Get.PlanTags blastTags,
                                         Cosmos.Holes.Contracts.Get.PlanNoteArray planNotes,
                                         Cosmos.SiteConfig.Contracts.Get.KpiSiteConfig kpiConfig,
                                         Cosmos.SiteConfig.Contracts.Get.PlanTagSiteConfig tagSiteConfig,
                                         DateTime? dateFired,
                                         ReportElements reportElements, PageSettings pageSettings, PaperKind paperKind, bool showNorth,
                                         IScalePrintViewport viewport)
        {
            _Blast = blast;
            _glControl = glControl;
            _BlastKpis = blastKpis;
            _BlastTags = blastTags;
            _PlanNotes = planNotes;
            _KpiSiteConfig = kpiConfig;
            _TagSiteConfig = tagSiteConfig;
            _DateFired = dateFired;
            _ReportElements = reportElements;
            _Viewport = viewport;

            _PageSettings = pageSettings;
            _PaperKind = paperKind;
            _ShowNorth = showNorth;

            // The event handlers are attached after PaperKind is assigned, so this first
            // assignment does not reach SettingsChanged. The first explicit call happens in
            // CreateDocument.
            _PrintingSystem = new PrintingSystem();
            _PrintingSystem.PageSettings.PaperKind = _PaperKind;
            _PrintingSystem.Graph.PageUnit = GraphicsUnit.Document;

            _PrintingSystem.AfterMarginsChange += this.printingSystem1_AfterMarginsChange;
            _PrintingSystem.PageSettingsChanged += new EventHandler(printingSystem1_PageSettingsChanged);
        }

        /// <summary>
        /// Suggested PDF path. For a saved blast only the extension changes, e.g.
        /// "C:\Blasts\pit3.blast" becomes "C:\Blasts\pit3.pdf". For a blast with an empty FileName,
        /// the unnamed-blast resource is formatted with the current time as HHmmss, ".pdf" is
        /// appended, and the result is placed in the folder stored under "Files/LastFilePath" (an
        /// empty folder gives a relative name).
        /// </summary>
        public string ExportFilename
        {
            get
            {
                return _Blast.FileName == ""
                    ? Path.Combine(Adapa.WinForms.AppUtils.UserData.asString("Files/LastFilePath", ""), string.Format(StrResources.stUnnamedBlast,
                        DateTime.Now.ToString("HHmmss")) + ".pdf")
                    : Path.ChangeExtension(_Blast.FileName, "pdf");
            }
        }

        /// <summary>
        /// Call this to produce the file. The PDF options must be set before export; CreateDocument
        /// rebuilds the pages from the current fields each time, so the file reflects the state at
        /// call time.
        /// </summary>
        public void ExportDocument(string filename)
        {
            // Options
            _PrintingSystem.ExportOptions.Pdf.DocumentOptions.Author = Environment.UserName;
            _PrintingSystem.ExportOptions.Pdf.DocumentOptions.Application = Application.ProductName;
            _PrintingSystem.ExportOptions.Pdf.DocumentOptions.Subject = StrResources.stPdfPropertiesSubject;
            _PrintingSystem.ExportOptions.Pdf.DocumentOptions.Title = StrResources.stBlastIqReportTitle;
            // Compression plus JPEG conversion at highest quality keeps the rendered view images
            // small while limiting visible loss.
            _PrintingSystem.ExportOptions.Pdf.Compressed = true;
            _PrintingSystem.ExportOptions.Pdf.ConvertImagesToJpeg = true;
            _PrintingSystem.ExportOptions.Pdf.ImageQuality = PdfJpegImageQuality.Highest;

            // Create Document
            CreateDocument();

            // Output
            _PrintingSystem.ExportToPdf(filename);
        }

        /// <summary>
        /// Margin edits and page-setting edits on the main printing system both funnel into
        /// SettingsChanged, so the viewport region follows either kind of change.
        /// </summary>
        private void printingSystem1_AfterMarginsChange(object sender, MarginsChangeEventArgs e)
        {
            SettingsChanged();
        }

        private void printingSystem1_PageSettingsChanged(object sender, EventArgs e)
        {
            SettingsChanged();
        }

        /// <summary>
        /// Reads the main page's client size in document units and hands the viewport a print
        /// rectangle at the origin of that size. No second region is passed (Rectangle.Empty). The
        /// scale is document units per millimetre, 300 / 25.4 ≈ 11.81. Returns without work when
        /// there is no printing system.
        /// </summary>
        public void SettingsChanged()
        {
            if (_PrintingSystem == null)
            {
                return;
            }
            _DrawSize = _PrintingSystem.Graph.ClientPageSize;
            // Rounding first means the truncation below cannot drop a nearly whole unit, e.g. a
            // width of 2243.7 becomes 2244 rather than 2243.
            _DrawSize = Size.Round(_DrawSize);
            _Viewport.SetPrintRegion(new Rectangle(Point.Empty, Size.Truncate(_DrawSize)), Rectangle.Empty,GraphicsUnitConverter.Convert(1, GraphicsUnit.Millimeter, GraphicsUnit.Document));
        }

        /// <summary>
        /// Millimetres to document units (1/300 inch), e.g. MM(10) = 10 × 300 / 25.4 ≈ 118.1.
        /// </summary>
        public static float MM(float mm)
        {
            return GraphicsUnitConverter.Convert(mm, GraphicsUnit.Millimeter, GraphicsUnit.Document);
        }

        /// <summary>
        /// This is the important function:
        /// Add the components of the pages you want in the order you want.
        /// </summary>
        public void CreateDocument()
        {
            // Each section after the front page gets its own PrintingSystem, so it paginates
            // independently with the report's settings. PaperSize is copied again after Assign so
            // the inner System.Drawing settings carry the exact paper size as well as the
            // PaperKind.
            PrintingSystem GetPrintingSystem()
            {
                PrintingSystem ps = new PrintingSystem();
                ps.PageSettings.Assign(_PageSettings);
                ps.PageSettings.PaperKind = _PaperKind;
                ps.PageSettings.PageSettings.PaperSize = _PageSettings.PaperSize;
                ps.Graph.PageUnit = GraphicsUnit.Document;
                return ps;
            }

            // Copies orientation and the four margins (hundredths of an inch) onto a link. Callers
            // override Landscape afterwards where a section needs a fixed orientation: the front
            // page and notes are portrait, the quantity tables are landscape. The analytics and
            // timing views keep the user's orientation.
            void SetPageSettings(PrintableComponentLink link)
            {
                link.Landscape = _PageSettings.Landscape;
                link.Margins.Left = _PageSettings.Margins.Left;
                link.Margins.Top = _PageSettings.Margins.Top;
                link.Margins.Right = _PageSettings.Margins.Right;
                link.Margins.Bottom = _PageSettings.Margins.Bottom;
            }

            // The main system is configured like the section systems. SettingsChanged is then
            // called explicitly so the viewport region matches these page settings before any view
            // is rendered through it.
            _PrintingSystem.Graph.PageUnit = GraphicsUnit.Document;
            _PrintingSystem.PageSettings.Assign(_PageSettings);
            _PrintingSystem.PageSettings.PaperKind = _PaperKind;
            _PrintingSystem.PageSettings.PageSettings.PaperSize = _PageSettings.PaperSize;
            SettingsChanged();


            // The front page is always created, whatever the flags. It renders straight into
            // _PrintingSystem, which makes front.PrintingSystem the target that later sections
            // append to.
            PrintableComponentLink front = new PrintableComponentLink(_PrintingSystem)
            {
                Component = new FrontPageViewComponentLink(_Blast,
                                                           _BlastKpis,
                                                           _BlastTags,
                                                           _KpiSiteConfig,
                                                           _TagSiteConfig,
                                                           _DateFired,
                                                           _ReportElements)
            };

            SetPageSettings(front);
            // Set after SetPageSettings so that a landscape report setting cannot turn the front
            // page sideways.
            front.Landscape = false;
            front.PaperKind = _PaperKind;
            front.CreateDocument();

            // Pattern for each optional section: build a link on a fresh printing system, apply
            // the page settings, render it, then append its pages to the front page's system.
            if (_ReportElements.HasFlag(ReportElements.BlastNotes))
            {
                PrintableComponentLink blastNotes = new PrintableComponentLink(GetPrintingSystem())
                {
                    Component = new FrontPageNotesComponentLink(_Blast, _PlanNotes)
                };

                SetPageSettings(blastNotes);
                blastNotes.Landscape = false;
                blastNotes.PaperKind = _PaperKind;
                blastNotes.CreateDocument();
                front.PrintingSystem.Pages.AddRange(blastNotes.PrintingSystem.Pages);
            }

            // The analytics views differ only by title, SPHoleException category and the integer
            // argument (-1 here); they share the viewport and the north setting.
            if (_ReportElements.HasFlag(ReportElements.Temperature))
            {
                PrintableComponentLink temperature = new PrintableComponentLink(GetPrintingSystem())
                {
                    Component = new AnalyticsViewComponentLink(_Viewport, _Blast, StrResources.stBlastIqReportTemperature, SPHoleException.TemperatureAll, -1, _ShowNorth)
                };

                SetPageSettings(temperature);
                temperature.PaperKind = _PaperKind; ;
                temperature.CreateDocument();
                front.PrintingSystem.Pages.AddRange(temperature.PrintingSystem.Pages);
            }

            if (_ReportElements.HasFlag(ReportElements.WaterDepth))
            {
                PrintableComponentLink waterDepth = new PrintableComponentLink(GetPrintingSystem())
                {
                    Component = new AnalyticsViewComponentLink(_Viewport, _Blast, StrResources.stBlastIqReportWaterDepth, SPHoleException.WaterDepth, -1, _ShowNorth)
                };

                SetPageSettings(waterDepth);
                waterDepth.PaperKind = _PaperKind;
                waterDepth.CreateDocument();
                front.PrintingSystem.Pages.AddRange(waterDepth.PrintingSystem.Pages);
            }

            // The three drilling-accuracy sections all use SPHoleException.DrillingAccuracy and
            // differ by title and by the integer argument 0, 1 or 2.
            if (_ReportElements.HasFlag(ReportElements.DrillingAccuracyDrilledVsDesign))
            {
                PrintableComponentLink drillingAccuracy1 = new PrintableComponentLink(GetPrintingSystem())
                {
                    Component = new AnalyticsViewComponentLink(_Viewport, _Blast, StrResources.stBlastIqReportDrillAccuracy1, SPHoleException.DrillingAccuracy, 0, _ShowNorth)
                };

                SetPageSettings(drillingAccuracy1);
                drillingAccuracy1.PaperKind = _PaperKind;
                drillingAccuracy1.CreateDocument();
                front.PrintingSystem.Pages.AddRange(drillingAccuracy1.PrintingSystem.Pages);
            }

            if (_ReportElements.HasFlag(ReportElements.DrillingAccuracyFirstLengthVsDesign))
            {
                PrintableComponentLink drillingAccuracy2 = new PrintableComponentLink(GetPrintingSystem())
                {
                    Component = new AnalyticsViewComponentLink(_Viewport, _Blast, StrResources.stBlastIqReportDrillAccuracy2, SPHoleException.DrillingAccuracy, 1, _ShowNorth)
                };

                SetPageSettings(drillingAccuracy2);
                drillingAccuracy2.PaperKind = _PaperKind;
                drillingAccuracy2.CreateDocument();
                front.PrintingSystem.Pages.AddRange(drillingAccuracy2.PrintingSystem.Pages);
            }

            if (_ReportElements.HasFlag(ReportElements.DrillingAccuracyMeasuredVsDesign))
            {
                PrintableComponentLink drillingAccuracy3 = new PrintableComponentLink(GetPrintingSystem())
                {
                    Component = new AnalyticsViewComponentLink(_Viewport, _Blast, StrResources.stBlastIqReportDrillAccuracy3, SPHoleException.DrillingAccuracy, 2, _ShowNorth)
                };

                SetPageSettings(drillingAccuracy3);
                drillingAccuracy3.PaperKind = _PaperKind;
                drillingAccuracy3.CreateDocument();
                front.PrintingSystem.Pages.AddRange(drillingAccuracy3.PrintingSystem.Pages);
            }

            // Uses the LoadingAccuracyMass category with argument 0.
            if (_ReportElements.HasFlag(ReportElements.LoadingHoleWeightPrecent))
            {
                PrintableComponentLink loadingAccuracy = new PrintableComponentLink(GetPrintingSystem())
                {
                    Component = new AnalyticsViewComponentLink(_Viewport, _Blast, StrResources.stBlastIqReportLoadingAccuracy, SPHoleException.LoadingAccuracyMass, 0, _ShowNorth)
                };

                SetPageSettings(loadingAccuracy);
                loadingAccuracy.PaperKind = _PaperKind;
                loadingAccuracy.CreateDocument();
                front.PrintingSystem.Pages.AddRange(loadingAccuracy.PrintingSystem.Pages);
            }

            // Timing views also take the OpenGL control and a TimingCalculationMode; this one uses
            // TimingContours.
            if (_ReportElements.HasFlag(ReportElements.CalculationsAngleOfInitiation))
            {
                PrintableComponentLink angleOfInitiation = new PrintableComponentLink(GetPrintingSystem())
                {
                    Component = new TimingViewComponentLink(_Viewport, _Blast, StrResources.stBlastIqReportAngleOfInitiation,
                        _glControl, frmTimingCalculation.TimingCalculationMode.TimingContours, _ShowNorth)
                };

                SetPageSettings(angleOfInitiation);
                angleOfInitiation.PaperKind = _PaperKind;
                angleOfInitiation.CreateDocument();
                front.PrintingSystem.Pages.AddRange(angleOfInitiation.PrintingSystem.Pages);
            }

            // Same as the angle-of-initiation section, with FirstMovement mode.
            if (_ReportElements.HasFlag(ReportElements.CalculationsFirstMovement))
            {
                PrintableComponentLink firstMovement = new PrintableComponentLink(GetPrintingSystem())
                {
                    Component = new TimingViewComponentLink(_Viewport, _Blast, StrResources.stBlastIqReportFirstMovement,
                        _glControl, frmTimingCalculation.TimingCalculationMode.FirstMovement, _ShowNorth)
                };

                SetPageSettings(firstMovement);
                firstMovement.PaperKind = _PaperKind;
                firstMovement.CreateDocument();
                front.PrintingSystem.Pages.AddRange(firstMovement.PrintingSystem.Pages);
            }

            // Same as the angle-of-initiation section, with BurdenRelief mode.
            if (_ReportElements.HasFlag(ReportElements.CalculationsBurdenRelief))
            {
                PrintableComponentLink burdenRelief = new PrintableComponentLink(GetPrintingSystem())
                {
                    Component = new TimingViewComponentLink(_Viewport, _Blast, StrResources.stBlastIqReportBurdenRelief,
                        _glControl, frmTimingCalculation.TimingCalculationMode.BurdenRelief, _ShowNorth)
                };

                SetPageSettings(burdenRelief);
                burdenRelief.PaperKind = _PaperKind;
                burdenRelief.CreateDocument();
                front.PrintingSystem.Pages.AddRange(burdenRelief.PrintingSystem.Pages);
            }

            // The time envelope follows its own path: its printing system is forced to landscape
            // and the plot size is worked out in pixels before the component is built.
            if (_ReportElements.HasFlag(ReportElements.CalculationsTimeEnvelope))
            {
                PrintingSystem timeEnvelopePs = GetPrintingSystem();
                timeEnvelopePs.PageSettings.Landscape = true;
                // Margins are hundredths of an inch, so they are converted as if they were inches
                // and then divided by 100. For example, a margin of 100 (one inch) yields one
                // inch's worth of pixels.
                float left_pixel = GraphicsUnitConverter.Convert(_PageSettings.Margins.Left, GraphicsUnit.Inch, GraphicsUnit.Pixel) / 100;
                float right_pixel = GraphicsUnitConverter.Convert(_PageSettings.Margins.Right, GraphicsUnit.Inch, GraphicsUnit.Pixel) / 100;
                float top_pixel = GraphicsUnitConverter.Convert(_PageSettings.Margins.Top, GraphicsUnit.Inch, GraphicsUnit.Pixel) / 100;
                float bottom_pixel = GraphicsUnitConverter.Convert(_PageSettings.Margins.Bottom, GraphicsUnit.Inch, GraphicsUnit.Pixel) / 100;

                // Switching the page unit to Pixel makes ClientPageSize below come back in pixels.
                // The plot then takes 95% of what remains after the margins on each axis.
                timeEnvelopePs.Graph.PageUnit = GraphicsUnit.Pixel;
                float timeEnvelopePlotWidthPx = (timeEnvelopePs.Graph.ClientPageSize.Width - left_pixel - right_pixel) * 0.95f;
                float timeEnvelopePlotHeightPx = (timeEnvelopePs.Graph.ClientPageSize.Height - top_pixel - bottom_pixel) * 0.95f;
                // The int casts truncate, so the plot never exceeds the computed fractional size.
                Size timeEnvelopePlotSizePx = new Size((int)timeEnvelopePlotWidthPx, (int)timeEnvelopePlotHeightPx);

                TimeEnvelopeComponentLink timeEnvelopeComponent =
                    new TimeEnvelopeComponentLink(timeEnvelopePs, _PageSettings, _Blast);

                // The component returns a CompositeLink. Its pages are taken afterwards from
                // timeEnvelopePs itself, not from the link, so rendering has to land in that
                // system.
                CompositeLink timeEnvelope = timeEnvelopeComponent.CreateDetail(timeEnvelopePlotSizePx, _PaperKind);

                timeEnvelope.Landscape = true;
                timeEnvelope.PaperKind = _PaperKind;
                timeEnvelope.CreateDocument();
                front.PrintingSystem.Pages.AddRange(timeEnvelopePs.Pages);
            }

            // Passing false selects the plain quantities view; the by-hole-type block below passes
            // true. Both are forced to landscape.
            if (_ReportElements.HasFlag(ReportElements.CalculationsQuantities))
            {
                PrintingSystem calculationsQuantities = GetPrintingSystem();
                PrintableComponentLink calculationsQuantitiesView = new PrintableComponentLink(calculationsQuantities)
                {
                    Component = new QuantitiesViewComponentLink(_Blast, false)
                };

                SetPageSettings(calculationsQuantitiesView);
                calculationsQuantitiesView.Landscape = true;
                calculationsQuantitiesView.PaperKind = _PaperKind;
                calculationsQuantitiesView.CreateDocument();
                front.PrintingSystem.Pages.AddRange(calculationsQuantitiesView.PrintingSystem.Pages);
            }

            if (_ReportElements.HasFlag(ReportElements.QuantitiesByHoleType))
            {
                PrintingSystem quantitiesByHoleType = GetPrintingSystem();
                PrintableComponentLink quantitiesByHoleTypeView = new PrintableComponentLink(quantitiesByHoleType)
                {
                    Component = new QuantitiesViewComponentLink(_Blast, true)
                };

                SetPageSettings(quantitiesByHoleTypeView);
                quantitiesByHoleTypeView.Landscape = true;
                quantitiesByHoleTypeView.PaperKind = _PaperKind;
                quantitiesByHoleTypeView.CreateDocument();
                front.PrintingSystem.Pages.AddRange(quantitiesByHoleTypeView.PrintingSystem.Pages);
            }

            // Each product-category table uses the same QuantitiesTabComponentLink with a
            // different view type, forced to landscape. The variable names repeat safely because
            // each if-block is its own scope.
            if (_ReportElements.HasFlag(ReportElements.BulkExplosivesQuantities))
            {
                PrintingSystem calculationsQuantities = GetPrintingSystem();
                PrintableComponentLink calculationsQuantitiesView = new PrintableComponentLink(calculationsQuantities)
                {
                    Component = new QuantitiesTabComponentLink(_Blast, QuantitiesTabComponentLink.QuantitiesTabViewType.BulkExplosives)
                };

                SetPageSettings(calculationsQuantitiesView);
                calculationsQuantitiesView.Landscape = true;
                calculationsQuantitiesView.PaperKind = _PaperKind;
                calculationsQuantitiesView.CreateDocument();
                front.PrintingSystem.Pages.AddRange(calculationsQuantitiesView.PrintingSystem.Pages);
            }

            // Packaged explosives table, built like the bulk explosives one.
            if (_ReportElements.HasFlag(ReportElements.PackagedExplosivesQuantities))
            {
                PrintingSystem calculationsQuantities = GetPrintingSystem();
                PrintableComponentLink calculationsQuantitiesView = new PrintableComponentLink(calculationsQuantities)
                {
                    Component = new QuantitiesTabComponentLink(_Blast, QuantitiesTabComponentLink.QuantitiesTabViewType.PackagedExplosives)
                };

                SetPageSettings(calculationsQuantitiesView);
                calculationsQuantitiesView.Landscape = true;
                calculationsQuantitiesView.PaperKind = _PaperKind;
                calculationsQuantitiesView.CreateDocument();
                front.PrintingSystem.Pages.AddRange(calculationsQuantitiesView.PrintingSystem.Pages);
            }

            // Inert products table, built the same way.
            if (_ReportElements.HasFlag(ReportElements.InertQuantities))
            {
                PrintingSystem calculationsQuantities = GetPrintingSystem();
                PrintableComponentLink calculationsQuantitiesView = new PrintableComponentLink(calculationsQuantities)
                {
                    Component = new QuantitiesTabComponentLink(_Blast, QuantitiesTabComponentLink.QuantitiesTabViewType.InertProducts)
                };

                SetPageSettings(calculationsQuantitiesView);
                calculationsQuantitiesView.Landscape = true;
                calculationsQuantitiesView.PaperKind = _PaperKind;
                calculationsQuantitiesView.CreateDocument();
                front.PrintingSystem.Pages.AddRange(calculationsQuantitiesView.PrintingSystem.Pages);
            }

            // Initiating products table, built the same way.
            if (_ReportElements.HasFlag(ReportElements.InitiatingQuantities))
            {
                PrintingSystem calculationsQuantities = GetPrintingSystem();
                PrintableComponentLink calculationsQuantitiesView = new PrintableComponentLink(calculationsQuantities)
                {
                    Component = new QuantitiesTabComponentLink(_Blast, QuantitiesTabComponentLink.QuantitiesTabViewType.Initiating)
                };

                SetPageSettings(calculationsQuantitiesView);
                calculationsQuantitiesView.Landscape = true;
                calculationsQuantitiesView.PaperKind = _PaperKind;
                calculationsQuantitiesView.CreateDocument();
                front.PrintingSystem.Pages.AddRange(calculationsQuantitiesView.PrintingSystem.Pages);
            }

            // Accessories table, built the same way.
            if (_ReportElements.HasFlag(ReportElements.AccessoriesQuantities))
            {
                PrintingSystem calculationsQuantities = GetPrintingSystem();
                PrintableComponentLink calculationsQuantitiesView = new PrintableComponentLink(calculationsQuantities)
                {
                    Component = new QuantitiesTabComponentLink(_Blast, QuantitiesTabComponentLink.QuantitiesTabViewType.Accessories)
                };

                SetPageSettings(calculationsQuantitiesView);
                calculationsQuantitiesView.Landscape = true;
                calculationsQuantitiesView.PaperKind = _PaperKind;
                calculationsQuantitiesView.CreateDocument();
                front.PrintingSystem.Pages.AddRange(calculationsQuantitiesView.PrintingSystem.Pages);
            }

            // Last section appended, so its pages end the report.
            if (_ReportElements.HasFlag(ReportElements.WebGenQuantities))
            {
                PrintingSystem calculationsQuantities = GetPrintingSystem();
                PrintableComponentLink calculationsQuantitiesView = new PrintableComponentLink(calculationsQuantities)
                {
                    Component = new QuantitiesTabComponentLink(_Blast, QuantitiesTabComponentLink.QuantitiesTabViewType.WebGen)
                };

                SetPageSettings(calculationsQuantitiesView);
                calculationsQuantitiesView.Landscape = true;
                calculationsQuantitiesView.PaperKind = _PaperKind;
                calculationsQuantitiesView.CreateDocument();
                front.PrintingSystem.Pages.AddRange(calculationsQuantitiesView.PrintingSystem.Pages);
            }

        }
    }
}

/*
 * Checks the blast report and print paths from start to finish. MakeBlast builds a two-row,
 * eight-hole blast, and FacePoints with CalculateProfiles gives the holes burden profiles against
 * a sloping face. Most tests render a report or print to a PDF in the temp folder. PdfText then
 * reads the page count and each page's raw content text, joins the pages with form feeds and
 * deletes the file. That is why the assertions look for PDF literal strings such as "(3.14)". One
 * test reads the report data sources directly, and some run their body through ProgramDomain.Run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using Adapa.Utils;
using DevExpress.XtraPrinting;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Printing;
using Galmevo.SPCommon.Reporting;
using Galmevo.SPReporting;
using Galmevo.SPReporting.Classes;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;
using KpiCfg = Cosmos.SiteConfig.Contracts.Get;
using Plan = Cosmos.PlanMetadata.Contracts.Get;

namespace Galmevo.SPCommon.Tests
{
	public class ReportTests
	{
		/// <summary>
		/// Two rows of four 12 m, 102 mm holes, 3.5 m apart, rows 3 m apart (front row at Y 2000, face
		/// to the south), loaded with 3 m of stemming over ANFO.
		/// </summary>
		private static SPBlast MakeBlast()
		{
			var blast = new SPBlast();
			// The first hole default's loading gets a stemming deck at index 0 and an ANFO charge
			// deck at index 1, in that order down the hole.
			HoleLoading loading = blast.SPDesignData.HoleDefaults[0].Loading;
			loading.AddDeck(0, HoleDeckType.Stemming).Length = 3;
			HoleLoadingDeck anfo = loading.AddDeck(1, HoleDeckType.Charge);
			anfo.Explosive = (RMLibrary.ExplResource)blast.Resources.GetResource("ANFO");
			anfo.Length = 7;
			// The baseline runs 36 m east along Y 2000 at elevation 100. The tests expect hole 1
			// at X 1000, hole 2 at X 1003.5 and the second row at Y 2003, 3 m north.
			var baseline = new SPBaseline(new T3DVector(1000, 2000, 100), new T3DVector(1036, 2000, 100), new BaselineDesignData { RowOffset = 3 });
			baseline.Layer = blast.LayerManager.DefaultLayer;
			blast.AddEntity(baseline, false);
			var holeData = new HoleDesignData { Burden = 3, Spacing = 3.5, NHoles = 4, Length = 12, DrillDiameter = 102 };
			baseline.AddRow(holeData);
			baseline.AddRow(holeData);
			// Runs the design rules on every item before any test reads holes or reports. The four
			// out results are discarded.
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			return blast;
		}

		/// <summary>
		/// Sorting on the parsed number makes index i hole i + 1 whatever order Holes() returns. A
		/// non-numeric HoleID would make int.Parse throw.
		/// </summary>
		private static List<SPHole> Holes(SPBlast blast) => blast.Holes().Cast<SPHole>().OrderBy(h => int.Parse(h.HoleID)).ToList();

		/// <summary>A scanned face 3 m in front of the front row, leaning back 0.25 m per metre down (burden 3 + depth / 4).</summary>
		private static List<T3DVector> FacePoints()
		{
			// The grid is 13 by 7, so 91 points, the count the survey report shows. Each step j
			// goes 2 m down and 0.5 m south. At depth d the face is therefore 3 + d / 4 m from the
			// front row at Y 2000: 3.125 at 0.5 m, 3.75 at 3 m, 5.75 at 11 m and 6.0 at 12 m.
			var pts = new List<T3DVector>();
			for (int i = 0; i <= 12; i++)
				for (int j = 0; j <= 6; j++)
					pts.Add(new T3DVector(990 + i * 5 + j * 0.3, 1997 - j * 0.5, 100 - j * 2));
			return pts;
		}

		private static void CalculateProfiles(IEnumerable<SPHole> holes)
		{
			// The face is triangulated once and shared by every hole whose profile is calculated.
			var face = new EVDelaunay(FacePoints(), true);
			foreach (SPHole h in holes)
				h.CalculateProfile(face, false, true);
		}

		/// <summary>The page count and the text shown (PDFsharp writes Latin text as literal strings in the page content); the file is then deleted.</summary>
		private static string PdfText(string path, out int pages)
		{
			// The existence check sits outside the try, so a missing file fails here without
			// reaching File.Delete.
			Assert.True(File.Exists(path));
			try
			{
				using (PdfDocument doc = PdfReader.Open(path, PdfDocumentOpenMode.Import))
				{
					pages = doc.PageCount;
					// Each page's content streams are merged into one and decompressed, then read
					// as code page 1252. Pages are joined with a form feed, so callers can split
					// on '\f' to test one page.
					return string.Join("\f", doc.Pages.Cast<PdfPage>().Select(p => Encoding.GetEncoding(1252).GetString(p.Contents.CreateSingleContent().Stream.UnfilteredValue)));
				}
			}
			finally
			{
				// The file is deleted even when reading throws, so reusing the same temp name on a
				// later run starts clean.
				File.Delete(path);
			}
		}

		/// <summary>
		/// Each test uses a fixed name, and PdfText deletes the file after reading it.
		/// </summary>
		private static string TempPdf(string name) => Path.Combine(Path.GetTempPath(), "SPCommonTests_" + name + ".pdf");

		[Fact]
		public void BlastIqReportIsAPdfOfTheBlastOnAPrinterlessMachine()
		{
			SPBlast blast = MakeBlast();
			blast.BlastHeader.CosmosSettings = new BlastCosmosSettings { SiteName = "Ridge Quarry", PlanName = "Bench 42" };
			var kpiId = Guid.NewGuid();
			var kpis = new Plan.KpiArray { Kpis = { new Plan.Kpi { KpiId = kpiId, Value = 3.14159m } } };
			var kpiConfig = new KpiCfg.KpiSiteConfig { Kpis = { new KpiCfg.KpiConfig { Id = kpiId, Name = "Powder factor", Units = "kg/m3", DecimalPlaces = 2 } } };
			var tagConfig = new KpiCfg.PlanTagSiteConfig { Categories = { new KpiCfg.TagCategory { Name = "Ground", Tags = { new KpiCfg.TagConfig { Name = "Wet ground", Tag = "wet" } } } } };
			var notes = new Cosmos.Holes.Contracts.Get.PlanNoteArray { Notes = { new Cosmos.Holes.Contracts.Get.PlanNote { Note = "Water in row two", UserName = "ann", TimeOccurred = DateTime.UtcNow } } };
			// The view last sorted the holes by drilling accuracy (none drilled: orange); one hole is wet.
			Holes(blast)[0].DepthToWaterEx = 5;
			blast.SetHoleExceptions(SPHoleException.DrillingAccuracy, 0, 0);
			var view = new EVOpenGLControl { Width = 800, Height = 600, DataOwner = blast };
			var centre = new T3DTransform();
			centre.Translate(-1006, -2001.5, -100);
			centre.ReadyToUse();
			// Values the caller sets are used although the machine has no printer to answer for them.
			var pageSettings = new PageSettings { Margins = new Margins(50, 50, 50, 50) };
			var elements = BlastIqBlastReportManager.ReportElements.BlastTags | BlastIqBlastReportManager.ReportElements.BlastKpis
				| BlastIqBlastReportManager.ReportElements.BlastNotes | BlastIqBlastReportManager.ReportElements.WaterDepth
				| BlastIqBlastReportManager.ReportElements.CalculationsQuantities;
			// The report date passed here is what the text check below expects, in long form.
			var report = new BlastIqBlastReportManager(blast, view, kpis, new Plan.PlanTags { Tags = { "wet" } }, notes, kpiConfig, tagConfig,
				new DateTime(2026, 3, 2), elements, pageSettings, PaperKind.A4, true, new DefaultReportViewport(2000, 2000, centre, 40, 3, false));
			string pdf = TempPdf("blastiq");
			report.ExportDocument(pdf);

			// The water depth map colours the holes by water, not by the view's check, and leaves the view's categories as they were.
			using (PdfDocument doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
			using (var map = new Bitmap(Image.FromStream(new MemoryStream(((PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)doc.Pages[2].Resources.Elements.GetDictionary("/XObject").Elements.Values.First()).Value).Stream.Value)), 218, 305))
				Assert.DoesNotContain(Enumerable.Range(0, 218 * 305).Select(i => map.GetPixel(i % 218, i / 218)), c => c.R > 230 && c.G > 170 && c.G < 225 && c.B < 100);
			// After the export every hole still has the category it had before the report ran.
			Assert.All(blast.Holes(), h => Assert.Equal(4, h.HoleException));
			string text = PdfText(pdf, out int pages);
			Assert.Equal(4, pages); // front page, notes, water depth map, quantities (8 x 60.3 kg of ANFO)
			// "(3.14)" is the KPI at two decimal places. "(96.0)" is 8 holes of 12 m. "(482.4)" is
			// 8 times 60.3 kg.
			foreach (string s in new[] { "Ridge Quarry", "Bench 42", "2 March 2026", "Wet ground", "(3.14)", "Water in row two", "(96.0)", "(102)", "(ANFO)", "(482.4)" })
				Assert.Contains(s, text);
		}

		[Fact]
		public void ReportDataSourcesAreFilledFromTheHoles()
		{
			SPBlast blast = MakeBlast();
			var sources = new List<ReportDataCollection>();
			// A null name with the selected-only flag false fills every source for all holes.
			blast.GetReportDataSources(null, sources, false, null);
			// Single throws if the named source is missing or appears twice.
			IList<T> Rows<T>(string name) => sources.Single(s => s.Name == name).Data.Cast<T>().ToList();

			var holes = Rows<RPTHole>("Hole");
			Assert.Equal(Enumerable.Range(1, 8).Select(i => i.ToString()), holes.Select(h => h.HoleID));
			Assert.All(holes, h => { Assert.Equal(12, h.Length, 6); Assert.Equal(102, h.Diameter, 6); });
			// Hole 2 is one 3.5 m spacing east of hole 1 at X 1000.
			Assert.Equal(1003.5, holes[1].X, 6);
			// Hole 6 is the second hole of the back row, 3 m north of the front row.
			Assert.Equal(2003, holes[5].Y, 6);
			var summary = Rows<RPTBlastSummary>("BlastSummary").Single();
			Assert.Equal(8, summary.NumHoles);
			Assert.Equal(96, summary.DrillMetres, 6);
			var proximity = Rows<RPTHoleProximity>("HoleProximity");
			// Hole 2 sits between holes 1 and 3, so both its nearest left and right spacings are
			// 3.5 m.
			Assert.Equal(3.5, proximity.Single(p => p.HoleID == "2").MinLSpacing, 6);
			Assert.Equal(3.5, proximity.Single(p => p.HoleID == "2").MinRSpacing, 6);
			Assert.Equal(new[] { "1,2,3,4", "5,6,7,8" }, Rows<RPTBaseline>("Baseline").Single().Rows.Select(r => r.HoleList));
			// 820 kg/m3 times the 0.00817 m2 bore of a 102 mm hole times 9 m of charge (12 m less
			// 3 m of stemming) is about 60.3 kg.
			double anfoKg = 820 * Math.PI * 0.102 * 0.102 / 4 * 9;
			Assert.Equal(3, holes[0].Stemming, 6);
			Assert.Equal(anfoKg, holes[0].ExplosiveWeight, 3);
			var decks = Rows<RPTDeckLoading>("DeckLoading");
			// Two decks for each of the eight holes.
			Assert.Equal(16, decks.Count);
			// The stemming deck is listed under the product name CUTS with its length in metres.
			// The charge deck is listed by weight, formatted to at most two decimals.
			Assert.Equal(new[] { "1 CUTS 3 m", "1 ANFO 60.3 kg" }, decks.Take(2).Select(d => d.HoleID + " " + d.ProductName + " " + d.Amount.ToString("0.##") + " " + d.AmountUnit));
			Assert.True(decks[0].Stemming && decks[1].Bulk);

			// Selected only: one hole; an edited hole reports its new length.
			SPHole third = Holes(blast)[2];
			// Hole 3 is selected and lengthened to 15 m, then invalidated. The next fill reads the
			// new length.
			third.Selected = true;
			third.Length = 15;
			third.Invalidate();
			sources.Clear();
			blast.GetReportDataSources("Hole", sources, true, null);
			RPTHole only = Rows<RPTHole>("Hole").Single();
			Assert.Equal("3", only.HoleID);
			Assert.Equal(15, only.Length, 6);
			// The fill also sets a value on the shared Reporting instance, which after this
			// selected-only run counts one hole.
			Assert.Equal(1, SPReporting.Reporting.Instance["NumHoles"]);

			// Emptied holes report no decks and no explosive.
			blast.EmptyHoles(ItemSelection.All, true);
			sources.Clear();
			blast.GetReportDataSources(null, sources, false, null);
			Assert.Empty(Rows<RPTDeckLoading>("DeckLoading"));
			Assert.All(Rows<RPTHole>("Hole"), h => Assert.Equal(0, h.ExplosiveWeight));
		}

		[Fact]
		public void ProfilePrintGivesEachHoleItsPageWithItsBurdens() => ProgramDomain.Run(ProfilePrintPages);

		private static void ProfilePrintPages()
		{
			SPBlast blast = MakeBlast();
			List<SPHole> holes = Holes(blast).Take(2).ToList();
			CalculateProfiles(holes);
			// The first burden sample, at 0.5 m down, is 3 + 0.5 / 4 = 3.125 m.
			Assert.Equal(3.125, holes[0].BaseProfile.EditVertBurdenArray[0].Burden, 3);

			var view = new EVOpenGLControl { Width = 800, Height = 600, DataOwner = blast };
			var ps = new PrintingSystem();
			// With this flag true each of the two holes gets a page of its own.
			using (new ProfilePrintManager(ps, view, true, 200, 3, false, holes, new Set<ProfilePrintOptions> { ProfilePrintOptions.ShowGrid }))
				ps.ExportToPdf(TempPdf("profile"));
			// The page text is split on the form feeds PdfText joins with. Page 0 must carry hole
			// ID 1 and page 1 hole ID 2.
			string[] pages = PdfText(TempPdf("profile"), out int count).Split('\f');
			Assert.Equal(2, count);
			// Burden rows down the hole (3.1 m at 0.5 m ... 6.0 m at 12 m) and the hole's length, on each hole's own page.
			Assert.All(pages, p => { Assert.Contains("(3.1)", p); Assert.Contains("(6.0)", p); Assert.Contains("(12.0)", p); });
			Assert.Contains("(1)", pages[0]);
			Assert.Contains("(2)", pages[1]);

			// Landscape pages hold four holes side by side, so five holes take two pages.
			holes = Holes(blast).Take(5).ToList();
			CalculateProfiles(holes);
			ps = new PrintingSystem();
			// With the flag false, five holes at four to a page fill two pages.
			using (new ProfilePrintManager(ps, view, false, 200, 3, false, holes, new Set<ProfilePrintOptions>()))
				ps.ExportToPdf(TempPdf("profiles"));
			PdfText(TempPdf("profiles"), out count);
			Assert.Equal(2, count);
		}

		[Fact]
		public void CustomEmeaAndFrontRowPrintsExportTheirTables() => ProgramDomain.Run(CustomEmeaAndFrontRowTables);

		private static void CustomEmeaAndFrontRowTables()
		{
			SPBlast blast = MakeBlast();
			List<SPHole> holes = Holes(blast);
			CalculateProfiles(holes);
			var view = new EVOpenGLControl { Width = 800, Height = 600, DataOwner = blast };
			var none = new Set<ProfilePrintOptions>();

			var custom = new PrintingSystem();
			// Every custom element is switched on.
			var all = new Set<ProfilePrintManagerCustom.ProfilePrintCustomElements>(Enum.GetValues(typeof(ProfilePrintManagerCustom.ProfilePrintCustomElements)).Cast<ProfilePrintManagerCustom.ProfilePrintCustomElements>());
			using (new ProfilePrintManagerCustom(custom, view, 3, false, false, holes.Take(1).ToList(), blast, new List<EVPolyline>(), none, none, none, all))
				custom.ExportToPdf(TempPdf("custom"));
			// Smallest burden below the 3 m stemming and the largest above grade.
			string text = PdfText(TempPdf("custom"), out _);
			// The face lies 3 + 3 / 4 = 3.75 m from the hole at 3 m down, printed as 3.8, and 3 +
			// 11 / 4 = 5.75 m at 11 m, printed as 5.8.
			Assert.Contains("3.8 m at 3.0 m", text);
			Assert.Contains("5.8 m at 11.0 m", text);

			var emea = new PrintingSystem();
			using (new ProfilePrintManagerEmea(emea, view, 3, false, holes.Take(1).ToList(), blast, new List<EVPolyline>(), none))
				emea.ExportToPdf(TempPdf("emea"));
			text = PdfText(TempPdf("emea"), out _);
			Assert.Contains("3.8 m @ 3.0 m", text);
			Assert.Contains("5.8 m @ 11.0 m", text);
			// Its face view is centred on the mid point of the extents, here 10 m off the origin.
			var face = new FaceViewPrintScaleViewport(300, 300, new T3DTransform(), 10, 3, false);
			var box = new T3DRectPrism();
			box.Include(new T3DVector(5, 0, 0));
			box.Include(new T3DVector(15, 0, 10));
			face.SetExtents(box);
			Assert.Equal(new Point(150, 150), face.WorldToRect(new T3DVector(10, 0, 5), new Rectangle(0, 0, 300, 300)));

			// The front row print lists the spacing between neighbouring holes down the row.
			var frontRow = new PrintingSystem();
			// Only the front row of the blast is printed.
			var rows = holes.Select(h => h.Row).OfType<SPRow>().Distinct().Take(1).ToList();
			// The type is found by name and built through a positional constructor. Activator
			// throws if no constructor matches these thirteen arguments.
			Type type = typeof(SPBlast).Assembly.GetType("Galmevo.SPCommon.Printing.FrontRowReportPrintManager");
			using ((IDisposable)Activator.CreateInstance(type, frontRow, view, blast, rows, 500.0, 3.0, false, true, 1.0, true, false, 2.0, 4.0))
				frontRow.ExportToPdf(TempPdf("frontrow"));
			text = PdfText(TempPdf("frontrow"), out int pages);
			// The four holes give spacing pairs 1-2, 2-3 and 3-4, each 3.50 m, across two pages.
			Assert.Equal(2, pages);
			Assert.Contains("(1-2)", text);
			Assert.Contains("(3-4)", text);
			Assert.Contains("(3.50)", text);
		}

		[Fact]
		public void SurveyAssessmentReportSumsUpTheScan()
		{
			SPBlast blast = MakeBlast();
			// The scan is placed on the surface layer and registered as the slope guess surface
			// before the report is built.
			var scan = new SPSurfaceClass(blast.LayerManager.LayerByID((int)CProductLayer.SURFACE_LAYER));
			scan.CreateSurfaceFromPoints(FacePoints());
			blast.AddEntity(scan, false);
			blast.SurfaceMgr.RegisterSurface(SPSurfaceType.SLOPE_GUESS, scan, blast.UndoManager);
			using (var plan = new Bitmap(400, 300))
			{
				// The same bitmap is passed for both image arguments.
				var report = new SurveyAssessmentReportManager(blast, plan, plan, new PageSettings(), PaperKind.A4);
				report.CreateDocument(); // fails here rather than in the export's message box
				report.ExportDocument(TempPdf("survey"));
			}
			string[] pages = PdfText(TempPdf("survey"), out int count).Split('\f');
			Assert.Equal(2, count);
			Assert.Contains("(Face scan)", pages[0]);
			Assert.Contains("(91)", pages[1]); // scan points
			// Every hole ID from 1 to 8 appears on the second page.
			for (int i = 1; i <= 8; i++)
				Assert.Contains("(" + i + ")", pages[1]);
		}

		[Fact]
		public void ProfileImageShowsBurdensAndEditsGoBackToTheHole()
		{
			SPBlast blast = MakeBlast();
			SPHole hole = Holes(blast)[0];
			CalculateProfiles(new[] { hole });
			// The labels carry the same burdens as the printed profiles, in the compact
			// "burden@depth" form.
			ProfileWorkboxEntityOwner owner = frmProfileToolWorkbox.ProfileImageOwner(hole, new Set<ProfilePrintOptions>(), BurdenValRec.BurdenType.Perpendicular, "1", true);
			var labels = owner.SurveyEntities.OfType<PointClass>().Select(p => p.DisplayText).ToList();
			Assert.Contains("3.8@3.0", labels);
			Assert.Contains("5.8@11.0", labels);
			using (var image = new Bitmap(300, 400))
			{
				using (Graphics g = Graphics.FromImage(image))
					frmProfileToolWorkbox.ProfileImage(g, hole, 300, 400, new Set<ProfilePrintOptions>(), 25, 3, false, false);
				// At least one non-white pixel shows the profile was drawn into the bitmap.
				Assert.Contains(Enumerable.Range(0, 300).SelectMany(x => Enumerable.Range(0, 400).Select(y => image.GetPixel(x, y).ToArgb())), c => c != Color.White.ToArgb());
			}

			// Dragging the edited face a metre further out (sideways movement is dropped) raises the edited burdens by a metre.
			int updates = 0;
			// Counts the screen refreshes the update below triggers, which must be exactly one.
			owner._UpdateScreenDataCallback = () => updates++;
			owner.AttachCalculation(new SPProfileCalculation());
			SPProfilePolylineClass edit = owner.SurveyEntities.OfType<SPProfilePolylineClass>().Single(l => !l.IsDevProfile);
			double x0 = edit.CoordsList[0].X;
			// A grip index of -1 moves the whole polyline. Afterwards each grip is moved 0.4
			// sideways and 1 m south, further from the hole.
			edit.Move(new T3DVector(5, 5, 5), -1);
			for (int grip = 0; grip < edit.CoordsList.Count; grip++)
				edit.Move(new T3DVector(0.4, -1, 0), grip);
			// The first X is unchanged, so the sideways parts of all these moves were dropped.
			Assert.Equal(x0, edit.CoordsList[0].X, 6);
			owner.Select(edit);
			owner.UpdateCalculations();
			Assert.Equal(1, updates);
			Assert.False(edit.Selected);
			// The first edited burden rises from 3.125 to 4.125 m. The minimum perpendicular
			// burden in the statistics stays at 3.125 m.
			Assert.Equal(4.125, hole.BaseProfile.EditVertBurdenArray[0].Burden, 3);
			Assert.Equal(3.125, hole.BaseProfile.VertBurdenStat.MinPBurden, 3);
		}
	}
}

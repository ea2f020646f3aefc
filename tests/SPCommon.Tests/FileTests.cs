/*
 * Checks that a blast built in memory reopens unchanged from a package, plain XML, a template, the
 * short in-memory form and a recovery save; that unreadable or newer files are refused; that holes
 * survive copy and paste through XML; and that the IREDES and wireless exports take names, rows,
 * coordinates and delays from the blast. Most tests start from MakeBlast. The round trips compare
 * the Describe text of the original and the reopened blast, so anything Describe leaves out is
 * asserted separately. Files live in a per-instance temporary folder that TempFile creates on
 * first use and Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.IREDES;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.IREDES;
using Galmevo.SPCommon.WebGen;
using Galmevo.Utils;
using Newtonsoft.Json;
using Xunit;

namespace Galmevo.SPCommon.Tests
{
	/// <summary>Saving and opening a blast (job 2) and the exports built from it (job 12).</summary>
	public class FileTests : IDisposable
	{
		/// <summary>
		/// A GUID in "N" form gives each test instance its own folder, so tests never read each
		/// other's files.
		/// </summary>
		private readonly string _Dir = Path.Combine(Path.GetTempPath(), "spcommon_files_" + Guid.NewGuid().ToString("N"));

		private string TempFile(string name)
		{
			// CreateDirectory does nothing if the folder exists. The folder appears only once a
			// test asks for a file, which is why Dispose checks Exists first.
			Directory.CreateDirectory(_Dir);
			return Path.Combine(_Dir, name);
		}

		public void Dispose()
		{
			if (Directory.Exists(_Dir))
				Directory.Delete(_Dir, true);
		}

		/// <summary>
		/// A front row of 3 holes (10 m, 89 mm) laid out from a baseline and 4 loose holes (12 m, 102 mm), loaded
		/// by the rules from a 3 m stemming + ANFO template with a 500 ms in-hole detonator, a 42 ms tie from
		/// hole 4 to hole 5, a 5-point surface registered as the bench, and a few settings.
		/// </summary>
		private static SPBlast MakeBlast()
		{
			var blast = new SPBlast();
			// The decks and initiation point must be on the first hole default before ApplyRules
			// runs below. The template is 3 m of stemming at deck 0 above 9 m of ANFO at deck 1,
			// which fills a 12 m hole.
			HoleLoading tpl = blast.SPDesignData.HoleDefaults[0].Loading;
			tpl.AddDeck(0, HoleDeckType.Stemming).Length = 3;
			HoleLoadingDeck charge = tpl.AddDeck(1, HoleDeckType.Charge);
			charge.Explosive = (ExplResource)blast.Resources.GetResource("ANFO");
			charge.Length = 9;
			tpl.AddInitPt(new InitiationPoint(blast.Resources.GetSelector("INH500"), 11.5, 0));

			// The baseline runs 20 m east at y 1990. With spacing 4 its row puts holes 1, 2 and 3
			// at x 1000, 1004 and 1008; the IREDES test reads hole 2 at (1004, 1990, 100).
			var baseline = new SPBaseline(new T3DVector(1000, 1990, 100), new T3DVector(1020, 1990, 100), new BaselineDesignData { RowOffset = 3 });
			baseline.Layer = blast.LayerManager.DefaultLayer;
			blast.AddEntity(baseline, false);
			baseline.AddRow(new HoleDesignData { Burden = 3, Spacing = 4, NHoles = 3, Length = 10, DrillDiameter = 89 });
			var data = new HoleDesignData { Length = 12, DrillDiameter = 102 };
			// The loose holes sit at x 1000, 1004, 1008 and 1012 on y 2000 and get IDs 4 to 7
			// after the row's three.
			for (int i = 0; i < 4; i++)
				SPHole.AddHole(blast, new T3DVector(1000 + 4 * i, 2000, 100), data, Guid.NewGuid());
			// The rule outputs are discarded; only the loading they write into the holes matters
			// here.
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			// Row holes come first in this list, so index 3 is hole "4" and index 4 is hole "5".
			// The tie joins those two and is expected to give a mean delay of 42.
			List<SPHole> holes = Holes(blast);
			SPTie.AddTie(holes[3], holes[4], blast.Resources.GetSelector("SURF42"), SPTie.BendType.None);

			var surface = new SPSurfaceClass { Layer = blast.LayerManager.DefaultLayer };
			// Four corners around all seven collars plus a centre point, with elevations between
			// 99 and 101.
			surface.CreateSurfaceFromPoints(new List<T3DVector> { new T3DVector(990, 1980, 101), new T3DVector(1030, 1980, 100),
				new T3DVector(1030, 2010, 99), new T3DVector(990, 2010, 100), new T3DVector(1010, 2000, 100.5) });
			blast.AddEntity(surface);
			((SPSurfaceMgr)blast.SurfaceMgr).RegisterSurface(SPSurfaceType.BENCH, surface, blast.UndoManager);
			// The header, density and bearing are printed by Describe, so every round trip also
			// checks them.
			blast.BlastHeader.Mine = "North pit";
			blast.UserSettings.RockDensity = 2.9;
			blast.BlastBearing = 30;
			return blast;
		}

		private static List<SPHole> Holes(SPBlast blast) => blast.Holes().OfType<SPHole>().ToList();

		/// <summary>Everything a reopened blast must keep, as text: holes, loading, ties, surfaces, rows and settings.</summary>
		private static string Describe(SPBlast blast)
		{
			// Builds one line per hole, then lines for the ties, surfaces, baselines and rows, and
			// the settings. Two blasts match only if every line matches. Deck weights use three
			// decimals, so weights are compared to that precision.
			var sb = new StringBuilder();
			foreach (SPHole h in Holes(blast))
				sb.AppendLine($"{h.HoleID} {h.Coords.X},{h.Coords.Y},{h.Coords.Z} L{h.Length} D{h.Diameter} row{h.Row?.GetRowNum()} "
					+ string.Join(",", h.Loading.Decks.Select(d => $"{d.ExplosiveRID}:{d.Length}:{d.Weight:F3}"))
					+ " " + string.Join(",", h.Loading.InitPoints.Select(ip => $"{ip.Selector?.XRID}@{ip.Depth}")));
			// Each tie end is cast to SPHole. This holds here because the only tie joins two
			// holes.
			sb.AppendLine(string.Join(",", blast.Entities().OfType<SPTie>().Select(t => $"{((SPHole)t.Node1).HoleID}>{((SPHole)t.Node2).HoleID}:{t.MeanDelay()}")));
			sb.AppendLine(string.Join(",", blast.Surfaces.Select(s => s.Delaunay.NumPoints)) + " bench " + ((SPSurfaceMgr)blast.SurfaceMgr).BenchSurfaceAvailable);
			sb.AppendLine(string.Join(",", blast.Entities().OfType<SPBaseline>().Select(b => b.Rows.Count)) + " rows " + string.Join(",", blast.Rows.Select(r => r.Holes.Count)));
			// NextHoleID is included, so a reopened blast must also continue numbering from the
			// same ID.
			sb.Append($"{blast.BlastHeader.Mine} {blast.UserSettings.RockDensity} {blast.BlastBearing} {blast.SPDesignData.HoleDefaults[0].Loading.NumDecks} {blast.SPDesignData.NextHoleID}");
			return sb.ToString();
		}

		/// <summary>
		/// Package, XML, short and recovery files are all opened by the same sequence: set the file
		/// name, then ReadFile.
		/// </summary>
		private static SPBlast Open(string filename)
		{
			var blast = new SPBlast();
			blast.DataFileMgr.Filename = filename;
			blast.ReadFile(true);
			return blast;
		}

		[Fact]
		public void SavedBlastReopensWithItsHolesLoadingTiesSurfacesAndSettings()
		{
			SPBlast blast = MakeBlast();
			// The attachment and thumbnail are not in Describe, so they are checked by their own
			// asserts below.
			blast.FileAttachments.Add("notes.txt", Encoding.UTF8.GetBytes("pit notes"));
			blast.DataFileMgr.Thumbnail = new Bitmap(16, 12);
			string spf = TempFile("blast.spf");
			Assert.True(blast.DataFileMgr.Save(spf));

			SPBlast read = Open(spf);
			Assert.Equal(Describe(blast), Describe(read));
			List<SPHole> holes = Holes(read);
			// Hole IDs run 1 to 7. The charge weight checked next works out as π/4 × 0.010404 m² ×
			// 9 m × 820 kg/m³ ≈ 60.30 kg, compared to 3 decimals.
			Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7" }, holes.Select(h => h.HoleID));
			// 9 m of ANFO (0.82 g/cc) under 3 m of stemming in a 102 mm hole.
			Assert.Equal(Math.PI / 4 * 0.102 * 0.102 * 9 * 820, holes[4].Loading.Decks[1].Weight, 3);
			// Assert.Same requires the reopened hole to point at the blast's own row object, not
			// at an equal copy.
			Assert.Same(read.Rows[0], holes[0].Row);
			Assert.Equal(42, read.Entities().OfType<SPTie>().Single().MeanDelay());
			Assert.Equal("pit notes", Encoding.UTF8.GetString(read.FileAttachments.GetContent("notes.txt")));
			Assert.False(read.IsDirty);
			Assert.Equal(spf, read.DataFileMgr.Filename);

			// The headers are read without opening the blast; saving again moves the revision on.
			FileHeader header = SPBlast.ReadFileHeader(spf);
			// The first save writes revision 1. The second save, with no argument, goes to the
			// file the blast was read from and writes revision 2.
			Assert.Equal(1, header.Revision);
			// The thumbnail is stored as image bytes that Image.FromStream can decode back to 16 ×
			// 12.
			using (var thumb = Image.FromStream(new MemoryStream(header.Thumbnail)))
				Assert.Equal(new Size(16, 12), thumb.Size);
			Assert.Equal("North pit", SPBlast.ReadBlastHeader(spf).Mine);
			Assert.True(read.DataFileMgr.Save());
			Assert.Equal(2, SPBlast.ReadFileHeader(spf).Revision);
		}

		[Fact]
		public void XmlTemplateAndShortFormsOpenLikeThePackage()
		{
			SPBlast blast = MakeBlast();
			// The expected text is captured before any file name is set or any save happens.
			string expected = Describe(blast);
			string spf = TempFile("orig.spf");
			// The name is set without saving, so the template check can show that SaveTemplate
			// leaves it unchanged.
			blast.DataFileMgr.Filename = spf;

			string xml = TempFile("blast.xml");
			// WriteRoot writes the whole blast as one XML document, and Open reads it like a
			// package.
			using (var writer = new XmlExtendedWriter(xml, Encoding.UTF8))
				writer.WriteRoot(blast);
			SPBlast fromXml = Open(xml);
			Assert.Equal(expected, Describe(fromXml));
			Assert.Equal("", fromXml.DataFileMgr.Filename);

			// A template keeps the design but opens as a new blast: no file name, a new identity, revision 0.
			string template = TempFile("template.spf");
			blast.SaveTemplate(template);
			Assert.Equal(spf, blast.DataFileMgr.Filename);
			var fromTemplate = new SPBlast();
			fromTemplate.ReadTemplate(template);
			Assert.Equal(expected, Describe(fromTemplate));
			Assert.Equal("", fromTemplate.DataFileMgr.Filename);
			Assert.NotEqual(blast.BlastHeader.Guid, fromTemplate.BlastHeader.Guid);
			Assert.Equal(0, fromTemplate.FileHeader.Revision);

			// The short form is a whole package in memory, without survey stations or vibration samples.
			blast.AddEntity(new SPSurveyStationClass(new T3DVector(1000, 1980, 100), blast.LayerManager.DefaultLayer));
			// The survey station is added after the expected text was taken. Describe does not
			// list stations, so the Empty assert below is what shows the short form drops them.
			string shortFile = TempFile("short.spf");
			// SaveFileShort returns the package as bytes. Writing them to disk lets Open treat
			// them as an ordinary package.
			File.WriteAllBytes(shortFile, blast.SaveFileShort());
			SPBlast fromShort = Open(shortFile);
			Assert.Equal(expected, Describe(fromShort));
			Assert.Empty(fromShort.Entities().OfType<SPSurveyStationClass>());
		}

		[Fact]
		public void BadOrNewerFilesAreRefusedAndSavesCheckTheirState()
		{
			// Plain text is not a zip package, so both header readers return null, and so does a
			// missing file. A full open throws instead.
			string notZip = TempFile("notzip.spf");
			File.WriteAllText(notZip, "not a package");
			Assert.Null(SPBlast.ReadFileHeader(notZip));
			Assert.Null(SPBlast.ReadBlastHeader(TempFile("missing.spf")));
			Assert.ThrowsAny<Exception>(() => Open(notZip));

			// A package written by a later major version is refused when the caller asks for the check.
			SPBlast blast = MakeBlast();
			string spf = TempFile("newer.spf");
			Assert.True(blast.DataFileMgr.Save(spf));
			// The saved package is edited in place: the SPNETData.Xml entry is extracted, changed
			// and written back to the same file by zip.Save.
			using (var zip = Ionic.Zip.ZipFile.Read(spf))
			{
				var data = new MemoryStream();
				zip["SPNETData.Xml"].Extract(data);
				// ${1} keeps the ApplicationVersion opening tag and replaces only its text, which
				// makes the major version 99.
				string text = Regex.Replace(Encoding.UTF8.GetString(data.ToArray()), "(<ApplicationVersion[^>]*>)[^<]*", "${1}99.1.0");
				zip.UpdateEntry("SPNETData.Xml", Encoding.UTF8.GetBytes(text));
				zip.Save();
			}
			// RefuseNewer is static and captures nothing; it gets the file path through
			// ProgramDomain.Args.
			ProgramDomain.Run(RefuseNewer, spf);

			// A read-only file is not saved over, and a recovery save of an unchanged blast writes nothing.
			SPBlast read = Open(spf);
			read.DataFileMgr.ReadOnly = true;
			// A read-only file makes Save return false without writing.
			Assert.False(read.DataFileMgr.Save());
			read.DataFileMgr.ReadOnly = false;
			string recovery = TempFile("recovery.tmp");
			// With true as the second argument, a blast that is not dirty writes nothing and
			// returns false. Setting IsDirty makes the same call write a file that reopens to the
			// same description.
			Assert.False(read.DataFileMgr.Save(recovery, true));
			Assert.False(File.Exists(recovery));
			read.IsDirty = true;
			Assert.True(read.DataFileMgr.Save(recovery, true));
			Assert.Equal(Describe(read), Describe(Open(recovery)));
		}

		private static void RefuseNewer()
		{
			var newer = new SPBlast();
			newer.DataFileMgr.Filename = (string)ProgramDomain.Args[0];
			// The second true asks ReadFile to check the version. The exception carries the file's
			// version, whose major part is the 99 written by the regex.
			Assert.Equal(99, Assert.Throws<FileSavedByAMoreRecentVersionException>(() => newer.ReadFile(true, true)).FileVersion.Major);
		}

		[Fact]
		public void CopiedHolesPasteIntoAnotherBlastWithTheirLoadingAndUndo()
		{
			SPBlast source = MakeBlast();
			List<SPHole> holes = Holes(source);
			// Selects holes "4" and "5", the tied pair, for CopyXml.
			holes[3].Selected = holes[4].Selected = true;
			var ms = new MemoryStream();
			using (var writer = new XmlExtendedWriter(ms, Encoding.UTF8))
			{
				// The copy is wrapped in a Clipboard element, so the reader must step into that
				// element before PasteXml.
				writer.WriteStartDocument();
				writer.WriteWrapper("Clipboard");
				source.CopyXml(writer);
				writer.EndWrapper();
				writer.WriteEndDocument();
			}

			var target = new SPBlast();
			var reader = new XmlExtendedReader(new MemoryStream(ms.ToArray()));
			reader.ReadStartElement("Clipboard");
			target.PasteXml(reader);
			List<SPHole> pasted = Holes(target);
			// In an empty target the pasted holes keep IDs 4 and 5, stay selected, and keep the
			// source positions x 1000 and 1004. Each gets a new Guid.
			Assert.Equal(new[] { "4", "5" }, pasted.Select(h => h.HoleID));
			Assert.All(pasted, h => Assert.True(h.Selected));
			Assert.Equal(new[] { 1000.0, 1004.0 }, pasted.Select(h => h.Coords.X));
			// Decks are compared by explosive ID joined with deck length.
			Assert.Equal(holes[4].Loading.Decks.Select(d => d.ExplosiveRID + d.Length), pasted[1].Loading.Decks.Select(d => d.ExplosiveRID + d.Length));
			Assert.DoesNotContain(pasted[0].Guid, holes.Select(h => h.Guid));

			// A single undo removes the whole paste.
			target.UndoManager.Undo();
			Assert.Empty(target.Holes());
		}

		[Fact]
		public void IredesHolesFollowTheVersionRowsAndCoordinateOrder()
		{
			SPBlast blast = MakeBlast();
			List<SPHole> holes = Holes(blast);

			// 1.2: the node index names the hole; northing comes first by default.
			DRHoleType v12 = blast.HoleToIredesHole(holes[4], DocumentVersion.Version_1_2);
			Assert.Equal("4", v12._HoleName.Value);
			Assert.Equal("4", v12._HoleID.Value);
			Assert.Equal(new[] { 2000.0, 1004, 100 }, new[] { v12._StartPoint._PointX, v12._StartPoint._PointY, v12._StartPoint._PointZ });
			Assert.Equal(88, v12._EndPoint._PointZ, 6);
			Assert.Equal(102, v12._DrillBitDia.Value);

			// 2.0: "hole:row", the row being the hole's row in the blast (0 outside rows).
			DRHoleType inRow = blast.HoleToIredesHole(holes[1], DocumentVersion.Version_2_0, ExportCoordinateSystem.XYZ);
			Assert.Equal("2", inRow._HoleName.Value);
			Assert.Equal("2:1", inRow._HoleID.Value);
			Assert.Equal(new[] { 1004.0, 1990, 100 }, new[] { inRow._StartPoint._PointX, inRow._StartPoint._PointY, inRow._StartPoint._PointZ });
			Assert.Equal(89, inRow._DrillBitDia.Value);
			Assert.Equal("5:0", blast.HoleToIredesHole(holes[4], DocumentVersion.Version_2_0)._HoleID.Value);
			// Renaming the hole to C7 leaves the first part of its exported ID as 7.
			holes[6].HoleID = "C7";
			Assert.Equal("7:3", blast.HoleToIredesHole(holes[6], DocumentVersion.Version_2_0)._HoleID.Value);
		}

		[Fact]
		public void IredesProfileLinesConvertAndRoundTrip()
		{
			var table = new IredesProfileLineTable();
			var line = new IRLineType { _LineSegID = new IRTextShort("7"), _InvertedRadius = new InvertedRadius(0.25) };
			line._StartPoint.AssignValues(1, 2, 3);
			line._EndPoint.AssignValues(4, 5, 6);
			table.AddFromIRType(line);
			// The second line has a text ID of "x", a link number of 3, and no radius or points.
			table.AddFromIRType(new IRLineType { _LineSegID = new IRTextShort("x"), _LinkNumber = new IRTextShort("3") });

			var ms = new MemoryStream();
			using (var writer = new XmlExtendedWriter(ms, Encoding.UTF8))
				writer.WriteRoot(table);
			// ReadRoot returns an object, so the table type is cast back.
			var read = (IredesProfileLineTable)new XmlExtendedReader(new MemoryStream(ms.ToArray())).ReadRoot();
			var copy = (IredesProfileLineTable)read.Clone();
			// The clone is taken before this edit and still reads 1,2,3 afterwards, so Clone
			// copies the points rather than sharing them.
			read.Line[0]._StartPoint.X = 99;

			// Text ids that are not numbers read as 0, an empty link number as -1 (no link).
			Assert.Equal(new[] { "7 -1 0.25 1,2,3 4,5,6", "0 3 0 0,0,0 0,0,0" }, copy.Line.Select(l =>
				$"{l._LineSegID} {l._LinkNumber} {l._InvertedRadius} {l._StartPoint.X},{l._StartPoint.Y},{l._StartPoint.Z} {l._EndPoint.X},{l._EndPoint.Y},{l._EndPoint.Z}"));
		}

		[Fact]
		public void WirelessPackageListsTheLoggerHolesAndPrimers()
		{
			SPBlast blast = MakeBlast();
			List<SPHole> holes = Holes(blast);
			// The logger is attached to hole "4", the start of the tie to hole "5".
			SPEBSLeadin logger = SPEBSLeadin.AddToNode(blast, holes[3], 1, "SN1", "L1", CDDefinitions.EBSLoggerType.eBSLogger, false);
			logger.DetData.Add(new IkonDetUpData { DetNum = 3, Delay = 50.5, HoleGuid = holes[3].Guid });
			logger.DetData.Add(new IkonDetUpData { DetNum = 2, Delay = 42.6, HoleGuid = holes[4].Guid });
			logger.DetData.Add(new IkonDetUpData { DetNum = 1, Delay = 0.4, HoleGuid = holes[3].Guid });
			// Detonator 4 has no hole Guid, so it lands in neither sent hole.
			logger.DetData.Add(new IkonDetUpData { DetNum = 4, Delay = 9 });

			var dto = new WirelessDto(blast, 1);
			List<Hole> sent = dto.Pattern.Blaster.Encoder.Holes;
			// Only holes that have detonators are sent. HoleCount below still counts all 7 holes.
			Assert.Equal(new[] { "4", "5" }, sent.Select(h => h.Name));
			// Primers in det number order, delays to whole milliseconds (half to even).
			Assert.Equal(new[] { 1, 3 }, sent[0].Primers.Select(p => p.DetNumber));
			// Whole-millisecond rounding gives 0.4 → 0, 50.5 → 50 (half to even) and, for hole 5,
			// 42.6 → 43.
			Assert.Equal(new[] { 0.0, 50 }, sent[0].Primers.Select(p => p.DelaySp));
			Assert.Equal(43, sent[1].Primers.Single().DelaySp);
			Assert.Equal(7, dto.Pattern.Info.HoleCount);
			Assert.Equal("North pit", dto.Pattern.Blaster.Mine);
			Assert.Equal(blast.BlastHeader.Guid, dto.Pattern.Uuid);
			Assert.Equal(blast.HoleTypeNames, dto.Pattern.HoleTemplates.Select(t => t.Name));

			// The fingerprint is the checksum of the pattern as sent, so the receiver can check it.
			string json = JsonConvert.SerializeObject(dto);
			// The fingerprint survives JSON serialisation and comes out the same when recomputed.
			// Changing one delay to 44 changes it.
			var received = JsonConvert.DeserializeObject<WirelessDto>(json);
			Assert.Equal(dto.Fingerprint, received.Fingerprint);
			received.SetFingerprint();
			Assert.Equal(dto.Fingerprint, received.Fingerprint);
			received.Pattern.Blaster.Encoder.Holes[1].Primers[0].DelaySp = 44;
			received.SetFingerprint();
			Assert.NotEqual(dto.Fingerprint, received.Fingerprint);

			// Sub-millisecond delays are sent only when both the logger and the design allow them.
			logger.IsSubMSMode = true;
			blast.SPDesignData.AllowSubMSTiming = true;
			// With both flags set, det 1 keeps its 0.4 ms delay instead of rounding to 0.
			Assert.Equal(0.4, new WirelessDto(blast, 1).Pattern.Blaster.Encoder.Holes[0].Primers[0].DelaySp);

			// A detonator in a hole off the logger's chain cannot be sent.
			logger.DetData.Add(new IkonDetUpData { DetNum = 5, Delay = 60, HoleGuid = holes[6].Guid });
			// Hole 7 is not on this logger's chain, so building the package throws
			// KeyNotFoundException.
			Assert.Throws<KeyNotFoundException>(() => new WirelessDto(blast, 1));
		}
	}
}

/*
 * Tests vibration, airblast and cloud-measurement data handling of the blast library, using small
 * files written to a per-instance temp folder and, for the cloud tests, a server run as a child
 * process. DataVibrationTests writes recorder and seed text files through Write and reads them
 * into sample arrays. It checks the derived times and vector sums, then saves and reopens blasts
 * with Reopen, which DataCloudTests also reuses. DataCosmosServer is shared as a class fixture: it
 * starts once, publishes its loopback address in an environment variable and restores that
 * variable when disposed. DataCloudTests posts hole and deck measurements, reads them back through
 * the library's API and checks the imported histories and CSV exports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Adapa.Utils.IO;
using Cosmos.Authentication;
using Cosmos.Holes.Contracts;
using Cosmos.Holes.Contracts.Get;
using Cosmos.Holes.Contracts.Post;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Classes;
using Galmevo.SPCommon.Vibration;
using Galmevo.SPCosmos.Api;
using Galmevo.SPCosmos.Client;
using Newtonsoft.Json;
using Xunit;

namespace Galmevo.SPCommon.Tests
{
	/// <summary>Vibration and airblast data: recorder files, seed files, seed waveforms, blast limits.</summary>
	public class DataVibrationTests : IDisposable
	{
		/// <summary>
		/// Each test class instance gets its own folder, so tests never share files; the
		/// constructor creates it and Dispose removes it with everything inside.
		/// </summary>
		private readonly string _Dir = Path.Combine(Path.GetTempPath(), "spdata_" + Guid.NewGuid().ToString("N"));

		public DataVibrationTests() => Directory.CreateDirectory(_Dir);

		public void Dispose() => Directory.Delete(_Dir, true);

		private string Write(string name, string text)
		{
			string path = Path.Combine(_Dir, name);
			// Carriage returns are stripped so every fixture file has plain line-feed endings,
			// whatever line endings this source file has.
			File.WriteAllText(path, text.Replace("\r", ""));
			return path;
		}

		[Fact]
		public void RecorderFilesAreReadIntoSamples()
		{
			// A tab-separated recorder export: quoted header lines give the rate and units, a
			// blank line ends the header, then one quoted column-name row and one row per sample.
			string instantel = Write("ev.txt",
				"\"Event Type : Full Waveform\"\n\"Sample Rate : 1024 sps\"\n\"Units : mm/s\"\n\"Pre-trigger Length : 0.25 sec\"\n\n" +
				"\"Tran\"\t\"Vert\"\t\"Long\"\n3\t4\t12\n-1.5\t0\t2\n");
			var data = new VibrationArray();
			Assert.True(VibrationDataFiles.CheckIsInstantel(instantel));
			Assert.False(VibrationDataFiles.CheckIsCycad(instantel));
			Assert.True(VibrationDataFiles.ReadInstantelFile(instantel, data));
			Assert.Equal(2, data._Data.Count);
			// Columns are transverse, vertical, longitudinal; time is the sample index over the rate.
			VibrationData s = data._Data[1];
			// The second sample sits at index 1, so its time is 1 / 1024 s at the 1024 sps rate.
			Assert.Equal(1.0 / 1024, s._Time, 9);
			// Row -1.5, 0, 2 maps to transverse -1.5, vertical 0 and radial 2, and the vector sum
			// is the root of 2.25 + 0 + 4 = 6.25, that is 2.5.
			Assert.Equal((2.0, -1.5, 0.0, 2.5), (s._Radial, s._Transverse, s._Vertical, s._VectorSum));
			// The first row 3, 4, 12 gives the root of 9 + 16 + 144 = 169, that is 13.
			Assert.Equal(13.0, data._Data[0]._VectorSum, 9);

			// The second recorder format: a signature line, a header-line count, then
			// whitespace-separated time, longitudinal, transverse, vertical, vector sum and
			// microphone columns.
			string cycad = Write("cy.txt",
				"Created by CYCAD Version 2.07.1\nNumber of header lines = 4\nRecord duration = 1\n" +
				"Time Longitudinal Transverse Vertical Vector Sum Microphone\n0.0 3000 4000 0 4500 1\n0.001 0 0 2000\n");
			Assert.True(VibrationDataFiles.CheckIsCycad(cycad));
			// Each raw value is divided by the third argument, so 3000 / 1000 reads as 3.
			Assert.True(VibrationDataFiles.ReadCycadFile(cycad, data, 1000));
			// The CYCAD reader appends; the file's own vector sum is kept when it has one.
			Assert.Equal(4, data._Data.Count);
			// The file's own 4500 becomes 4.5, where 3 and 4 alone would give 5.0.
			Assert.Equal((3.0, 4.0, 4.5), (data._Data[2]._Radial, data._Data[2]._Transverse, data._Data[2]._VectorSum));
			// This row stops after the vertical column, so its vector sum is computed from 2000 /
			// 1000 = 2 alone.
			Assert.Equal((0.001, 2.0, 2.0), (data._Data[3]._Time, data._Data[3]._Vertical, data._Data[3]._VectorSum));

			// The lone = line is passed over, and the third argument halves the values: 6 and 8
			// give a sum of 10, read as 5, and 1 gives 0.5.
			string text = Write("tx.csv", "Time,R,T,V\n0,6,8,0\n=\n0.5,0,0,1\n");
			var textData = new VibrationArray();
			Assert.True(VibrationDataFiles.ReadTextFile(text, textData, 2));
			Assert.Equal(new[] { 5.0, 0.5 }, textData._Data.Select(x => x._VectorSum));
		}

		[Fact]
		public void BadRecorderFilesAreRefused()
		{
			var data = new VibrationArray();
			// The header names one column but rows carry three; the x in the second row fails the
			// read after the first row has been stored, which is why one sample remains.
			string instantel = Write("bad.txt", "\"Event Type : Full Waveform\"\n\"Sample Rate : 1024 sps\"\n\n\"Tran\"\n1\t2\t3\n1\tx\t3\n");
			Assert.False(VibrationDataFiles.ReadInstantelFile(instantel, data));
			Assert.Single(data._Data);
			// A CYCAD file must start with its signature; a blank line in the data fails the read.
			Assert.False(VibrationDataFiles.ReadCycadFile(instantel, new VibrationArray()));
			Assert.False(VibrationDataFiles.ReadCycadFile(Write("c.txt", "Created by CYCAD\nNumber of header lines = 2\n0 1 2 3\n\n"), new VibrationArray()));
			// A missing file is reported as false rather than thrown.
			Assert.False(VibrationDataFiles.ReadCycadFile(Path.Combine(_Dir, "missing.txt"), new VibrationArray()));
			// The text reader stops at the first row that is not data; rows before it are kept.
			var text = new VibrationArray();
			Assert.False(VibrationDataFiles.ReadTextFile(Write("t.txt", "0 1 2 3\nend of data\n1 1 1 1\n"), text));
			Assert.Single(text._Data);
		}

		[Fact]
		public void SeedFilesAreCheckedForLimitsAndRepeatedTimes()
		{
			string error;
			// A missing seed file fails with its own message in the out parameter; a good file
			// leaves the message empty.
			Assert.False(VibrationDataFiles.TestSeedFile(Path.Combine(_Dir, "none.txt"), out error));
			Assert.Equal(Properties.StrResources.stSeedFileDoesNoteExist, error);
			Assert.True(VibrationDataFiles.TestSeedFile(Write("ok.txt", "t r t v\n0 1 1 1\n0.001 2 2 2\n0.002 0 0 0\n"), out error));
			Assert.Equal("", error);
			// Two rows at 0.001 s make the times repeat.
			Assert.False(VibrationDataFiles.TestSeedFile(Write("dup.txt", "t r t v\n0 1 1 1\n0.001 2 2 2\n0.001 0 0 0\n"), out error));
			Assert.Equal(Properties.StrResources.stSeedDuplicateTime, error);
			// rows(n) writes one header line and n data rows at 1 ms steps, so only the data-row
			// count changes between cases.
			string rows(int n) => "t,p\n" + string.Join("\n", Enumerable.Range(0, n).Select(i => i * 0.001 + ",1"));
			// 32767 data rows pass and 32768 fail, and the message names 32768.
			Assert.True(VibrationDataFiles.TestSeedFile(Write("max.txt", rows(32767)), out error));
			Assert.False(VibrationDataFiles.TestSeedFile(Write("long.txt", rows(32768)), out error));
			Assert.Equal(string.Format(Properties.StrResources.stSeedFileMoreThan, 32768), error);

			// Airblast seeds: two columns, 12000 lines at most.
			Assert.True(AirblastDataFiles.TestSeedFile(Write("ab.txt", rows(11999)), out error));
			// 11999 rows pass and 12000 fail, with 12000 in the message.
			Assert.False(AirblastDataFiles.TestSeedFile(Write("ab2.txt", rows(12000)), out error));
			Assert.Equal(string.Format(Properties.StrResources.stSeedFileMoreThan, 12000), error);
			// Two airblast samples both at time 0 count as a repeated time.
			Assert.False(AirblastDataFiles.TestSeedFile(Write("ab3.txt", "t p\n0 1\n0 2\n"), out error));
			var air = new AirBlastArray();
			Assert.True(AirblastDataFiles.ReadTextFile(Write("ab4.txt", "Time Pressure\n0 1.5\n0.01 -2\n"), air));
			Assert.Equal(new[] { (0.0, 1.5), (0.01, -2.0) }, air._Data.Select(x => (x._Time, x._Pressure)));
			// A row with a third value fails the two-column airblast read.
			Assert.False(AirblastDataFiles.ReadTextFile(Write("ab5.txt", "Time Pressure\n0 1.5\n0.01 -2 3\n"), air));

			// A seed's signal must last past half the record (trailing samples under 10% of the peak ignored).
			var seed = new VibrationArray();
			// Vector sums over times 0 to 4 are 10, 1, 3, 3 and 0.5: the peak is 10, the 0.5 at
			// time 4 is under the 1.0 cutoff and ignored, and the last counted sample, at time 3,
			// is past half of the 4 s record.
			Assert.True(VibrationDataFiles.ReadTextFile(Write("s.txt", "0 0 0 10\n1 0 0 1\n2 0 0 3\n3 0 0 3\n4 0 0 0.5\n"), seed));
			Assert.True(VibrationDataFiles.CheckSeedContents(seed));
			// With times 2 and 3 lowered to 0.5, the last counted sample is the 1 at time 1,
			// before the half-way time of 2, so the check fails.
			seed._Data[2]._VectorSum = seed._Data[3]._VectorSum = 0.5;
			Assert.False(VibrationDataFiles.CheckSeedContents(seed));
		}

		[Fact]
		public void SeedWaveformsAreUnpacked()
		{
			var vib = new VibrationArray();
			// Each VAL entry is radial, transverse and vertical at multiples of TIMESTEP: 1,2,2
			// sums to 3, 4,0,3 to 5, and the unreadable x in the middle entry adds nothing,
			// leaving 3.
			vib.LoadXML(new VIBTEMPLATEPOINTSEED { TIMESTEP = 0.002, VAL = new[] { "1,2,2", "0,3,x", "4,0,3" } });
			Assert.Equal(new[] { (0.0, 3.0), (0.002, 3.0), (0.004, 5.0) }, vib._Data.Select(x => (x._Time, x._VectorSum)));
			// Packed as the time step, then the radial, transverse and vertical blocks.
			vib.SetFromAvmPoi(new AVMPOIDataDetailItem { _VibSeed = new BlisSeedFile { seedField = new[] { 0.01, 3, 0, 4, 0, 0, 12 } } });
			Assert.Equal(new[] { (0.0, 3.0, 4.0, 5.0), (0.01, 0.0, 0.0, 12.0) }, vib._Data.Select(x => (x._Time, x._Radial, x._Transverse, x._VectorSum)));
			// A null seed clears the array.
			vib.SetFromAvmPoi((BlisSeedFile)null);
			Assert.Empty(vib._Data);

			var air = new AirBlastArray();
			air.LoadXML(new VIBTEMPLATEPOINTABSEED { TIMESTEP = 0.5, VAL = new[] { 1.0, 2.0 } });
			// Time step 0.25, then one pressure per sample: 7, 8 and 9 at 0, 0.25 and 0.5. The two
			// samples loaded from XML just before are replaced.
			air.SetFromAvmPoi(new AVMPOIDataDetailItem { _AirSeed = new BlisSeedFile { seedField = new[] { 0.25, 7, 8, 9 } } });
			Assert.Equal(new[] { (0.0, 7.0), (0.25, 8.0), (0.5, 9.0) }, air._Data.Select(x => (x._Time, x._Pressure)));
		}

		[Fact]
		public void SeedsAndSiteLawsAreSavedWithTheBlast()
		{
			SPBlast blast = BlastWithHoles();
			blast.MSWModel = new SPMSWModel();
			// The second row 0, 3, 4 gives a vector sum of 5, which must survive the save and
			// reload.
			Assert.True(VibrationDataFiles.ReadTextFile(Write("v.txt", "0 1 2 2\n0.001 0 3 4\n"), blast.MSWModel.VibrationSeed));
			Assert.True(AirblastDataFiles.ReadTextFile(Write("a.txt", "0 7\n0.5 8\n"), blast.MSWModel.AirblastSeed));
			blast.EnvironmentalModelling.Vibration.SiteConstantK = 800;
			blast.EnvironmentalModelling.Airblast.SiteExponentB = 1.2;
			SPBlast read = Reopen(blast, Path.Combine(_Dir, "blast.xml"));
			Assert.Equal(new[] { (0.001, 0.0, 3.0, 4.0, 5.0) }, read.MSWModel.VibrationSeed._Data.Skip(1).Select(x => (x._Time, x._Radial, x._Transverse, x._Vertical, x._VectorSum)));
			Assert.Equal(new[] { (0.0, 7.0), (0.5, 8.0) }, read.MSWModel.AirblastSeed._Data.Select(x => (x._Time, x._Pressure)));
			Assert.Equal((800.0, 1.2), (read.EnvironmentalModelling.Vibration.SiteConstantK, read.EnvironmentalModelling.Airblast.SiteExponentB));
			// The clone is a separate object: lowering the reopened blast's constant to 1 leaves
			// the copy's 800.
			var copy = (EnvironmentalModelling)read.EnvironmentalModelling.Clone();
			read.EnvironmentalModelling.Vibration.SiteConstantK = 1;
			Assert.Equal(800.0, copy.Vibration.SiteConstantK);
		}

		/// <summary>Saves the blast as XML and opens the file in a new blast.</summary>
		internal static SPBlast Reopen(SPBlast blast, string file)
		{
			// The writer is disposed before reading, so the file is complete and closed when
			// ReadFile opens it by the name set on DataFileMgr.
			using (var stream = File.Create(file))
			using (var writer = new XmlExtendedWriter(stream, Encoding.UTF8))
				writer.WriteRoot(blast);
			var read = new SPBlast();
			read.DataFileMgr.Filename = file;
			read.ReadFile(false);
			return read;
		}

		/// <summary>
		/// Builds two 10 m, 102 mm holes 4 m apart at elevation 100. The default template puts 3 m
		/// of stemming over 7 m of ANFO with one initiation point, and ApplyRules applies that
		/// loading to the holes.
		/// </summary>
		private static SPBlast BlastWithHoles()
		{
			var blast = new SPBlast();
			HoleLoading template = blast.SPDesignData.HoleDefaults[0].Loading;
			template.AddDeck(0, HoleDeckType.Stemming).Length = 3;
			HoleLoadingDeck charge = template.AddDeck(1, HoleDeckType.Charge);
			charge.Explosive = (RMLibrary.ExplResource)blast.Resources.GetResource("ANFO");
			charge.Length = 7;
			template.AddInitPt(new InitiationPoint(blast.Resources.GetSelector("INH500"), 9.5, 0));
			var data = new HoleDesignData { Length = 10, DrillDiameter = 102 };
			SPHole.AddHole(blast, new T3DVector(10, 10, 100), data, Guid.NewGuid());
			SPHole.AddHole(blast, new T3DVector(14, 10, 100), data, Guid.NewGuid());
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			return blast;
		}

		/// <summary>
		/// Corners of a square from (min, min) to (max, max) at z 0, listed anticlockwise.
		/// </summary>
		private static List<T3DVector> Square(double min, double max) =>
			new List<T3DVector> { new T3DVector(min, min, 0), new T3DVector(max, min, 0), new T3DVector(max, max, 0), new T3DVector(min, max, 0) };

		[Fact]
		public void VibrationDomainIsAddedAndTheBlastCheckedAgainstIt()
		{
			SPBlast blast = BlastWithHoles();
			string error;
			// With no domain on the blast, the check fails with the no-domain message.
			Assert.False(blast.CheckAvmValidity(out error));
			Assert.Equal(Properties.StrResources.stBlastIqAvmNoDomainSelected, error);

			var guid = Guid.NewGuid();
			// The holes sit at elevation 100 and are 10 m long, inside both the 0 to 20 square and
			// the 80 to 120 elevation band.
			var domain = new SPAvmDomain { GlobalID = guid.ToString(), Polygon = Square(0, 20), ElevLimitMin = 80, ElevLimitMax = 120 };
			domain.POIData.Add(new SPVibPointOfInterest { Name = "House", Coords = new T3DVector(500, 0, 90) });
			blast.AddVibrationDomain(domain);
			Assert.Equal(guid, blast.BlastHeader.VibTemplateGuid);
			Assert.Equal("House", blast.MonitorPoints.Single().ID);
			Assert.Equal(4, blast.LayerManager.LayerByID(28).Entities.OfType<VibrationBoundaryPoly>().Single().CoordsList.Count);
			Assert.True(blast.CheckBlastTemplate(domain, out error));

			SPHole first = blast.GetHoleList().First();
			// Raising the lower limit to 95 puts the first hole below it, and the message names
			// that hole and the limit formatted as 95.0.
			domain.ElevLimitMin = 95;
			Assert.False(blast.CheckBlastTemplate(domain, out error));
			Assert.Equal(string.Format(Properties.StrResources.stVibComplexity10, first.HoleID, "95.0"), error);
			// A 12 to 20 square leaves out the first hole at x 10, so its ID is reported.
			Assert.False(blast.CheckBlastTemplate(new SPVibrationTemplate { Bounds = Square(12, 20), MinElevation = 0, MaxElevation = 200 }, out error));
			Assert.Equal(string.Format(Properties.StrResources.stVibComplexity11, first.HoleID), error);

			// A cloud-service domain replaces the vibration server's one and is checked by CheckAvmValidity.
			var avm = new AvmDomain { Id = Guid.NewGuid(), Boundary = Square(0, 20), ElevLimitMin = 95, ElevLimitMax = 120 };
			avm.ModellingLocations.Add(new AvmModellingLocation { Name = "Town", Coordinates = new T3DVector(900, 900, 80) });
			// Adding this domain still leaves a single monitor point, so the earlier domain's
			// point is replaced, not joined.
			blast.AddVibrationDomain(avm);
			Assert.Single(blast.MonitorPoints);
			Assert.Equal(avm.Id, blast.BlastHeader.CosmosSettings.AvmDomainID);
			Assert.False(blast.CheckAvmValidity(out error));
			Assert.Equal(Properties.StrResources.stBlastIqAvmToeBelowMinElevation, error);
			// 50 lets the holes through; moving the first collar to x 30 then puts it outside the
			// 0 to 20 boundary.
			avm.ElevLimitMin = 50;
			Assert.True(blast.CheckAvmValidity(out error));
			first.Coords = new T3DVector(30, 10, 100);
			Assert.False(blast.CheckAvmValidity(out error));
			Assert.Equal(Properties.StrResources.stBlastIqAvmPointOutsideDomain, error);

			// Undo brings back the replaced domain's boundary and monitor point.
			Assert.True(blast.UndoManager.Undo());
			Assert.Equal("House", blast.MonitorPoints.Single().ID);
			Assert.Single(blast.LayerManager.LayerByID(28).Entities.OfType<VibrationBoundaryPoly>());
		}

		[Fact]
		public void BlastComplexityLimitsAreReported()
		{
			string error;
			// An empty blast fails with its own message.
			Assert.False(new SPBlast().CheckBlastComplexity(false, out error));
			Assert.Equal(Properties.StrResources.stVibComplexity8, error);

			SPBlast blast = BlastWithHoles();
			// On the same blast, passing true gives a different failure than passing false.
			Assert.False(blast.CheckBlastComplexity(true, out error));
			Assert.Equal(Properties.StrResources.stVibComplexity1, error);
			// Holes with no firing time cannot be modelled.
			Assert.False(blast.CheckBlastComplexity(false, out error));
			Assert.Equal(Properties.StrResources.stVibComplexity5, error);

			// Fired from one lead-in and tied: the blast can be modelled.
			List<SPHole> holes = blast.GetHoleList();
			// One lead-in with zero delay on the first hole and a surface tie to the second give
			// both holes a firing time.
			var leadin = new SPLeadin { Delay = 0 };
			leadin.Link(holes[0]);
			blast.AddEntity(leadin, false);
			SPTie.AddTie(holes[0], holes[1], blast.Resources.GetSelector("SURF25"), SPTie.BendType.None);
			blast.RefreshViews();
			// The error is passed as the assertion message, so a failure shows why the check
			// refused.
			Assert.True(blast.CheckBlastComplexity(false, out error), error);
			Assert.True(blast.CheckBlastComplexity(false, out error, DesignStateType.Design), error);
			// Only one lead-in is allowed.
			var second = new SPLeadin { Delay = 0 };
			second.Link(holes[1]);
			blast.AddEntity(second, false);
			Assert.False(blast.CheckBlastComplexity(false, out error));
			// The message is formatted with the count 1.
			Assert.Equal(string.Format(Properties.StrResources.stVibComplexity7, 1), error);
		}
	}

	/// <summary>The replacement cloud server (stubs/CosmosServer) run as a child process on a free loopback port.</summary>
	public sealed class DataCosmosServer : IDisposable
	{
		private readonly Process _Process;
		/// <summary>
		/// The variable's value before the fixture started, put back by Dispose.
		/// </summary>
		private readonly string _OldUri = Environment.GetEnvironmentVariable("SPCOSMOS_API_URI");
		public readonly string Uri;
		public readonly string Token;

		public DataCosmosServer()
		{
			// The token comes from a login through the library's authenticator and is passed to
			// the server on its command line; Send uses the same token as a bearer token.
			Token = CosmosAuthenticator.Instance.AuthenticateWithUserLogin(null).Result.Login.AccessToken;
			string root = RepoRoot();
			// DOTNET_HOST_PATH, when set, names the dotnet host to run; otherwise dotnet is found
			// on the path.
			string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
			// The solution build puts the server here; otherwise it is built into a temp folder.
			string dll = Path.Combine(root, "stubs", "CosmosServer", "bin", "Debug", "net10.0", "CosmosServer.dll");
			if (!File.Exists(dll))
			{
				string output = Path.Combine(Path.GetTempPath(), "spcosmos_server_build");
				// The build runs with node reuse off, so no build node outlives it. The test fails
				// unless the build exits successfully within 300000 ms, five minutes.
				using (var build = Process.Start(new ProcessStartInfo(dotnet, $"build \"{Path.Combine(root, "stubs", "CosmosServer", "CosmosServer.csproj")}\" --artifacts-path \"{output}\" -nodeReuse:false") { UseShellExecute = false }))
					Assert.True(build.WaitForExit(300000) && build.ExitCode == 0, "Building the replacement cloud server failed.");
				// With an artifacts path, the output goes under bin, then the project name, then
				// the lower-case configuration.
				dll = Path.Combine(output, "bin", "CosmosServer", "debug", "CosmosServer.dll");
			}
			// Binding port 0 lets the system pick a free loopback port; the listener is then
			// stopped so the server can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// Standard output is redirected so the readiness line can be watched.
			_Process = Process.Start(new ProcessStartInfo(dotnet, $"\"{dll}\" {port} {Token}") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true });
			var listening = new TaskCompletionSource<bool>();
			// Either a line starting with Listening or the end of output (null data) settles the
			// task, true only for the former. A server that exits early therefore fails at once
			// instead of waiting out the timeout.
			_Process.OutputDataReceived += (s, e) => { if (e.Data == null || e.Data.StartsWith("Listening")) listening.TrySetResult(e.Data != null); };
			_Process.BeginOutputReadLine();
			// Waits at most 60000 ms, one minute.
			Assert.True(listening.Task.Wait(60000) && listening.Task.Result, "The replacement cloud server did not start.");
			Uri = $"http://127.0.0.1:{port}/";
			// Set only after the server has answered, so code reading this variable finds a live
			// server.
			Environment.SetEnvironmentVariable("SPCOSMOS_API_URI", Uri);
		}

		/// <summary>
		/// CallerFilePath gives this source file's path as built, and the loop walks up its folders
		/// to the one holding SPCommon.slnx. IsType fails the test if the top is reached without
		/// finding it.
		/// </summary>
		private static string RepoRoot([CallerFilePath] string source = "")
		{
			string root = Path.GetDirectoryName(source);
			while (root != null && !File.Exists(Path.Combine(root, "SPCommon.slnx")))
				root = Path.GetDirectoryName(root);
			return Assert.IsType<string>(root);
		}

		/// <summary>A raw request to the server (the calls the library has no client API for).</summary>
		public string Send(string path, object body = null)
		{
			// With a body, the call is a JSON POST with enum values written as names; without one
			// it is a GET. Both return the response text.
			using (var web = new WebClient())
			{
				web.Headers[HttpRequestHeader.Authorization] = "Bearer " + Token;
				if (body == null)
					return web.DownloadString(Uri + path);
				web.Headers[HttpRequestHeader.ContentType] = "application/json";
				return web.UploadString(Uri + path, JsonConvert.SerializeObject(body, new Newtonsoft.Json.Converters.StringEnumConverter()));
			}
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SPCOSMOS_API_URI", _OldUri);
			// The server is killed only if still running, then given up to 5000 ms to exit before
			// its handle is released.
			if (!_Process.HasExited)
				_Process.Kill();
			_Process.WaitForExit(5000);
			_Process.Dispose();
		}
	}

	/// <summary>Cloud measurements: posts built from holes, get and send through the replacement server, CSV histories.</summary>
	public class DataCloudTests : IClassFixture<DataCosmosServer>, IDisposable
	{
		/// <summary>
		/// The one server shared through the class fixture by every test of this class.
		/// </summary>
		private readonly DataCosmosServer _Server;
		private readonly string _Dir = Path.Combine(Path.GetTempPath(), "spcloud_" + Guid.NewGuid().ToString("N"));

		public DataCloudTests(DataCosmosServer server)
		{
			_Server = server;
			Directory.CreateDirectory(_Dir);
		}

		public void Dispose() => Directory.Delete(_Dir, true);

		private static SPBlast Blast(out SPHole first, out SPHole second)
		{
			var blast = new SPBlast();
			// Fresh site and plan ids on each call keep each test's data apart on the shared
			// server.
			blast.BlastHeader.CosmosSettings = new BlastCosmosSettings { SiteID = Guid.NewGuid(), PlanID = Guid.NewGuid() };
			var data = new HoleDesignData { Length = 10, DrillDiameter = 165 };
			first = SPHole.AddHole(blast, new T3DVector(0, 0, 100), data, Guid.NewGuid());
			// (3, 4) puts the second hole 5 m from the first.
			second = SPHole.AddHole(blast, new T3DVector(3, 4, 100), data, Guid.NewGuid());
			return blast;
		}

		/// <summary>
		/// Calls the internal static FromSPHole of the measurement post type by reflection and
		/// lists the posts it builds for one hole.
		/// </summary>
		private static List<HoleMeasurementPost> Posts(SPHole hole) =>
			((IEnumerable<HoleMeasurementPost>)Type.GetType("Cosmos.XApi.HoleMeasurementPostDto, SPCommon")
				.GetMethod("FromSPHole", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
				.Invoke(null, new object[] { hole })).ToList();

		/// <summary>Sets each hole's service id from the plan's hole list (as the plan import does).</summary>
		private void LinkHoles(SPBlast blast)
		{
			var settings = blast.BlastHeader.CosmosSettings;
			// Reads the plan's hole list as id and name pairs; a hole whose ID has no match gets a
			// null service id.
			var holes = JsonConvert.DeserializeAnonymousType(_Server.Send($"sites/{settings.SiteID}/plans/{settings.PlanID}/holes"), new[] { new { Id = Guid.Empty, Name = "" } });
			foreach (SPHole hole in blast.GetHoleList())
				hole.CosmosGuid = holes.FirstOrDefault(h => h.Name == hole.HoleID)?.Id;
		}

		[Fact]
		public void HoleMeasurementsGoToTheServiceAndComeBackAsHistory()
		{
			SPBlast blast = Blast(out SPHole first, out SPHole second);
			var settings = blast.BlastHeader.CosmosSettings;
			first.MeasuredLength = 9.5;
			first.Temperature = 31.25;
			List<HoleMeasurementPost> posts = Posts(first);
			// Only values that are set are posted: 9.5 as given, and the temperature with three
			// decimals, so 31.25 becomes 31.250. The second hole has none.
			Assert.Equal(new[] { (HoleMeasurementProperty.Length, "9.5"), (HoleMeasurementProperty.Temperature, "31.250") }, posts.Select(p => (p.Property, p.Value)));
			Assert.All(posts, p => Assert.Equal(first.HoleID, p.HoleName));
			Assert.Empty(Posts(second));

			_Server.Send($"sites/{settings.SiteID}/plans/{settings.PlanID}/measurements", posts);
			LinkHoles(blast);
			var api = new HoleMeasurementApi(CosmosConfiguration.ExternalApiUri().AbsoluteUri);
			api.Configuration.AccessToken = CosmosAuthenticator.Instance.ActiveLogin.AccessToken;
			// This depends on LinkHoles, since the request uses the first hole's service id.
			HoleMeasurementArray got = api.GetHoleMeasurementsForHoleAsync(settings.SiteID, first.CosmosGuid.Value).Result;
			Assert.Equal(2, got.Measurements.Count);

			// The first import finds new values and returns true; the same array a second time
			// adds nothing and returns false.
			Assert.True(blast.ImportHoleMeasurements(got));
			Assert.False(blast.ImportHoleMeasurements(got));
			Assert.NotNull(settings.LastFullUpdateUtc);
			Assert.Equal(new[] { "9.5", "31.250" }, first.CosmosMeasurements.HoleMeasurements.Select(m => m.Value));
			// Values the service already holds are not posted again; a changed one is.
			Assert.Empty(Posts(first));
			first.MeasuredLength = 9.0;
			// 9.0 differs from the stored 9.5, so one post goes out, with the value written as 9.
			Assert.Equal("9", Posts(first).Single().Value);

			// The history is saved with the blast.
			SPBlast reopened = DataVibrationTests.Reopen(blast, Path.Combine(_Dir, "blast.xml"));
			Assert.Equal(new[] { "9.5", "31.250" }, reopened.GetHoleList()[0].CosmosMeasurements.HoleMeasurements.Select(m => m.Value));

			string csv = Path.Combine(_Dir, "holes.csv");
			blast.ExportHoleHistories(csv);
			string[] lines = File.ReadAllLines(csv);
			// A header line and one line per measurement.
			Assert.Equal(3, lines.Length);
			// Each history line begins with hole ID, property and value.
			Assert.StartsWith(first.HoleID + ",Length,9.5,", lines[1]);
			Assert.Contains(",SHOTPLUS,", lines[2]);
		}

		[Fact]
		public async Task ActualDecksAreSentAndReadBack()
		{
			SPBlast blast = Blast(out SPHole first, out SPHole second);
			var grid = new LoadingGridData();
			grid.Records.Add(new LoadingGridRecord(first));
			grid.Records.Add(new LoadingGridRecord(second));
			// SetDeckValues takes deck number, product abbreviation, horizon, quantity and weight,
			// as the reads below show when they return abbreviation, weight, horizon and quantity.
			grid.Records[0].SetDeckValues(0, "STEMCUT", 9.5, null, null);
			grid.Records[0].SetDeckValues(1, "ANFO", 4, null, 120);
			grid.Records[0].SetDeckValues(2, "PKEM65", 3, 2, null);
			grid.Records[1].SetDeckValues(1, "EMUL", 5, null, 80);
			// Four decks are filled, three on the first hole and one on the second, and the send
			// reports 4.
			Assert.Equal(4, await grid.DoSendMeasurements(blast));

			DeckMeasurementArray got = await grid.DoGetMeasurements(blast);
			LinkHoles(blast);
			var read = new LoadingGridData();
			read.Records.Add(new LoadingGridRecord(first));
			read.Records.Add(new LoadingGridRecord(second));
			read.ReadMeasurements(grid.DoFilterMeasurements(got));
			// Both holes have measurements from the service.
			Assert.Equal(2, read.CosmosCount());
			(string, double?, double?, double?) Deck(int record, int deck)
			{
				read.Records[record].GetDeckValues(deck, out string abbrev, out double? weight, out double? horizon, out double? quantity, out _);
				return (abbrev, weight, horizon, quantity);
			}
			// Some abbreviations come back differently from those sent: STEMCUT reads as CUTS and
			// PKEM65 as PE65.
			Assert.Equal(("CUTS", null, 9.5, null), Deck(0, 0));
			Assert.Equal(("ANFO", 120, 4, null), Deck(0, 1));
			Assert.Equal(("PE65", null, 3, 2), Deck(0, 2));
			Assert.Equal(("EMUL", 80, 5, null), Deck(1, 1));
			// A later send wins over the earlier values; a backfill (deck 0) must be a stemming product.
			var update = new LoadingGridData();
			update.Records.Add(new LoadingGridRecord(first));
			update.Records[0].SetDeckValues(1, "ANFO", 4, null, 150);
			// Only the one changed deck is sent.
			Assert.Equal(1, await update.DoSendMeasurements(blast));
			var filtered = update.DoFilterMeasurements(await update.DoGetMeasurements(blast));
			read.ReadMeasurements(filtered);
			Assert.Equal(("ANFO", 150, 4, null), Deck(0, 1));
			update.Records[0].SetDeckValues(0, "ANFO", 9, null, 10);
			await update.DoSendMeasurements(blast);
			filtered = update.DoFilterMeasurements(await update.DoGetMeasurements(blast));
			// An ANFO backfill on deck 0 is refused with InvalidOperationException; the first
			// send's filtered values are then read again.
			Assert.Throws<InvalidOperationException>(() => read.ReadMeasurements(filtered));
			read.ReadMeasurements(grid.DoFilterMeasurements(got));

			// The read decks become the hole's actual loading (collar first); the rest above is stemming.
			read.UpdateActualLoadings();
			// The first hole is 10 m long. PE65 runs from its horizon at 3 to the ANFO horizon at
			// 4, and ANFO from 4 to the backfill horizon at 9.5 (5.5 m). The backfill runs from
			// 9.5 to the 10 m end, and the 3 m above the shallowest horizon is filled with
			// stemming.
			Assert.Equal(new[] { ("CUTS", 0.0, 3.0), ("PE65", 3.0, 1.0), ("ANFO", 4.0, 5.5), ("CUTS", 9.5, 0.5) }, first.ActualLoading.Decks.Select(d => (d.Explosive.Abbrev, d.DeckStart, d.Length)));

			// The deck history is kept on the holes (initiators by product name) and written as CSV.
			var settings = blast.BlastHeader.CosmosSettings;
			// An initiator value for the second hole's deck 1 is posted raw through Send, because
			// the grid send above carries only product, horizon, quantity and weight.
			_Server.Send($"sites/{settings.SiteID}/plans/{settings.PlanID}/deckmeasurements", new[] { new { holeName = second.HoleID, deckNumber = 1, property = "Initiator", value = "5c6b1e2a-3d4f-4a51-9b7e-0a1b2c3d4e21" } });
			got = await grid.DoGetMeasurements(blast);
			// True on new measurements, false when the same array brings nothing new.
			Assert.True(blast.ImportDeckMeasurements(got));
			Assert.False(blast.ImportDeckMeasurements(got));
			string csv = Path.Combine(_Dir, "decks.csv");
			blast.ExportDeckHistories(csv);
			string[] lines = File.ReadAllLines(csv);
			// One header line plus one line per measurement the service returned.
			Assert.Equal(1 + got.Measurements.Count, lines.Length);
			// Weight 80 is written with one decimal.
			Assert.Contains(lines, l => l.StartsWith(second.HoleID + ",1,Weight,80.0,"));
			Assert.Contains(lines, l => l.StartsWith(second.HoleID + ",1,Initiator,i-kon II detonator,"));
		}

		[Fact]
		public void HolePostIsBuiltFromTheHoleDesign()
		{
			SPBlast blast = Blast(out SPHole first, out SPHole second);
			// Applies the rules so the holes carry a design loading to post.
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			// A hole with an empty ID is not valid to send.
			second.HoleID = "";
			first.DesignAngle = 0.25;   // radians, posted in degrees
			first.DesignBearing = Math.PI / 2;
			// Builds the post by reflection through the internal static FromSPHole, with true as
			// its second argument.
			var post = (HolePost)Type.GetType("Cosmos.XApi.HolePostDto, SPCommon")
				.GetMethod("FromSPHole", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
				.Invoke(null, new object[] { first, true });
			Assert.Equal(first.HoleID, post.Name);
			// Collar and length pass through; the 165 diameter is posted as 0.165.
			Assert.Equal((0m, 0m, 100m, 10m, 0.165m), (post.Design.CollarX, post.Design.CollarY, post.Design.CollarZ, post.Design.Length, post.Design.Diameter));
			// 0.25 rad is 14.3239 degrees, and π/2 is 90.
			Assert.Equal((14.3239, 90.0), (Math.Round((double)post.Design.Angle, 4), Math.Round((double)post.Design.Bearing, 4)));
			// Empty decks are left out of the post.
			Assert.Equal(first.DesignLoading.Decks.Count(d => !d.IsEmpty), post.Design.Decks.Count);
			Assert.Equal(first.DesignLoading.InitPoints.Count(), post.Design.Initiators.Count);
			Assert.True(Cosmos.XApi.HolePostDto.IsValidToSend(first));
			Assert.False(Cosmos.XApi.HolePostDto.IsValidToSend(second));
		}

		[Fact]
		public void DistanceBetweenNeighbouringHolesIsMeasuredDownTheShallowerHole()
		{
			var blast = new SPBlast();
			var data = new HoleDesignData { Length = 10, DrillDiameter = 165 };
			SPHole vertical = SPHole.AddHole(blast, new T3DVector(0, 0, 100), data, Guid.NewGuid());
			// The leaning hole runs from (6, 0, 100) to (2, 0, 90), 4 m across for every 10 m
			// down, so its track is √116 m long.
			SPHole leaning = SPHole.AddHole(blast, new T3DVector(6, 0, 100), new T3DVector(2, 0, 90), data, Guid.NewGuid());
			// The leaning hole closes in by 0.4 m per metre of depth; distance is measured square to it.
			double Expected(double depth) => (6 - 0.4 * depth) * 10 / Math.Sqrt(116);
			var holes = new List<SPHole> { vertical, leaning };
			// With the second argument false, one closest pair is returned, from the vertical
			// hole, 0.5 m above its toe; with the last flag true, it is at the toe itself.
			DistanceDetail closest = new DistanceCalculator(holes, false, 0.5, true, false).Distances.Single();
			Assert.Same(vertical, closest.FromHole);
			Assert.Equal(Expected(closest.Depth), closest.Distance, 6);
			// Toe depth is the design length less subdrill, with a missing subdrill taken as zero.
			double toe = vertical.DesignLength.Value - (vertical.DesignSubDrill ?? 0);
			Assert.Equal(toe - 0.5, closest.Depth, 6);
			DistanceDetail atToe = new DistanceCalculator(holes, false, 0.5, true, true).Distances.Single();
			Assert.Equal(toe, atToe.Depth);
			Assert.Equal(Expected(toe), atToe.Distance, 6);
			// With the first flag true, a distance comes at every 0.5 m step from stemming depth
			// to toe; for example, 6 m between them gives 12 distances.
			List<DistanceDetail> all = new DistanceCalculator(holes, true, 0, true, false).Distances;
			Assert.Equal(Math.Ceiling((toe - vertical.StemmingDepth()) / 0.5), all.Count);
			Assert.All(all, d => Assert.Equal(Expected(d.Depth), d.Distance, 6));
		}
	}
}

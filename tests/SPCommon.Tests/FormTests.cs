using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Forms;
using Galmevo.SPCommon.Fragmentation;
using Xunit;

namespace Galmevo.SPCommon.Tests
{
	/// <summary>The blast windows and dialogs, driven through their controls as a user would.</summary>
	public class FormTests
	{
		/// <summary>Texts of the message boxes answered by Modal.</summary>
		static readonly List<string> _Messages = new List<string>();

		/// <summary>
		/// Runs a test on a UI thread of its own with a large stack (the software GL renderer needs
		/// more than a test thread has), in a domain named as the program's.
		/// </summary>
		static void OnUiThread(CrossAppDomainDelegate body)
		{
			Exception error = null;
			var thread = new System.Threading.Thread(() => { try { ProgramDomain.Run(body); } catch (Exception e) { error = e; } }, 256 << 20);
			thread.SetApartmentState(System.Threading.ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>Runs the test body; no window may report an unhandled error meanwhile.</summary>
		static void Ui(Action test)
		{
			var errors = new List<Exception>();
			System.Threading.ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
			Application.ThreadException += onError;
			_Messages.Clear();
			try
			{
				test();
				if (errors.Count > 0)
					throw new AggregateException(errors);
			}
			catch (Exception e)
			{
				// Test failures cross back from the test domain as plain text.
				throw new Exception(e.ToString());
			}
			finally { Application.ThreadException -= onError; }
		}

		/// <summary>Three rows of ten holes along a baseline, loaded by the rules with stemming over ANFO.</summary>
		static SPBlast MakeBlast()
		{
			SPBlast blast = ChargeBlast.Make();
			var baseline = new SPBaseline(new T3DVector(1000, 2000, 100), new T3DVector(1036, 2000, 100), new BaselineDesignData { RowOffset = 3 });
			baseline.Layer = blast.LayerManager.DefaultLayer;
			blast.AddEntity(baseline, false);
			var holeData = new HoleDesignData { Burden = 3, Spacing = 3.5, NHoles = 10, Length = 12, DrillDiameter = 102 };
			for (int row = 0; row < 3; row++)
				baseline.AddRow(holeData);
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			return blast;
		}

		static T Ctl<T>(object form, string name) => (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);

		static void Pump()
		{
			for (int i = 0; i < 5; i++)
				Application.DoEvents();
		}

		/// <summary>Clicks the shown copy of a bar item (toolbar button or menu entry).</summary>
		static void Click(DevExpress.XtraBars.BarItem item) =>
			((List<ToolStripItem>)typeof(DevExpress.XtraBars.BarItem).GetField("_Links", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(item)).First().PerformClick();

		/// <summary>Brings the button's tab pages to the front, as the user does, and clicks it.</summary>
		static void Press(string name, Form form)
		{
			var button = Ctl<Button>(form, name);
			for (Control c = button; c != null; c = c.Parent)
				if (c is TabPage page && page.Parent is TabControl tabs)
					tabs.SelectedTab = page;
			Pump();
			button.PerformClick();
		}

		static void Type(Control edit, string text)
		{
			edit.Text = text;
			Pump();
		}

		/// <summary>
		/// Runs an action that opens modal windows; each window that comes up (newest first) is
		/// handed to the next step, which answers it. Message box texts are kept in _Messages.
		/// </summary>
		static void Modal(Action open, params Action<Form>[] steps)
		{
			var seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
			int next = 0;
			Exception failure = null;
			var timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && !seen.Contains(x));
				if (f == null)
					return;
				seen.Add(f);
				if (f.GetType().Name == "MessageBoxForm")
				{
					_Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
					f.Close();
				}
				else if (next < steps.Length)
				{
					// Run outside the tick, so the timer goes on answering the windows the step opens.
					Action<Form> step = steps[next++];
					f.BeginInvoke((Action)(() => { try { step(f); } catch (Exception x) { failure = x; f.Close(); } }));
				}
				else
					f.Close();
			};
			timer.Start();
			try { open(); }
			finally { timer.Stop(); timer.Dispose(); }
			if (failure != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
			Assert.Equal(steps.Length, next);
		}

		static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

		/// <summary>Answers a file dialog with a file name.</summary>
		static void SaveAs(Form dialog, string fileName)
		{
			All(dialog).OfType<ComboBox>().First(x => x.GetType() == typeof(ComboBox) && x.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
			All(dialog).OfType<Button>().First(x => x.Text.Replace("&", "") == "Save").PerformClick();
		}

		[Fact]
		public void AnalyticsViewColoursHolesByTheChosenExceptionAndPrintsItsLegend() => OnUiThread(AnalyticsView);

		static void AnalyticsView() => Ui(() =>
		{
			SPBlast blast = MakeBlast();
			List<SPHole> holes = blast.Holes().OfType<SPHole>().ToList();
			holes[0].Temperature = 20;
			holes[1].Temperature = 60;
			holes[2].Temperature = 90;
			holes[3].Temperature = 130;
			var main = new Form { Size = new Size(600, 500) };
			Adapa.WinForms.AppUtils.MainForm = main;
			var mainView = new EVOpenGLControl { Dock = DockStyle.Fill, DataOwner = blast };
			main.Controls.Add(mainView);
			main.Show();
			Pump();
			mainView.ZoomAll();
			var form = new frmAnalyticsView { DataOwner = blast, _ParentWindow = mainView, Size = new Size(900, 700) };
			form.Show();
			Pump();

			// The design checks are listed; picking the temperature check sorts the holes by the bands.
			var list = Ctl<ListBoxControl>(form, "listBoxSelection");
			Assert.Equal(6, list.Items.Count);
			list.SelectedIndex = 2;
			Pump();
			Assert.Equal(new[] { 1, 2, 3, 4, 0 }, holes.Take(5).Select(h => h.HoleException));
			Assert.Same(Ctl<XtraTabPage>(form, "TSTemperature"), Ctl<XtraTabControl>(form, "tabControlOptions").SelectedTabPage);
			var gl = Ctl<EVOpenGLControl>(form, "glControl");
			Click(Ctl<DevExpress.XtraBars.BarButtonItem>(form, "mnuZoomAllTool"));
			Pump();
			Func<SPHole, Color> collar = h =>
			{
				using (Bitmap bmp = gl.RenderToBitmap())
				{
					gl.WorldToGLScreen(h.Coords, out float x, out float y);
					return bmp.GetPixel((int)x, bmp.Height - 1 - (int)y);
				}
			};
			// Each banded hole's collar is drawn in its band's colour, and a colour picked for a band applies.
			Assert.Equal(4, holes.Take(4).Select(collar).Distinct().Count());
			Ctl<ColorPickEdit>(form, "colorPickCold").Color = Color.Lime;
			Pump();
			Assert.Equal(Color.Lime.ToArgb(), blast.UserSettings.DipTemperatureColdColor.ToArgb());
			Color cold = collar(holes[0]);
			Assert.True(cold.G > cold.R && cold.G > cold.B, cold.ToString());

			// A new band limit from the options page applies at once.
			Type(Ctl<SpinEdit>(form, "spinHotTemperature"), "100");
			Assert.Equal(100, blast.UserSettings.DipTemperatureHot);
			Assert.Equal(2, holes[2].HoleException);
			// The spin boxes' digits are not under their up/down buttons; the toolbar check boxes are wide enough for their captions.
			foreach (var spin in All(form).OfType<SpinEdit>())
				Assert.False(spin.Controls.OfType<TextBox>().Single().Bounds.IntersectsWith(spin.Controls.Cast<Control>().Single(c => !(c is TextBox)).Bounds));
			foreach (var check in All(form).OfType<CheckEdit>().Where(c => c.Parent is ToolStrip))
				Assert.True(check.Width >= check.PreferredSize.Width, check.Text);

			// Another category lists its own checks.
			Ctl<RadioGroup>(form, "radioGroupCategory").SelectedIndex = 1;
			Pump();
			Assert.Equal(8, list.Items.Count);

			// Print: the options dialog, saved as a PDF of the view with its legend.
			Ctl<RadioGroup>(form, "radioGroupCategory").SelectedIndex = 0;
			list.SelectedIndex = 2;
			string pdf = Path.Combine(Path.GetTempPath(), "forms_analytics_" + Guid.NewGuid() + ".pdf");
			Modal(() => Click(Ctl<DevExpress.XtraBars.BarButtonItem>(form, "mnuMainPrint")),
				dlg => { All(dlg).OfType<CheckEdit>().First(c => c.Text == "Save as PDF").Checked = true; All(dlg).OfType<Button>().First(b => b.Text == "OK").PerformClick(); },
				dlg => SaveAs(dlg, pdf));
			Assert.StartsWith("%PDF", File.ReadAllText(pdf).Substring(0, 4));
			File.Delete(pdf);

			// Closing by the user only hides the window; the program closes it for good.
			form.Close();
			Assert.False(form.IsDisposed);
			Assert.False(form.Visible);
			form.ForceClose();
			main.Close();
		});

		/// <summary>Answers the input box with a value.</summary>
		static void Answer(Form box, string value)
		{
			All(box).OfType<TextBox>().First().Text = value;
			All(box).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
		}

		[Fact]
		public void EditHoleDialogShowsTheSelectedHolesAndWritesThemBackWithItsChecks() => OnUiThread(EditHole);

		static void EditHole() => Ui(() =>
		{
			SPBlast blast = MakeBlast();
			List<SPHole> holes = blast.Holes().OfType<SPHole>().Take(2).ToList();
			holes[1].DesignAngle = 0.2;
			var dlg = new frmEditHoleDlg(blast, holes);
			dlg.Show();
			Pump();

			// The holes' common length shows; the angles differ, so that box is left blank.
			var length = Ctl<ucUnitEdit>(dlg, "editDesignLength");
			Assert.Equal(12, length.Value, 6);
			Assert.True(Ctl<ucUnitEdit>(dlg, "editDesignAngle").Mixed);
			Assert.False(Ctl<TextEdit>(dlg, "editID").Enabled);

			// Apply writes the length to both holes, keeps each angle, and is one undo step.
			Type(length, "15");
			Press("btnApply", dlg);
			Assert.All(holes, h => Assert.Equal(15, h.DesignLength.Value, 6));
			Assert.Equal(0.2, holes[1].DesignAngle.Value, 6);
			blast.UndoManager.Undo();
			Assert.All(holes, h => Assert.Equal(12, h.DesignLength.Value, 6));

			// A loading factor outside 0.1 to 10 is refused; one inside is set on every hole.
			Modal(() => Press("btnLoadingFactor", dlg), box => Answer(box, "20"));
			Assert.Equal(new[] { string.Format(Galmevo.SPCommon.Properties.StrResources.stInvalidLoadingFactor, "20") }, _Messages);
			Assert.NotEqual(20, holes[0].Loading.LoadingFactor);
			Modal(() => Press("btnLoadingFactor", dlg), box => Answer(box, "1.5"));
			Assert.All(holes, h => Assert.Equal(1.5, h.Loading.LoadingFactor, 6));
			dlg.Close();

			// A depth to water needs a measured length: Apply refuses and writes nothing. With a
			// measured length OK closes the dialog, writes the values and records the edit.
			SPHole hole = holes[0];
			hole.DepthToWaterEx = 2;
			int snapshots = hole.LoadingTracking.Snapshots.Count;
			bool ok = false;
			_Messages.Clear();
			Modal(() => ok = frmEditHoleDlg.Execute(null, blast, new[] { hole }), edit =>
			{
				Type(Ctl<ucUnitEdit>(edit, "editDesignLength"), "14");
				Press("btnApply", edit);
				Assert.Equal(new[] { Galmevo.SPCommon.Properties.StrResources.stInvalidWaterDesc }, _Messages);
				Assert.Equal(12, hole.DesignLength.Value, 6);
				Type(Ctl<ucUnitEdit>(edit, "editMeasuredLength"), "11.5");
				Press("btnOK", edit);
			});
			Assert.True(ok);
			Assert.Equal(14, hole.DesignLength.Value, 6);
			Assert.Equal(11.5, hole.MeasuredLength.Value, 6);
			Assert.Equal(snapshots + 1, hole.LoadingTracking.Snapshots.Count);

			// On OK a name the hole's logger cannot show is refused, and nothing is written.
			SPEBSLeadin.AddToNode(blast, hole, 1, "SN1", "L1", CDDefinitions.EBSLoggerType.EBS1, false);
			string id = hole.HoleID;
			_Messages.Clear();
			Modal(() => frmEditHoleDlg.Execute(null, blast, new[] { hole }), edit =>
			{
				Type(Ctl<TextEdit>(edit, "editID"), "TOO LONG");
				Type(Ctl<ucUnitEdit>(edit, "editDesignLength"), "16");
				Press("btnOK", edit);
				Assert.Equal(new[] { Galmevo.SPCommon.Properties.StrResources.stIkonInvlHoleID }, _Messages);
				Press("btnCancel", edit);
			});
			Assert.Equal((id, 14.0), (hole.HoleID, Math.Round(hole.DesignLength.Value, 6)));
		});

		[Fact]
		public void HoleHistoryDialogListsSnapshotsExportsMeasurementsAndReportsAMissingCloudId() => OnUiThread(HoleHistory);

		static void HoleHistory() => Ui(() =>
		{
			SPBlast blast = MakeBlast();
			SPHole hole = blast.Holes().OfType<SPHole>().First();
			hole.MarkForSnapshot();
			hole.DesignLength = 14;
			hole.MakeSnapshot(Galmevo.CommonDesign.Classes.HoleUpdateSource.Edited);
			hole.CosmosMeasurements.HoleMeasurements.Add(new Galmevo.SPCommon.Classes.SPCosmosHoleMeasurement
			{
				HoleName = hole.HoleID, Property = Galmevo.SPCommon.Classes.SPCosmosHoleMeasurement.PropertyEnum.Length, Value = "11.5",
				TimeOccurred = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc), DeviceName = "Tablet", EquipmentName = "Rig 7"
			});
			var dlg = new frmHoleHistoryDlg(hole, blast);
			dlg.Show();
			Pump();

			// One row per snapshot; the value grid shows the chosen snapshot against the current values.
			var grid = Ctl<DevExpress.XtraGrid.GridControl>(dlg, "gridSnapshots");
			Assert.Equal(hole.LoadingTracking.Snapshots.Count, grid.Rows.Count);
			Assert.Equal(1, Ctl<DevExpress.XtraGrid.GridControl>(dlg, "gridCosmosHoleHistory").Rows.Count);

			// The measurements go to a CSV file chosen by the user.
			string csv = Path.Combine(Path.GetTempPath(), "forms_history_" + Guid.NewGuid() + ".csv");
			Modal(() => Press("btnExportHoleHistory", dlg), d => SaveAs(d, csv));
			string[] lines = File.ReadAllLines(csv);
			File.Delete(csv);
			Assert.Equal(2, lines.Length);
			Assert.Contains("11.5", lines[1]);
			Assert.Contains("Rig 7", lines[1]);

			// The update needs the hole's cloud id: without one it says so and changes nothing.
			Modal(() => Press("btnUpdateCosmosHistory", dlg));
			Assert.Equal(new[] { Galmevo.SPCommon.Properties.StrResources.stCosmosHistoryUpdateNoId }, _Messages);
			Assert.Single(hole.CosmosMeasurements.HoleMeasurements);
			dlg.Close();
		});

		[Fact]
		public void HoleHistoryDialogUpdatesTheHoleFromTheCloudService() => OnUiThread(HoleHistoryUpdate);

		static void HoleHistoryUpdate() => Ui(() =>
		{
			using (var server = new DataCosmosServer())
			{
				SPBlast blast = MakeBlast();
				SPHole hole = blast.Holes().OfType<SPHole>().First();
				var settings = blast.BlastHeader.CosmosSettings = new BlastCosmosSettings { SiteID = Guid.NewGuid(), PlanID = Guid.NewGuid() };
				var post = new Cosmos.Holes.Contracts.Post.HoleMeasurementPost { HoleName = hole.HoleID, Property = Cosmos.Holes.Contracts.HoleMeasurementProperty.Length, Value = "11.5", DeviceName = "Tablet", TimeOccurred = DateTime.UtcNow };
				server.Send($"sites/{settings.SiteID}/plans/{settings.PlanID}/measurements", new[] { post });
				var holes = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(server.Send($"sites/{settings.SiteID}/plans/{settings.PlanID}/holes"), new[] { new { Id = Guid.Empty, Name = "" } });
				hole.CosmosGuid = holes.Single(h => h.Name == hole.HoleID).Id;

				// The update fetches the hole's measurements from the service and merges them, as one undo step.
				var dlg = new frmHoleHistoryDlg(hole, blast);
				dlg.Show();
				Pump();
				Press("btnUpdateCosmosHistory", dlg);
				for (int i = 0; i < 200 && hole.CosmosMeasurements.HoleMeasurements.Count == 0; i++)
				{
					Pump();
					System.Threading.Thread.Sleep(50);
				}
				Assert.Equal("11.5", hole.CosmosMeasurements.HoleMeasurements.Single().Value);
				Assert.True(blast.UndoManager.CanUndo);
				dlg.Close();
			}
		});

		[Fact]
		public void FragmentationMapShowsTheErrorPageWithoutABaseCaseAndCalculatesWithOne() => OnUiThread(FragmentationMap);

		static void FragmentationMap() => Ui(() =>
		{
			SPBlast blast = MakeBlast();
			var rocks = new RMRockClassMgr();
			bool wasVisible = blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.FragmentationPrediction);

			// No base case: only the error page, naming what is missing.
			blast.FragmentationModelling.BaseCase = null;
			Modal(() => frmFragmentationMap.Execute(null, blast, rocks), map =>
			{
				Pump();
				Assert.Same(Ctl<XtraTabPage>(map, "TSError"), Ctl<XtraTabControl>(map, "xtraTabControl1").SelectedTabPage);
				Assert.Equal(Galmevo.SPCommon.Properties.StrResources.stFragmentationMapMissingBaseCase, Ctl<MemoEdit>(map, "memoErrors").Text);
				Press("btnCloseErrors", map);
			});
			Assert.Equal(wasVisible, blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.FragmentationPrediction));

			// A base case with its rock: the set-up page, then Calculate predicts every hole and shows the map.
			blast.FragmentationModelling.BaseCase = new SwebrecBaseCase { Rock = new RMRockClass { Name = "Granite", RockFactor = 9 } };
			blast.FragmentationModelling.BaseCase.Domain.Loading = blast.Holes().OfType<SPHole>().First().Loading;
			Modal(() => frmFragmentationMap.Execute(null, blast, rocks), map =>
			{
				Pump();
				var tabs = Ctl<XtraTabControl>(map, "xtraTabControl1");
				Assert.Same(Ctl<XtraTabPage>(map, "TSSetup"), tabs.SelectedTabPage);
				Press("btnCalculate", map);
				Pump();
				Assert.True(tabs.SelectedTabPage == Ctl<XtraTabPage>(map, "TSResultsMap"), Ctl<MemoEdit>(map, "memoCalculating").Text);
				Assert.Same(Ctl<XtraTabPage>(map, "TSResultsMap"), tabs.SelectedTabPage);
				Press("btnClose", map);
			});
			var results = blast.FragmentationModelling.Results;
			Assert.Equal(blast.Holes().Count(), results.HoleResults.Count);
			Assert.True(results.Overall.X50 > 0 && results.Overall.XMax > results.Overall.X50);
		});
	}
}

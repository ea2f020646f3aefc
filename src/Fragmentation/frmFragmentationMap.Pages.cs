// Galmevo.SPCommon: the fragmentation map window's behaviour: the base-case set-up, the calculation, the results map (holes coloured by their predicted fragmentation) and the results graph.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Adapa.Utils.IO;
using Adapa.WinForms;
using DevExpress.XtraBars;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Controls;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Properties;
using Galmevo.Utils;
using Galmevo.WinForms;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.SPCommon.Fragmentation
{
	public partial class frmFragmentationMap
	{
		/// <summary>
		/// Row height in pixels of the map legend. It also sets the legend's left indent (three
		/// rows) and the swatch radius (half a row less two pixels). With 15, x is 45 and the
		/// radius is 5.
		/// </summary>
		const int LEGEND_LINE_HEIGHT = 15;

		/// <summary>For each triangulation point, the points it shares a triangle with (for the nearest-hole walk).</summary>
		private List<int>[] _DelaunayNeighbours;
		/// <summary>The hole at each triangulation point.</summary>
		private SPHole[] _DelaunayHoles;

		/// <summary>A point of a curve as the charts read it.</summary>
		private class CurvePoint
		{
			/// <summary>
			/// The chart's argument member. FillChart may store log10 values or, when transposed,
			/// the percentage passing here, so it does not always hold a size.
			/// </summary>
			public double Size { get; set; }
			/// <summary>
			/// The chart's value member. Like Size, it holds whatever FillChart put on the vertical
			/// axis.
			/// </summary>
			public double Passing { get; set; }
		}

		/// <summary>The base case's loading, handed to the loading editor as a hole's.</summary>
		private class DomainLoading : IHoleLoading
		{
			/// <summary>
			/// Wraps the base case's loading. Every property returns this one instance, so the
			/// loading editor sees the same loading as actual, final and design loading.
			/// </summary>
			public DomainLoading(HoleLoading loading) { Loading = loading; }
			public HoleLoading Loading { get; }
			public HoleLoading ActualLoading => Loading;
			public HoleLoading FinalLoading => Loading;
			public HoleLoading DesignLoading => Loading;
		}

		#region IEntityOwner (the blast's layers, undo and entities; the map's own view objects)

		/// <summary>
		/// The layer and undo managers are the blast's; both are null while there is no blast.
		/// </summary>
		public BaseLayerManager LayerManager => _Blast?.LayerManager;

		public UndoManager UndoManager => _Blast?.UndoManager;

		/// <summary>
		/// Entities added through the map go into the blast; with no blast the call does nothing.
		/// </summary>
		public void AddEntity(BaseEntity entity, bool silent = false)
		{
			_Blast?.AddEntity(entity, silent);
		}

		/// <summary>
		/// The blast's other entities (unless only collars are shown), then every visible hole drawn
		/// with its map colour: white when it has no result, a circle or its zone of influence.
		/// </summary>
		public IEnumerable<EVBaseViewObject> ViewObjects(IDataView view)
		{
			// With no blast the iterator ends at once and nothing is drawn.
			if (_Blast == null)
				yield break;
			// Holes are left out of the blast's own view objects because they are drawn below with
			// their map colours. In collars-only mode nothing but holes is drawn.
			if (!_ShowCollarsOnly)
				foreach (EVBaseViewObject vo in _Blast.ViewObjects(view).Where(x => !(x.Entity is BaseHole)))
					yield return vo;
			// Read on each enumeration, so a change of display mode shows at the next redraw. It
			// is false when there are no results.
			bool zone = _ModelData?.Results?.MappingZoneOfInfluence == true;
			foreach (SPHole hole in _Blast.GetHoleList().Where(x => x.IsVisible()))
			{
				// A hole is white when it has no mapped result, and every hole is white before a
				// successful calculation. This matches the legend's "No result" swatch.
				Color color = _CalculationsOK && mapColors.TryGetValue(hole, out Color c) ? c : Color.White;
				yield return new SPFragmentationHoleViewObj(hole, view, zone, false, false, SPFragmentationHoleViewObj.DrawElements.All, color);
			}
		}

		#endregion

		#region INotifyObserver

		public void Notification(NotificationMessage anObject)
		{
			// Messages are ignored with no blast, or once the form is in error.
			if (_Blast == null || _HasError)
				return;
			// Units, editors and background may have changed, so the controls are shown again in
			// the new units before the map is redone.
			if (anObject is NotifyPreferencesUpdated)
			{
				UIEditControlsMgr.SetUIEditors(this);
				LocaliseUnits();
				SetControls();
				glControl.BlackBackground = AppUtils.UserData.asBool("General/BlackBackground");
				UpdateScreenData();
			}
			// Selection changes matter only while the form is visible.
			if (anObject is NotificationSelectionChanged && Visible)
			{
				// Only holes are mapped, so in collars-only mode nothing else stays selected.
				if (_ShowCollarsOnly)
					_Blast.DeselectRange(_Blast.Selected().Where(x => !(x is SPHole)).ToList());
				// The results graph plots the selected holes' curves, so it is rebuilt to follow
				// the selection.
				if (_CalculationsOK)
					PopulateResultsGraph();
				glControl.InvalidateView();
			}
		}

		#endregion

		#region Set-up page

		/// <summary>Shows the base case in the set-up controls (lengths in display units).</summary>
		private void SetControls()
		{
			// Nothing is shown without a base case or once the form is in error.
			if (_HasError || _BaseCase == null)
				return;
			// _ManualSet makes the change handlers return at once, so these writes do not flow
			// back through ReadControls. The finally clears it even if a conversion throws.
			_ManualSet = true;
			try
			{
				BaseCaseDomainClass d = _Domain;
				editDescription.Text = _BaseCase.Description;
				// The combo's own item with the same GlobalId is chosen so the selection matches a
				// list entry. The base case's rock is the fallback.
				comboRock.SelectedItem = _RockClassMgr.Rocks.FirstOrDefault(x => x.GlobalId == _Rock?.GlobalId) ?? _Rock;
				spinBurden.Value = Dec(UnitsMgr.Convert(d.Burden, UnitType.Distance));
				spinSpacing.Value = Dec(UnitsMgr.Convert(d.Spacing, UnitType.Distance));
				// Spacing over burden, or 1 when burden is zero, which avoids dividing by it.
				// Burden 4 and spacing 5 give 1.25.
				spinRatio.Value = Dec(d.Burden > 0 ? d.Spacing / d.Burden : 1.0);
				chkStaggered.Checked = d.Staggered;
				spinSubdrill.Value = Dec(UnitsMgr.Convert(d.Subdrill, UnitType.Distance));
				spinHoleAngle.Value = Dec(UnitsMgr.Convert(d.HoleAngle, UnitType.Angle));
				spinDiameter.Value = Dec(UnitsMgr.Convert(d.Diameter, UnitType.HoleDiameterMM));
				spinFaceHeight.Value = Dec(UnitsMgr.Convert(d.BenchHeight, UnitType.Distance));
				editSDDrillAccuracy.Value = Dec(UnitsMgr.Convert(d.DrillAccuracySD, UnitType.Distance));
				// ParameterMode holds one value, so exactly one of these three option boxes ends
				// up checked.
				radCalculateFromRock.Checked = _BaseCase.ParameterMode == FragmentationParameterMode.CalculateFromRock;
				radSpecifyParameters.Checked = _BaseCase.ParameterMode == FragmentationParameterMode.SpecifyParameters;
				radCalibrateFromData.Checked = _BaseCase.ParameterMode == FragmentationParameterMode.CalibrateFromData;
				ShowSwebrecParameters();

				// Every material type of the blast gets a row of the material map.
				List<string> materials = (_Blast.SPDefaultValues as DefaultValues)?.MaterialTypes ?? new List<string>();
				// Adds only the material types the map lacks, so repeated calls add no duplicates
				// and existing rows keep their settings. Blast defaults that are not DefaultValues
				// contribute no types.
				foreach (string m in materials.Where(m => !_ModelData.MaterialTypeMgr.Map.Any(x => x.MaterialType == m)))
					_ModelData.MaterialTypeMgr.Map.Add(new FragmentationMaterialType { MaterialType = m });
				gridMaterialTypeMap.RefreshDataSource();
			}
			finally
			{
				_ManualSet = false;
			}
			// Runs after the finally, so the enabled state reflects the values just shown.
			UpdateEnableState();
		}

		/// <summary>The base case's Swebrec parameters (the estimates when they come from the rock).</summary>
		private void ShowSwebrecParameters()
		{
			// The flag is saved and restored rather than cleared, because SetControls calls this
			// while its own flag is set.
			bool was = _ManualSet;
			_ManualSet = true;
			// X50 is computed once and passed to BaseUndulation, which takes it as its input.
			double x50 = _BaseCase.BaseX50();
			spinX50.Value = Dec(UnitsMgr.Convert(x50, UnitType.MeshSize));
			spinMaxSize.Value = Dec(UnitsMgr.Convert(_BaseCase.BaseMaxSize(), UnitType.MeshSize));
			spinUndulationParameter.Value = Dec(_BaseCase.BaseUndulation(x50));
			_ManualSet = was;
		}

		/// <summary>Writes the set-up controls back into the base case.</summary>
		private void ReadControls()
		{
			if (_HasError || _BaseCase == null)
				return;
			BaseCaseDomainClass d = _Domain;
			_BaseCase.Description = editDescription.Text;
			// The spin editors hold display units; ConvertExternal turns them back into the
			// internal units the base case keeps.
			d.Burden = UnitsMgr.ConvertExternal((double)spinBurden.Value, UnitType.Distance);
			// With the ratio locked, spacing follows burden whatever the spacing box shows: burden
			// 4 and ratio 1.25 give spacing 5.
			d.Spacing = checkRatio.Checked ? d.Burden * (double)spinRatio.Value : UnitsMgr.ConvertExternal((double)spinSpacing.Value, UnitType.Distance);
			d.Staggered = chkStaggered.Checked;
			d.Subdrill = UnitsMgr.ConvertExternal((double)spinSubdrill.Value, UnitType.Distance);
			d.HoleAngle = UnitsMgr.ConvertExternal((double)spinHoleAngle.Value, UnitType.Angle);
			d.Diameter = UnitsMgr.ConvertExternal((double)spinDiameter.Value, UnitType.HoleDiameterMM);
			d.BenchHeight = UnitsMgr.ConvertExternal((double)spinFaceHeight.Value, UnitType.Distance);
			d.DrillAccuracySD = UnitsMgr.ConvertExternal((double)editSDDrillAccuracy.Value, UnitType.Distance);
			// The Swebrec boxes feed the base case only in SpecifyParameters mode. In
			// CalculateFromRock mode the three stored values are zeroed. In CalibrateFromData mode
			// the fitted values are left as they are.
			if (_BaseCase.ParameterMode == FragmentationParameterMode.SpecifyParameters)
			{
				_BaseCase.X50 = UnitsMgr.ConvertExternal((double)spinX50.Value, UnitType.MeshSize);
				_BaseCase.MaxSize = UnitsMgr.ConvertExternal((double)spinMaxSize.Value, UnitType.MeshSize);
				_BaseCase.Undulation = (double)spinUndulationParameter.Value;
			}
			else if (_BaseCase.ParameterMode == FragmentationParameterMode.CalculateFromRock)
				_BaseCase.X50 = _BaseCase.MaxSize = _BaseCase.Undulation = 0;
			// Keeps the loading's diameter equal to the hole diameter just read.
			if (d.Loading != null)
				d.Loading.Diameter = d.Diameter;
			_Blast.IsDirty = true;
		}

		/// <summary>
		/// Converts values for the spin editors: NaN and infinities become 0, and other values are
		/// rounded to four decimals, so 1.234567 gives 1.2346.
		/// </summary>
		private static decimal Dec(double v)
		{
			return double.IsNaN(v) || double.IsInfinity(v) ? 0m : (decimal)Math.Round(v, 4);
		}

		/// <summary>Any set-up value changed by the user: the base case follows and its curve is redrawn.</summary>
		private void SetupValueChanged(object sender, EventArgs e)
		{
			// Code-driven changes and a form in error are ignored.
			if (_ManualSet || _HasError)
				return;
			// Burden, spacing and ratio are tied. With the ratio box checked, spacing is
			// recomputed (burden 4 × ratio 1.25 = 5); otherwise the ratio is (spacing 5 / burden 4
			// = 1.25). The flag stops these writes from re-entering this handler.
			if (sender == checkRatio || sender == spinBurden || sender == spinRatio || sender == spinSpacing)
			{
				_ManualSet = true;
				if (checkRatio.Checked)
					spinSpacing.Value = Dec((double)spinBurden.Value * (double)spinRatio.Value);
				else if (spinBurden.Value > 0)
					spinRatio.Value = Dec((double)spinSpacing.Value / (double)spinBurden.Value);
				_ManualSet = false;
			}
			// The order matters: the base case is read first, because the loading length, the
			// Swebrec estimates and the curve are all derived from it.
			ReadControls();
			SetLoadingChartLength();
			// In the other two modes the shown parameters are derived from the base case, so they
			// are refreshed. In SpecifyParameters mode they are the user's own input and are left
			// alone.
			if (_BaseCase.ParameterMode != FragmentationParameterMode.SpecifyParameters)
				ShowSwebrecParameters();
			PopulateGraphFromModel();
			UpdateEnableState();
		}

		/// <summary>The three parameter sources act as radio buttons.</summary>
		private void ParameterMode_CheckedChanged(object sender, EventArgs e)
		{
			// Unchecking events are ignored, so only the box being turned on sets the mode.
			if (_ManualSet || _HasError || !((CheckEdit)sender).Checked)
				return;
			_BaseCase.ParameterMode = sender == radSpecifyParameters ? FragmentationParameterMode.SpecifyParameters
				: sender == radCalibrateFromData ? FragmentationParameterMode.CalibrateFromData : FragmentationParameterMode.CalculateFromRock;
			// SetControls re-checks the boxes from the new mode under the flag, which clears the
			// other two without recursion.
			SetControls();
			SetupValueChanged(sender, e);
		}

		private void comboRock_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Ignores code-driven changes and any selection that is not a rock class.
			if (_ManualSet || _HasError || !(comboRock.SelectedItem is RMRockClass rock))
				return;
			_BaseCase.Rock = rock;
			SetupValueChanged(sender, e);
		}

		/// <summary>Copies the library's current values of the base case's rock into it.</summary>
		private void btnUpdateBaseCaseFromLibrary_Click(object sender, EventArgs e)
		{
			// The library rock is matched by GlobalId first, then by name when no rock has the
			// same id. Nothing happens when neither matches.
			RMRockClass lib = _RockClassMgr.Rocks.FirstOrDefault(x => x.GlobalId == _Rock?.GlobalId) ?? _RockClassMgr.Rocks.FirstOrDefault(x => x.Name == _Rock?.Name);
			if (lib == null)
				return;
			// The base case gets a new RMRockClass holding the library rock's values, not the
			// library's instance itself.
			_BaseCase.Rock = new RMRockClass { GlobalId = lib.GlobalId, Name = lib.Name, Density = lib.Density, UCS = lib.UCS, YoungsModulus = lib.YoungsModulus, RockFactor = lib.RockFactor };
			SetControls();
			SetupValueChanged(sender, e);
		}

		/// <summary>Edits the rock library in a grid: one row per rock class; the library is saved on OK.</summary>
		private void btnRockManager_Click(object sender, EventArgs e)
		{
			// The grid edits copies of the library rocks, so Cancel leaves the library as it was.
			var rows = new System.ComponentModel.BindingList<RMRockClass>(_RockClassMgr.Rocks.Select(r => new RMRockClass
			{ GlobalId = r.GlobalId, Name = r.Name, Density = r.Density, UCS = r.UCS, YoungsModulus = r.YoungsModulus, RockFactor = r.RockFactor }).ToList());
			using (var dlg = new XtraForm { Text = btnRockManager.Text.TrimEnd('.'), Size = new Size(620, 380), StartPosition = FormStartPosition.CenterParent })
			{
				// Rows added or deleted in the grid go straight into the binding list.
				var grid = new DataGridView { Dock = DockStyle.Fill, DataSource = rows, AllowUserToAddRows = true, AllowUserToDeleteRows = true };
				var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
				var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
				var bottom = new Panel { Dock = DockStyle.Bottom, Height = 32 };
				bottom.Controls.AddRange(new Control[] { ok, cancel });
				dlg.Controls.AddRange(new Control[] { grid, bottom });
				dlg.AcceptButton = ok;
				dlg.CancelButton = cancel;
				// GlobalId is hidden once the grid has bound its columns, so it cannot be edited.
				grid.DataBindingComplete += (s, a) => { if (grid.Columns["GlobalId"] != null) grid.Columns["GlobalId"].Visible = false; };
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
			}
			// After OK the library's rocks are replaced wholesale by the grid rows. Rows with a
			// blank name are dropped.
			_RockClassMgr.Rocks.Clear();
			_RockClassMgr.Rocks.AddRange(rows.Where(r => !string.IsNullOrWhiteSpace(r.Name)));
			// Saves the library, then refreshes the combo and the grid look-up so both list the
			// new rocks.
			_RockClassMgr.UpdateLibrary();
			PopulateRockCombo();
			((DevExpress.XtraEditors.Repository.RepositoryItemLookUpEditBase)repositoryItemLookUpEdit1).DataSource = _RockClassMgr.Rocks;
			SetControls();
		}

		/// <summary>Edits the base case's loading; the loading chart and the curve follow.</summary>
		private void btnEditLoading_Click(object sender, EventArgs e)
		{
			if (_HasError)
				return;
			// The loading is given its current hole length before the editor opens.
			SetLoadingChartLength();
			// The wrapper hands the editor the base case's own loading. On OK the chart and the
			// curve are refreshed from it.
			if (frmEditLoadingDlg.Execute(this, new DomainLoading(_Domain.Loading), false, 0, null, btnEditLoading.Text.TrimEnd('.'), null))
			{
				loadingChart1.Loading = _Domain.Loading;
				loadingChart1.Refresh();
				SetupValueChanged(sender, e);
			}
		}

		/// <summary>
		/// The base case's hole length ((bench height + subdrill) along the hole's angle) given to its
		/// loading, which the chart then draws; a new loading when the base case has none.
		/// </summary>
		private void SetLoadingChartLength()
		{
			if (_HasError || _BaseCase == null)
				return;
			BaseCaseDomainClass d = _Domain;
			// A base case without a loading gets a new one with the hole diameter.
			if (d.Loading == null)
				d.Loading = new HoleLoading { Diameter = d.Diameter };
			// The hole length is (bench height + subdrill) / cos(angle), with the angle in radians
			// as Math.Cos needs. Bench 10, subdrill 1 and angle 0 give 11. The cosine is floored
			// at 0.1, so near-horizontal angles give at most ten times the vertical length.
			double cos = Math.Cos(d.HoleAngle);
			double length = (d.BenchHeight + d.Subdrill) / (cos > 0.1 ? cos : 0.1);
			// The length is written only when it differs by more than 0.001, so an unchanged
			// length is not set again.
			if (Math.Abs(d.Loading.Length - length) > 0.001)
				d.Loading.Length = length;
			loadingChart1.Loading = d.Loading;
			loadingChart1.Invalidate();
		}

		/// <summary>Shows the rock's Kuz-Ram estimate of the base case's parameters.</summary>
		private void btnCalculateFromRock_Click(object sender, EventArgs e)
		{
			// The controls are read first, so the estimate uses the values shown.
			ReadControls();
			ShowSwebrecParameters();
			PopulateGraphFromModel();
		}

		/// <summary>
		/// Takes the measured (size, percentage passing) pairs of the base-case muckpile, one pair a
		/// line (size in display units), and fits the base case's curve to them.
		/// </summary>
		private void btnConfigureDataPairs_Click(object sender, EventArgs e)
		{
			string units = UnitsMgr.UnitStr(UnitType.MeshSize);
			using (var dlg = new XtraForm { Text = btnConfigureDataPairs.Text.TrimEnd('.'), Size = new Size(360, 420), StartPosition = FormStartPosition.CenterParent })
			{
				var prompt = new Label { Dock = DockStyle.Top, Height = 34, Text = $"{StrResources.stMeshSize} ({units}) and {StrResources.stPercentPassing} (%), one pair a line:" };
				var memo = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical,
					Text = string.Join(Environment.NewLine, _BaseCase.DataPairs.Select(p => UnitsMgr.Convert(p.Size, UnitType.MeshSize).ToString("G6") + " " + p.Passing.ToString("G6"))) };
				var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
				var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
				var bottom = new Panel { Dock = DockStyle.Bottom, Height = 32 };
				bottom.Controls.AddRange(new Control[] { ok, cancel });
				dlg.Controls.AddRange(new Control[] { memo, prompt, bottom });
				dlg.CancelButton = cancel;
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				var pairs = new List<FragmentationDataPair>();
				// Each line is split on spaces, tabs, semicolons or commas. A line without two
				// numbers at its start is skipped silently. "100 50" gives size 100 in display
				// units with 50 % passing.
				foreach (string line in memo.Lines)
				{
					string[] parts = line.Split(new[] { ' ', '\t', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length >= 2 && double.TryParse(parts[0], out double size) && double.TryParse(parts[1], out double passing))
						pairs.Add(new FragmentationDataPair { Size = UnitsMgr.ConvertExternal(size, UnitType.MeshSize), Passing = passing });
				}
				// The pairs are replaced even when the list comes out empty, since the text holds
				// the full list.
				_BaseCase.DataPairs = pairs;
			}
			// A false result from Calibrate only brings a warning. The pairs are kept and the base
			// case is still marked dirty.
			if (!_BaseCase.Calibrate())
				XtraMessageBox.Show(this, "At least two pairs with different sizes and a percentage passing between 0 and 100 are needed.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			_Blast.IsDirty = true;
			SetControls();
			PopulateGraphFromModel();
		}

		private void btnSaveBaseCase_Click(object sender, EventArgs e)
		{
			// The controls are read first, so the file holds what the form shows.
			ReadControls();
			using (var dlg = new SaveFileDialog { Filter = "Base case (*.xml)|*.xml", FileName = _BaseCase.Description })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				using (var w = new XmlExtendedWriter(dlg.FileName, Encoding.UTF8))
					w.WriteRoot(_BaseCase);
			}
		}

		/// <summary>Replaces the base case by one saved to a file.</summary>
		private void btnLoadBaseCase_Click(object sender, EventArgs e)
		{
			using (var dlg = new OpenFileDialog { Filter = "Base case (*.xml)|*.xml" })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				// A file that is unreadable, or holds anything other than a SwebrecBaseCase,
				// leaves the current base case in place.
				SwebrecBaseCase baseCase = ReadFile(dlg.FileName) as SwebrecBaseCase;
				if (baseCase == null)
					return;
				// The model's base case is replaced; the controls, the loading length and the
				// curve are then rebuilt from it.
				_ModelData.BaseCase = baseCase;
			}
			_Blast.IsDirty = true;
			SetControls();
			SetLoadingChartLength();
			PopulateGraphFromModel();
		}

		/// <summary>The object saved in an XML file by XmlExtendedWriter; null (after a message) when it cannot be read.</summary>
		private object ReadFile(string fileName)
		{
			try
			{
				using (FileStream fs = File.OpenRead(fileName))
				{
					var rdr = new XmlExtendedReader(fs);
					// The reader is given the classes of both assemblies, so it can rebuild base
					// cases, curves and loadings.
					rdr.AddAssemblyClasses(typeof(FragmentationModelling).Assembly);
					rdr.AddAssemblyClasses(typeof(HoleLoading).Assembly);
					return rdr.ReadRoot();
				}
			}
			catch (Exception ex) when (ex is IOException || ex is System.Xml.XmlException || ex is InvalidCastException || ex is UnauthorizedAccessException)
			{
				XtraMessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
		}

		#endregion

		#region Curves of the set-up page

		/// <summary>The base case's curve on the set-up chart, with the curves loaded to compare.</summary>
		private void PopulateGraphFromModel()
		{
			var curves = new List<FragmentationResultCurve>();
			// There is no base-case curve when the form is in error or has no base case. The
			// loaded curves are still drawn.
			FragmentationResultCurve baseCurve = _HasError ? null : _BaseCase?.Curve();
			if (baseCurve != null)
			{
				// The base curve is labelled with the description, or "Base case" when the
				// description is empty.
				baseCurve.HoleID = string.IsNullOrEmpty(_BaseCase.Description) ? "Base case" : _BaseCase.Description;
				curves.Add(baseCurve);
			}
			// Loaded comparison curves follow the base curve, in the order they were loaded.
			curves.AddRange(_FragmentationSeries);
			FillChart(chartSwebrecResults, curves, false);
		}

		/// <summary>Saves the base case's curve to a file, to compare with later.</summary>
		private void SaveCurve(object sender, EventArgs e)
		{
			// The controls are read first, so the saved curve matches the values shown.
			ReadControls();
			FragmentationResultCurve curve = _BaseCase?.Curve();
			if (curve == null)
				return;
			using (var dlg = new SaveFileDialog { Filter = "Fragmentation curve (*.xml)|*.xml", FileName = _BaseCase.Description })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				// The curve is named after the file, so it carries that label when loaded back for
				// comparison.
				curve.HoleID = Path.GetFileNameWithoutExtension(dlg.FileName);
				using (var w = new XmlExtendedWriter(dlg.FileName, Encoding.UTF8))
					w.WriteRoot(curve);
			}
		}

		private void mnuToolsLoadFragmentationCurve_ItemClick(object sender, ItemClickEventArgs e)
		{
			using (var dlg = new OpenFileDialog { Filter = "Fragmentation curve (*.xml)|*.xml" })
			{
				// Only a FragmentationResultCurve is accepted. BuildPoints is called on it before
				// it is charted.
				if (dlg.ShowDialog(this) != DialogResult.OK || !(ReadFile(dlg.FileName) is FragmentationResultCurve curve))
					return;
				curve.BuildPoints();
				_FragmentationSeries.Add(curve);
			}
			PopulateGraphFromModel();
			UpdateEnableState();
		}

		/// <summary>Takes away the last curve loaded.</summary>
		private void mnuToolsRemoveFragmentationCurve_ItemClick(object sender, ItemClickEventArgs e)
		{
			// With no loaded curves the chart is simply redrawn.
			if (_FragmentationSeries.Count > 0)
				_FragmentationSeries.RemoveAt(_FragmentationSeries.Count - 1);
			PopulateGraphFromModel();
			UpdateEnableState();
		}

		/// <summary>
		/// One series a curve, in display units. The graph scale (linear, log size, log-log) plots
		/// log10 of the scaled values; transposed, the percentage passing is the argument.
		/// </summary>
		private void FillChart(ChartControl chart, List<FragmentationResultCurve> curves, bool resultsGraph)
		{
			// LogLinear takes log10 of the size only, LogLog takes log10 of both values, and
			// otherwise both are plotted as they are.
			bool logSize = chkGraphingModeLogLinear.Checked || chkGraphingModeLogLog.Checked, logPassing = chkGraphingModeLogLog.Checked;
			// Only the results graph is ever transposed, following the horizontal crosshair
			// option.
			bool transpose = resultsGraph && mnuHorizontalCrosshair.Checked;
			// The chart's first existing series lends its name and crosshair pattern to the new
			// series.
			var template = chart.Series.FirstOrDefault();
			var series = new List<Series>();
			// Curves with no sizes add no series.
			foreach (FragmentationResultCurve c in curves.Where(x => x.Sizes.Length > 0))
			{
				var pts = new List<CurvePoint>();
				for (int i = 0; i < c.Sizes.Length; i++)
				{
					double size = UnitsMgr.Convert(c.Sizes[i], UnitType.MeshSize), passing = c.Passing[i];
					// Points that cannot be logged (zero or negative values) are dropped. In
					// log-size mode, 100 mm plots at 2.
					if ((logSize && size <= 0) || (logPassing && passing <= 0))
						continue;
					size = logSize ? Math.Log10(size) : size;
					passing = logPassing ? Math.Log10(passing) : passing;
					// When transposed, the percentage passing becomes the argument and the size
					// becomes the value.
					pts.Add(transpose ? new CurvePoint { Size = passing, Passing = size } : new CurvePoint { Size = size, Passing = passing });
				}
				var s = new Series { Name = c.HoleID, DataSource = pts, ArgumentDataMember = "Size", ArgumentScaleType = ScaleType.Numerical,
					View = new ScatterLineSeriesView { MarkerVisibility = DevExpress.Utils.DefaultBoolean.False }, LabelsVisibility = DevExpress.Utils.DefaultBoolean.False,
					CrosshairLabelPattern = template?.CrosshairLabelPattern };
				s.ValueDataMembers.Add("Passing");
				series.Add(s);
			}
			// An empty chart still gets one empty series with the first series' name and pattern.
			if (series.Count == 0)
				series.Add(new Series { Name = template?.Name ?? "", CrosshairLabelPattern = template?.CrosshairLabelPattern });
			// All series are replaced at once.
			chart.SeriesSerializable = series.ToArray();
			var dg = (XYDiagram)chart.Diagram;
			string sizeTitle = string.Format(StrResources.stFragmentationMapMeshSizeAxisTitle, UnitsMgr.UnitStr(UnitType.MeshSize)) + (logSize ? " (log10)" : "");
			string passTitle = "%" + (logPassing ? " (log10)" : "");
			// Axis titles swap along with the data when the graph is transposed.
			dg.AxisX.Title.Text = transpose ? passTitle : sizeTitle;
			dg.AxisY.Title.Text = transpose ? sizeTitle : passTitle;
			chart.Invalidate();
		}

		private void GraphMode_ItemClick(object sender, ItemClickEventArgs e)
		{
			// Both graphs share the scale options, so both are rebuilt; the results graph only
			// when there are results.
			PopulateGraphFromModel();
			if (_CalculationsOK)
				PopulateResultsGraph();
		}

		#endregion

		#region Calculation

		private bool DataModelHasResults()
		{
			// True only with at least one hole result and an overall curve.
			return _ModelData?.Results?.HoleResults != null && _ModelData.Results.HoleResults.Count > 0 && _ModelData.Results.Overall != null;
		}

		/// <summary>
		/// Predicts every hole's fragmentation from the base case, on the calculating page; on
		/// success the results map shows them, otherwise the page keeps the reason.
		/// </summary>
		private void btnCalculate_Click(object sender, EventArgs e)
		{
			if (_HasError)
				return;
			// The controls are read first, so the calculation uses what they show.
			ReadControls();
			memoCalculating.Text = "";
			TSCalculating.PageVisible = true;
			xtraTabControl1.SelectedTabPage = TSCalculating;
			_ConsoleOut.WriteLine($"{DateTime.Now:T}  {_Blast.GetHoleList().Count} holes, rock {_Rock?.Name}");
			// DoEvents lets the calculating page and the first console line paint before the
			// calculation blocks the UI thread.
			Application.DoEvents();
			Cursor = Cursors.WaitCursor;
			bool ok;
			string error;
			try
			{
				// The finally restores the cursor even if Calculate throws.
				ok = _ModelData.Calculate(_Blast, out error);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			// On failure the reason stays on the calculating page, and the result pages stay
			// hidden.
			if (!ok)
			{
				_ConsoleOut.WriteLine(error);
				UpdateEnableState();
				return;
			}
			FragmentationResultSet r = _ModelData.Results;
			// Reports X50, the size 80 % passes (X80) and Xmax of the overall curve, in display
			// units with no decimals.
			_ConsoleOut.WriteLine($"{r.HoleResults.Count} holes predicted. X50 {UnitsMgr.DisplayStrWithUnits(r.Overall.X50, UnitType.MeshSize, "F0")}, " +
				$"X80 {UnitsMgr.DisplayStrWithUnits(r.Overall.SizePassing(80), UnitType.MeshSize, "F0")}, Xmax {UnitsMgr.DisplayStrWithUnits(r.Overall.XMax, UnitType.MeshSize, "F0")}");
			_Blast.IsDirty = true;
			// Set before the map is built, because the hole colours in ViewObjects, the labels and
			// the legend are drawn only while it is true.
			_CalculationsOK = true;
			TSResultsMap.PageVisible = TSResultsGraph.PageVisible = true;
			TSCalculating.PageVisible = false;
			// The triangulation is rebuilt before the map, so the mouse lookups use the holes as
			// they are now.
			BuildDelaunay();
			PopulateMapData();
			PopulateResultsGraph();
			UpdateScreenData();
			xtraTabControl1.SelectedTabPage = TSResultsMap;
			glControl.ZoomAll();
			UpdateEnableState();
		}

		/// <summary>Forgets the results: back to the set-up page.</summary>
		private void ClearResults(object sender, ItemClickEventArgs e)
		{
			// Nothing is cleared unless the user answers Yes.
			if (XtraMessageBox.Show(this, mnuClearResultsMap.Caption + "?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			// The results, the flag and the map data are all dropped, so the holes draw white and
			// the result pages are hidden.
			_ModelData.Results = null;
			_CalculationsOK = false;
			mapResults = null;
			mapColors.Clear();
			_Blast.IsDirty = true;
			xtraTabControl1.SelectedTabPage = TSSetup;
			TSResultsMap.PageVisible = TSResultsGraph.PageVisible = false;
			UpdateScreenData();
			UpdateEnableState();
		}

		#endregion

		#region Results map

		/// <summary>The value mapped for each hole with a result and its colour along the finest-coarsest range.</summary>
		private void PopulateMapData()
		{
			// A new list each time, so results removed since the last build do not linger.
			mapResults = new List<MapResult>();
			mapColors.Clear();
			FragmentationResultSet r = _ModelData?.Results;
			// Shown in the short general date-time format. The default DateTime value means no
			// timestamp.
			modelCalculatedAt = r == null || r.CalculatedAt == default(DateTime) ? null : r.CalculatedAt.ToString("g");
			lblCalculatedAt.Text = modelCalculatedAt ?? "";
			if (r == null || _Blast == null)
				return;
			// The colours and the optional range come from the result set; null sizes mean the
			// range follows the results.
			_FinestColor = Color.FromArgb(r.MappingFinestColor);
			_CoarsestColor = Color.FromArgb(r.MappingCoarsestColor);
			_FinestSize = r.MappingFinestSize;
			_CoarsestSize = r.MappingCoarsestSize;
			// Holes are keyed by Guid; when two share one, the first is kept.
			Dictionary<Guid, SPHole> holes = _Blast.GetHoleList().GroupBy(h => h.Guid).ToDictionary(g => g.Key, g => g.First());
			// Results whose hole is no longer in the blast are skipped, so mapResults may hold
			// fewer entries than HoleResults.
			foreach (FragmentationResultCurve curve in r.HoleResults)
				if (holes.TryGetValue(curve.HoleGuid, out SPHole hole))
					mapResults.Add(new MapResult { Hole = hole, Value = r.MappedValue(curve) });
			// The range is taken once all values are known, since it may come from their minimum
			// and maximum.
			GetMapRange(out double fine, out double coarse);
			foreach (MapResult m in mapResults)
			{
				m.Color = MapColor(m.Value, fine, coarse);
				// mapColors is the table ViewObjects reads for each hole's colour.
				mapColors[m.Hole] = m.Color;
			}
			glControl.InvalidateView();
		}

		/// <summary>
		/// The mapped values given the finest and the coarsest colour: the set ones, else the range
		/// of the results (finest the smallest size, or the largest percentage passing).
		/// </summary>
		private void GetMapRange(out double fine, out double coarse)
		{
			// bySize is true in every mode except SizePassing. With no set range, sizes of 80 to
			// 200 give fine 80 and coarse 200. Percentages of 40 to 90 in SizePassing mode give
			// fine 90 and coarse 40, because a higher percentage passing is finer.
			bool bySize = _ModelData?.Results?.MappingMode != FragmentationMappingMode.SizePassing;
			// With no results both ends are 0.
			double lo = mapResults != null && mapResults.Count > 0 ? mapResults.Min(x => x.Value) : 0, hi = mapResults != null && mapResults.Count > 0 ? mapResults.Max(x => x.Value) : 0;
			fine = _FinestSize ?? (bySize ? lo : hi);
			coarse = _CoarsestSize ?? (bySize ? hi : lo);
		}

		private Color MapColor(double value, double fine, double coarse)
		{
			// t is the value's position from fine to coarse, clamped to 0–1; equal ends give the
			// middle colour. Fine 80, coarse 200 and value 140 give t 0.5. Fine above coarse works
			// too, since the division changes sign.
			double t = Math.Abs(coarse - fine) < 1e-12 ? 0.5 : Math.Max(0, Math.Min(1, (value - fine) / (coarse - fine)));
			// Each ARGB channel is blended linearly and rounded: channel ends 0 and 255 at t 0.5
			// give 128.
			Func<int, int, int> mix = (a, b) => (int)Math.Round(a + (b - a) * t);
			return Color.FromArgb(mix(_FinestColor.A, _CoarsestColor.A), mix(_FinestColor.R, _CoarsestColor.R), mix(_FinestColor.G, _CoarsestColor.G), mix(_FinestColor.B, _CoarsestColor.B));
		}

		private string FormatMapped(double value)
		{
			// SizePassing mode maps percentages. Every other mode maps sizes, shown in display
			// units, as whole numbers when metric and with two decimals otherwise.
			if (_ModelData?.Results?.MappingMode == FragmentationMappingMode.SizePassing)
				return value.ToString("F0") + "%";
			return UnitsMgr.DisplayStrWithUnits(value, UnitType.MeshSize, UnitsMgr.IsMetric ? "F0" : "F2");
		}

		/// <summary>The overall curve on the results graph, with the curves of the selected holes.</summary>
		private void PopulateResultsGraph()
		{
			FragmentationResultSet r = _ModelData?.Results;
			var curves = new List<FragmentationResultCurve>();
			if (r?.Overall != null)
			{
				// The overall curve is labelled with the results tab's caption.
				r.Overall.HoleID = TSResultsGraph.Text;
				curves.Add(r.Overall);
				// Hole results are matched to holes by Guid.
				var selected = new HashSet<Guid>(_Blast.GetHoleList(true).Select(h => h.Guid));
				// At most ten hole curves are added, in HoleResults order, after the overall
				// curve.
				curves.AddRange(r.HoleResults.Where(c => selected.Contains(c.HoleGuid)).Take(10));
			}
			FillChart(chartResultsGraph, curves, true);
		}

		/// <summary>Brings the labels, captions, mapping settings and the map up to date with the results.</summary>
		private void UpdateScreenData()
		{
			if (_HasError || _ModelData == null)
				return;
			FragmentationResultSet r = _ModelData.Results;
			// The flag keeps the tool bar colour pickers' change handler from writing these
			// colours back as a user edit.
			_ManualSet = true;
			try
			{
				if (r != null)
				{
					mnuFinestColor.EditValue = Color.FromArgb(r.MappingFinestColor);
					mnuCoarsestColor.EditValue = Color.FromArgb(r.MappingCoarsestColor);
				}
			}
			finally
			{
				_ManualSet = false;
			}
			// The map data and colours are rebuilt even without results, which clears them.
			PopulateMapData();
			SetExportResultsTooltip();
			glControl.InvalidateView();
		}

		/// <summary>Trackbar position of an indicator size (INDICATOR_SCALE positions a metre), within the trackbar's range.</summary>
		private int SetIndicatorSize(double size)
		{
			// The size is scaled to trackbar positions, rounded to the nearest one, then clamped
			// to the trackbar's minimum and maximum.
			int pos = (int)Math.Round(size * INDICATOR_SCALE);
			return Math.Max(clickableTrackBarControl1.Minimum, Math.Min(clickableTrackBarControl1.Maximum, pos));
		}

		private void clickableTrackBarControl1_ValueChanged(object sender, EventArgs e)
		{
			if (_Blast == null)
				return;
			// The inverse of SetIndicatorSize, kept in the blast's user settings and picked up at
			// the next redraw.
			_Blast.UserSettings.FragmentationIndicatorSize = clickableTrackBarControl1.Value / INDICATOR_SCALE;
			glControl.InvalidateView();
		}

		/// <summary>
		/// A plan triangulation of the hole collars: the hole under the mouse is the one whose zone
		/// of influence (nearest collar) holds it, found by walking the triangulation's edges. The
		/// blast's collar bounds are kept to outline the map.
		/// </summary>
		private void BuildDelaunay()
		{
			// Everything is cleared first, so a skipped or failed build leaves no stale lookup and
			// HoleAt returns null.
			_Delaunay = null;
			_DelaunayLookup.Clear();
			_DelaunayNeighbours = null;
			_DelaunayHoles = null;
			if (_HasError || _Blast == null)
				return;
			List<SPHole> holes = _Blast.GetHoleList();
			// The bounds are kept even for one or two holes, which get no triangulation but are
			// still outlined.
			_BlastBounds = holes.Count > 0 ? _Blast.GetBlastBounds(true) : null;
			// Fewer than three collars cannot make a triangle.
			if (holes.Count < 3)
				return;
			try
			{
				// Built from the collar coordinates. Any failure other than running out of memory
				// leaves no triangulation.
				_Delaunay = new EVDelaunay(holes.Select(h => new T3DVector(h.Coords)).ToList(), true);
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				_Delaunay = null;
				return;
			}
			// Holes are matched to triangulation points by plan distance, not by list index.
			int n = _Delaunay.NumPoints;
			_DelaunayHoles = new SPHole[n];
			_DelaunayNeighbours = Enumerable.Range(0, n).Select(i => new List<int>()).ToArray();
			foreach (SPHole hole in holes)
			{
				// Each hole is matched to its nearest point, which costs holes × points distance
				// checks. When two holes fall on one point, the first keeps it in _DelaunayHoles.
				int best = NearestPoint(hole.Coords, Enumerable.Range(0, n));
				_DelaunayLookup[hole] = best;
				if (_DelaunayHoles[best] == null)
					_DelaunayHoles[best] = hole;
			}
			// Each valid triangle links its three corners both ways, and the Contains check keeps
			// each list free of duplicates. GetV takes vertex numbers 1 to 3.
			foreach (BaseTriangle t in _Delaunay.Triangles.Where(x => x.IsValid()))
				for (int j = 1; j <= 3; j++)
					for (int k = 1; k <= 3; k++)
						if (j != k && !_DelaunayNeighbours[t.GetV(j)].Contains(t.GetV(k)))
							_DelaunayNeighbours[t.GetV(j)].Add(t.GetV(k));
		}

		/// <summary>
		/// Compares squared plan distances; elevation is ignored and no square root is needed. The
		/// earlier candidate wins a tie, and -1 is returned for an empty set.
		/// </summary>
		private int NearestPoint(T3DVector p, IEnumerable<int> candidates)
		{
			int best = -1;
			double bestD = double.MaxValue;
			foreach (int i in candidates)
			{
				T3DVector q = _Delaunay.GetWorldPoint(i);
				double d = (q.X - p.X) * (q.X - p.X) + (q.Y - p.Y) * (q.Y - p.Y);
				if (d < bestD)
				{
					bestD = d;
					best = i;
				}
			}
			return best;
		}

		/// <summary>The hole whose zone of influence holds the point; null off the triangulated area.</summary>
		private SPHole HoleAt(T3DVector p)
		{
			if (_Delaunay == null)
				return null;
			int tri = -1;
			// CalcElevation serves only to find the triangle under the point. False or a negative
			// index means the point lies outside the triangulated area.
			if (!_Delaunay.CalcElevation(new T3DVector(p), ref tri) || tri < 0)
				return null;
			// A greedy walk from a corner of that triangle: move to whichever neighbour is nearer
			// the point. On a Delaunay triangulation this ends at the nearest collar, whose zone
			// of influence holds the point.
			int cur = _Delaunay.Triangles[tri].GetV(1);
			while (true)
			{
				// The current point is a candidate too, listed last. When it is chosen, the walk
				// stops.
				int next = NearestPoint(p, _DelaunayNeighbours[cur].Concat(new[] { cur }));
				if (next == cur)
					break;
				cur = next;
			}
			// Null for a point that no hole was matched to.
			return _DelaunayHoles[cur];
		}

		/// <summary>The mouse position and, over the blast, the hole there and its mapped value.</summary>
		private void glControl_MouseMove(object sender, MouseEventArgs e)
		{
			if (_Blast == null || _HasError)
				return;
			// Null when the screen position does not map into the world.
			T3DVector p = glControl.ScreenToWorld(e.Location);
			if (p == null)
				return;
			string text = $"X {p.X:F2}  Y {p.Y:F2}";
			SPHole hole = HoleAt(p);
			if (hole != null)
			{
				text += "   " + hole.HoleID;
				// Values are shown only after a successful calculation. The lookup is a linear
				// search through the results on each mouse move.
				MapResult m = _CalculationsOK ? mapResults?.FirstOrDefault(x => x.Hole == hole) : null;
				if (m != null)
					text += ": " + FormatMapped(m.Value);
			}
			lblMouseCoordinates.Text = text;
		}

		/// <summary>Outlines the blast's collar bounds under the holes.</summary>
		private void BeforeRender(EVOpenGLControl openGLControl)
		{
			if (_Blast == null || _BlastBounds == null)
				return;
			// The current colour and line width are saved and restored, so the outline does not
			// change the drawing that follows.
			GL.PushAttrib(AttribMask.CurrentBit | AttribMask.LineBit);
			GL.LineWidth(1);
			GL.Color3(openGLControl.GetColor(Color.Gray));
			// Polylines with fewer than two points are skipped; closed ones are drawn as loops.
			foreach (EVPolyline poly in _BlastBounds.Where(x => x != null && x.CoordsList.Count > 1))
			{
				GL.Begin(poly.Closed ? PrimitiveType.LineLoop : PrimitiveType.LineStrip);
				foreach (T3DVector pt in poly.CoordsList)
					GL.Vertex3(openGLControl.WorldToVector3(pt));
				GL.End();
			}
			GL.PopAttrib();
		}

		/// <summary>Each mapped hole's value beside it and, top left, the legend: the mapped quantity and the colour scale.</summary>
		private void AfterRender(EVOpenGLControl openGLControl)
		{
			if (_Blast == null || !_CalculationsOK || mapResults == null || _ModelData?.Results == null)
				return;
			Color text = openGLControl.GetColor(Color.Black);
			// Only visible holes get a value label.
			foreach (MapResult m in mapResults.Where(x => x.Hole.IsVisible()))
				openGLControl.DrawString(FormatMapped(m.Value), m.Hole.Coords, text);

			FragmentationResultSet r = _ModelData.Results;
			// The title names the mapped quantity: in PercentagePassing mode the size passing the
			// set percentage, otherwise the percentage passing the set size.
			string title = r.MappingMode == FragmentationMappingMode.PercentagePassing
				? $"{StrResources.stSizePassing} ({r.MappingPercentagePassing:F0}%)"
				: $"{StrResources.stPercentPassing1} ({UnitsMgr.DisplayStrWithUnits(r.MappingSizePassing, UnitType.MeshSize, UnitsMgr.IsMetric ? "F0" : "F2")})";
			GetMapRange(out double fine, out double coarse);
			// Legend positions are in pixels with y growing upward. top starts half a row below
			// the control's top edge and moves down a row per line. With 15: x 45, swatch radius
			// 5.
			int x = 3 * LEGEND_LINE_HEIGHT, half = LEGEND_LINE_HEIGHT / 2 - 2, top = openGLControl.Height - LEGEND_LINE_HEIGHT / 2;
			openGLControl.SaveTextPrintFont();
			openGLControl.SetTextPrintFont(8.25f, FontStyle.Regular);
			openGLControl.DrawString(title, new Point(x - half, top), text);
			top -= LEGEND_LINE_HEIGHT;
			// MAP_MAX_SCALE_INTERVALS + 1 evenly spaced values from fine to coarse, both ends
			// included. Value i is fine + (coarse − fine)·i / MAP_MAX_SCALE_INTERVALS, each paired
			// with its colour and text.
			var entries = Enumerable.Range(0, MAP_MAX_SCALE_INTERVALS + 1)
				.Select(i => fine + (coarse - fine) * i / MAP_MAX_SCALE_INTERVALS)
				.Select(v => Tuple.Create(MapColor(v, fine, coarse), FormatMapped(v))).ToList();
			// The white "No result" swatch is added only when some hole has no mapped value.
			if (mapResults.Count < _Blast.GetHoleList().Count)
				entries.Add(Tuple.Create(Color.White, "No result"));
			foreach (var entry in entries)
			{
				int y = top - LEGEND_LINE_HEIGHT / 2;
				// A filled swatch in the entry's colour, then an outline in the text colour,
				// centred half a row below the text line.
				GL.Color4(openGLControl.GetColor(entry.Item1));
				openGLControl.DrawCircle2D(x, y, half, true);
				GL.Color3(text);
				openGLControl.DrawCircle2D(x, y, half, false);
				openGLControl.DrawString(entry.Item2, new Point(x + LEGEND_LINE_HEIGHT, top), text);
				top -= LEGEND_LINE_HEIGHT;
			}
			// Records how far down from the top the legend reaches.
			_LeftTopLegendOffset = openGLControl.Height - top;
			openGLControl.RestoreTextPrintFont();
		}

		#endregion

		#region Mapping settings

		/// <summary>Shows the mapping settings in the drop-down and remembers them, for Cancel.</summary>
		private void mnuMappingSettings_ItemClick(object sender, ItemClickEventArgs e)
		{
			FragmentationResultSet r = _ModelData?.Results;
			if (r == null)
				return;
			// These values are kept so that Cancel, or closing the drop-down by clicking
			// elsewhere, can put them back.
			_SaveFinestColor = Color.FromArgb(r.MappingFinestColor);
			_SaveCoarsestColor = Color.FromArgb(r.MappingCoarsestColor);
			_SaveFinestSize = r.MappingFinestSize;
			_SaveCoarsestSize = r.MappingCoarsestSize;
			_SaveFragmentationIndicatorSize = clickableTrackBarControl1.Value;
			_UserCloseSettingsPopup = false;
			// The handler is removed before it is added, so reopening the drop-down never attaches
			// it twice.
			if (popupMappingSettings.Parent is ToolStripDropDown drop)
			{
				drop.Closed -= MappingSettingsClosed;
				drop.Closed += MappingSettingsClosed;
			}
			// The option boxes and spin editors are filled under the flag, so their change
			// handlers do nothing.
			_ManualSet = true;
			radPercentagePassingMode.Checked = r.MappingMode == FragmentationMappingMode.PercentagePassing;
			radSizePassingMode.Checked = !radPercentagePassingMode.Checked;
			spinPercentagePassing.Value = Dec(r.MappingPercentagePassing);
			spinSizePassing.Value = Dec(UnitsMgr.Convert(r.MappingSizePassing, UnitType.MeshSize));
			radZoneOfInfluenceDisplayMode.Checked = r.MappingZoneOfInfluence;
			radCircleDisplayMode.Checked = !r.MappingZoneOfInfluence;
			colorEditFinest.Color = _SaveFinestColor;
			colorEditCoarsest.Color = _SaveCoarsestColor;
			ShowRangeSizes(r.MappingMode, r.MappingFinestSize, r.MappingCoarsestSize);
			_ManualSet = false;
		}

		/// <summary>The colour range's values in the units of what is mapped (0 = the range of the results).</summary>
		private void ShowRangeSizes(FragmentationMappingMode mode, double? fine, double? coarse)
		{
			// PercentagePassing mode maps sizes, so the range is shown in mesh-size display units;
			// SizePassing mode maps percentages. A null end shows 0, meaning the results' own
			// range.
			bool bySize = mode == FragmentationMappingMode.PercentagePassing;
			labelUnitStr1.Text = labelUnitStr3.Text = bySize ? UnitsMgr.UnitStr(UnitType.MeshSize) : "%";
			spinFineSize.Value = Dec(fine.HasValue ? (bySize ? UnitsMgr.Convert(fine.Value, UnitType.MeshSize) : fine.Value) : 0);
			spinCoarseSize.Value = Dec(coarse.HasValue ? (bySize ? UnitsMgr.Convert(coarse.Value, UnitType.MeshSize) : coarse.Value) : 0);
		}

		/// <summary>The two pairs of option boxes of the drop-down act as radio buttons.</summary>
		private void MappingOption_CheckedChanged(object sender, EventArgs e)
		{
			// Code-driven changes and uncheck events are ignored.
			if (_ManualSet || !((CheckEdit)sender).Checked)
				return;
			_ManualSet = true;
			// Each pair acts as radio buttons: checking one clears its partner. Changing the mode
			// also sets both range boxes to 0, since values in the old units would be meaningless
			// in the new ones.
			if (sender == radPercentagePassingMode || sender == radSizePassingMode)
			{
				(sender == radPercentagePassingMode ? radSizePassingMode : radPercentagePassingMode).Checked = false;
				ShowRangeSizes(radPercentagePassingMode.Checked ? FragmentationMappingMode.PercentagePassing : FragmentationMappingMode.SizePassing, null, null);
			}
			else
				(sender == radCircleDisplayMode ? radZoneOfInfluenceDisplayMode : radCircleDisplayMode).Checked = false;
			// The flag is cleared only after the partner box is unchecked, so that change is
			// ignored.
			_ManualSet = false;
		}

		private void btnMappingSettingsApply_Click(object sender, EventArgs e)
		{
			FragmentationResultSet r = _ModelData?.Results;
			if (r != null)
			{
				r.MappingMode = radSizePassingMode.Checked ? FragmentationMappingMode.SizePassing : FragmentationMappingMode.PercentagePassing;
				// The percentage is clamped to 1–99: 0 becomes 1 and 100 becomes 99.
				r.MappingPercentagePassing = Math.Max(1, Math.Min(99, (double)spinPercentagePassing.Value));
				r.MappingSizePassing = UnitsMgr.ConvertExternal((double)spinSizePassing.Value, UnitType.MeshSize);
				r.MappingZoneOfInfluence = radZoneOfInfluenceDisplayMode.Checked;
				r.MappingFinestColor = colorEditFinest.Color.ToArgb();
				r.MappingCoarsestColor = colorEditCoarsest.Color.ToArgb();
				bool bySize = r.MappingMode == FragmentationMappingMode.PercentagePassing;
				// A range box at 0 or less stores null, so that end follows the results. Sizes are
				// converted from display units; percentages are kept as they are.
				Func<decimal, double?> range = v => v <= 0 ? (double?)null : bySize ? UnitsMgr.ConvertExternal((double)v, UnitType.MeshSize) : (double)v;
				r.MappingFinestSize = range(spinFineSize.Value);
				r.MappingCoarsestSize = range(spinCoarseSize.Value);
				_Blast.IsDirty = true;
			}
			// Marks the close as the user's, so MappingSettingsClosed does not restore the old
			// settings over the ones just applied.
			CloseMappingSettings();
			UpdateScreenData();
			PopulateResultsGraph();
		}

		/// <summary>Puts back the settings the drop-down opened with.</summary>
		private void btnMappingSettingsCancel_Click(object sender, EventArgs e)
		{
			RestoreMappingSettings();
			CloseMappingSettings();
		}

		private void RestoreMappingSettings()
		{
			FragmentationResultSet r = _ModelData?.Results;
			if (r == null)
				return;
			// Only the colours, the range and the indicator size are put back. The mode, the
			// percentages and the display mode reach the results only through Apply.
			r.MappingFinestColor = _SaveFinestColor.ToArgb();
			r.MappingCoarsestColor = _SaveCoarsestColor.ToArgb();
			r.MappingFinestSize = _SaveFinestSize;
			r.MappingCoarsestSize = _SaveCoarsestSize;
			clickableTrackBarControl1.Value = _SaveFragmentationIndicatorSize;
			UpdateScreenData();
		}

		private void CloseMappingSettings()
		{
			// Set before closing, because MappingSettingsClosed reads it when the drop-down
			// closes.
			_UserCloseSettingsPopup = true;
			(popupMappingSettings.Parent as ToolStripDropDown)?.Close();
		}

		/// <summary>A drop-down closed by clicking elsewhere is a Cancel.</summary>
		private void MappingSettingsClosed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			// Any close not made through Apply or Cancel counts as Cancel.
			if (!_UserCloseSettingsPopup)
				RestoreMappingSettings();
			// Reset so that the next close by clicking elsewhere again counts as Cancel.
			_UserCloseSettingsPopup = false;
		}

		private void btnResetColorsToDefaults_Click(object sender, EventArgs e)
		{
			// Only the drop-down's controls change; the results take the new values on Apply.
			colorEditFinest.Color = Color.FromArgb(FragmentationResultSet.DEFAULT_MAPPING_FINESTCOLOR);
			colorEditCoarsest.Color = Color.FromArgb(FragmentationResultSet.DEFAULT_MAPPING_COARSESTCOLOR);
			// 0 in both boxes means the colour range follows the results.
			spinFineSize.Value = spinCoarseSize.Value = 0;
		}

		/// <summary>The colour pickers of the tool bar set the map's finest and coarsest colours at once.</summary>
		private void MapColor_EditValueChanged(object sender, EventArgs e)
		{
			FragmentationResultSet r = _ModelData?.Results;
			if (_ManualSet || r == null)
				return;
			// An empty edit value, or one that is not a colour, falls back on the picker's
			// automatic colour.
			Color finest = mnuFinestColor.EditValue is Color f && !f.IsEmpty ? f : repFinestColor.AutomaticColor;
			Color coarsest = mnuCoarsestColor.EditValue is Color c && !c.IsEmpty ? c : repCoarsestColor.AutomaticColor;
			r.MappingFinestColor = finest.ToArgb();
			r.MappingCoarsestColor = coarsest.ToArgb();
			_Blast.IsDirty = true;
			// Only the map is rebuilt; the drop-down's saved colours are left unchanged.
			PopulateMapData();
		}

		private void repShowCollarsOnly_EditValueChanged(object sender, EventArgs e)
		{
			// A null edit value counts as true.
			_ShowCollarsOnly = Convert.ToBoolean(mnuShowCollarsOnly.EditValue ?? true);
			glControl.InvalidateView();
		}

		#endregion

		#region Views, copy, print and export

		private void mnuTextBigger_ItemClick(object sender, ItemClickEventArgs e)
		{
			// The view is invalidated so the new font size shows at once.
			glControl.IncreaseFontSize();
			glControl.InvalidateView();
		}

		private void mnuTextSmaller_ItemClick(object sender, ItemClickEventArgs e)
		{
			glControl.DecreaseFontSize();
			glControl.InvalidateView();
		}

		private void mnuViewPlanView_ItemClick(object sender, ItemClickEventArgs e)
		{
			glControl.SetViewPlanDown();
			glControl.ZoomAll();
		}

		/// <summary>Faces the view along the blast bearing, else across the selected (or first) baseline, else north.</summary>
		private void mnuViewSetBlastOrientation_ItemClick(object sender, ItemClickEventArgs e)
		{
			glControl.PushTransformer();
			// The view follows the blast bearing when it is used. Otherwise it follows the
			// selected baseline (or the first) turned a quarter turn to look across it, and with
			// no baselines it looks plan down.
			if (_Blast.UseBlastBearing)
				glControl.SetViewPlanSliceDir(_Blast.BlastBearing);
			else if (_Blast.Baselines.Count > 0)
				glControl.SetViewPlanSliceDir(((_Blast.Baselines.FirstOrDefault(x => x.Selected) ?? _Blast.Baselines[0]) as SPBaseline).HorizontalAngle + Math.PI / 2.0);
			else
				glControl.SetViewPlanDown();
			glControl.ZoomAll();
		}

		private void mnuViewResetOrientation_ItemClick(object sender, ItemClickEventArgs e)
		{
			// The view is reset to its initial orientation, then zoomed to fit the blast.
			InitialiseView();
			glControl.ZoomAll();
		}

		private void mnuCopyMap_ItemClick(object sender, ItemClickEventArgs e)
		{
			glControl.CopyToClipboard();
		}

		private static Bitmap ChartImage(ChartControl chart)
		{
			// Width and height are floored at 1, since a Bitmap cannot have a zero size. The
			// caller disposes the bitmap.
			var bmp = new Bitmap(Math.Max(1, chart.Width), Math.Max(1, chart.Height));
			chart.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
			return bmp;
		}

		private void mnuCopyGraph_ItemClick(object sender, ItemClickEventArgs e)
		{
			// The bitmap is disposed once it is on the clipboard.
			using (Bitmap bmp = ChartImage(chartResultsGraph))
				Clipboard.SetImage(bmp);
		}

		private void mnuPrintMap_ItemClick(object sender, ItemClickEventArgs e)
		{
			// The map is rendered to a bitmap that lives only for the print.
			using (Bitmap bmp = glControl.RenderToBitmap())
				PrintImage(bmp);
		}

		private void mnuPrintGraph_ItemClick(object sender, ItemClickEventArgs e)
		{
			using (Bitmap bmp = ChartImage(chartResultsGraph))
				PrintImage(bmp);
		}

		/// <summary>Prints an image on one page, scaled to fit the margins, under the form's title.</summary>
		private void PrintImage(Image image)
		{
			using (var doc = new PrintDocument { DocumentName = Text })
			using (var dlg = new PrintDialog { Document = doc, UseEXDialog = true })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				// One page only: the title at the top of the margins, then the image below it.
				doc.PrintPage += (s, a) =>
				{
					Rectangle m = a.MarginBounds;
					string title = $"{Text} - {BlastTitle} {lblCalculatedAt.Text}";
					using (var font = new Font(FontFamily.GenericSansSerif, 10))
						a.Graphics.DrawString(title, font, Brushes.Black, m.Left, m.Top);
					// The image starts 24 page units below the title, leaving room for the title
					// line.
					int top = m.Top + 24;
					// The smaller ratio keeps the aspect ratio and fits both the width and the
					// remaining height. A 2000×1000 image in a 650-wide, 900-high area gives
					// 0.325.
					double scale = Math.Min((double)m.Width / image.Width, (double)(m.Bottom - top) / image.Height);
					a.Graphics.DrawImage(image, m.Left, top, (int)(image.Width * scale), (int)(image.Height * scale));
				};
				// The handler uses the image while the page prints, so the callers' using blocks
				// must outlive this call, which they do.
				doc.Print();
			}
		}

		private void WriteCsv(string fileName, IEnumerable<string> lines)
		{
			using (var dlg = new SaveFileDialog { Filter = StrResources.stCsvFiles + " (*.csv)|*.csv", FileName = fileName })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				try
				{
					// One line per row; write and access errors are shown in a message rather than
					// thrown.
					File.WriteAllLines(dlg.FileName, lines);
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
				{
					XtraMessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>The blast's file name, for titles and default export names.</summary>
		private string BlastTitle => Path.GetFileNameWithoutExtension(_Blast?.FileName ?? "");

		/// <summary>
		/// Invariant culture, so no decimal comma can clash with the CSV comma. G6 keeps six
		/// significant digits, so 1234.5678 gives 1234.57.
		/// </summary>
		private static string Num(double v) => v.ToString("G6", CultureInfo.InvariantCulture);

		/// <summary>Each mapped hole: its position, its curve and the mapped value (sizes in display units).</summary>
		private void mnuExportResults_ItemClick(object sender, ItemClickEventArgs e)
		{
			FragmentationResultSet r = _ModelData?.Results;
			// Nothing to export before the map has been built from results.
			if (r == null || mapResults == null)
				return;
			string u = UnitsMgr.UnitStr(UnitType.MeshSize);
			// The last column is headed with the menu caption.
			var lines = new List<string> { $"Hole,X,Y,Z,X50 ({u}),Xmax ({u}),Undulation,{mnuExportResults.Caption}" };
			foreach (MapResult m in mapResults)
			{
				// The hole's curve is found by Guid among the result set's hole results.
				FragmentationResultCurve c = r.HoleResults.First(x => x.HoleGuid == m.Hole.Guid);
				// A mapped size is converted to display units; a mapped percentage is written as
				// it is.
				double value = r.MappingMode == FragmentationMappingMode.PercentagePassing ? UnitsMgr.Convert(m.Value, UnitType.MeshSize) : m.Value;
				lines.Add(string.Join(",", m.Hole.HoleID, Num(m.Hole.Coords.X), Num(m.Hole.Coords.Y), Num(m.Hole.Coords.Z),
					Num(UnitsMgr.Convert(c.X50, UnitType.MeshSize)), Num(UnitsMgr.Convert(c.XMax, UnitType.MeshSize)), Num(c.Undulation), Num(value)));
			}
			WriteCsv(BlastTitle + " fragmentation", lines);
		}

		/// <summary>The blast's overall curve: size and percentage passing.</summary>
		private void barExportOverallCurve_ItemClick(object sender, ItemClickEventArgs e)
		{
			FragmentationResultCurve c = _ModelData?.Results?.Overall;
			if (c == null)
				return;
			var lines = new List<string> { $"{StrResources.stMeshSize} ({UnitsMgr.UnitStr(UnitType.MeshSize)}),{StrResources.stPercentPassing}" };
			// One row per size, paired with the percentage passing at the same index.
			lines.AddRange(c.Sizes.Select((s, i) => Num(UnitsMgr.Convert(s, UnitType.MeshSize)) + "," + Num(c.Passing[i])));
			WriteCsv(BlastTitle + " fragmentation curve", lines);
		}

		/// <summary>Every hole's percentage passing at the sizes of the overall curve, a column a hole.</summary>
		private void barExportCurveByHole_ItemClick(object sender, ItemClickEventArgs e)
		{
			FragmentationResultSet r = _ModelData?.Results;
			if (r?.Overall == null)
				return;
			// Header row: mesh size, then one column per hole ID, in HoleResults order.
			var lines = new List<string> { $"{StrResources.stMeshSize} ({UnitsMgr.UnitStr(UnitType.MeshSize)})," + string.Join(",", r.HoleResults.Select(c => c.HoleID)) };
			// Each row is one size of the overall curve. Each hole's passing at that size is read
			// from its own curve through PercentPassing, so holes with different sizes still line
			// up.
			lines.AddRange(r.Overall.Sizes.Select(s => Num(UnitsMgr.Convert(s, UnitType.MeshSize)) + "," + string.Join(",", r.HoleResults.Select(c => Num(c.PercentPassing(s))))));
			WriteCsv(BlastTitle + " fragmentation by hole", lines);
		}

		#endregion

		/// <summary>What may be used now: set-up inputs by the parameter source, result commands once there are results.</summary>
		private void UpdateEnableState()
		{
			// With the form in error or no base case, the mode is treated as CalculateFromRock and
			// every base-case input is disabled.
			bool ok = !_HasError && _BaseCase != null;
			FragmentationParameterMode mode = ok ? _BaseCase.ParameterMode : FragmentationParameterMode.CalculateFromRock;
			// Calculating and updating from the library both need a rock.
			btnCalculate.Enabled = ok && _Rock != null;
			btnCalculateFromRock.Enabled = ok && _Rock != null && mode == FragmentationParameterMode.CalculateFromRock;
			grpSpecifyParameters.Enabled = ok && mode == FragmentationParameterMode.SpecifyParameters;
			btnConfigureDataPairs.Enabled = ok && mode == FragmentationParameterMode.CalibrateFromData;
			btnUpdateBaseCaseFromLibrary.Enabled = ok && _Rock != null;
			// Only one of spacing and ratio can be edited: the one the ratio box does not derive.
			spinSpacing.Enabled = !checkRatio.Checked;
			spinRatio.Enabled = checkRatio.Checked;
			// The base-case curve is built just to decide whether a curve can be saved.
			btnSaveFragmentationResult.Enabled = mnuToolsSaveFragmentationCurve.Enabled = ok && _BaseCase.Curve() != null;
			mnuToolsRemoveFragmentationCurve.Enabled = _FragmentationSeries.Count > 0;
			// The result commands need both a successful calculation and stored results with an
			// overall curve.
			bool results = _CalculationsOK && DataModelHasResults();
			foreach (BarItem item in new BarItem[] { mnuExportResults, mnuExportGraphResults, barExportOverallCurve, barExportCurveByHole, mnuClearResultsMap, mnuClearResultsGraph,
				mnuCopyMap, mnuPrintMap, mnuCopyGraph, mnuPrintGraph, mnuMappingSettings, mnuFinestColor, mnuCoarsestColor })
				item.Enabled = results;
		}
	}
}

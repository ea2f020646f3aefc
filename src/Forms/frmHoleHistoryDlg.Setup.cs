// Galmevo.SPCommon: the hole history dialog's data: the hole, its snapshots shown against the current values, and the cloud service's measurements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.Utils;
using Galmevo.WinForms;

namespace Galmevo.SPCommon.Forms
{
	public partial class frmHoleHistoryDlg
	{
		/// <summary>Rows of vGridValues: caption, the hole values, intercepts, two loading rows, the decks, then the initiation points.</summary>
		private const int FIRST_DECK_ROW = 28;
		/// <summary>
		/// Sets the number of deck rows in the value grid and the length of LoadingData, which
		/// holds two loading entries plus one entry per deck. Deck1 to Deck10 read the fixed
		/// indices 2 to 11, so this count, those properties and the rows that CreateValueRows adds
		/// must change together.
		/// </summary>
		private const int MAX_DECK_ROWS = 10;
		/// <summary>
		/// Initiator rows start at row 38 (28 + 10), right after the last deck row. This matches
		/// CreateValueRows, which adds the initiator rows after the ten deck rows.
		/// </summary>
		private const int FIRST_INIT_ROW = FIRST_DECK_ROW + MAX_DECK_ROWS;
		/// <summary>
		/// Sets the length of InitiationData, which Init1 to Init6 read by fixed index. A hole with
		/// more initiation points than this shows only the first six.
		/// </summary>
		private const int MAX_INIT_ROWS = 6;

		private readonly SPHole _Hole;
		private readonly SPBlast _Blast;
		/// <summary>
		/// Falls back to Guid.Empty when the blast, its header or its cloud settings are null.
		/// </summary>
		private readonly Guid _SelectedSiteID;
		/// <summary>The records shown: the chosen snapshot (when there is one), then the current values.</summary>
		private List<HistoryRecord> _Params = new List<HistoryRecord>();
		private Cosmos.Holes.Contracts.Get.HoleMeasurementArray _HoleHistory;
		private Cosmos.Holes.Contracts.Get.DeckMeasurementArray _DeckHistory;
		private List<Cosmos.Products.Contracts.Product> _Products;

		public frmHoleHistoryDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The hole must not be null, because its HoleID is read at once, but the blast may be
		/// null. The data is filled only when the form loads, and after that each selection change
		/// in the snapshot list rebuilds the value grid.
		/// </summary>
		public frmHoleHistoryDlg(SPHole hole, SPBlast blast) : this()
		{
			_Hole = hole;
			_Blast = blast;
			_SelectedSiteID = blast?.BlastHeader?.CosmosSettings?.SiteID ?? Guid.Empty;
			Text = Text + ": " + hole.HoleID;
			Load += (s, e) => ShowHistory();
			gridSnapshots.SelectionChanged += (s, e) => ShowSnapshot(SelectedSnapshot());
		}

		/// <summary>Shows the history of a hole.</summary>
		public static void Execute(IWin32Window owner, SPHole hole, SPBlast blast)
		{
			// The using block disposes the dialog and its controls once the modal dialog closes.
			using (var dlg = new frmHoleHistoryDlg(hole, blast))
				dlg.ShowDialog(owner);
		}

		private void ShowHistory()
		{
			// Newest first; gridView1_RowStyle counts back from the end of the list.
			gridSnapshots.DataSource = _Hole.LoadingTracking.Snapshots.AsEnumerable().Reverse().ToList();
			// When the hole has no cloud measurements, both measurement grids are bound to null
			// and stay empty.
			gridCosmosHoleHistory.DataSource = _Hole.CosmosMeasurements?.HoleMeasurements;
			gridCosmosDeckHistory.DataSource = _Hole.CosmosMeasurements?.DeckMeasurements;
			loadingChartCurrent.Loading = _Hole.Loading;
			// Shows whichever row the grid made current after binding. With no snapshots this is
			// null, and only the current values are shown.
			ShowSnapshot(SelectedSnapshot());
		}

		private HoleParamsSnapshot SelectedSnapshot()
		{
			// CurrentRow is null when the list has no rows, and the cast gives null for any other
			// bound type.
			var row = gridSnapshots.CurrentRow;
			return row?.DataBoundItem as HoleParamsSnapshot;
		}

		/// <summary>Fills the value grid with the snapshot (if any) and the hole's current values.</summary>
		private void ShowSnapshot(HoleParamsSnapshot snapshot)
		{
			// The hole's live values are wrapped as a snapshot taken now, so that both columns can
			// be built by the same HistoryRecord code.
			var current = new HoleParamsSnapshot(_Hole, DateTime.Now, HoleUpdateSource.Edited, "", "");
			// A new list is made on every call, so the value grid is rebound instead of being
			// edited in place.
			_Params = new List<HistoryRecord>();
			if (snapshot != null)
				_Params.Add(new HistoryRecord(snapshot, snapshot.Timestamp.ToString("g"), snapshot.ChangeMask));
			// The current column's mask comes from comparing the hole's values with the chosen
			// snapshot. That comparison also runs with null when no snapshot is chosen.
			_Params.Add(new HistoryRecord(current, "Current", current.CompareWith(snapshot)));
			vGridValues.DataSource = _Params;
			// With no snapshot, the design chart is given null loading.
			loadingChartDesign.Loading = snapshot?.Loading;
			loadingChartDesign.Refresh();
		}

		/// <summary>The rows of the value grid, in the order the row constants expect.</summary>
		private static DevExpress.XtraVerticalGrid.Rows.BaseRow[] CreateValueRows()
		{
			var rows = new List<DevExpress.XtraVerticalGrid.Rows.BaseRow>();
			// Each row is bound to the HistoryRecord property with the same name as its field, and
			// the row is named "row" plus that field. A field with no matching property therefore
			// shows nothing.
			void Row(string field, string caption) => rows.Add(new DevExpress.XtraVerticalGrid.Rows.EditorRow(field) { Name = "row" + field, Properties = { Caption = caption } });
			// The caption row is row 0, so each record's Caption heads its column.
			Row("Caption", "");
			Row("HoleLength", "Length");
			Row("DrillLength", "Drilled length");
			Row("DipLength", "Dipped length");
			Row("FirstLength", "First length");
			Row("DesignLength", "Design length");
			Row("AdjustedDesignLength", "Adjusted design length");
			Row("Diameter", "Diameter");
			Row("Angle", "Angle");
			Row("Bearing", "Bearing");
			Row("Collar", "Collar");
			Row("Toe", "Toe");
			Row("SubDrill", "Subdrill");
			Row("GradeRL", "Grade RL");
			Row("HoleType", "Hole type");
			Row("MatType", "Material type");
			Row("AmtWater", "Depth to water");
			Row("WetSides", "Wet sides");
			Row("WetState", "Wet state");
			Row("Temperature", "Temperature");
			Row("SpecificEnergy", "Specific energy");
			Row("NotDrilled", "Not drilled");
			Row("Abandoned", "Abandoned");
			Row("IsPotentialMisfire", "Potential misfire");
			Row("Comment", "Comment");
			Row("Intercepts", "Intercepts");
			Row("LoadingTemplate", "Loading template");
			Row("LoadingMass", "Explosive mass");
			// These loops add Deck1..Deck10 from row 28 and Init1..Init6 from row 38, as the row
			// constants expect.
			for (int i = 1; i <= MAX_DECK_ROWS; i++)
				Row("Deck" + i, "Deck " + i);
			for (int i = 1; i <= MAX_INIT_ROWS; i++)
				Row("Init" + i, "Initiator " + i);
			return rows.ToArray();
		}

		/// <summary>One column of the value grid: a snapshot's values as display text.</summary>
		private class HistoryRecord
		{
			/// <summary>
			/// All values are turned into display text once, here, using the unit settings in force
			/// at that moment. Changing the units later does not update a record that already
			/// exists.
			/// </summary>
			public HistoryRecord(HoleParamsSnapshot s, string caption, HoleParamChangeMask changeMask)
			{
				ChangeMask = changeMask;
				Caption = caption;
				HoleLength = Len(s.Length);
				DrillLength = Len(s.DrilledLength);
				DipLength = Len(s.MeasuredLength);
				FirstLength = Len(s.FirstLength);
				DesignLength = Len(s.DesignLength);
				AdjustedDesignLength = Len(s.AdjustedDesignLength);
				Diameter = UnitsMgr.DisplayStrWithUnits(s.Diameter, UnitType.Diameter, UIEditControlsMgr.DecimalFormatStr("DIAMETER"));
				Angle = UnitsMgr.DisplayStrWithUnits(s.Angle, UnitType.Angle, "F1");
				Bearing = UnitsMgr.DisplayStrWithUnits(s.Bearing, UnitType.Angle, "F1");
				Collar = s.Coords == null ? "" : UIEditControlsMgr.ShowCoords(null, s.Coords.X, s.Coords.Y, s.Coords.Z);
				Toe = s.ToePt == null ? "" : UIEditControlsMgr.ShowCoords(null, s.ToePt.X, s.ToePt.Y, s.ToePt.Z);
				SubDrill = Len(s.DesignSubDrill);
				GradeRL = Len(s.DesignGradeRL);
				HoleType = s.HoleType.ToString(CultureInfo.CurrentCulture);
				MatType = s.MaterialType.ToString(CultureInfo.CurrentCulture);
				// The depth to water is used when it has a value; otherwise AmtWater is shown.
				AmtWater = Len(s.DepthToWater ?? s.AmtWater);
				WetSides = Len(s.WetSides);
				WetState = s.WetState.ToString();
				Temperature = s.Temperature.HasValue ? UnitsMgr.DisplayStrWithUnits(s.Temperature.Value, UnitType.Temperature, "F1") : "";
				SpecificEnergy = s.SpecificEnergy?.ToString("F2", CultureInfo.CurrentCulture) ?? "";
				NotDrilled = s.NotDrilled.ToString();
				Abandoned = s.IsAbandoned.ToString();
				IsPotentialMisfire = s.IsPotentialMisfire.ToString();
				Comment = s.Comment ?? "";
				// Only intercepts strictly between 0 and 1000 are kept, and they are shown without
				// units. For example, {0, 12.5, 1500} shows only 12.5, and null intercepts give an
				// empty string.
				Intercepts = string.Join(", ", (s.Intercepts ?? new double[0]).Where(x => x > 0 && x < 1000).Select(x => UnitsMgr.DisplayStr(x, UnitType.Distance, "F1")));

				// The actual loading is used only when the snapshot has no design loading.
				HoleLoading loading = s.Loading ?? s.ActualLoading;
				// The layout is [0] template name, [1] explosive mass, then [2..11] one entry per
				// deck.
				LoadingData = new string[MAX_DECK_ROWS + 2];
				LoadingData[0] = loading?.TemplateName ?? "";
				LoadingData[1] = loading == null ? "" : UnitsMgr.DisplayStrWithUnits(loading.ExplosiveWeight, UnitType.Mass, "F1");
				for (int i = 0; i < MAX_DECK_ROWS; i++)
					LoadingData[i + 2] = loading != null && i < loading.Decks.Count ? loading.Decks[i].ToString() : "";
				InitiationData = new string[MAX_INIT_ROWS];
				for (int i = 0; i < MAX_INIT_ROWS; i++)
				{
					InitiationPoint ip = loading != null && i < loading.InitPoints.Count ? loading.InitPoints[i] : null;
					// Each initiator is shown as "name @ depth", and a point with no selector
					// shows an empty name.
					InitiationData[i] = ip == null ? "" : string.Format("{0} @ {1}", ip.Selector?.Name ?? "", UnitsMgr.DisplayStrWithUnits(ip.Depth, UnitType.Distance, "F1"));
				}
			}

			/// <summary>
			/// A null length gives an empty string; other lengths are shown as distances to two
			/// decimals with units.
			/// </summary>
			private static string Len(double? v) => v.HasValue ? UnitsMgr.DisplayStrWithUnits(v.Value, UnitType.Distance, "F2") : "";

			public HoleParamChangeMask ChangeMask { get; }
			public string[] LoadingData { get; }
			public string[] InitiationData { get; }
			public string Caption { get; }
			public string HoleLength { get; }
			public string DrillLength { get; }
			public string DipLength { get; }
			public string FirstLength { get; }
			public string DesignLength { get; }
			public string AdjustedDesignLength { get; }
			public string Diameter { get; }
			public string Angle { get; }
			public string Bearing { get; }
			public string Collar { get; }
			public string Toe { get; }
			public string SubDrill { get; }
			public string GradeRL { get; }
			public string HoleType { get; }
			public string MatType { get; }
			public string AmtWater { get; }
			public string WetSides { get; }
			public string WetState { get; }
			public string Temperature { get; }
			public string SpecificEnergy { get; }
			public string NotDrilled { get; }
			public string Abandoned { get; }
			public string IsPotentialMisfire { get; }
			public string Comment { get; }
			public string Intercepts { get; }
			/// <summary>
			/// These read-only views over the arrays give the grid a named property for each deck
			/// row and each initiator row.
			/// </summary>
			public string LoadingTemplate => LoadingData[0];
			public string LoadingMass => LoadingData[1];
			public string Deck1 => LoadingData[2];
			public string Deck2 => LoadingData[3];
			public string Deck3 => LoadingData[4];
			public string Deck4 => LoadingData[5];
			public string Deck5 => LoadingData[6];
			public string Deck6 => LoadingData[7];
			public string Deck7 => LoadingData[8];
			public string Deck8 => LoadingData[9];
			public string Deck9 => LoadingData[10];
			public string Deck10 => LoadingData[11];
			public string Init1 => InitiationData[0];
			public string Init2 => InitiationData[1];
			public string Init3 => InitiationData[2];
			public string Init4 => InitiationData[3];
			public string Init5 => InitiationData[4];
			public string Init6 => InitiationData[5];
		}
	}
}

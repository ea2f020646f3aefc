// Galmevo.SPCommon: the controls and layout of the hole history dialog (snapshot list and values, loading, measurements from the cloud service).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraTab;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraVerticalGrid.Rows;
using Galmevo.CommonDesign.Controls;

namespace Galmevo.SPCommon.Forms
{
	partial class frmHoleHistoryDlg
	{
		private IContainer components = null;
		private SplashScreenManager splashScreenManager;
		private BackgroundWorker backgroundWorkerHistory = new BackgroundWorker(), backgroundWorkerDeckHistory = new BackgroundWorker();
		private XtraTabControl xtraTabControl1 = new XtraTabControl();
		private XtraTabPage TSHistory = new XtraTabPage(), TSLoading = new XtraTabPage(), TSCosmosHole = new XtraTabPage(), TSCosmosDeck = new XtraTabPage();
		private GridControl gridSnapshots = new GridControl(), gridCosmosHoleHistory = new GridControl(), gridCosmosDeckHistory = new GridControl();
		private GridView gridView1 = new GridView(), gridView2 = new GridView(), gridView4 = new GridView();
		private GridColumn gridSnapTime = new GridColumn(), gridSnapSource = new GridColumn(), gridSnapMode = new GridColumn(), gridSnapUser = new GridColumn();
		private GridColumn gridCosmosHoleName = new GridColumn(), gridCosmosProperty = new GridColumn(), gridCosmosValue = new GridColumn(), gridCosmosTimeOccurred = new GridColumn(), gridCosmosDevice = new GridColumn(), gridCosmosEquipment = new GridColumn();
		private GridColumn gridCosmosDeckHoleName = new GridColumn(), gridCosmosDeckNumber = new GridColumn(), gridCosmosDeckProperty = new GridColumn(), gridCosmosDeckValue = new GridColumn(), gridCosmosDeckTimeOccurred = new GridColumn(), gridCosmosDeckDevice = new GridColumn(), gridCosmosDeckEquipment = new GridColumn();
		private VGridControl vGridValues = new VGridControl();
		private PanelControl panelDesignLoading = new PanelControl(), panelHoleButtons = new PanelControl(), panelDeckButtons = new PanelControl();
		private LoadingChart loadingChartDesign = new LoadingChart(), loadingChartCurrent = new LoadingChart();
		private LabelControl labDesignLoading = new LabelControl(), labCurrentLoading = new LabelControl();
		private SimpleButton btnUpdateCosmosHistory = new SimpleButton(), btnExportHoleHistory = new SimpleButton(), btnUpdateDeckHistory = new SimpleButton(), btnExportDeckHistory = new SimpleButton(), btnClose = new SimpleButton();

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				components?.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>Gives a grid column its field, caption and position.</summary>
		private static GridColumn Column(GridColumn c, string fieldName, string caption, int visibleIndex)
		{
			c.FieldName = fieldName;
			c.Caption = caption;
			c.VisibleIndex = visibleIndex;
			return c;
		}

		private void InitializeComponent()
		{
			components = new Container();
			splashScreenManager = new SplashScreenManager(this, null, true, true);
			SuspendLayout();

			xtraTabControl1.Dock = DockStyle.Fill;
			xtraTabControl1.TabPages.AddRange(new[] { TSHistory, TSLoading, TSCosmosHole, TSCosmosDeck });
			TSHistory.Text = "History";
			TSLoading.Text = "Loading";
			TSCosmosHole.Text = "Hole measurements";
			TSCosmosDeck.Text = "Deck measurements";

			// History: snapshot list on the left, the chosen snapshot against the current values on the right
			gridSnapshots.Dock = DockStyle.Left;
			gridSnapshots.Width = 330;
			gridSnapshots.MainView = gridView1;
			gridSnapshots.ReadOnly = true;
			gridSnapshots.MultiSelect = false;
			gridView1.Columns.AddRange(new[] { Column(gridSnapTime, "Timestamp", "Time", 0), Column(gridSnapSource, "Source", "Source", 1), Column(gridSnapMode, "DesignMode", "State", 2), Column(gridSnapUser, "Username", "User", 3) });
			gridSnapTime.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			gridSnapTime.DisplayFormat.FormatString = "g";
			gridView1.RowStyle += gridView1_RowStyle;
			vGridValues.Dock = DockStyle.Fill;
			vGridValues.RowHeadersWidth = 150;
			vGridValues.Rows.AddRange(CreateValueRows());
			vGridValues.RecordCellStyle += vGridValues_RecordCellStyle_1;
			TSHistory.Controls.Add(vGridValues);
			TSHistory.Controls.Add(gridSnapshots);

			// Loading: the chosen snapshot's loading beside the current loading
			panelDesignLoading.Dock = DockStyle.Left;
			panelDesignLoading.Width = 350;
			labDesignLoading.Dock = DockStyle.Top;
			labDesignLoading.Text = "Snapshot loading";
			loadingChartDesign.Dock = DockStyle.Fill;
			panelDesignLoading.Controls.Add(loadingChartDesign);
			panelDesignLoading.Controls.Add(labDesignLoading);
			labCurrentLoading.Dock = DockStyle.Top;
			labCurrentLoading.Text = "Current loading";
			loadingChartCurrent.Dock = DockStyle.Fill;
			TSLoading.Controls.Add(loadingChartCurrent);
			TSLoading.Controls.Add(labCurrentLoading);
			TSLoading.Controls.Add(panelDesignLoading);
			TSLoading.Resize += xtraTabPage1_Resize;

			// Hole measurements from the cloud service
			panelHoleButtons.Dock = DockStyle.Top;
			panelHoleButtons.Height = 36;
			btnUpdateCosmosHistory.Bounds = new Rectangle(6, 5, 140, 26);
			btnUpdateCosmosHistory.Text = "Update from server";
			btnUpdateCosmosHistory.Click += btnUpdateCosmosHistory_Click;
			btnExportHoleHistory.Bounds = new Rectangle(152, 5, 120, 26);
			btnExportHoleHistory.Text = "Export CSV...";
			btnExportHoleHistory.Click += btnExportHoleHistory_Click;
			panelHoleButtons.Controls.AddRange(new Control[] { btnUpdateCosmosHistory, btnExportHoleHistory });
			gridCosmosHoleHistory.Dock = DockStyle.Fill;
			gridCosmosHoleHistory.ReadOnly = true;
			gridCosmosHoleHistory.MainView = gridView2;
			gridView2.Columns.AddRange(new[] { Column(gridCosmosHoleName, "HoleName", "Hole", 0), Column(gridCosmosProperty, "Property", "Property", 1), Column(gridCosmosValue, "Value", "Value", 2),
				Column(gridCosmosTimeOccurred, "TimeOccurred", "Time", 3), Column(gridCosmosDevice, "DeviceName", "Device", 4), Column(gridCosmosEquipment, "EquipmentName", "Equipment", 5) });
			gridView2.CustomColumnDisplayText += gridView2_CustomColumnDisplayText;
			TSCosmosHole.Controls.Add(gridCosmosHoleHistory);
			TSCosmosHole.Controls.Add(panelHoleButtons);

			// Deck measurements from the cloud service
			panelDeckButtons.Dock = DockStyle.Top;
			panelDeckButtons.Height = 36;
			btnUpdateDeckHistory.Bounds = new Rectangle(6, 5, 140, 26);
			btnUpdateDeckHistory.Text = "Update from server";
			btnUpdateDeckHistory.Click += btnUpdateDeckHistory_Click;
			btnExportDeckHistory.Bounds = new Rectangle(152, 5, 120, 26);
			btnExportDeckHistory.Text = "Export CSV...";
			btnExportDeckHistory.Click += btnExportDeckHistory_Click;
			panelDeckButtons.Controls.AddRange(new Control[] { btnUpdateDeckHistory, btnExportDeckHistory });
			gridCosmosDeckHistory.Dock = DockStyle.Fill;
			gridCosmosDeckHistory.ReadOnly = true;
			gridCosmosDeckHistory.MainView = gridView4;
			gridView4.Columns.AddRange(new[] { Column(gridCosmosDeckHoleName, "HoleName", "Hole", 0), Column(gridCosmosDeckNumber, "DeckNumber", "Deck", 1), Column(gridCosmosDeckProperty, "Property", "Property", 2),
				Column(gridCosmosDeckValue, "Value", "Value", 3), Column(gridCosmosDeckTimeOccurred, "TimeOccurred", "Time", 4), Column(gridCosmosDeckDevice, "DeviceName", "Device", 5), Column(gridCosmosDeckEquipment, "EquipmentName", "Equipment", 6) });
			gridView4.CustomColumnDisplayText += gridView4_CustomColumnDisplayText;
			TSCosmosDeck.Controls.Add(gridCosmosDeckHistory);
			TSCosmosDeck.Controls.Add(panelDeckButtons);

			backgroundWorkerHistory.DoWork += backgroundWorkerHistory_DoWork;
			backgroundWorkerDeckHistory.DoWork += backgroundWorkerDeckHistory_DoWork;

			var bottom = new PanelControl { Dock = DockStyle.Bottom, Height = 38, BorderStyle = BorderStyle.None };
			btnClose.Text = "Close";
			btnClose.DialogResult = DialogResult.Cancel;
			btnClose.Size = new Size(90, 26);
			btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			bottom.Controls.Add(btnClose);
			bottom.Resize += (s, e) => btnClose.Location = new Point(bottom.Width - btnClose.Width - 8, 6);
			Controls.Add(xtraTabControl1);
			Controls.Add(bottom);

			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnClose;
			ClientSize = new Size(900, 560);
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Name = "frmHoleHistoryDlg";
			Text = "Hole history";
			ResumeLayout(false);
		}
	}
}

// Galmevo.SPCommon: the volume windows of the volume tools (volumes of the selected holes, and of the whole blast).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Forms
{
	/// <summary>A tool window listing the volumes and tonnage of a set of holes of a blast.</summary>
	public class frmVolumeBase : XtraForm
	{
		private readonly ListView _List = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.None };

		public frmVolumeBase()
		{
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Width = 340;
			Height = 240;
			_List.Columns.Add("", 170);
			_List.Columns.Add("", 140);
			Controls.Add(_List);
		}

		/// <summary>Lists the hole count, design (to grade and to toe) and actual volumes, and the design tonnage at the blast's rock density.</summary>
		protected void ShowVolumes(SPBlast blast, List<SPHole> holes)
		{
			_List.Items.Clear();
			if (blast == null)
				return;
			blast.UpdateCalculations();
			SPVolumeCalc calc = blast.VolumeCalc;
			double design = holes.Sum(h => calc.DesignHoleVolume(h));
			double blasted = holes.Sum(h => calc.DesignBlastedHoleVolume(h));
			double actual = holes.Sum(h => calc.ActualHoleVolume(h));
			double density = blast.UserSettings == null ? 0.0 : blast.UserSettings.RockDensity;
			Add("Holes", holes.Count.ToString());
			Add("Design volume to grade", UnitsMgr.DisplayStrWithUnits(design, UnitType.Volume, "F1"));
			Add("Design volume to toe", UnitsMgr.DisplayStrWithUnits(blasted, UnitType.Volume, "F1"));
			Add("Actual volume to grade", UnitsMgr.DisplayStrWithUnits(actual, UnitType.Volume, "F1"));
			// Density in g/cc is tonnes per cubic metre; the tonnage unit takes kilograms.
			Add("Design tonnage", UnitsMgr.DisplayStrWithUnits(design * density * 1000.0, UnitType.Tonnage, "F1"));
		}

		private void Add(string name, string value)
		{
			_List.Items.Add(new ListViewItem(new[] { name, value }));
		}
	}

	/// <summary>The window of the volume tool: the volumes of the selected holes (all holes when none is selected).</summary>
	public class frmVolumeWizard : frmVolumeBase
	{
		public frmVolumeWizard()
		{
			Text = Properties.StrResources.stVolumeTool;
		}

		public SPVolumeTool Tool { get; set; }

		private SPBlast Blast => Tool?._Manager?.EntityOwner as SPBlast ?? BlastContext.Context as SPBlast;

		public void UpdateSelection()
		{
			SPBlast blast = Blast;
			if (blast == null)
				return;
			List<SPHole> holes = blast.Selected().OfType<SPHole>().ToList();
			if (holes.Count == 0)
				holes = blast.Entities().OfType<SPHole>().ToList();
			ShowVolumes(blast, holes);
		}

		protected override void OnShown(System.EventArgs e)
		{
			base.OnShown(e);
			UpdateSelection();
		}

		/// <summary>Closing only hides the window, so the tool shows it again.</summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
			base.OnFormClosing(e);
		}
	}

	/// <summary>The window of the volume overview tool: the volumes of the whole blast being worked on.</summary>
	public class frmVolumeOverview : frmVolumeBase
	{
		public frmVolumeOverview()
		{
			Text = Properties.StrResources.stVolumeOverviewTool;
		}

		/// <summary>Lists the volumes when the window opens (it may never be activated) and again whenever it is activated.</summary>
		protected override void OnShown(System.EventArgs e)
		{
			base.OnShown(e);
			ShowBlast();
		}

		protected override void OnActivated(System.EventArgs e)
		{
			base.OnActivated(e);
			ShowBlast();
		}

		private void ShowBlast()
		{
			SPBlast blast = BlastContext.Context as SPBlast;
			if (blast != null)
				ShowVolumes(blast, blast.Entities().OfType<SPHole>().ToList());
		}
	}
}

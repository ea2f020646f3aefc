// The start: the part of the main program that opens a blast and shows it. With a file name it
// opens that blast; without one it lays out a small blast of three rows along a baseline. The
// blast is drawn in a main window's 3D view, and the exception (analytics) view opens beside it.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Adapa.WinForms;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Forms;

namespace Galmevo.SPCommon.Example
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			var main = new Form { Text = "SPCommon", Size = new Size(900, 650) };
			AppUtils.MainForm = main;

			SPBlast blast = args.Length > 0 ? OpenBlast(args[0]) : MakeBlast();
			main.Text = "SPCommon - " + (args.Length > 0 ? args[0] : "new blast") + " - " + blast.Holes().Count() + " holes";

			var view = new EVOpenGLControl { Dock = DockStyle.Fill, DataOwner = blast };
			main.Controls.Add(view);
			main.Shown += (s, e) =>
			{
				view.ZoomAll();
				view.InvalidateView();
				var analytics = new frmAnalyticsView { DataOwner = blast, _ParentWindow = view, StartPosition = FormStartPosition.Manual };
				// As the program does with each data view it opens: fit the blast once it is shown.
				analytics.Shown += (s2, e2) => analytics.ZoomAll();
				analytics.Show(main);
				analytics.Location = new Point(main.Right, main.Top);
			};
			Application.Run(main);
		}

		private static SPBlast OpenBlast(string filename)
		{
			var blast = new SPBlast();
			blast.DataFileMgr.Filename = filename;
			blast.ReadFile(true);
			return blast;
		}

		private static SPBlast MakeBlast()
		{
			var blast = new SPBlast();
			var baseline = new SPBaseline(new T3DVector(1000, 2000, 100), new T3DVector(1036, 2000, 100), new BaselineDesignData { RowOffset = 3 });
			baseline.Layer = blast.LayerManager.DefaultLayer;
			blast.AddEntity(baseline, false);
			var holeData = new HoleDesignData { Burden = 3, Spacing = 3.5, NHoles = 10, Length = 12, DrillDiameter = 102 };
			for (int row = 0; row < 3; row++)
				baseline.AddRow(holeData);
			blast.ApplyRules(ItemSelection.All, out _, out _, out _, out _, false);
			return blast;
		}
	}
}

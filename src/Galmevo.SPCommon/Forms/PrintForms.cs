// Galmevo.SPCommon: the scale printing dialog, and the timing, vibration and fragmentation windows the code names.
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraPrinting;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Forms
{
	/// <summary>
	/// Print options of a scale print: title, text size, black and white, orientation and (when
	/// printing a 3D view) the scale; OK builds the document and shows it, or saves it as PDF.
	/// </summary>
	public class frmScalePrintingDlg : SimpleDialog
	{
		public static bool Execute(IWin32Window owner, BaseScalePrintManager manager)
		{
			BlastPrintManager blastManager = manager as BlastPrintManager;
			using (frmScalePrintingDlg dlg = new frmScalePrintingDlg { Text = "Print" })
			{
				TextEdit title = dlg.AddRow("Title", new TextEdit { Text = manager.ReportTitle, Width = 300 });
				SpinEdit textSize = dlg.AddNumber("Text size (pt)", manager.TextSize, UnitType.NONE, 0);
				CheckEdit bw = dlg.AddCheck("Black and white", manager.BlackAndWhite);
				CheckEdit landscape = dlg.AddCheck("Landscape", manager.PrintingSystem.PageSettings.Landscape);
				SpinEdit scale = null;
				if (blastManager != null && blastManager.PrintsView)
					scale = dlg.AddNumber("Scale 1: (0 fits the page)", blastManager.PrintScale, UnitType.NONE, 0);
				CheckEdit pdf = dlg.AddCheck("Save as PDF", false);
				if (!dlg.ShowOK(owner))
					return false;
				manager.ReportTitle = title.Text;
				manager.TextSize = Math.Max(4, (int)textSize.Value);
				manager.BlackAndWhite = bw.Checked;
				manager.PrintingSystem.PageSettings.Landscape = landscape.Checked;
				if (scale != null)
					blastManager.PrintScale = Math.Max(0, (double)scale.Value);
				manager.CreateDocument();
				if (!pdf.Checked)
				{
					manager.PrintingSystem.PreviewFormEx.ShowDialog(owner);
					return true;
				}
				using (SaveFileDialog save = new SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", DefaultExt = "pdf" })
				{
					if (save.ShowDialog(owner) != DialogResult.OK)
						return false;
					manager.PrintingSystem.ExportToPdf(save.FileName);
				}
				return true;
			}
		}
	}

	/// <summary>The timing calculation window; the reports use its calculation modes.</summary>
	public class frmTimingCalculation : XtraForm
	{
		/// <summary>What a timing picture shows: firing time contours, the first movement directions, or the burden relief.</summary>
		public enum TimingCalculationMode
		{
			TimingContours,
			FirstMovement,
			BurdenRelief
		}
	}

	/// <summary>The window of the multi-seismic wave calculation the blast keeps open.</summary>
	public class frmMSWCalc : XtraForm
	{
	}
}

namespace Galmevo.SPCommon.Fragmentation
{
	/// <summary>The window of a fragmentation result the fragmentation map keeps open.</summary>
	public class frmFragmentationResult : XtraForm
	{
	}
}

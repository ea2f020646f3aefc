/*
 * A select tool that opens a volume wizard owned by the main form and keeps one wizard per
 * project. The wizard gets this tool through its Tool property and is told of each selection
 * change. Closing only hides it, so the next OnClick shows the same wizard with its state.
 * ClearProject drops the reference, so the next click builds a fresh wizard.
 */
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Forms;
using Galmevo.SPCommon.Properties;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
    public class SPVolumeTool : SelectTool
    {
        private System.Windows.Forms.Form _Workbox;

        public SPVolumeTool() : base()
        {
            _ToolType = ToolMode.Select;
            _ToolName = StrResources.stVolumeTool;
            _ToolHint = StrResources.stVolumeToolHint;
        }

        /// <summary>
        ///  constructor for dependency injection
        /// </summary>
        public SPVolumeTool(DevExpress.XtraBars.BarButtonItem button) : 
            base(button, null, null)
        {
            _ToolType = ToolMode.Select;
            _ToolName = StrResources.stVolumeTool;
            _ToolHint = StrResources.stVolumeToolHint;
        }

        public override void OnClick()
        {
            // The wizard is built and wired to the main form and this tool only on the first click
            // after construction or ClearProject.
            if (_Workbox == null)
            {
                _Workbox = new frmVolumeWizard();
                _Workbox.Owner = Adapa.WinForms.AppUtils.MainForm;
                ((frmVolumeWizard)_Workbox).Tool = this;
            }
            _Workbox.Show();
        }

        public override void Closing()
        {
            if (_Workbox != null)
            {
                // Hides rather than closes, keeping the wizard and its contents for the next
                // OnClick.
                _Workbox.Hide();
            }
        }

        public override void ClearProject()
        {
            // Drops the reference only; a shown wizard is not hidden or closed here.
            _Workbox = null;
        }

        /// <summary>
        /// Passes the selection change on to the wizard once OnClick has created it.
        /// </summary>
        protected override void SelectionChanged()
        {
            if (_Workbox != null)
            {
                ((frmVolumeWizard)_Workbox).UpdateSelection();
            }
        }
    }
}

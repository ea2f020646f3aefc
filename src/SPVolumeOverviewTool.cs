/*
 * A select tool, marked Obsolete, that opens a volume overview window owned by the main form and
 * allows multiple selection. Both constructors set the same name, hint and mode. The button
 * variant also passes the button to the base tool.
 */
using System;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Forms;
using Galmevo.SPCommon.Properties;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
    [Obsolete]
    public class SPVolumeOverviewTool: EVBaseSelectTool
    {
        private frmVolumeOverview _Workbox = null;

        public SPVolumeOverviewTool():base()
        {
            _ToolType = ToolMode.Select;
            _ToolName = StrResources.stVolumeOverviewTool;
            _ToolHint = StrResources.stVolumeOverviewToolHint;
            _AllowMultipleSelect = true;
        }

        public SPVolumeOverviewTool(DevExpress.XtraBars.BarButtonItem button):base(button)
        {
            _ToolType = ToolMode.Select;
            _ToolName = StrResources.stVolumeOverviewTool;
            _ToolHint = StrResources.stVolumeOverviewToolHint;
            _AllowMultipleSelect = true;
        }

        public override void OnClick()
        {
            // The window is created once and reused on later clicks, until it is closed or Closing
            // or ClearProject drops it.
            if (_Workbox == null || _Workbox.IsDisposed) _Workbox = new frmVolumeOverview();
            _Workbox.Owner = Adapa.WinForms.AppUtils.MainForm;
            _Workbox.Show();
        }

        public override void Closing()
        {
            // Closes the window and drops the reference before the base tool's own closing.
            if (_Workbox != null)
            {
                _Workbox.Close();
                _Workbox = null;
            }

            base.Closing();
        }

        public override void ClearProject()
        {
            // Drops the reference without closing the window; the next OnClick creates a new one.
            _Workbox = null;
        }

    }
}

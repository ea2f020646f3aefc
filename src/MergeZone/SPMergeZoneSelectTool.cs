/*
 * Context-menu select tool for a merge zone. Before the menu opens, edit, delete, lock and unlock
 * are enabled only while something is selected, and the select commands only while there is an
 * entity owner. Lock and unlock are sent to the owner's hole-locking method, and the views are
 * refreshed afterwards.
 */
using System;
using System.Windows.Forms;

using Galmevo.EVLibrary;
using DevExpress.XtraBars;
using Galmevo.Utils;

namespace Galmevo.SPCommon.MergeZone
{
  class SPMergeZoneSelectTool : SelectTool
  {
    /// <summary>
    /// Null when there is no owner or the owner is not a MergeZoneEntityOwner.
    /// </summary>
    private MergeZoneEntityOwner _EntityOwner
    {
      get { return _Manager.EntityOwner as MergeZoneEntityOwner; }
    }

    public SPMergeZoneSelectTool() : base()
    {
      // Both constructors set the same type, name and hint; the second one also passes the button
      // to the base.
      _ToolType = ToolMode.Action;
      _ToolName = Properties.StrResources.stMergeZoneSelectTool;
      _ToolHint = Properties.StrResources.stMergeZoneSelectToolHint;
    } // constructor

    public SPMergeZoneSelectTool(BarButtonItem button) : base(button, null, null)
    {
      _ToolType = ToolMode.Action;
      _ToolName = Properties.StrResources.stMergeZoneSelectTool;
      _ToolHint = Properties.StrResources.stMergeZoneSelectToolHint;
    } // constructor

    public override void BeforePopup(PopupMenu menu)
    {
      base.BeforePopup(menu);
      // Runs after base.BeforePopup, so these captions and enabled states replace whatever the
      // base set.
      _biLock.Caption = "Lock holes";
      _biUnLock.Caption = "Unlock holes";
      _biEdit.Enabled = _Manager.EntityOwner != null && _Manager.EntityOwner.SelectionCount > 0;
      _biDelete.Enabled = _Manager.EntityOwner != null && _Manager.EntityOwner.SelectionCount > 0;
      _biLock.Enabled = _Manager.EntityOwner != null && _Manager.EntityOwner.SelectionCount > 0;
      _biUnLock.Enabled = _Manager.EntityOwner != null && _Manager.EntityOwner.SelectionCount > 0;

      _biSelectAll.Enabled =_Manager.EntityOwner != null;
      _biSelectInvert.Enabled = _Manager.EntityOwner != null;
      _biSelectNone.Enabled = _Manager.EntityOwner != null;
      _biSelectExact.Enabled = _Manager.EntityOwner != null;
      _biSelectLike.Enabled = _Manager.EntityOwner != null;
    } // BeforePopup

    // The lock items lock the selected merge zone holes, not their layer.
    protected override void LockSelected(bool locked)
    {
      if (locked) mnuLockHoles_Click(this, EventArgs.Empty);
      else mnuUnlockHoles_Click(this, EventArgs.Empty);
    } // LockSelected
    
    /// <summary>
    /// Returns early with no owner, and refreshes the views after the lock state changes.
    /// </summary>
    private void mnuLockHoles_Click(object sender, EventArgs e)
    {
      if (_Manager.EntityOwner == null) return;
      _EntityOwner.SetLockSelected(true);
      _Manager.EntityOwner.RefreshViews();
    } // mnuLockHoles_Click

    /// <summary>
    /// Same as the lock handler, but clears the lock on the selected holes.
    /// </summary>
    private void mnuUnlockHoles_Click(object sender, EventArgs e)
    {
      if (_Manager.EntityOwner == null) return;
      _EntityOwner.SetLockSelected(false);
      _Manager.EntityOwner.RefreshViews();
    } // mnuUnlockHoles_Click
  } // class SPMergeZoneSelectTool
}

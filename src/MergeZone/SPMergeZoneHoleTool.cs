/*
 * A point tool that adds a free-standing SPMergeZoneHole, with no wrapped hole, at each clicked
 * location on the default layer. MarkPoint wraps the addition in one undo transaction, makes the
 * layer visible, moves the mouse reference point to the click and refreshes the views.
 */
using Galmevo.EVLibrary;
using DevExpress.XtraBars;
using System.Drawing;
using System.Windows.Forms;
using Galmevo.Utils;
using System.IO;
using Galmevo.SPCommon.Properties;

namespace Galmevo.SPCommon.MergeZone
{
	/// <summary>
	/// Creates BaseHole entities using mouse
	/// </summary>
	internal class SPMergeZoneHoleTool : PointTool
	{
		public SPMergeZoneHoleTool()
			: base()
		{
			_ToolType = ToolMode.Point;
			_ToolName = StrResources.stMergeHoleTool;
			_ToolHint = StrResources.stMergeHoleToolHint;
        }

        public SPMergeZoneHoleTool(BarButtonItem button)
            : base(button)
        {
			_ToolType = ToolMode.Point;
			_ToolName = StrResources.stMergeHoleTool;
			_ToolHint = StrResources.stMergeHoleToolHint;
        }

		#region EVTool

		public override Cursor Cursor
		{
			get
			{
				// Builds a new cursor from the embedded resource every time the property is read.
				MemoryStream ms = new MemoryStream(Properties.Resources.HoleTool);
				return new Cursor(ms);
			}
		}

		public override void MarkPoint(T3DVector coords)
		{
			// The entity is added and marked for undo inside one transaction, so a single undo
			// removes the hole.
			_Manager.EntityOwner.UndoManager.BeginTransaction(StrResources.stAddHole);

			SPMergeZoneHole newHole = new SPMergeZoneHole(coords, _Manager.EntityOwner.LayerManager.DefaultLayer);
			_Manager.EntityOwner.AddEntity(newHole, false);
			(newHole.Layer as BaseLayer).Visible = true;

			_Manager.EntityOwner.UndoManager.MarkForAddUndo(newHole);
			_Manager.EntityOwner.UndoManager.CommitTransaction();

			_Manager.EditView.SetMouseRefPoint(coords);

			_Manager.EntityOwner.RefreshViews(false);
		}

		#endregion
	}
}

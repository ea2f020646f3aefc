// Galmevo.SPCommon: the select tool of section and analytics views, with moves, edits and deletes allowed or not.
using System.Windows.Forms;
using DevExpress.XtraBars;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// The select tool with switches: several entities may be selected or only one; the
	/// selection may be dragged to move it; the edit and delete menu commands may be offered.
	/// </summary>
	public class SPSectionViewSelectTool : SelectTool
	{
		private readonly bool _AllowMove;
		private readonly bool _AllowEdit;
		private readonly bool _AllowDelete;

		public SPSectionViewSelectTool(BarButtonItem button, bool allowMultipleSelect, bool allowMove, bool allowEdit, bool allowDelete)
			: base(button, null, null)
		{
			_AllowMultipleSelect = allowMultipleSelect;
			_AllowMove = allowMove;
			_AllowEdit = allowEdit;
			_AllowDelete = allowDelete;
		}

		public override void BeforePopup(PopupMenu menu)
		{
			base.BeforePopup(menu);
			_biEdit.Enabled &= _AllowEdit;
			_biDelete.Enabled &= _AllowDelete;
		}

		protected override void EndDrag(EVOpenGLControl view, System.Drawing.Point start, System.Drawing.Point end)
		{
			// A drag that starts on a selected entity is a move; without moves it does nothing.
			if (!_AllowMove && view.TestPickObject(start.X, start.Y, out object picked, out BaseGrip _, true))
			{
				BaseEntity entity = EntityOf(picked);
				if (entity != null && entity.Selected)
					return;
			}
			base.EndDrag(view, start, end);
		}
	}
}

// Galmevo.SPCommon: the select tool of the fragmentation map: picks holes only and never moves them.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon.Fragmentation
{
	/// <summary>
	/// A click selects the hole under the mouse (Shift adds, Ctrl toggles; anything else clears
	/// the selection); a drag selects the holes in the box. The map shows results, so nothing is
	/// moved.
	/// </summary>
	public class FragmentationMapSelectTool : EVBaseSelectTool
	{
		public FragmentationMapSelectTool(BarButtonItem button) : base(button)
		{
		}

		protected override void Click(EVOpenGLControl view, MouseEventArgs e)
		{
			if (Owner == null)
				return;
			view.TestPickObject(e.X, e.Y, out object picked, out BaseGrip _, false);
			SPHole hole = EntityOf(picked) as SPHole;
			Keys mods = Control.ModifierKeys;
			if (hole == null)
			{
				if (mods == Keys.None)
					Owner.SelectNone(false);
			}
			else if ((mods & Keys.Control) != 0)
				hole.Selected = !hole.Selected;
			else
				Owner.Select(hole, (mods & Keys.Shift) == 0, false);
			AfterSelection();
		}

		protected override void EndDrag(EVOpenGLControl view, Point start, Point end)
		{
			if (Owner == null)
				return;
			Rectangle r = ClientRect(start, end);
			int h = view.ClientSize.Height;
			var hits = view.Pick(new Rectangle(r.X, h - r.Bottom, System.Math.Max(1, r.Width), System.Math.Max(1, r.Height)), false);
			if ((Control.ModifierKeys & (Keys.Shift | Keys.Control)) == 0)
				Owner.SelectNone(false);
			foreach (SPHole hole in hits.Select(t => EntityOf(t.Item1)).OfType<SPHole>().Distinct())
				Owner.Select(hole, false, false);
			AfterSelection();
		}

		public override void DrawFeedback(EVOpenGLControl view)
		{
			DrawRubberBand(view);
		}
	}
}

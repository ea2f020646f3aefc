// Adapa.WinForms.WinControls: a track bar that jumps to the value under a mouse click.
using System;
using System.Windows.Forms;

namespace Adapa.WinForms.WinControls
{
	public class ClickableTrackBarControl : TrackBar
	{
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && Maximum > Minimum)
			{
				// The thumb travels between about half a thumb width from each end.
				const int margin = 12;
				double length = (Orientation == Orientation.Horizontal ? Width : Height) - 2 * margin;
				double pos = (Orientation == Orientation.Horizontal ? e.X : Height - e.Y) - margin;
				if (length > 0)
				{
					int value = Minimum + (int)Math.Round(pos / length * (Maximum - Minimum));
					Value = Math.Max(Minimum, Math.Min(Maximum, value));
				}
			}
			base.OnMouseDown(e);
		}
	}
}

// Galmevo.EVLibrary: a stack of coloured label lines drawn beside a point, in a GL view or on a printed page.
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// Label lines (each with its own text and background colour) laid out around an anchor
	/// point: a left block ends left of the point, a right block starts right of it (both centred
	/// on it vertically), a top block is centred above it. The first line added is the top line.
	/// Draw offsets dx, dy move the anchor left by dx and up by dy, so a left block drawn with dx
	/// and a right block drawn with -dx move apart symmetrically. The angle (degrees,
	/// anticlockwise) turns the whole block about the point.
	/// </summary>
	public class TextBlock
	{
		private enum BlockPosition
		{
			Left,
			Right,
			Top
		}

		public class TextBlockItem
		{
			public string Text;
			public Color ForeColor;
			public Color BackColor;
		}

		private readonly BlockPosition _Position;
		private readonly List<TextBlockItem> _Items = new List<TextBlockItem>();

		private TextBlock(BlockPosition position)
		{
			_Position = position;
		}

		public static TextBlock CreateLeftBlock()
		{
			return new TextBlock(BlockPosition.Left);
		}

		public static TextBlock CreateRightBlock()
		{
			return new TextBlock(BlockPosition.Right);
		}

		public static TextBlock CreateTopBlock()
		{
			return new TextBlock(BlockPosition.Top);
		}

		public List<TextBlockItem> Items => _Items;

		public void Add(string text, Color foreColor, Color backColor)
		{
			_Items.Add(new TextBlockItem { Text = text ?? string.Empty, ForeColor = foreColor, BackColor = backColor });
		}

		/// <summary>
		/// The top left corner of each line relative to the anchor, in a frame with y downward,
		/// from the line sizes and the size of "A": the lines are stacked downward.
		/// </summary>
		private PointF[] Layout(SizeF[] sizes, SizeF a)
		{
			int n = sizes.Length;
			var result = new PointF[n];
			float gap = Math.Min(a.Width, a.Height) / 2;
			float total = n * a.Height;
			for (int i = 0; i < n; i++)
			{
				float across = i * a.Height;
				float x, y;
				switch (_Position)
				{
					case BlockPosition.Left:
						x = -gap - sizes[i].Width;
						y = -total / 2 + across;
						break;
					case BlockPosition.Right:
						x = gap;
						y = -total / 2 + across;
						break;
					default:
						x = -sizes[i].Width / 2;
						y = -gap - total + across;
						break;
				}
				result[i] = new PointF(x, y);
			}
			return result;
		}

		/// <summary>
		/// Draws the block in the view's current text font; pt is in GL window coordinates (origin
		/// bottom left).
		/// </summary>
		public void Draw(EVOpenGLControl glControl, Point pt, int dx = 0, int dy = 0, double angle = 0)
		{
			if (_Items.Count == 0)
				return;
			SizeF a = glControl.MeasureString("A").Size;
			var sizes = new SizeF[_Items.Count];
			for (int i = 0; i < sizes.Length; i++)
				sizes[i] = string.IsNullOrEmpty(_Items[i].Text) ? SizeF.Empty : glControl.MeasureString(_Items[i].Text).Size;
			PointF[] corners = Layout(sizes, a);

			// The 2D overlay is opened here so that the strings drawn below keep this translation
			// and rotation (nested overlay calls leave the matrices alone).
			glControl.Prepare2DGraphics();
			GL.MatrixMode(MatrixMode.Modelview);
			GL.PushMatrix();
			GL.Translate(pt.X, pt.Y, 0);
			GL.Rotate(angle, 0, 0, 1);
			GL.Translate(-dx, dy, 0);
			for (int i = 0; i < corners.Length; i++)
			{
				if (string.IsNullOrEmpty(_Items[i].Text))
					continue;
				// The layout frame has y downward; GL window y runs upward.
				glControl.DrawStringCached(_Items[i].Text, new PointF(corners[i].X, -corners[i].Y), _Items[i].ForeColor,
					_Items[i].BackColor, glControl.PrintFontSize, false, false);
			}
			GL.MatrixMode(MatrixMode.Modelview);
			GL.PopMatrix();
			glControl.End2DGraphics();
		}

		/// <summary>
		/// Prints the block with the viewport's text font; pt is in page coordinates (y downward).
		/// screenPrint is the line-width scale of screen copies (0 when printing); text is drawn
		/// the same in both.
		/// </summary>
		public void PrintRender(Graphics gr, IScalePrintViewport viewport, Point pt, int dx, int dy, double angle = 0, float screenPrint = 0)
		{
			if (_Items.Count == 0)
				return;
			Font font = viewport.TextPrintFont;
			SizeF a = gr.MeasureString("A", font);
			var sizes = new SizeF[_Items.Count];
			for (int i = 0; i < sizes.Length; i++)
				sizes[i] = string.IsNullOrEmpty(_Items[i].Text) ? SizeF.Empty : gr.MeasureString(_Items[i].Text, font);
			PointF[] corners = Layout(sizes, a);

			var state = gr.Save();
			try
			{
				gr.TranslateTransform(pt.X, pt.Y);
				gr.RotateTransform((float)-angle);
				gr.TranslateTransform(-dx, -dy);
				for (int i = 0; i < corners.Length; i++)
				{
					TextBlockItem item = _Items[i];
					if (string.IsNullOrEmpty(item.Text))
						continue;
					if (item.BackColor.A != 0)
						using (Brush back = new SolidBrush(item.BackColor))
							gr.FillRectangle(back, new RectangleF(corners[i], sizes[i]));
					using (Brush fore = new SolidBrush(item.ForeColor))
						gr.DrawString(item.Text, font, fore, corners[i]);
				}
			}
			finally
			{
				gr.Restore(state);
			}
		}
	}
}

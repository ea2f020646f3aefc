// Galmevo.SPCommon: draws plan images of a blast (chosen layers only) for the reports.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// Renders a north-up plan of a blast's holes and surface ties into a bitmap of fixed size,
	/// scaled to fit with a margin. Each tile draws only the layers asked for.
	/// </summary>
	public class ImageGenerator
	{
		/// <summary>
		/// The layers a tile can draw; Draw tests each with Contains, so a layer missing from the
		/// caller's collection is simply skipped.
		/// </summary>
		public enum LayerType
		{
			HoleCollars,
			HoleID,
			SurfaceTie,
			WaterDepth
		}

		/// <summary>One rendered image.</summary>
		public class Tile
		{
			public Bitmap Image { get; internal set; }
		}

		/// <summary>
		/// Fraction of the width and of the height left empty on each side: 0.05 keeps the drawing
		/// within the middle 90% of the bitmap.
		/// </summary>
		private const float MARGIN = 0.05f;
		private readonly SPBlast _Blast;
		private readonly Font _LabelFont, _SmallFont;
		private readonly int _Width, _Height;

		public ImageGenerator(SPBlast blast, Font labelFont, Font smallFont, int width, int height)
		{
			_Blast = blast;
			_LabelFont = labelFont;
			_SmallFont = smallFont;
			// At least one pixel each, since a Bitmap cannot have a zero or negative size.
			_Width = Math.Max(1, width);
			_Height = Math.Max(1, height);
		}

		public Tile GenerateTile(ICollection<LayerType> layers)
		{
			List<SPHole> holes = _Blast.Entities().OfType<SPHole>().ToList();
			// Ties missing either node are dropped here, so the bounds and Draw can read both
			// Node1 and Node2 without a null check.
			List<SPTie> ties = _Blast.Entities().OfType<SPTie>().Where(t => t.Node1 != null && t.Node2 != null).ToList();
			var bmp = new Bitmap(_Width, _Height);
			using (Graphics gr = Graphics.FromImage(bmp))
			{
				gr.Clear(Color.White);
				gr.SmoothingMode = SmoothingMode.AntiAlias;
				// The bounds take the hole collars and both tie ends; with no points at all, the
				// tile stays plain white.
				var points = holes.Select(h => h.Coords).Concat(ties.SelectMany(t => new[] { t.Node1.Coords, t.Node2.Coords })).ToList();
				if (points.Count > 0)
				{
					double minX = points.Min(p => p.X), maxX = points.Max(p => p.X);
					double minY = points.Min(p => p.Y), maxY = points.Max(p => p.Y);
					// The 1e-6 floor keeps a single point, or points in a straight line, from
					// dividing by zero; a single point then lands in the centre.
					double spanX = Math.Max(maxX - minX, 1e-6), spanY = Math.Max(maxY - minY, 1e-6);
					// Min keeps the aspect ratio: a 1000×500 bitmap and a 200 m by 50 m blast give
					// min(900/200, 450/50) = min(4.5, 9) = 4.5 pixels per metre.
					double scale = Math.Min(_Width * (1 - 2 * MARGIN) / spanX, _Height * (1 - 2 * MARGIN) / spanY);
					double cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
					// Centres the bounds in the bitmap and flips Y, since image rows grow downward
					// while north grows upward.
					Func<T3DVector, PointF> map = p => new PointF((float)(_Width / 2.0 + (p.X - cx) * scale), (float)(_Height / 2.0 - (p.Y - cy) * scale));
					Draw(gr, layers, holes, ties, map);
				}
			}
			return new Tile { Image = bmp };
		}

		private void Draw(Graphics gr, ICollection<LayerType> layers, List<SPHole> holes, List<SPTie> ties, Func<T3DVector, PointF> map)
		{
			// The collar radius follows the label font size, but is never less than 3 pixels.
			float r = Math.Max(3f, _LabelFont.Size / 2);
			// Ties are drawn before the holes so the collars paint over their ends; each tie gets
			// its program delay, rounded to a whole number, at its midpoint.
			if (layers.Contains(LayerType.SurfaceTie))
				using (var pen = new Pen(Color.Green, 2f))
					foreach (SPTie tie in ties)
					{
						PointF a = map(tie.Node1.Coords), b = map(tie.Node2.Coords);
						gr.DrawLine(pen, a, b);
						gr.DrawString(tie.ProgramDelay.ToString("F0"), _SmallFont, Brushes.Green, (a.X + b.X) / 2, (a.Y + b.Y) / 2);
					}
			foreach (SPHole hole in holes)
			{
				PointF c = map(hole.Coords);
				if (layers.Contains(LayerType.HoleCollars))
				{
					gr.FillEllipse(Brushes.White, c.X - r, c.Y - r, 2 * r, 2 * r);
					gr.DrawEllipse(Pens.Black, c.X - r, c.Y - r, 2 * r, 2 * r);
				}
				if (layers.Contains(LayerType.HoleID))
					gr.DrawString(hole.HoleID, _LabelFont, Brushes.Black, c.X + r, c.Y - r - _LabelFont.GetHeight(gr));
				// Water depth is drawn only for holes with a known, positive amount, below right
				// of the collar and in display units.
				if (layers.Contains(LayerType.WaterDepth) && hole.AmtWater.HasValue && hole.AmtWater.Value > 0)
					gr.DrawString(UnitsMgr.DisplayStr(hole.AmtWater.Value, UnitType.Distance, "f1"), _SmallFont, Brushes.Blue, c.X + r, c.Y + r);
			}
		}
	}
}

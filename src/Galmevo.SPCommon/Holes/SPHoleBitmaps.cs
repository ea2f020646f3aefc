// Galmevo.SPCommon: the hole state icons the exception view draws at the collars, as GL textures.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Galmevo.EVLibrary;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// The hole state icons of the exception view, as GL textures drawn the first time they are
	/// asked for (in the GL context all views share). Index n (0 to 13) is the state the hole's
	/// exception category gives (0 designed, 1 drilled, 2 not drilled, 3 dipped, 4 redrill required,
	/// 5 redrilled, 6 backfill required, 7 backfilled, 8 partially loaded, 9 fully loaded,
	/// 10 stemmed, 11 no design loading, 12 design loading, 13 edited design loading); adding
	/// WetStateOffset gives the same state of a wet hole (blue rim).
	/// </summary>
	public class SPHoleBitmaps : ITextureProvider
	{
		private const int ICON_PIXELS = 32;

		private readonly Dictionary<int, int> _Textures = new Dictionary<int, int>();

		/// <summary>The texture of the icon, or 0 (no texture) for an unknown index.</summary>
		public int GetTexture(int index)
		{
			if (_Textures.TryGetValue(index, out int tex))
				return tex;
			tex = 0;
			using (var bmp = new Bitmap(ICON_PIXELS, ICON_PIXELS, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
			{
				bool drawn;
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.Transparent);
					g.SmoothingMode = SmoothingMode.AntiAlias;
					drawn = DrawIcon(g, index);
				}
				if (drawn)
				{
					EVOpenGLControl.MakeCurrent();
					BitmapData data = bmp.LockBits(new Rectangle(0, 0, ICON_PIXELS, ICON_PIXELS), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					tex = GL.GenTexture();
					GL.BindTexture(TextureTarget.Texture2D, tex);
					GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
					GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, ICON_PIXELS, ICON_PIXELS, 0,
						OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
					bmp.UnlockBits(data);
				}
			}
			_Textures[index] = tex;
			return tex;
		}

		private static readonly RectangleF Disc = new RectangleF(3, 3, ICON_PIXELS - 6, ICON_PIXELS - 6);

		private static void DrawDisc(Graphics g, Color fill, Color outline)
		{
			using (var b = new SolidBrush(fill))
				g.FillEllipse(b, Disc);
			using (var p = new Pen(outline, 2))
				g.DrawEllipse(p, Disc);
		}

		private static void DrawLetter(Graphics g, string letter, Color color)
		{
			using (var f = new Font(FontFamily.GenericSansSerif, 13, FontStyle.Bold, GraphicsUnit.Pixel))
			using (var b = new SolidBrush(color))
			using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
				g.DrawString(letter, f, b, new RectangleF(0, 0, ICON_PIXELS, ICON_PIXELS), sf);
		}

		private static void DrawCross(Graphics g, Color color, float inset)
		{
			using (var p = new Pen(color, 3))
			{
				g.DrawLine(p, inset, inset, ICON_PIXELS - inset, ICON_PIXELS - inset);
				g.DrawLine(p, inset, ICON_PIXELS - inset, ICON_PIXELS - inset, inset);
			}
		}

		public const int STATE_COUNT = 14;
		public const int WetStateOffset = STATE_COUNT;
		/// <summary>An abandoned hole.</summary>
		public const int ABANDONED = 2 * STATE_COUNT;
		/// <summary>The plain collar icon.</summary>
		public const int ICON = ABANDONED + 1;

		/// <summary>The screen size, in pixels, the icons are drawn at.</summary>
		public static readonly Size CollarBitmapSize = new Size(20, 20);

		/// <summary>For the views of glControl; the textures live in the GL context all views share.</summary>
		public SPHoleBitmaps(EVOpenGLControl glControl)
		{
		}

		/// <summary>Draws icon index on a clear ICON_PIXELS square; false when there is no such icon.</summary>
		private static bool DrawIcon(Graphics g, int index)
		{
			if (index == ICON)
			{
				DrawDisc(g, Color.White, Color.Black);
				using (var b = new SolidBrush(Color.Black))
					g.FillEllipse(b, ICON_PIXELS / 2 - 4, ICON_PIXELS / 2 - 4, 8, 8);
				return true;
			}
			if (index == ABANDONED)
			{
				DrawDisc(g, Color.LightGray, Color.DimGray);
				DrawCross(g, Color.Black, 9);
				return true;
			}
			if (index < 0 || index >= 2 * STATE_COUNT)
				return false;
			bool wet = index >= WetStateOffset;
			int state = index % STATE_COUNT;
			Color rim = wet ? Color.RoyalBlue : Color.Black;
			switch (state)
			{
				case 0: DrawDisc(g, Color.White, rim); break;
				case 1: DrawDisc(g, Color.Black, rim); break;
				case 2: DrawDisc(g, Color.White, rim); DrawCross(g, Color.Red, 9); break;
				case 3: DrawDisc(g, Color.Black, rim); using (var b = new SolidBrush(Color.White)) g.FillEllipse(b, 12, 12, 8, 8); break;
				case 4: DrawDisc(g, Color.Orange, rim); DrawLetter(g, "R", Color.Black); break;
				case 5: DrawDisc(g, Color.LimeGreen, rim); DrawLetter(g, "R", Color.Black); break;
				case 6: DrawDisc(g, Color.Orange, rim); DrawLetter(g, "B", Color.Black); break;
				case 7: DrawDisc(g, Color.LimeGreen, rim); DrawLetter(g, "B", Color.Black); break;
				case 8:
					DrawDisc(g, Color.White, rim);
					using (var b = new SolidBrush(Color.Red))
						g.FillPie(b, Disc.X, Disc.Y, Disc.Width, Disc.Height, 0, 180);
					break;
				case 9: DrawDisc(g, Color.Red, rim); break;
				case 10: DrawDisc(g, Color.Red, rim); using (var b = new SolidBrush(Color.Gray)) g.FillEllipse(b, 10, 10, 12, 12); break;
				case 11: DrawDisc(g, Color.White, Color.Gray); if (wet) using (var p = new Pen(rim, 2)) g.DrawEllipse(p, Disc); break;
				case 12: DrawDisc(g, Color.Pink, rim); break;
				case 13: DrawDisc(g, Color.Pink, rim); DrawLetter(g, "M", Color.Black); break;
			}
			if (wet)
				using (var p = new Pen(Color.RoyalBlue, 3))
					g.DrawEllipse(p, 1.5f, 1.5f, ICON_PIXELS - 3, ICON_PIXELS - 3);
			return true;
		}
	}
}

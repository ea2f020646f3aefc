// Galmevo.EVLibrary: colours a triangulated surface vertex by vertex (heatmap) in a GL view.
using System;
using System.Drawing;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// Draws the visible triangles of a triangulation with each corner in the colour the
	/// subclass gives for that point; GL blends the colours across each triangle.
	/// </summary>
	public abstract class DelaunayHeatmap
	{
		protected EVOpenGLControl _GLControl;
		protected byte _Alpha;
		/// <summary>World extents of the triangulation's points, set by SetExtents.</summary>
		protected T3DRectPrism _Extents = new T3DRectPrism();
		private EVDelaunay _Delaunay;
		private bool _ExtentsSet;

		protected DelaunayHeatmap(EVOpenGLControl glcontrol, byte alpha)
		{
			_GLControl = glcontrol;
			_Alpha = alpha;
		}
		protected DelaunayHeatmap(EVOpenGLControl glcontrol, EVDelaunay delaunay, byte alpha) : this(glcontrol, alpha)
		{
			_Delaunay = delaunay;
		}

		public EVDelaunay Delaunay
		{
			get { return _Delaunay; }
			protected set { _Delaunay = value; _ExtentsSet = false; }
		}

		/// <summary>Works out the ranges the colours are scaled over; runs before the first draw.</summary>
		protected virtual void SetExtents()
		{
			_Extents = new T3DRectPrism();
			_Delaunay?.GetExtents(_Extents);
		}

		protected abstract Color GetColor(T3DVector p);

		/// <summary>The heatmap draws in immediate mode and keeps no GL objects, so there is nothing to free.</summary>
		public virtual void FreeGlResources()
		{
		}

		public void Draw()
		{
			if (_Delaunay == null || _GLControl == null) return;
			if (!_ExtentsSet)
			{
				SetExtents();
				_ExtentsSet = true;
			}
			GL.Enable(EnableCap.Blend);
			GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			GL.Begin(PrimitiveType.Triangles);
			foreach (BaseTriangle t in _Delaunay.Triangles)
			{
				if (!t.IsValid() || !t.IsVisible()) continue;
				for (int j = 1; j <= 3; j++)
				{
					T3DVector p = _Delaunay.GetWorldPoint(t.GetV(j));
					GL.Color4(GetColor(p));
					GL.Vertex3(_GLControl.WorldToVector3(p));
				}
			}
			GL.End();
			GL.Disable(EnableCap.Blend);
		}

		/// <summary>Colour from hue (degrees), saturation and value (0 to 1) and alpha (0 to 255).</summary>
		protected static Color ColorFromHSV(double hue, double saturation, double value, int alpha)
		{
			hue = ((hue % 360) + 360) % 360;
			int sector = (int)Math.Floor(hue / 60) % 6;
			double f = hue / 60 - Math.Floor(hue / 60);
			value = Math.Max(0, Math.Min(1, value)) * 255;
			saturation = Math.Max(0, Math.Min(1, saturation));
			int v = (int)Math.Round(value), p = (int)Math.Round(value * (1 - saturation));
			int q = (int)Math.Round(value * (1 - f * saturation)), t = (int)Math.Round(value * (1 - (1 - f) * saturation));
			alpha = Math.Max(0, Math.Min(255, alpha));
			switch (sector)
			{
				case 0: return Color.FromArgb(alpha, v, t, p);
				case 1: return Color.FromArgb(alpha, q, v, p);
				case 2: return Color.FromArgb(alpha, p, v, t);
				case 3: return Color.FromArgb(alpha, p, q, v);
				case 4: return Color.FromArgb(alpha, t, p, v);
				default: return Color.FromArgb(alpha, v, p, q);
			}
		}
	}
}

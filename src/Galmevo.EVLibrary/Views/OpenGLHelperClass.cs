// Galmevo.EVLibrary: GL shape helpers (cones, crosses) and the polygon stipple patterns.
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// 32 x 32 polygon stipple masks that let a quarter, half or three quarters of the pixels
	/// through, for see-through fills.
	/// </summary>
	public static class OpenGLPolygonStipple
	{
		public enum StippleType { Stipple25, Stipple50, Stipple75 }

		public static readonly byte[] Stipple25 = Make((x, y) => x % 2 == 0 && y % 2 == 0);
		public static readonly byte[] Stipple50 = Make((x, y) => (x + y) % 2 == 0);
		public static readonly byte[] Stipple75 = Make((x, y) => !(x % 2 == 1 && y % 2 == 1));

		private static byte[] Make(Func<int, int, bool> on)
		{
			var mask = new byte[128];
			for (int y = 0; y < 32; y++)
				for (int x = 0; x < 32; x++)
					if (on(x, y))
						mask[y * 4 + x / 8] |= (byte)(0x80 >> (x % 8));
			return mask;
		}
	}

	/// <summary>Draws solid shapes between points given relative to the view origin.</summary>
	public static class OpenGLHelperClass
	{
		/// <summary>Two unit vectors across the line from a to b.</summary>
		private static void Across(Vector3d axis, out Vector3d u, out Vector3d v)
		{
			axis.Normalize();
			Vector3d helper = Math.Abs(axis.Z) < 0.9 ? Vector3d.UnitZ : Vector3d.UnitX;
			u = Vector3d.Cross(axis, helper).Normalized();
			v = Vector3d.Cross(axis, u).Normalized();
		}

		/// <summary>
		/// The side of a cone (a cylinder when the radii match) from start (radius r1) to end
		/// (radius r2), in slices around the part between two angles (radians).
		/// </summary>
		public static void CreateCone(T3DVector start, T3DVector end, double r1, double r2, int slices, double startAngle, double endAngle)
		{
			Vector3d a = new Vector3d(start.X, start.Y, start.Z), b = new Vector3d(end.X, end.Y, end.Z);
			if ((b - a).Length < 1e-12 || slices < 1)
				return;
			Across(b - a, out Vector3d u, out Vector3d v);
			GL.Begin(PrimitiveType.QuadStrip);
			for (int i = 0; i <= slices; i++)
			{
				double t = startAngle + (endAngle - startAngle) * i / slices;
				Vector3d dir = u * Math.Cos(t) + v * Math.Sin(t);
				GL.Normal3(dir);
				GL.Vertex3(a + dir * r1);
				GL.Vertex3(b + dir * r2);
			}
			GL.End();
		}

		/// <summary>
		/// Two crossed textured quads from top to bottom, each width wide, so a texture shows
		/// from any side of the line.
		/// </summary>
		public static void CreateCross(T3DVector top, T3DVector bottom, double width)
		{
			Vector3d a = new Vector3d(top.X, top.Y, top.Z), b = new Vector3d(bottom.X, bottom.Y, bottom.Z);
			if ((b - a).Length < 1e-12)
				return;
			Across(b - a, out Vector3d u, out Vector3d v);
			GL.Begin(PrimitiveType.Quads);
			foreach (Vector3d side in new[] { u * (width / 2), v * (width / 2) })
			{
				GL.TexCoord2(0.0, 0.0); GL.Vertex3(a - side);
				GL.TexCoord2(1.0, 0.0); GL.Vertex3(a + side);
				GL.TexCoord2(1.0, 1.0); GL.Vertex3(b + side);
				GL.TexCoord2(0.0, 1.0); GL.Vertex3(b - side);
			}
			GL.End();
		}
	}
}

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// The blend factors the view objects name, as the OpenTK 2.0 source and destination enums
	/// GL.BlendFunc takes.
	/// </summary>
	public static class BlendingFactor
	{
		public const OpenTK.Graphics.OpenGL.BlendingFactorSrc SrcAlpha = OpenTK.Graphics.OpenGL.BlendingFactorSrc.SrcAlpha;
		public const OpenTK.Graphics.OpenGL.BlendingFactorDest OneMinusSrcAlpha = OpenTK.Graphics.OpenGL.BlendingFactorDest.OneMinusSrcAlpha;
	}
}

// Galmevo.EVLibrary: view object that draws a textured object mesh.
using System.Drawing;
using System.Drawing.Imaging;
using Adapa.Utils;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// Draws an object mesh: each run of triangles with its texture image (uploaded on first
	/// draw), or in the entity colour where the image is missing.
	/// </summary>
	public class EVMeshViewObject : EVBaseViewObject
	{
		/// <summary>
		/// The mesh entity drawn here; the constructor also makes it the view object's Entity.
		/// </summary>
		protected EVObjectMeshClass _Surface;
		/// <summary>
		/// One GL texture name per entry of Mesh.TextureImages, by index, with 0 where the image is
		/// null; null until the first textured draw and again after FreeGlResources.
		/// </summary>
		private int[] _Textures;

		public EVMeshViewObject(EVObjectMeshClass surface, IDataView viewer)
		{
			_Surface = surface;
			Entity = surface;
			Viewer = viewer;
		}

		private EVObjectMesh Mesh => _Surface.Mesh;

		private void MakeTextures()
		{
			// Textures are uploaded once; later draws reuse them until FreeGlResources clears the
			// array.
			if (_Textures != null)
				return;
			_Textures = new int[Mesh.TextureImages.Count];
			for (int i = 0; i < _Textures.Length; i++)
			{
				Bitmap image = Mesh.TextureImages[i];
				if (image == null)
					continue;
				_Textures[i] = GL.GenTexture();
				GL.BindTexture(TextureTarget.Texture2D, _Textures[i]);
				// The image is copied and locked as 32bpp ARGB, whose bytes lie in memory as B, G,
				// R, A on little-endian machines, matching the Bgra upload format.
				using (var copy = new Bitmap(image))
				{
					BitmapData data = copy.LockBits(new Rectangle(0, 0, copy.Width, copy.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, copy.Width, copy.Height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
					copy.UnlockBits(data);
				}
				// Linear filters without mipmaps; GL's default minifying filter expects mipmaps
				// and would leave the texture incomplete.
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
			}
		}

		/// <summary>Sends triangles first to last (end excluded) as GL triangles.</summary>
		private void SendTriangles(int first, int end)
		{
			// Each vertex is offset by the view position of Mesh.Origin.
			Vector3 shift = glControl.WorldToVector3(Mesh.Origin);
			GL.Begin(PrimitiveType.Triangles);
			// The length check stops a run whose end lies past the triangle array.
			for (int t = first; t < end && t < Mesh.Triangles.Length; t++)
			{
				ObjTriangle tri = Mesh.Triangles[t];
				foreach (int i in new[] { tri.Index0, tri.Index1, tri.Index2 })
				{
					ObjVertex v = Mesh.Vertices[i];
					GL.TexCoord2(v.TexCoord);
					GL.Normal3(v.Normal);
					GL.Vertex3(v.Vertex + shift);
				}
			}
			GL.End();
		}

		public override void Draw(Set<ViewObjectMode> mode)
		{
			if (glControl == null || Mesh.Triangles.Length == 0)
				return;
			GL.PushAttrib(AttribMask.EnableBit | AttribMask.CurrentBit | AttribMask.PolygonBit);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			Color color = glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite, glControl.UseLayerColor));
			// Picking, or a mesh with no texture runs, draws every triangle in one flat colour.
			if (Mesh.TextureOffsets.Count == 0 || mode.Contains(ViewObjectMode.Picking))
			{
				GL.Color3(color);
				SendTriangles(0, Mesh.Triangles.Length);
			}
			else
			{
				MakeTextures();
				for (int i = 0; i < Mesh.TextureOffsets.Count; i++)
				{
					// A run ends where the next begins, the last at the triangle count: offsets
					// {0, 10} on 25 triangles give 0–10 and 10–25.
					int end = i + 1 < Mesh.TextureOffsets.Count ? Mesh.TextureOffsets[i + 1] : Mesh.Triangles.Length;
					// A run with no uploaded texture (null image, or more offsets than images) is
					// drawn in the entity colour.
					bool textured = i < _Textures.Length && _Textures[i] != 0;
					if (textured)
					{
						GL.Enable(EnableCap.Texture2D);
						GL.BindTexture(TextureTarget.Texture2D, _Textures[i]);
						// Replace mode shows the texel colour as is, ignoring the current colour.
						GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (int)TextureEnvMode.Replace);
					}
					else
					{
						GL.Disable(EnableCap.Texture2D);
						GL.Color3(color);
					}
					SendTriangles(Mesh.TextureOffsets[i], end);
				}
			}
			// Restores the texture enable, colour and polygon mode pushed above.
			GL.PopAttrib();
		}

		public override void DrawForPicking()
		{
			// A frozen layer adds no pick geometry.
			if (Entity.Layer != null && Entity.Layer.Frozen)
				return;
			glControl.AddSelectName(this, null);
			SendTriangles(0, Mesh.Triangles.Length);
		}

		public override void GetExtents(T3DRectPrism rect)
		{
			_Surface.GetExtents(rect);
		}

		public override void FreeGlResources()
		{
			if (_Textures == null)
				return;
			foreach (int t in _Textures)
				if (t != 0)
					GL.DeleteTexture(t);
			// Cleared so the next textured draw uploads the images again.
			_Textures = null;
		}
	}
}

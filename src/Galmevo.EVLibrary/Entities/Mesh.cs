// Galmevo.EVLibrary: textured object meshes (vertex and index layouts handed straight to GL buffers) and their entity.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using OpenTK;

namespace Galmevo.EVLibrary
{
	/// <summary>A vertex with a normal, laid out for GL's N3fV3f interleaved arrays.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ObjSimpleVertex
	{
		public Vector3 Normal;
		public Vector3 Vertex;
	}

	/// <summary>A textured vertex, laid out for GL's T2fN3fV3f interleaved arrays.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ObjVertex
	{
		public Vector2 TexCoord;
		public Vector3 Normal;
		public Vector3 Vertex;
	}

	/// <summary>Three vertex indices.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ObjTriangle
	{
		public int Index0;
		public int Index1;
		public int Index2;

		public ObjTriangle(int index0, int index1, int index2)
		{
			Index0 = index0;
			Index1 = index1;
			Index2 = index2;
		}
	}

	/// <summary>Four vertex indices.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ObjQuad
	{
		public int Index0;
		public int Index1;
		public int Index2;
		public int Index3;

		public ObjQuad(int index0, int index1, int index2, int index3)
		{
			Index0 = index0;
			Index1 = index1;
			Index2 = index2;
			Index3 = index3;
		}
	}

	/// <summary>
	/// A textured triangle mesh. Triangles are grouped by texture: TextureOffsets holds the first
	/// triangle of each texture image, in image order. Vertices are stored relative to Origin.
	/// </summary>
	public class EVObjectMesh
	{
		public ObjVertex[] Vertices = new ObjVertex[0];
		public ObjTriangle[] Triangles = new ObjTriangle[0];
		public ObjQuad[] Quads = new ObjQuad[0];
		public List<int> TextureOffsets = new List<int>();
		public List<Bitmap> TextureImages = new List<Bitmap>();
		public T3DVector Origin = new T3DVector();

		/// <summary>The texture images that loaded (non-null).</summary>
		public int ValidImageCount
		{
			get { return TextureImages.FindAll(i => i != null).Count; }
		}

		/// <summary>The world position of vertex i.</summary>
		public T3DVector WorldVertex(int i)
		{
			Vector3 v = Vertices[i].Vertex;
			return new T3DVector(Origin.X + v.X, Origin.Y + v.Y, Origin.Z + v.Z);
		}

		public void GetExtents(T3DRectPrism rect)
		{
			for (int i = 0; i < Vertices.Length; i++)
				rect.Include(WorldVertex(i));
		}
	}

	/// <summary>
	/// An entity showing an object mesh.
	/// </summary>
	public class EVObjectMeshClass : BaseEntity
	{
		EVObjectMesh _Mesh = new EVObjectMesh();

		public EVObjectMeshClass() { }

		public EVObjectMeshClass(EVObjectMesh mesh, ILayer layer) : base(layer)
		{
			_Mesh = mesh;
		}

		public EVObjectMesh Mesh
		{
			get { return _Mesh; }
			set { _Mesh = value; }
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			return new EVMeshViewObject(this, viewer);
		}

		public override T3DVector GetOrigin()
		{
			return new T3DVector(_Mesh.Origin);
		}

		public override void GetExtents(T3DRectPrism rect)
		{
			_Mesh.GetExtents(rect);
		}

		public override void Move(T3DVector offset, int grip)
		{
			base.Move(offset, grip);
			_Mesh.Origin.AddVector(offset);
		}

		/// <summary>Copies share the mesh data (it is never edited in place).</summary>
		public override object Clone()
		{
			EVObjectMeshClass m = new EVObjectMeshClass();
			m.AssignData(this);
			return m;
		}

		public override void AssignData(object anObj, Utils.UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			_Mesh = (anObj as EVObjectMeshClass)._Mesh;
		}
	}
}

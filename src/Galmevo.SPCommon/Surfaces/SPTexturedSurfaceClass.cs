// Galmevo.SPCommon: a surface that also carries a textured mesh (photo-realistic display).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;
using Galmevo.Utils;
using OpenTK;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// A surface with a textured mesh. The mesh vertices are relative to ManualTranslate (its
	/// world position) and turned by ManualAngle (radians, clockwise in plan) about it.
	/// </summary>
	[XSerializable()]
	public class SPTexturedSurfaceClass : SPSurfaceClass
	{
		/// <summary>
		/// Never null: the setter swaps a null mesh for an empty one, so the serialisation code can
		/// read its arrays without checks.
		/// </summary>
		private EVObjectMesh _ObjectMesh = new EVObjectMesh();
		private T3DVector _ManualTranslate = new T3DVector();
		private double _ManualAngle;

		public SPTexturedSurfaceClass() { }

		public SPTexturedSurfaceClass(ILayer layer) : base(layer) { }

		public EVObjectMesh ObjectMesh
		{
			get { return _ObjectMesh; }
			set { _ObjectMesh = value ?? new EVObjectMesh(); }
		}

		public T3DVector ManualTranslate
		{
			get { return _ManualTranslate; }
			// Like the mesh, a null translate becomes a zero vector, so Move and TransformMove
			// always have a vector to change in place.
			set { _ManualTranslate = value ?? new T3DVector(); }
		}

		public double ManualAngle
		{
			get { return _ManualAngle; }
			set { _ManualAngle = value; }
		}

		/// <summary>
		/// The base class moves the surface's own points; the mesh's world position then gets the
		/// same offset so the textured mesh stays on the surface. The angle is unchanged by a plain
		/// move.
		/// </summary>
		public override void Move(T3DVector offset, int grip)
		{
			base.Move(offset, grip);
			_ManualTranslate.AddVector(offset);
		}

		/// <summary>
		/// The translate goes through the same move transform as the surface points, and the plan
		/// turn is added to the stored angle by simple addition, so after two turns of 0.1 the
		/// angle is 0.2 more than before.
		/// </summary>
		public override void TransformMove(T3DTransform aMoveTrans, double scale, double angle, T3DTransform rotation, bool provUndo)
		{
			base.TransformMove(aMoveTrans, scale, angle, rotation, provUndo);
			aMoveTrans.ApplyTransform(_ManualTranslate);
			_ManualAngle += angle;
		}

		public override object Clone()
		{
			SPTexturedSurfaceClass s = new SPTexturedSurfaceClass();
			s.AssignData(this, UndoManager.AssignDataType.Normal);
			return s;
		}

		/// <summary>
		/// When anObj is a plain surface the base data is still copied and the mesh, translate and
		/// angle keep their own values.
		/// </summary>
		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPTexturedSurfaceClass s = anObj as SPTexturedSurfaceClass;
			if (s == null)
				return;
			// The mesh is not edited in place, so copies share it.
			_ObjectMesh = s._ObjectMesh;
			// The translate is copied, not shared, so moving a clone cannot shift the original.
			_ManualTranslate = new T3DVector(s._ManualTranslate);
			_ManualAngle = s._ManualAngle;
		}

		/// <summary>
		/// Reads the fields in the order WriteXml writes them, after the base surface data.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			_ManualTranslate = new T3DVector(rdr.ReadDouble("TX"), rdr.ReadDouble("TY"), rdr.ReadDouble("TZ"));
			_ManualAngle = rdr.ReadDouble("Angle");
			EVObjectMesh m = new EVObjectMesh();
			float[] v = new float[0];
			rdr.ReadArray("Vertices", ref v);
			// Each vertex takes eight floats: texture u and v, three normal parts, then three
			// position parts. So 24 floats give 3 vertices, and any floats left over from integer
			// division are dropped.
			m.Vertices = new ObjVertex[v.Length / 8];
			for (int i = 0; i < m.Vertices.Length; i++)
			{
				int k = i * 8;
				m.Vertices[i] = new ObjVertex { TexCoord = new Vector2(v[k], v[k + 1]), Normal = new Vector3(v[k + 2], v[k + 3], v[k + 4]), Vertex = new Vector3(v[k + 5], v[k + 6], v[k + 7]) };
			}
			int[] t = new int[0];
			rdr.ReadArray("Triangles", ref t);
			// Triangles come as flat index triples and quads as groups of four; a partial group at
			// the end is dropped.
			m.Triangles = Enumerable.Range(0, t.Length / 3).Select(i => new ObjTriangle(t[3 * i], t[3 * i + 1], t[3 * i + 2])).ToArray();
			int[] q = new int[0];
			rdr.ReadArray("Quads", ref q);
			m.Quads = Enumerable.Range(0, q.Length / 4).Select(i => new ObjQuad(q[4 * i], q[4 * i + 1], q[4 * i + 2], q[4 * i + 3])).ToArray();
			rdr.ReadList("TextureOffsets", m.TextureOffsets);
			List<string> images = new List<string>();
			rdr.ReadList("Images", images);
			foreach (string img in images)
			{
				// An empty string holds the place of a missing image, so later images keep their
				// positions in the list.
				if (string.IsNullOrEmpty(img))
					m.TextureImages.Add(null);
				else
					using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(img)))
						m.TextureImages.Add(new Bitmap(Image.FromStream(ms)));
			}
			m.Origin = new T3DVector(rdr.ReadDouble("OX"), rdr.ReadDouble("OY"), rdr.ReadDouble("OZ"));
			// The mesh replaces the old one only once every part has been read.
			_ObjectMesh = m;
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("TX", _ManualTranslate.X);
			wrt.WriteValue("TY", _ManualTranslate.Y);
			wrt.WriteValue("TZ", _ManualTranslate.Z);
			wrt.WriteValue("Angle", _ManualAngle);
			EVObjectMesh m = _ObjectMesh;
			// Writes vertices in the same eight-float layout that ReadXml takes apart.
			wrt.WriteArray("Vertices", m.Vertices.SelectMany(x => new[] { x.TexCoord.X, x.TexCoord.Y, x.Normal.X, x.Normal.Y, x.Normal.Z, x.Vertex.X, x.Vertex.Y, x.Vertex.Z }).ToArray());
			wrt.WriteArray("Triangles", m.Triangles.SelectMany(x => new[] { x.Index0, x.Index1, x.Index2 }).ToArray());
			wrt.WriteArray("Quads", m.Quads.SelectMany(x => new[] { x.Index0, x.Index1, x.Index2, x.Index3 }).ToArray());
			wrt.WriteList("TextureOffsets", m.TextureOffsets);
			List<string> images = new List<string>();
			foreach (Bitmap b in m.TextureImages)
			{
				if (b == null)
				{
					// A null image is written as an empty string, which ReadXml turns back into
					// null.
					images.Add("");
					continue;
				}
				using (MemoryStream ms = new MemoryStream())
				{
					// Each image is saved as PNG bytes and then stored as Base64 text.
					b.Save(ms, ImageFormat.Png);
					images.Add(Convert.ToBase64String(ms.ToArray()));
				}
			}
			wrt.WriteList("Images", images);
			wrt.WriteValue("OX", m.Origin.X);
			wrt.WriteValue("OY", m.Origin.Y);
			wrt.WriteValue("OZ", m.Origin.Z);
		}
	}
}

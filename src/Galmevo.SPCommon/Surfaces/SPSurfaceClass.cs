// Galmevo.SPCommon: a triangulated surface of a blast (bench, floor, strata, face...) and how it is shown.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	/// <summary>How a surface is drawn.</summary>
	public enum SPSurfaceDisplayMode
	{
		Triangles = 0,
		Boundary,
		Contours,
		Rendered,
		PhotoRealistic,
		ElevationHeatmap,
	}

	/// <summary>The hole points a surface can be built through automatically.</summary>
	public enum SPAutoSurfaceType
	{
		Grade = 0,
		DesignToe,
		DippedToe,
		DrilledToe,
		FirstLengthToe,
		ChargeToe,
	}

	/// <summary>
	/// A surface entity over an EVDelaunay triangulation. A surface may be registered with the
	/// blast's surface manager as the bench, floor, a stratum and so on; SurfaceID says which.
	/// </summary>
	[XSerializable()]
	public class SPSurfaceClass : BaseSurface
	{
		private SPSurfaceType _SurfaceID = SPSurfaceType.SURFACE_NOT_REGISTERED;
		private SPSurfaceDisplayMode _DisplayMode = SPSurfaceDisplayMode.Triangles;
		private bool _ActualData;
		private string _IDString = "";
		private bool _ColouredBurden;
		private bool _BurdenHeatmap;
		private Color _BurdenHeatmapMinColor = Color.Red;
		private Color _BurdenHeatmapTypicalColor = Color.Yellow;
		private Color _BurdenHeatmapMaxColor = Color.Blue;
		private List<SPHole> _Holes;

		public SPSurfaceClass() { }

		public SPSurfaceClass(ILayer layer) : base(layer) { }

		#region Properties

		/// <summary>
		/// What the surface is registered as. The owner's surface manager is asked first, so a
		/// copy of a registered surface is not registered; without one, the value read from file.
		/// </summary>
		public SPSurfaceType SurfaceID
		{
			get
			{
				SPSurfaceMgr mgr = _Owner?.SurfaceMgr as SPSurfaceMgr;
				return mgr == null ? _SurfaceID : mgr.IdOf(this);
			}
			set { _SurfaceID = value; }
		}

		/// <summary>The kind read from file (or last set), used to rebuild the registry after reading.</summary>
		internal SPSurfaceType StoredSurfaceID => _SurfaceID;

		public SPSurfaceDisplayMode DisplayMode
		{
			get { return _DisplayMode; }
			set { _DisplayMode = value; }
		}

		/// <summary>True when the surface holds surveyed (as-built) data rather than a design.</summary>
		public bool ActualData
		{
			get { return _ActualData; }
			set { _ActualData = value; }
		}

		/// <summary>The surface's name (e.g. from the file it was imported from).</summary>
		public string IDString
		{
			get { return _IDString; }
			set { _IDString = value ?? ""; }
		}

		/// <summary>The holes whose burden colours the triangles; null for a plain surface.</summary>
		public List<SPHole> Holes
		{
			get { return _Holes; }
			set { _Holes = value; }
		}

		/// <summary>With Holes set: triangles coloured by burden instead of drawn as lines.</summary>
		public bool ColouredBurden
		{
			get { return _ColouredBurden; }
			set { _ColouredBurden = value; }
		}

		/// <summary>Colour the surface by the burden of the holes to it.</summary>
		public bool BurdenHeatmap
		{
			get { return _BurdenHeatmap; }
			set { _BurdenHeatmap = value; }
		}

		public Color BurdenHeatmapMinColor
		{
			get { return _BurdenHeatmapMinColor; }
			set { _BurdenHeatmapMinColor = value; }
		}

		public Color BurdenHeatmapTypicalColor
		{
			get { return _BurdenHeatmapTypicalColor; }
			set { _BurdenHeatmapTypicalColor = value; }
		}

		public Color BurdenHeatmapMaxColor
		{
			get { return _BurdenHeatmapMaxColor; }
			set { _BurdenHeatmapMaxColor = value; }
		}

		#endregion

		public bool IsActual()
		{
			return _ActualData;
		}

		/// <summary>Triangulates the points (duplicates merged) as the new surface.</summary>
		public void CreateSurfaceFromPoints(List<T3DVector> points)
		{
			_Delaunay = new EVDelaunay(points, true);
			Invalidate();
		}

		#region Geometry

		/// <summary>
		/// Moves every triangulation point of a copy of the triangulation (the triangles and hidden
		/// flags stay, the copy's lookups are rebuilt from the moved points).
		/// </summary>
		private void TransformPoints(Action<T3DVector> worldChange)
		{
			if (_Delaunay == null)
				return;
			EVDelaunay d = (EVDelaunay)_Delaunay.Clone();
			for (int i = 0; i < d.NumPoints; i++)
			{
				Tagged3DVector p = d.GetPt(i);
				T3DVector w = d.ToWorld(p);
				worldChange(w);
				p.AssignData(d.ToLocal(w));
			}
			_Delaunay = d;
		}

		public override void Move(T3DVector offset, int grip)
		{
			base.Move(offset, grip);
			TransformPoints(w => w.AddVector(offset));
		}

		public override void TransformMove(T3DTransform aMoveTrans, double scale, double angle, T3DTransform rotation, bool provUndo)
		{
			base.TransformMove(aMoveTrans, scale, angle, rotation, provUndo);
			TransformPoints(w => aMoveTrans.ApplyTransform(w));
		}

		#endregion

		#region Display and information

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPSurfaceViewObject(this, viewer);
			return null;
		}

		public override string GetID()
		{
			SPSurfaceType id = SurfaceID;
			if (id != SPSurfaceType.SURFACE_NOT_REGISTERED)
				return SPSurfaceMgr.SurfaceName(id);
			return _IDString.Length > 0 ? _IDString : "Surface";
		}

		public override string GetStatusString()
		{
			return GetID();
		}

		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(GetID());
			info.Add(string.Format("{0} points, {1} triangles", _Delaunay.NumPoints, _Delaunay.NumValidTri));
			base.AddInformation(info, grip);
		}

		public override void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
			if (_Delaunay == null)
				return;
			using (Pen pen = new Pen(GetColor(false, true), Math.Max(0.1f, 0.5f * screenPrint)))
			{
				foreach (BaseTriangle t in _Delaunay.Triangles.Where(x => x.IsValid() && x.IsVisible()))
				{
					Point[] pts = Enumerable.Range(1, 3).Select(j => viewport.WorldToRect(_Delaunay.GetWorldPoint(t.GetV(j)), rect)).ToArray();
					gr.DrawPolygon(pen, pts);
				}
			}
		}

		#endregion

		#region Copy and serialisation

		public override object Clone()
		{
			SPSurfaceClass s = new SPSurfaceClass();
			s.AssignData(this, UndoManager.AssignDataType.Normal);
			return s;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPSurfaceClass s = anObj as SPSurfaceClass;
			if (s == null)
				throw new ArgumentException("SPSurfaceClass.AssignData from a non surface object");
			_Delaunay = s._Delaunay == null ? null : (EVDelaunay)s._Delaunay.Clone();
			_SurfaceID = s.SurfaceID;
			_DisplayMode = s._DisplayMode;
			_ActualData = s._ActualData;
			_IDString = s._IDString;
			_ColouredBurden = s._ColouredBurden;
			_BurdenHeatmap = s._BurdenHeatmap;
			_BurdenHeatmapMinColor = s._BurdenHeatmapMinColor;
			_BurdenHeatmapTypicalColor = s._BurdenHeatmapTypicalColor;
			_BurdenHeatmapMaxColor = s._BurdenHeatmapMaxColor;
			_Holes = s._Holes == null ? null : new List<SPHole>(s._Holes);
		}

		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			_SurfaceID = (SPSurfaceType)rdr.ReadInt("SurfaceID", (int)SPSurfaceType.SURFACE_NOT_REGISTERED);
			_DisplayMode = (SPSurfaceDisplayMode)rdr.ReadInt("DisplayMode");
			_ActualData = rdr.ReadBool("ActualData");
			IDString = rdr.ReadString("IDString", "");
			_ColouredBurden = rdr.ReadBool("ColouredBurden");
			_BurdenHeatmap = rdr.ReadBool("BurdenHeatmap");
			_BurdenHeatmapMinColor = Color.FromArgb(rdr.ReadInt("BurdenMinColor", Color.Red.ToArgb()));
			_BurdenHeatmapTypicalColor = Color.FromArgb(rdr.ReadInt("BurdenTypicalColor", Color.Yellow.ToArgb()));
			_BurdenHeatmapMaxColor = Color.FromArgb(rdr.ReadInt("BurdenMaxColor", Color.Blue.ToArgb()));
			_Delaunay = rdr.ReadObjectValue("Delaunay") as EVDelaunay ?? new EVDelaunay(new List<T3DVector>(), false);
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("SurfaceID", (int)SurfaceID);
			wrt.WriteValue("DisplayMode", (int)_DisplayMode);
			wrt.WriteValue("ActualData", _ActualData);
			wrt.WriteValue("IDString", _IDString);
			wrt.WriteValue("ColouredBurden", _ColouredBurden);
			wrt.WriteValue("BurdenHeatmap", _BurdenHeatmap);
			wrt.WriteValue("BurdenMinColor", _BurdenHeatmapMinColor.ToArgb());
			wrt.WriteValue("BurdenTypicalColor", _BurdenHeatmapTypicalColor.ToArgb());
			wrt.WriteValue("BurdenMaxColor", _BurdenHeatmapMaxColor.ToArgb());
			wrt.WriteValue("Delaunay", _Delaunay);
		}

		#endregion
	}
}

// Galmevo.SPCommon: a surveyed grade peg; with its dip and bearing it also stands for a plane surfaces can be draped on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// A grade peg: a point with an ID and the orientation of the grade plane through it. The
	/// plane's normal has dip Dip (radians from vertical) toward Bearing (radians clockwise from
	/// north); a zero dip is a level plane.
	/// </summary>
	[XSerializable()]
	public class SPGradePegClass : BasePoint, ISurface
	{
		private string _ID = "";
		private double _Dip;
		private double _Bearing;

		public SPGradePegClass() { }

		public SPGradePegClass(T3DVector coords, ILayer layer) : base(coords, layer) { }

		public string ID
		{
			get { return _ID; }
			set { _ID = value ?? ""; }
		}

		public double Dip
		{
			get { return _Dip; }
			set { _Dip = value; }
		}

		public double Bearing
		{
			get { return _Bearing; }
			set { _Bearing = value; }
		}

		#region The grade plane

		/// <summary>Unit normal of the grade plane.</summary>
		private T3DVector Normal()
		{
			PolarVector v = new PolarVector();
			if (_Dip == 0.0)
				v.AssignFromAngles(0.0, 0.0, 1.0);
			else
				v.AssignFromAngles(_Bearing, _Dip, 1.0);
			return v.Delta.Normalized();
		}

		/// <summary>Height of the plane above (x, y); false for a vertical plane.</summary>
		private bool PlaneZ(double x, double y, out double z)
		{
			T3DVector n = Normal();
			z = _Coords.Z;
			if (Math.Abs(n.Z) < 1e-9)
				return false;
			z = _Coords.Z - (n.X * (x - _Coords.X) + n.Y * (y - _Coords.Y)) / n.Z;
			return true;
		}

		/// <summary>Where the line meets the plane; with segmentOnly only between its ends. 0 when found.</summary>
		public int FindLineIntercept(PolarVector line, bool segmentOnly, out T3DVector result, ref int tri)
		{
			result = null;
			T3DVector n = Normal(), s = line.StartPt, d = line.Delta;
			double den = n.DotProduct(d);
			if (Math.Abs(den) < 1e-12)
				return -1;
			double t = n.DotProduct(_Coords.Sub(s)) / den;
			if (segmentOnly && (t < -1e-9 || t > 1 + 1e-9))
				return -1;
			result = T3DVector.FindIntermediateFull(line.StartPt, line.EndPt, t);
			tri = 0;
			return 0;
		}

		public void CreateSegment(T3DVector start, T3DVector end, out List<T3DVector> segment)
		{
			CreatePolySegment(new List<T3DVector> { start, end }, out segment, false);
		}

		/// <summary>The vertices draped on the plane (a plane adds no vertices between them).</summary>
		public void CreatePolySegment(List<T3DVector> points, out List<T3DVector> result, bool closed)
		{
			result = new List<T3DVector>();
			foreach (T3DVector p in points)
			{
				T3DVector q = new T3DVector(p);
				if (DrapePointOnSurface(q))
					result.Add(q);
			}
		}

		public bool DrapePointOnSurface(T3DVector point)
		{
			double z;
			if (!PlaneZ(point.X, point.Y, out z))
				return false;
			point.Z = z;
			return true;
		}

		#endregion

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPGradePegViewObj(this, viewer);
			return null;
		}

		public override string GetID()
		{
			return "Grade peg " + _ID;
		}

		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(GetID());
			info.Add(string.Format("{0:f3}, {1:f3}, {2:f3}", _Coords.X, _Coords.Y, _Coords.Z));
			info.Add(string.Format("Dip {0:f1}, bearing {1:f1}", _Dip * 180 / Math.PI, _Bearing * 180 / Math.PI));
			base.AddInformation(info, grip);
		}

		public override object Clone()
		{
			SPGradePegClass p = new SPGradePegClass();
			p.AssignData(this, UndoManager.AssignDataType.Normal);
			return p;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPGradePegClass p = anObj as SPGradePegClass;
			if (p == null)
				throw new ArgumentException("SPGradePegClass.AssignData from a non grade peg");
			_ID = p._ID;
			_Dip = p._Dip;
			_Bearing = p._Bearing;
		}

		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			_ID = rdr.ReadString("ID", "");
			_Dip = rdr.ReadDouble("Dip");
			_Bearing = rdr.ReadDouble("Bearing");
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("ID", _ID);
			wrt.WriteValue("Dip", _Dip);
			wrt.WriteValue("Bearing", _Bearing);
		}
	}
}

// Galmevo.SPCommon: the blast's reference point: a marked point with a reference bearing.
using System;
using System.Collections.Generic;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.ViewObjects;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Classes
{
	/// <summary>
	/// The blast's single reference point: a circle of RADIUS with a cross turned to Bearing
	/// (radians clockwise from north). Grip 0 moves it, grip 1 (on the circle) turns the bearing.
	/// </summary>
	[XSerializable()]
	public class ReferencePointClass : BasePoint
	{
		/// <summary>Radius of the symbol (m).</summary>
		public const double RADIUS = 5.0;

		private double _Bearing;

		public ReferencePointClass() { }

		public ReferencePointClass(T3DVector coords, ILayer layer) : base(coords, layer) { }

		public double Bearing
		{
			get { return _Bearing; }
			set { _Bearing = EVVectorLib.LimitAngleRange2PI(value); }
		}

		/// <summary>The point on the circle in the bearing's direction (the turning grip).</summary>
		public T3DVector EndPoint()
		{
			return new PolarVector(_Coords, _Bearing, Math.PI / 2.0, RADIUS).EndPt;
		}

		public override int GripCount()
		{
			return 2;
		}

		public override T3DVector GetGrip(int grip)
		{
			return grip == 1 ? EndPoint() : _Coords;
		}

		public override void Move(T3DVector offset, int grip)
		{
			if (grip != 1)
			{
				base.Move(offset, grip);
				return;
			}
			_MovedFlag = true;
			T3DVector end = EndPoint();
			end.AddVector(offset);
			T3DVector d = end.Sub(_Coords);
			if (d.Magnitude2D() > 1e-9)
				Bearing = d.HorzAngle();
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new ReferencePointViewObj(this, viewer);
			return null;
		}

		public override string GetID()
		{
			return "Reference point";
		}

		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(GetID());
			info.Add(string.Format("{0:f3}, {1:f3}, {2:f3}", _Coords.X, _Coords.Y, _Coords.Z));
			info.Add(string.Format("Bearing {0:f1}", _Bearing * 180 / Math.PI));
			base.AddInformation(info, grip);
		}

		public override object Clone()
		{
			ReferencePointClass p = new ReferencePointClass();
			p.AssignData(this, UndoManager.AssignDataType.Normal);
			return p;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			ReferencePointClass p = anObj as ReferencePointClass;
			if (p == null)
				throw new ArgumentException("ReferencePointClass.AssignData from a non reference point");
			_Bearing = p._Bearing;
		}

		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			_Bearing = (reader as XmlExtendedReader).ReadDouble("Bearing");
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			(writer as XmlExtendedWriter).WriteValue("Bearing", _Bearing);
		}
	}
}

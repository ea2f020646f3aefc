// Galmevo.SPCommon: electronic timing design aids: the opening point (spacing and burden delays) and timing/burn lines with their relief.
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
	/// <summary>How a timing line is used: a plain timing line, a burn line, or an advanced burn (two angled arms).</summary>
	public enum EBSTimingLineStyle { EBS_TimingLine = 0, EBS_BurnLine = 1, EBS_AdvBurn = 2 }

	/// <summary>
	/// The point an electronic timing design opens from, with the spacing direction (along the
	/// bearing's right angle) and the burden direction (the bearing), and the delay per spacing and
	/// per burden.
	/// </summary>
	[XSerializable()]
	public class SPEBSOpeningPoint : BasePoint
	{
		private double _Spacing = 3.5;
		private double _Burden = 3.0;
		private double _SpacingDelay = 17.0;
		private double _BurdenDelay = 42.0;
		private double _Bearing;
		private Color _DisplayColor = Color.Magenta;

		public SPEBSOpeningPoint()
		{
		}

		#region Properties

		public double Spacing { get { return _Spacing; } set { _Spacing = value; } }
		public double Burden { get { return _Burden; } set { _Burden = value; } }
		/// <summary>Delay (ms) from one hole to the next along the spacing direction.</summary>
		public double SpacingDelay { get { return _SpacingDelay; } set { _SpacingDelay = value; } }
		/// <summary>Delay (ms) from one row to the next along the burden direction.</summary>
		public double BurdenDelay { get { return _BurdenDelay; } set { _BurdenDelay = value; } }
		/// <summary>Bearing of the burden direction (radians clockwise from north).</summary>
		public double Bearing { get { return _Bearing; } set { _Bearing = value; } }
		public Color DisplayColor { get { return _DisplayColor; } set { _DisplayColor = value; } }

		#endregion

		/// <summary>End of the spacing arrow: Spacing along the bearing plus a quarter turn.</summary>
		public T3DVector GetSpacingEnd()
		{
			T3DVector v = new T3DVector(_Spacing, 0, 0);
			v.Rotate(T3DVector.ZUnitVector, -_Bearing);
			v.AddVector(_Coords);
			return v;
		}

		/// <summary>End of the burden arrow: Burden along the bearing.</summary>
		public T3DVector GetBurdenEnd()
		{
			T3DVector v = new T3DVector(0, _Burden, 0);
			v.Rotate(T3DVector.ZUnitVector, -_Bearing);
			v.AddVector(_Coords);
			return v;
		}

		/// <summary>The rotation handle, three burdens out along the bearing.</summary>
		private T3DVector GetRotationHandle()
		{
			PolarVector vec = new PolarVector(_Coords, _Bearing, Math.PI / 2, _Burden * 3);
			return vec.EndPt;
		}

		#region Overrides

		public override int GripCount()
		{
			return 3;
		}

		/// <summary>Grip 0 is the point, 1 the spacing end, 2 the rotation handle.</summary>
		public override T3DVector GetGrip(int grip)
		{
			switch (grip)
			{
				case 1: return GetSpacingEnd();
				case 2: return GetRotationHandle();
				default: return new T3DVector(_Coords);
			}
		}

		/// <summary>Dragging the rotation handle turns the point to the new bearing; any other grip moves it.</summary>
		public override void Move(T3DVector offset, int grip)
		{
			if (grip == 2)
			{
				T3DVector end = GetRotationHandle().Add(offset).Sub(_Coords);
				if (end.Magnitude2D() > 1e-9)
					_Bearing = end.HorzAngle();
				_MovedFlag = true;
				return;
			}
			base.Move(offset, grip);
		}

		public override string GetID()
		{
			return "Opening point";
		}

		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(GetID());
			info.Add(string.Format("Spacing {0:f1} / {1:f0}ms", UnitsMgr.Convert(_Spacing, UnitType.utLength), _SpacingDelay));
			info.Add(string.Format("Burden {0:f1} / {1:f0}ms", UnitsMgr.Convert(_Burden, UnitType.utLength), _BurdenDelay));
			base.AddInformation(info, grip);
		}

		public override object Clone()
		{
			SPEBSOpeningPoint p = new SPEBSOpeningPoint();
			p.AssignData(this);
			return p;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPEBSOpeningPoint src = anObj as SPEBSOpeningPoint;
			if (src == null)
				throw new Exception("SPEBSOpeningPoint.AssignData anObj is not a SPEBSOpeningPoint");
			_Spacing = src._Spacing;
			_Burden = src._Burden;
			_SpacingDelay = src._SpacingDelay;
			_BurdenDelay = src._BurdenDelay;
			_Bearing = src._Bearing;
			_DisplayColor = src._DisplayColor;
		}

		public override void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml(reader);
			_Spacing = rdr.ReadDouble("Spacing", 3.5);
			_Burden = rdr.ReadDouble("Burden", 3.0);
			_SpacingDelay = rdr.ReadDouble("SpacingDelay");
			_BurdenDelay = rdr.ReadDouble("BurdenDelay");
			_Bearing = rdr.ReadDouble("Bearing");
			_DisplayColor = Color.FromArgb(rdr.ReadInt("Color", Color.Magenta.ToArgb()));
		}

		public override void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml(writer);
			wrt.WriteValue("Spacing", _Spacing);
			wrt.WriteValue("Burden", _Burden);
			wrt.WriteValue("SpacingDelay", _SpacingDelay);
			wrt.WriteValue("BurdenDelay", _BurdenDelay);
			wrt.WriteValue("Bearing", _Bearing);
			wrt.WriteValue("Color", _DisplayColor.ToArgb());
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPEBSOpeningPointViewObj(this, viewer);
			return null;
		}

		#endregion
	}

	/// <summary>
	/// A timing or burn line for electronic timing: a polyline with a relief (metres per ms, shown in cm/ms) for
	/// each segment; the advanced burn style also has two arms at angles from its first point.
	/// </summary>
	[XSerializable()]
	public class SPEBSTimingLine : BaseEntity, ICoordinateList
	{
		/// <summary>Length of the arms of an advanced burn line.</summary>
		public const double ARM_LENGTH = 20.0;

		private List<T3DVector> _CoordsList = new List<T3DVector>();
		private List<double> _Reliefs = new List<double>();
		private EBSTimingLineStyle _Style = EBSTimingLineStyle.EBS_TimingLine;
		private double _Angle1;
		private double _Angle2;
		private double _BurdenRelief = 0.1;
		private bool _ReverseOrder;
		private Color _DisplayColor = Color.DarkOrange;
		private int _FocusedGrip = -1;

		public SPEBSTimingLine()
		{
		}

		#region Properties

		public List<T3DVector> CoordsList => _CoordsList;

		public EBSTimingLineStyle Style { get { return _Style; } set { _Style = value; } }

		/// <summary>Angle (degrees) of the first arm past square to the first segment.</summary>
		public double Angle1 { get { return _Angle1; } set { _Angle1 = value; } }

		/// <summary>Angle (degrees) of the second arm past square to the first segment, on the other side.</summary>
		public double Angle2 { get { return _Angle2; } set { _Angle2 = value; } }

		/// <summary>Relief (metres per ms, 10 ms/m being 0.1) square to the line; the default of each segment's relief.</summary>
		public double BurdenRelief { get { return _BurdenRelief; } set { _BurdenRelief = value; } }

		/// <summary>Relief of each segment (metres per ms); segments past the list use BurdenRelief.</summary>
		public List<double> Reliefs => _Reliefs;

		/// <summary>The line runs from its last point to its first.</summary>
		public bool ReverseOrder { get { return _ReverseOrder; } set { _ReverseOrder = value; } }

		public Color DisplayColor { get { return _DisplayColor; } set { _DisplayColor = value; } }

		/// <summary>The point grip being edited (-1 for none).</summary>
		public int FocusedGrip { get { return _FocusedGrip; } set { _FocusedGrip = value; } }

		/// <summary>End of the first arm of an advanced burn line.</summary>
		public T3DVector AngleEnd1 => ArmEnd(Math.PI / 2 + _Angle1 * Math.PI / 180.0);

		/// <summary>End of the second arm of an advanced burn line.</summary>
		public T3DVector AngleEnd2 => ArmEnd(-(Math.PI / 2 + _Angle2 * Math.PI / 180.0));

		#endregion

		private T3DVector ArmEnd(double turn)
		{
			if (_CoordsList.Count < 2)
				return _CoordsList.Count == 0 ? new T3DVector() : new T3DVector(_CoordsList[0]);
			T3DVector v = _CoordsList[1].Sub(_CoordsList[0]);
			v.Normalize();
			v.Scale(ARM_LENGTH);
			v.Rotate(T3DVector.ZUnitVector, turn);
			v.AddVector(_CoordsList[0]);
			return v;
		}

		/// <summary>Relief (metres per ms) of segment i.</summary>
		public double GetRelief(int i)
		{
			return i >= 0 && i < _Reliefs.Count ? _Reliefs[i] : _BurdenRelief;
		}

		#region Overrides

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			return _CoordsList;
		}

		public override int GripCount()
		{
			return _CoordsList.Count + (_Style == EBSTimingLineStyle.EBS_AdvBurn && _CoordsList.Count > 1 ? 2 : 0);
		}

		public override T3DVector GetGrip(int grip)
		{
			if (grip >= 0 && grip < _CoordsList.Count)
				return new T3DVector(_CoordsList[grip]);
			if (grip == _CoordsList.Count)
				return AngleEnd1;
			if (grip == _CoordsList.Count + 1)
				return AngleEnd2;
			return GetOrigin();
		}

		/// <summary>
		/// Grip -1 moves the whole line; a point grip moves that point; the arm grips turn their
		/// arm toward the dragged end.
		/// </summary>
		public override void Move(T3DVector offset, int grip)
		{
			if (grip < 0)
				foreach (T3DVector p in _CoordsList)
					p.AddVector(offset);
			else if (grip < _CoordsList.Count)
			{
				_CoordsList[grip].AddVector(offset);
				_FocusedGrip = grip;
			}
			else if (_CoordsList.Count > 1 && grip <= _CoordsList.Count + 1)
			{
				T3DVector dir = _CoordsList[1].Sub(_CoordsList[0]);
				T3DVector end = GetGrip(grip).Add(offset).Sub(_CoordsList[0]);
				// Angle of the new arm from the first segment, anticlockwise, in degrees.
				double a = (Math.Atan2(end.Y, end.X) - Math.Atan2(dir.Y, dir.X)) * 180.0 / Math.PI;
				while (a < -180) a += 360;
				while (a > 180) a -= 360;
				if (grip == _CoordsList.Count)
					_Angle1 = a - 90.0;
				else
					_Angle2 = -a - 90.0;
			}
			base.Move(offset, grip);
		}

		public override void TransformMove(T3DTransform aMoveTrans, double scale, double angle, T3DTransform rotation, bool provUndo)
		{
			base.TransformMove(aMoveTrans, scale, angle, rotation, provUndo);
			foreach (T3DVector p in _CoordsList)
				aMoveTrans.ApplyTransform(p);
		}

		public override string GetID()
		{
			return _Style == EBSTimingLineStyle.EBS_TimingLine ? "Timing line" : "Burn line";
		}

		public override object Clone()
		{
			SPEBSTimingLine l = new SPEBSTimingLine();
			l.AssignData(this);
			return l;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPEBSTimingLine src = anObj as SPEBSTimingLine;
			if (src == null)
				throw new Exception("SPEBSTimingLine.AssignData anObj is not a SPEBSTimingLine");
			_CoordsList = src._CoordsList.Select(p => new T3DVector(p)).ToList();
			_Reliefs = new List<double>(src._Reliefs);
			_Style = src._Style;
			_Angle1 = src._Angle1;
			_Angle2 = src._Angle2;
			_BurdenRelief = src._BurdenRelief;
			_ReverseOrder = src._ReverseOrder;
			_DisplayColor = src._DisplayColor;
		}

		public override void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml(reader);
			rdr.ReadList("Coords", _CoordsList);
			rdr.ReadList("Reliefs", _Reliefs);
			_Style = (EBSTimingLineStyle)rdr.ReadInt("Style");
			_Angle1 = rdr.ReadDouble("Angle1");
			_Angle2 = rdr.ReadDouble("Angle2");
			_BurdenRelief = rdr.ReadDouble("BurdenRelief", 0.1);
			_ReverseOrder = rdr.ReadBool("Reverse");
			_DisplayColor = Color.FromArgb(rdr.ReadInt("Color", Color.DarkOrange.ToArgb()));
		}

		public override void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml(writer);
			wrt.WriteList("Coords", _CoordsList);
			wrt.WriteList("Reliefs", _Reliefs);
			wrt.WriteValue("Style", (int)_Style);
			wrt.WriteValue("Angle1", _Angle1);
			wrt.WriteValue("Angle2", _Angle2);
			wrt.WriteValue("BurdenRelief", _BurdenRelief);
			wrt.WriteValue("Reverse", _ReverseOrder);
			wrt.WriteValue("Color", _DisplayColor.ToArgb());
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPEBSTimingLineViewObj(this, viewer);
			return null;
		}

		#endregion
	}
}

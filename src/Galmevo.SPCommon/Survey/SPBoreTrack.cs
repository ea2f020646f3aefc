// Galmevo.SPCommon: a hole's surveyed track (boretrack) and the survey strings it is imported from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// The surveyed path of a hole, collar first, with the device and date of the survey.
	/// Azimuth (whole degrees) is the bearing correction applied to the track: changing it turns
	/// the track in plan about its first point by the change, clockwise.
	/// </summary>
	[XSerializable()]
	public class SPBoreTrack : ICloneable
	{
		private List<T3DVector> _TrakPolyline = new List<T3DVector>();
		private int _Azimuth;

		public string DataDate { get; set; } = "";
		public string DeviceName { get; set; } = "";
		public string ID { get; set; } = "";

		public List<T3DVector> TrakPolyline
		{
			get { return _TrakPolyline; }
			set { _TrakPolyline = value ?? new List<T3DVector>(); }
		}

		public int Azimuth
		{
			get { return _Azimuth; }
			set
			{
				if (value == _Azimuth)
					return;
				double turn = (value - _Azimuth) * Math.PI / 180.0;
				_Azimuth = value;
				if (_TrakPolyline.Count < 2)
					return;
				T3DVector origin = _TrakPolyline[0];
				for (int i = 1; i < _TrakPolyline.Count; i++)
				{
					T3DVector d = _TrakPolyline[i].Sub(origin);
					d.Rotate(T3DVector.ZUnitVector, -turn);
					_TrakPolyline[i] = origin.Add(d);
				}
			}
		}

		/// <summary>Length along the track.</summary>
		public double Length => EVGeometricAlgor.Get3DLength(_TrakPolyline);

		/// <summary>A copy of the last track point; null for an empty track.</summary>
		public T3DVector EndPoint()
		{
			return _TrakPolyline.Count == 0 ? null : new T3DVector(_TrakPolyline[_TrakPolyline.Count - 1]);
		}

		public object Clone()
		{
			SPBoreTrack t = new SPBoreTrack();
			t.AssignData(this);
			return t;
		}

		public void AssignData(SPBoreTrack other)
		{
			DataDate = other.DataDate;
			DeviceName = other.DeviceName;
			ID = other.ID;
			_Azimuth = other._Azimuth;
			_TrakPolyline = other._TrakPolyline.Select(p => new T3DVector(p)).ToList();
		}

		public void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			DataDate = rdr.ReadString("DataDate", "");
			DeviceName = rdr.ReadString("DeviceName", "");
			ID = rdr.ReadString("ID", "");
			_Azimuth = rdr.ReadInt("Azimuth");
			double[] xyz = new double[0];
			rdr.ReadArray("Track", ref xyz);
			_TrakPolyline = new List<T3DVector>();
			for (int i = 0; i + 2 < xyz.Length; i += 3)
				_TrakPolyline.Add(new T3DVector(xyz[i], xyz[i + 1], xyz[i + 2]));
		}

		public void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("DataDate", DataDate);
			wrt.WriteValue("DeviceName", DeviceName);
			wrt.WriteValue("ID", ID);
			wrt.WriteValue("Azimuth", _Azimuth);
			wrt.WriteArray("Track", _TrakPolyline.SelectMany(v => new[] { v.X, v.Y, v.Z }).ToArray());
		}
	}

	/// <summary>One hole's trace from a DeviShot survey exported as Surpac strings: world points, collar first.</summary>
	public class DeviShotSurpacString
	{
		public string _HoleID = "";
		/// <summary>The string number the trace had in the file.</summary>
		public string _Code = "";
		public List<T3DVector> _Points = new List<T3DVector>();
	}

	/// <summary>One hole's trace from a deviation device's string file: points as offsets from the collar.</summary>
	public class DeviDeviceString
	{
		public string _HoleID = "";
		/// <summary>The string number the trace had in the file.</summary>
		public string _Code = "";
		public List<T3DVector> _Polyline = new List<T3DVector>();
	}
}

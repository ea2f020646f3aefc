// Galmevo.SPCommon: the survey points of a blast: vibration monitoring points and survey stations.
using System;
using System.Collections.Generic;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// A vibration and airblast monitoring point: where a monitor stands, with its ID (a letter
	/// by default) and a GUID that links it to monitoring data.
	/// </summary>
	[XSerializable()]
	public class SPMonitorPointClass : BasePoint
	{
		private string _ID = "";
		private Guid _GUID = Guid.NewGuid();

		public SPMonitorPointClass() { }

		public SPMonitorPointClass(T3DVector coords, ILayer layer) : base(coords, layer) { }

		/// <summary>The location; setting it copies the coordinates.</summary>
		public new T3DVector Coords
		{
			get { return _Coords; }
			set { _Coords = new T3DVector(value); }
		}

		public string ID
		{
			get { return _ID; }
			set { _ID = value ?? ""; }
		}

		public Guid GUID
		{
			get { return _GUID; }
			set { _GUID = value; }
		}

		/// <summary>Takes the location, name and identity of a vibration domain's modelling location.</summary>
		public void SetFromAvmModellingLocation(AvmModellingLocation location)
		{
			Coords = new T3DVector(location.Coordinates);
			ID = location.Name;
			if (location.Id != Guid.Empty)
				_GUID = location.Id;
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPMonitorPointViewObj(this, viewer);
			return null;
		}

		public override string GetID()
		{
			return "Monitor point " + _ID;
		}

		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(GetID());
			info.Add(string.Format("{0:f3}, {1:f3}, {2:f3}", _Coords.X, _Coords.Y, _Coords.Z));
			base.AddInformation(info, grip);
		}

		public override object Clone()
		{
			SPMonitorPointClass p = new SPMonitorPointClass();
			p.AssignData(this, UndoManager.AssignDataType.Normal);
			return p;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPMonitorPointClass p = anObj as SPMonitorPointClass;
			if (p == null)
				throw new ArgumentException("SPMonitorPointClass.AssignData from a non monitor point");
			_ID = p._ID;
			// The GUID is not copied: a copy is another monitor point (an undo state is never asked for its GUID).
		}

		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			_ID = rdr.ReadString("ID", "");
			_GUID = rdr.ReadGuid("GUID");
			if (_GUID == Guid.Empty)
				_GUID = Guid.NewGuid();
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("ID", _ID);
			wrt.WriteValue("GUID", _GUID);
		}
	}

	/// <summary>A survey station (instrument set-up point) with its number and name.</summary>
	[XSerializable()]
	public class SPSurveyStationClass : BasePoint
	{
		private int _ID;
		private string _Name = "";

		public SPSurveyStationClass() { }

		public SPSurveyStationClass(T3DVector coords, ILayer layer) : base(coords, layer) { }

		public int ID
		{
			get { return _ID; }
			set { _ID = value; }
		}

		public string Name
		{
			get { return _Name; }
			set { _Name = value ?? ""; }
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPSurveyStationViewObj(this, viewer);
			return null;
		}

		public override string GetID()
		{
			return "Survey station " + _Name;
		}

		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(GetID());
			info.Add(string.Format("{0:f3}, {1:f3}, {2:f3}", _Coords.X, _Coords.Y, _Coords.Z));
			base.AddInformation(info, grip);
		}

		public override object Clone()
		{
			SPSurveyStationClass p = new SPSurveyStationClass();
			p.AssignData(this, UndoManager.AssignDataType.Normal);
			return p;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPSurveyStationClass p = anObj as SPSurveyStationClass;
			if (p == null)
				throw new ArgumentException("SPSurveyStationClass.AssignData from a non survey station");
			_ID = p._ID;
			_Name = p._Name;
		}

		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			_ID = rdr.ReadInt("ID");
			_Name = rdr.ReadString("Name", "");
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("ID", _ID);
			wrt.WriteValue("Name", _Name);
		}
	}
}

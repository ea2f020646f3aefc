// Galmevo.SPCommon: a pyrotechnic lead-in, the start of the surface firing at one node with its delay.
using System;
using System.Collections.Generic;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	[XSerializable()]
	public class SPLeadin : BaseLeadin
	{
		/// <summary>
		/// Lead-in delay in ms, 0 until set. The timing calculation gives the node this delay as
		/// its nominal and mean time, but only when it is earlier than the time the node already
		/// has.
		/// </summary>
		private double _Delay;

		public SPLeadin()
		{
		}

		/// <summary>Time (ms) the firing starts at the lead-in's node.</summary>
		public double Delay
		{
			get { return _Delay; }
			set { _Delay = value; }
		}

		#region Overrides

		public override string ToString()
		{
			return "SPLeadin";
		}

		public override string GetID()
		{
			return "Lead-in";
		}

		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(GetID());
			// The format "f0" rounds to whole ms, so a delay of 12.6 is listed as "Delay 13".
			info.Add("Delay " + _Delay.ToString("f0"));
			base.AddInformation(info, grip);
		}

		public override object Clone()
		{
			SPLeadin leadin = new SPLeadin();
			// Clone gets the delay only through AssignData, so any new field must be copied there
			// as well.
			leadin.AssignData(this);
			return leadin;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPLeadin src = anObj as SPLeadin;
			if (src == null)
				throw new Exception("SPLeadin.AssignData anObj is not a SPLeadin");
			_Delay = src._Delay;
		}

		public override void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml(reader);
			// The delay follows the base data, in the same order that WriteXml writes it.
			_Delay = rdr.ReadDouble("Delay");
		}

		public override void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml(writer);
			wrt.WriteValue("Delay", _Delay);
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			// Only OpenGL views draw a lead-in; any other viewer gets null.
			if (viewer is EVOpenGLControl)
				return new SPLeadinViewObj(this, viewer);
			return null;
		}

		#endregion
	}
}

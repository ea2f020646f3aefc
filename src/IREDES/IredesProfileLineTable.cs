/*
 * Holds an IREDES tunnel profile as a list of IredesProfileLineType entries and converts lines
 * between that type and IRLineType, which keeps its segment ID and link number as text.
 * AddFromIRType appends a converted IRLineType; ReadXml and WriteXml move the list through the
 * extended XML reader and writer; AssignData and Clone replace the list with a deep copy, so the
 * copies share no line objects.
 */
using System;
using System.Collections.Generic;
using Adapa.Utils;
using Adapa.Utils.IO;
using Galmevo.IREDES;
using static Galmevo.Utils.UndoManager;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Galmevo.CommonDesign;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon.IREDES
{
	[XSerializable()]
	public class IredesProfileLineTable : IXmlSerializable, ICloneable
	{
		private List<IredesProfileLineType> _Line = new List<IredesProfileLineType>();

		public List<IredesProfileLineType> Line { get { return _Line; } }


		/// <summary>
		/// Turns the integer IDs into text, and writes a link number of -1 as empty text;
		/// TunnelsLineTypeFromIR maps that back.
		/// </summary>
		IRLineType IRLineTypeFromTunnels(IredesProfileLineType aTunLineType)
		{
			var lTunLineType = new IRLineType();

			lTunLineType._LineSegID = new IRTextShort(aTunLineType._LineSegID.ToString());

			lTunLineType._StartPoint.AssignValues(aTunLineType._StartPoint.X, aTunLineType._StartPoint.Y, aTunLineType._StartPoint.Z);

			lTunLineType._EndPoint.AssignValues(aTunLineType._EndPoint.X, aTunLineType._EndPoint.Y, aTunLineType._EndPoint.Z);

			lTunLineType._InvertedRadius = new InvertedRadius(aTunLineType._InvertedRadius);

			if (aTunLineType._LinkNumber == -1)
			{
				lTunLineType._LinkNumber = new IRTextShort(""); ;
			}
			else
			{
				lTunLineType._LinkNumber = new IRTextShort(aTunLineType._LinkNumber.ToString());
			}

			return lTunLineType;
		}

		IredesProfileLineType TunnelsLineTypeFromIR(IRLineType aLineType)
		{
			var lIRLineType = new IredesProfileLineType();

			// TryParse sets the out value to 0 on failure, so a non-numeric segment ID becomes 0.
			_ = int.TryParse(aLineType._LineSegID.Value, out lIRLineType._LineSegID);

			//reset the start point values
			lIRLineType._StartPoint.AssignValues(aLineType._StartPoint._PointX, aLineType._StartPoint._PointY, aLineType._StartPoint._PointZ);

			//reset the end point values
			lIRLineType._EndPoint.AssignValues(aLineType._EndPoint._PointX, aLineType._EndPoint._PointY, aLineType._EndPoint._PointZ);


			//reset the inverted radius value
			lIRLineType._InvertedRadius = aLineType._InvertedRadius.Value;

			//set the link number value
			if (!int.TryParse(aLineType._LinkNumber.Value, out lIRLineType._LinkNumber))
			{
				// Text that is not an integer, such as an empty link, becomes -1: "12" gives 12,
				// "" gives -1.
				lIRLineType._LinkNumber = -1;
			}

			return lIRLineType;
		}

		public void AddFromIRType(IRLineType aLine)
		{
			_Line.Add(TunnelsLineTypeFromIR(aLine));
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			var lXReader = reader as XmlExtendedReader;

			// Reads the stored lines into the existing list; the null check below makes sure _Line
			// is a list afterwards.
			lXReader.ReadList("Line", _Line);

			if (_Line is null)
			{
				_Line = new List<IredesProfileLineType>();
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			var lXWriter = writer as XmlExtendedWriter;
			lXWriter.WriteList("Line", _Line);
		}

		#endregion

		#region ICloneable Members

		public void AssignData(object anObj, AssignDataType assignType)
		{
			if (anObj is not IredesProfileLineTable lIL)
			{
				throw new ArgumentException("Attempted AssignData from non IredesProfileLineTable object");
			}

			// Replaces the list with a deep clone, so later edits to either table's lines do not
			// affect the other.
			_Line = AdapaUtils.DeepCloneList(lIL._Line);
		}

		public object Clone()
		{
			// Clone goes through AssignData, so it gets the same deep-copied list.
			var lIL = new IredesProfileLineTable();
			lIL.AssignData(this, AssignDataType.AssignCopy);
			return lIL;
		}

		#endregion
	}
}

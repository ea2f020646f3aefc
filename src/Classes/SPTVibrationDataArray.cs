/*
 * Holds an ordered list of vibration data points and moves it to and from XML as one list element
 * named Data, through the extended reader and writer. Clone builds a new array and fills it
 * through AssignData, which replaces the list with a deep copy, so the two arrays share no points.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Adapa.Utils;
using Adapa.Utils.IO;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Classes
{
    [XSerializable]
    public class SPTVibrationDataArray : IXmlSerializable, System.ICloneable
    {
        /// <summary>
        /// AssignData replaces this list rather than clearing it, so a list obtained earlier from
        /// Data no longer tracks this array after an assignment.
        /// </summary>
        List<SPTVibrationDataPoint> _Data = new List<SPTVibrationDataPoint>();

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public SPTVibrationDataArray()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// The vibration data points
        /// </summary>
        public List<SPTVibrationDataPoint> Data
        {
            get => _Data;
        }
        #endregion

        #region IXmlSerializable Members
        /// <summary>
        /// The get schema.
        /// </summary>
        /// <returns>
        /// The <see cref="XmlSchema"/>.
        /// </returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// The read xml.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        public void ReadXml(XmlReader reader)
        {
            // The reader must be an XmlExtendedReader; with any other reader the cast yields null.
            XmlExtendedReader r = reader as XmlExtendedReader;
            r.ReadList("Data", _Data);
        }

        /// <summary>
        /// The write xml.
        /// </summary>
        /// <param name="writer">
        /// The writer.
        /// </param>
        public void WriteXml(XmlWriter writer)
        {
            XmlExtendedWriter w = writer as XmlExtendedWriter;
            w.WriteList("Data", _Data);
        }

        public object Clone()
        {
            SPTVibrationDataArray pt = new SPTVibrationDataArray();
            pt.AssignData(this, UndoManager.AssignDataType.All);
            return pt;
        }

        /// <summary>
        /// assignType is not used, so every assignment copies the whole list. A non-array argument
        /// throws ArgumentException before anything changes.
        /// </summary>
        public void AssignData(object anObj, UndoManager.AssignDataType assignType)
        {
            SPTVibrationDataArray pt = anObj as SPTVibrationDataArray;
            if (pt == null)
                throw new System.ArgumentException("Attempted AssignData from non SPTVibrationDataArray object");

            _Data = AdapaUtils.DeepCloneList<SPTVibrationDataPoint>(pt._Data);
        }
        #endregion

    }
}

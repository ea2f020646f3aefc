/*
 * Groups the vibration and airblast modelling settings. Both are created at construction and
 * replaced as a whole by ReadXml or AssignData. WriteXml writes them as named object values, which
 * ReadXml reads back under the same names and in the same order. Clone copies through AssignData,
 * which clones each part so the copy does not share them with the source.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Adapa.Utils;
using Adapa.Utils.IO;
using static Galmevo.Utils.UndoManager;


namespace Galmevo.SPCommon.Vibration
{
    /// <summary>
    /// Container for the vibration and airblast modelling parameters
    /// </summary>
    [XSerializable]
    public class EnvironmentalModelling : IXmlSerializable, System.ICloneable
    {
        /// <summary>
        /// Starts as a new instance, so the Vibration getter returns an object even before any
        /// load.
        /// </summary>
        protected VibrationModelling _VibrationModelling = new VibrationModelling();

        public VibrationModelling Vibration
        { get { return _VibrationModelling; } }

        protected AirblastModelling _AirblastModelling = new AirblastModelling();

        public AirblastModelling Airblast
        { get { return _AirblastModelling; } }

        #region construction
        public EnvironmentalModelling()
        {
        }
        #endregion

        #region standard interface
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Replaces both parts with the objects read, and requires an XmlExtendedReader. The casts
        /// throw InvalidCastException if a stored value is of another type.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XmlExtendedReader xr = reader as XmlExtendedReader;
            _VibrationModelling = (VibrationModelling)xr.ReadObjectValue("VibrationModelling");
            _AirblastModelling = (AirblastModelling)xr.ReadObjectValue("AirblastModelling");
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlExtendedWriter xw = writer as XmlExtendedWriter;
            xw.WriteValue("VibrationModelling", _VibrationModelling);
            xw.WriteValue("AirblastModelling", _AirblastModelling);
        }
        #endregion

        #region ICloneable Members

        public object Clone()
        {
            EnvironmentalModelling result = new EnvironmentalModelling();

            // Clone passes AssignDataType.Undo as the copy mode.
            result.AssignData(this, AssignDataType.Undo);

            return result;
        }

        #endregion

        #region IUndoable Members

        public void AssignData(object anObj, AssignDataType assignType)
        {
            // The is test is false for null, so a null argument also raises ArgumentException.
            if (!(anObj is EnvironmentalModelling))
                throw new ArgumentException("EnvironmentalModelling.AssignData() argument is not a EnvironmentalModelling object");

            EnvironmentalModelling data = anObj as EnvironmentalModelling;

            // Cloning each part means that later edits to one object do not reach the other.
            _VibrationModelling = (VibrationModelling)data._VibrationModelling.Clone();
            _AirblastModelling = (AirblastModelling)data._AirblastModelling.Clone();
        }

        #endregion

    }
}

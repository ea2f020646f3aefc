/*
 * A single airblast sample made of a time and a pressure, which can be copied, cloned and written
 * to or read from the extended XML format.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Adapa.Utils;
using Adapa.Utils.IO;
using Newtonsoft.Json;
using Galmevo.Utils;
using Galmevo.SPCommon.Properties;

namespace Galmevo.SPCommon.Vibration
{
    /// <summary>
    /// A data structure to describe an individual time and pressure value
    /// </summary>
    [XSerializable]
    public class AirBlastData : IXmlSerializable, System.ICloneable
    {
        public double _Time;
        public double _Pressure;

        #region construction
        public AirBlastData()
        {
        }

        public AirBlastData(double time, double pressure)
        {
            _Time = time;
            _Pressure = pressure;
        }
        #endregion

        #region standard interface
        /// <summary>
        /// Copies both fields from another AirBlastData. A null argument or an object of another
        /// type fails the cast and raises ArgumentException.
        /// </summary>
        public void AssignData(object anObj)
        {
            AirBlastData data = anObj as AirBlastData;
            if (data == null)
                throw (new ArgumentException("Attempted AssignData from non AirBlastData object"));

            _Time = data._Time;
            _Pressure = data._Pressure;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads Time and then Pressure, the same order that WriteXml writes them. It works only
        /// with an XmlExtendedReader, since the cast yields null otherwise.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XmlExtendedReader xr = reader as XmlExtendedReader;
            _Time = xr.ReadDouble("Time");
            _Pressure = xr.ReadDouble("Pressure");
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlExtendedWriter xw = writer as XmlExtendedWriter;
            xw.WriteValue("Time", _Time);
            xw.WriteValue("Pressure", _Pressure);
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Clone builds a default instance and then copies both values into it through AssignData.
        /// </summary>
        public object Clone()
        {
            AirBlastData result = new AirBlastData();

            result.AssignData(this);

            return result;
        }

        #endregion
    }
}

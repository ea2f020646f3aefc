/*
 * Holds an airblast pressure time series as an ordered list of time and pressure points. The list
 * can be filled from a seed whose VAL values are spaced by TIMESTEP, from a BlisSeedFile decoded
 * by AirSeedFunction, or copied from another array through AssignData. ReadXml and WriteXml move
 * the list under a "Data" element through the extended XML reader and writer. Clone builds an
 * empty array and fills it through AssignData.
 */
using System;
using System.Xml.Serialization;
using Adapa.Utils;
using Adapa.Utils.IO;
using Newtonsoft.Json;
using Galmevo.Utils;
using System.Collections.Generic;
using System.Xml;
using MonteCarloLib;

namespace Galmevo.SPCommon.Vibration
{
    [XSerializable]
    public class AirBlastArray : IXmlSerializable, System.ICloneable
    {
        /// <summary>
        /// Points are kept in the order they were added, which for the loaders below is ascending
        /// time.
        /// </summary>
        public List<AirBlastData> _Data = new List<AirBlastData>();

        #region construction
        public AirBlastArray()
        {
        }
        #endregion

        #region Load from WebService XML

        public void AssignData(object anObj)
        {
            AirBlastArray arr = anObj as AirBlastArray;
            if (arr == null)
                throw (new ArgumentException("Attempted AssignData from non AirBlastArray object"));

            // Replaces the list with the result of AdapaUtils.DeepCloneList rather than appending
            // to it.
            _Data = AdapaUtils.DeepCloneList(arr._Data);
        }

        /// <summary>
        /// Appends to any points already held instead of clearing first, and adds nothing when VAL
        /// is null. Point i gets time i * TIMESTEP, so with TIMESTEP 0.5 and three values the times
        /// are 0, 0.5 and 1.0.
        /// </summary>
        public void LoadXML(VIBTEMPLATEPOINTABSEED abSeed)
        {
            double timeStep = abSeed.TIMESTEP;
            int i = 0;
            if (abSeed.VAL != null)
            {
                foreach (double v in abSeed.VAL)
                {
                    AirBlastData point = new AirBlastData();
                    point._Time = i * timeStep;
                    i++;
                    point._Pressure = v;
                    _Data.Add(point);
                }
            }
        }
        #endregion

        #region load from web service

        public void SetFromAvmPoi(AVMPOIDataDetailItem poi)
        {
            SetFromAvmPoi(poi._AirSeed);
        }

        public void SetFromAvmPoi(BlisSeedFile airSeed)
        {
            // Clearing first means a null seed leaves the array empty rather than keeping stale
            // points.
            _Data.Clear();

            if (airSeed == null)
                return;

            AirSeedFunction func = AirSeedFunction.FromArray(airSeed.seedField);


            // Times follow the same i * _DT rule as LoadXML, one point per _SA entry.
            for (int i = 0; i < func._SA.Length; i++)
                _Data.Add(new AirBlastData { _Time = i * func._DT, _Pressure = func._SA[i] });
        }

        #endregion

        #region serialization

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Requires an XmlExtendedReader, because the cast yields null for any other reader.
        /// ReadList fills the existing list, which this method does not clear beforehand.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XmlExtendedReader xr = reader as XmlExtendedReader;
            xr.ReadList("Data", _Data);
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlExtendedWriter xw = writer as XmlExtendedWriter;
            xw.WriteList("Data", _Data);
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            AirBlastArray result = new AirBlastArray();
            result.AssignData(this);

            return result;
        }

        #endregion
    }
}

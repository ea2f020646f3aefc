using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Adapa.Utils.IO;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Classes
{
    /// <summary>
    /// A single sample with its time, three velocity components and their vector sum. Only the time
    /// can be set after construction; the rest come from the constructor, ReadXml or AssignData.
    /// </summary>
    [XSerializable]
    public class SPTVibrationDataPoint : IXmlSerializable, System.ICloneable
    {
        double _SampleTime = 0;
        double _Radial = 0;
        double _Transverse = 0;
        double _Vertical = 0;
        double _VectorSum = 0;

        #region Properties
        /// <summary>
        /// The sample time
        /// </summary>
        public double SampleTime
        {
            get => _SampleTime;
            set => _SampleTime = value;
        }

        /// <summary>
        /// Get the Radial Particle Velocity (mm/s). It is also known as Longitudinal or Principal Radial Peak Particle Velocity (PPV)  Radial
        /// "Direction of greatest amplitude along the a line that passes through the epicenter of the Blast."
        /// </summary>
        /// <remarks>It is also known as Longitudinal or Principle Radial Peak Particle Velocity (PPV)</remarks>
        public double Radial
        {
            get => _Radial;
        }

        /// <summary>
        /// Transverse Particle Velocity (mm/s) 
        /// "Direction of greatest amplitude along the line that is perpendicular to the Radial direction and is located in the horizontal plane."
        /// </summary>
        public double Transverse
        {
            get => _Transverse;
        }

        /// <summary>
        /// Vertical Particle Velocity (mm/s), also called PPV
        /// "Direction of greatest amplitude along the line that is perpendicular to the radial direction and transverse directions."
        /// </summary>
        public double Vertical
        {
            get => _Vertical;
        }

        /// <summary>
        /// Particle Vector sum (mm/s)
        /// "Because the peak in one direction (Radial, Transverse or Vertical) will not necessarily occur at the same time in the other directions,
        /// a value representing the sum of particle velocity over the three directions is calculated. This figure can be higher than any one peak,
        /// but will always be lower than the sum of all three peaks."
        /// </summary>
        public double VectorSum
        {
            get => _VectorSum;
        }

        public SPTVibrationDataPoint()
        {
        }

        public SPTVibrationDataPoint(double sampleTime, double radial, double transverse, double vertical, double vectorSum)
        {
            _SampleTime = sampleTime;
            _Radial = radial;
            _Transverse = transverse;
            _Vertical = vertical;
            _VectorSum = vectorSum;
        }
        #endregion

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlExtendedReader r = reader as XmlExtendedReader;

            // Each missing element keeps its current value, so when reading into a new point it
            // stays at 0.
            _SampleTime = r.ReadDouble("SampleTime", _SampleTime);
            _Radial = r.ReadDouble("Radial", _Radial);
            _Transverse = r.ReadDouble("Transverse", _Transverse);
            _Vertical = r.ReadDouble("Vertical", _Vertical);
            _VectorSum = r.ReadDouble("VectorSum", _VectorSum);
        }

        public void WriteXml(XmlWriter writer)
        {
            // The writer must be an XmlExtendedWriter. The element names here must match the names
            // that ReadXml uses.
            XmlExtendedWriter w = writer as XmlExtendedWriter;

            w.WriteValue("SampleTime", _SampleTime);
            w.WriteValue("Radial", _Radial);
            w.WriteValue("Transverse", _Transverse);
            w.WriteValue("Vertical", _Vertical);
            w.WriteValue("VectorSum", _VectorSum);
        }

        public object Clone()
        {
            SPTVibrationDataPoint pt = new SPTVibrationDataPoint();
            pt.AssignData(this, UndoManager.AssignDataType.All);
            return pt;
        }

        public void AssignData(object anObj, UndoManager.AssignDataType assignType)
        {
            SPTVibrationDataPoint pt = anObj as SPTVibrationDataPoint;
            if (pt == null)
                throw new System.ArgumentException("Attempted AssignData from non VibDataPoint object");

            // All five values are copied regardless of assignType.
            _SampleTime = pt._SampleTime;
            _Radial = pt._Radial;
            _Transverse = pt._Transverse;
            _Vertical = pt._Vertical;
            _VectorSum = pt._VectorSum;
        }
        #endregion
    }
}

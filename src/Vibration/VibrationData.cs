/*
 * Holds three-axis vibration samples and lists of them, and fills those lists from Instantel,
 * CYCAD or plain text exports and from seed data. VibrationData is one sample: a time, three axis
 * readings and their vector sum. VibrationArray owns a list of samples, which it writes and reads
 * as one "Data" list and clones through AssignData. The static VibrationDataFiles methods check a
 * file's first line to choose a reader, and each reader fills a caller-supplied VibrationArray and
 * reports failure through its bool result instead of throwing. The Instantel reader clears the
 * target first; the CYCAD and text readers append to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Adapa.Utils;
using Adapa.Utils.IO;
using Adapa.WinForms;

using Galmevo.SPCommon.Properties;

namespace Galmevo.SPCommon.Vibration

{
    /// <summary>
    /// One sample: a time, the radial, transverse and vertical readings, and their vector sum. All
    /// fields are public and are written directly by the file readers below.
    /// </summary>
    [XSerializable]
    public class VibrationData : IXmlSerializable, ICloneable
    {
        /// <summary>
        /// GetData maps VectorSum, and any value not listed, to _VectorSum.
        /// </summary>
        public enum VibrationAxis { Radial, Transverse, Vertical, VectorSum };
        public double _Time;
        /// <summary>
        /// _VectorSum is stored, not derived on read, so code that changes an axis value must also
        /// update it, for example through SetVectorSum.
        /// </summary>
        public double _Radial;
        public double _Transverse;
        public double _Vertical;
        public double _VectorSum;

        #region Constructors

        public VibrationData()
        {
        }

        public VibrationData(double time, double radial, double transverse, double vertical, double vectorSum)
        {
            _Time = time;
            _Radial = radial;
            _Transverse = transverse;
            _Vertical = vertical;
            _VectorSum = vectorSum;
        }

        #endregion Constructors

        #region Serialization

        /// <summary>
        /// Copies all five fields from another sample. The as-cast yields null for a null argument
        /// or any other type, and both cases raise ArgumentException.
        /// </summary>
        public void AssignData(Object anObj)
        {
            VibrationData aVibrationData = anObj as VibrationData;
            if (aVibrationData == null)
            {
                throw new ArgumentException("Attempted AssignData from non VibrationData object");
            }
            _Time = aVibrationData._Time;
            _Radial = aVibrationData._Radial;
            _Transverse = aVibrationData._Transverse;
            _Vertical = aVibrationData._Vertical;
            _VectorSum = aVibrationData._VectorSum;
        }

        #endregion Serialization

        #region IXmlSerializable implementation

        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Requires an XmlExtendedReader, because the as-cast yields null for any other reader.
        /// Values are read in the same order WriteXml writes them: Time, Radial, Transverse,
        /// Vertical, VectorSum.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlExtendedReader r = reader as XmlExtendedReader;

            _Time = r.ReadDouble("Time");
            _Radial = r.ReadDouble("Radial");
            _Transverse = r.ReadDouble("Transverse");
            _Vertical = r.ReadDouble("Vertical");
            _VectorSum = r.ReadDouble("VectorSum");
        }

        /// <summary>
        /// Mirrors ReadXml's element names and order, so changing either method means changing
        /// both. Requires an XmlExtendedWriter in the same way.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlExtendedWriter w = writer as XmlExtendedWriter;

            w.WriteValue("Time", _Time);
            w.WriteValue("Radial", _Radial);
            w.WriteValue("Transverse", _Transverse);
            w.WriteValue("Vertical", _Vertical);
            w.WriteValue("VectorSum", _VectorSum);
        }

        #endregion IXmlSerializable implementation

        // Implementation of ICloneable.
        public Object Clone()
        {
            // Builds an empty sample and copies this one's fields into it through AssignData, so
            // the clone shares no state with the source.
            VibrationData myClone = new VibrationData();
            myClone.AssignData(this);
            return myClone;
        }

        public double GetData(VibrationAxis axis)
        {
            switch (axis)
            {
                case VibrationAxis.Radial:
                    return _Radial;
                case VibrationAxis.Transverse:
                    return _Transverse;
                case VibrationAxis.Vertical:
                    return _Vertical;
                default:
                    return _VectorSum;
            }
        }

        /// <summary>
        /// Euclidean length of the three axis values. For example, radial 3, transverse 4 and
        /// vertical 0 give 5.
        /// </summary>
        public void SetVectorSum()
        {
            _VectorSum = Math.Sqrt(_Radial *  _Radial + _Transverse * _Transverse + _Vertical * _Vertical);
        }
    } // end VibrationData

    /// <summary>
    /// Ordered list of samples, serialized as one "Data" list whose items are VibrationData
    /// objects.
    /// </summary>
    [XSerializable]
    public class VibrationArray : IXmlSerializable, ICloneable
    {
        public List<VibrationData> _Data = new List<VibrationData>();

        #region Constructors

        public VibrationArray()
        {
        }

        #endregion Constructors

        #region Serialization

        /// <summary>
        /// Replaces _Data with the list returned by DeepCloneList on the source's list. A
        /// non-VibrationArray or null argument throws ArgumentException.
        /// </summary>
        public void AssignData(Object anObj)
        {
            VibrationArray anArr = anObj as VibrationArray;
            if (anArr == null)
            {
                throw new ArgumentException("Attempted AssignData from non VibrationArray object");
            }

            _Data = anArr._Data.DeepCloneList();
        }

        /// <summary>
        /// Appends one sample per VAL string and does not clear existing samples. Each sample's
        /// time is its position times TIMESTEP, so with TIMESTEP 0.001 the fourth string gets time
        /// 0.003. A null VAL adds nothing.
        /// </summary>
        public void LoadXML(VIBTEMPLATEPOINTSEED seed)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;

            double dt = seed.TIMESTEP;
            int index = 0;

            if (seed.VAL != null)
            {
                foreach (string sLine in seed.VAL)
                {
                    VibrationData d = new VibrationData();
                    d._Time = index * dt;
                    index++;
                    double val;

                    // Fields are comma-separated in radial, transverse, vertical order. A field
                    // that fails invariant-culture parsing becomes 0 instead of stopping the load.
                    string[] words = sLine.Split(new char[] { ',' });

                    if (double.TryParse(words[0], System.Globalization.NumberStyles.Float, ci, out val))
                    {
                        d._Radial = val;
                    }
                    else
                    {
                        d._Radial = 0;
                    }
                    if (double.TryParse(words[1], System.Globalization.NumberStyles.Float, ci, out val))
                    {
                        d._Transverse = val;
                    }
                    else
                    {
                        d._Transverse = 0;
                    }
                    if (double.TryParse(words[2], System.Globalization.NumberStyles.Float, ci, out val))
                    {
                        d._Vertical = val;
                    }
                    else
                    {
                        d._Vertical = 0;
                    }
                    // Same formula as SetVectorSum, applied after all three axes are set.
                    d._VectorSum = Math.Sqrt(d._Radial * d._Radial + d._Transverse * d._Transverse + d._Vertical * d._Vertical);

                    _Data.Add(d);
                }
            }
        }

        public void SetFromAvmPoi(AVMPOIDataDetailItem poi)
        {
            this.SetFromAvmPoi(poi._VibSeed);
        }

        /// <summary>
        /// Rebuilds _Data from the seed: it is cleared first, so a null seed leaves the array
        /// empty.
        /// </summary>
        public void SetFromAvmPoi(BlisSeedFile vibSeed)
        {
            _Data.Clear();

            if (vibSeed == null)
            {
                return;
            }

            var vibSeedFunction = MonteCarloLib.VibSeedFunction.FromArray(vibSeed.seedField);

            // The sample count comes from _SL's length. _SL fills Radial, _ST fills Transverse and
            // _SV fills Vertical, and time steps by _DT.
            for (int i = 0; i < vibSeedFunction._SL.Length; i++)
            {
                _Data.Add(new VibrationData()
                {
                    _Time = i * vibSeedFunction._DT,
                    _Transverse = vibSeedFunction._ST[i],
                    _Radial = vibSeedFunction._SL[i],
                    _Vertical = vibSeedFunction._SV[i],
                });
            }

            // Vector sums are filled in a second pass once every sample holds its axis values.
            foreach (VibrationData d in _Data)
            {
                d.SetVectorSum();
            }
        }

        #endregion Serialization

        #region IXmlSerializable implementation

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Loads the "Data" list into the existing _Data list object. Requires an
        /// XmlExtendedReader.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlExtendedReader r = reader as XmlExtendedReader;

            r.ReadList("Data", _Data);
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlExtendedWriter w = writer as XmlExtendedWriter;

            w.WriteList("Data", _Data);
        }

        #endregion IXmlSerializable implementation

        // Implementation of ICloneable.
        public Object Clone()
        {
            VibrationArray myClone = new VibrationArray();
            myClone.AssignData(this);
            return myClone;
        }

    } // end VibrationArray

    /// <summary>
    /// Static helpers that detect, read and validate vibration files. Every reader here takes the
    /// target VibrationArray as a parameter.
    /// </summary>
    public class VibrationDataFiles
    {
        /// <summary>
        /// Instantel files have to be less than 32k data points
        /// Cycad files up to about 64k data points
        /// We will just have one limit at 32K in this class
        /// </summary>
        static int MAX_RECORDS = 32768;

        /// <summary>
        /// Matches the first line after trimming and uppercasing, so letter case and leading spaces
        /// do not matter.
        /// </summary>
        public static bool CheckIsCycad(string filename)
        {
            using (StreamReader aSr = new StreamReader(filename))
            {
                string aLine = aSr.ReadLine();

                aSr.Close();

                return aLine.Trim().ToUpper().StartsWith("CREATED BY CYCAD");
            }
        }

        /// <summary>
        /// Accepts either of two first-line prefixes, which include the leading double quote,
        /// compared after trimming and uppercasing.
        /// </summary>
        public static bool CheckIsInstantel(string filename)
        {
            using (StreamReader aSr = new StreamReader(filename))
            {
                string aLine = aSr.ReadLine();

                aSr.Close();

                return aLine.Trim().ToUpper().StartsWith("\"EVENT TYPE : FULL WAVEFORM") || aLine.Trim().ToUpper().StartsWith("\"EVENT TYPE : ADVANCED FULL WAVEFORM");
            }
        }

        /// <summary>
        /// Clears the target, then reads the header and the data. Any parse failure throws an
        /// exception whose message is the failing line number, and the catch block logs it and
        /// returns false. On false, data may already hold the samples read before the failure.
        /// </summary>
        public static bool ReadInstantelFile(string filename, VibrationArray data)
        {
            data._Data.Clear();

            CultureInfo ci = CultureInfo.InvariantCulture;
            NumberStyles ns = NumberStyles.Float;
            try
            {
                using (StreamReader aSr = new StreamReader(filename))
                {
                    char[] aDelimiters = { '\t', ' ' };
                    double aSampleRate = 0;
                    double aTriggerTime = 0;
                    string aUnits = "";

                    // First read the header lines to find the sample rate

                    string aLine;
                    string[] aWords;

                    int aLineNo = 0;
                    // The header runs until a line that is exactly empty; a line of only spaces
                    // does not end it. Reaching end of file inside the header is an error. After
                    // quotes are removed and the line is split on tabs and spaces, "Sample Rate :
                    // 1024" yields the value at index 3, and "Units : x" yields it at index 2.
                    do
                    {
                        aLineNo++;
                        aLine = aSr.ReadLine();
                        if (aLine != null)
                        {
                            string anUnquoted = aLine.Trim().Replace("\"", "");
                            aWords = anUnquoted.Split(aDelimiters, StringSplitOptions.RemoveEmptyEntries);
                            if (anUnquoted.StartsWith("Sample Rate :") && aWords.Length > 3)
                            {
                                if (!double.TryParse(aWords[3], ns, ci, out aSampleRate))
                                {
                                    throw new Exception(aLineNo.ToString());
                                }
                            }

                            if (anUnquoted.StartsWith("Units :"))
                            {
                                aUnits = aWords[2];
                            }
                            if (anUnquoted.StartsWith("Pre-trigger Length :") && aWords.Length > 3)
                            {
                                if (!double.TryParse(aWords[3], ns, ci, out aTriggerTime))
                                {
                                    throw new Exception(aLineNo.ToString());
                                }
                            }
                        }
                        else
                        {
                            throw new Exception(aLineNo.ToString());
                        }
                        // Need to use the length of the "blank" line to discover the end of the header section
                    } while (aLine != "");
                    // Counts the column-title line skipped below, so reported numbers stay equal
                    // to 1-based file line numbers.
                    aLineNo++;
                    // now at the triax data section 
                    // read one line past the Time, Longitudinal, ... header so that aSamplePointNo's initial value can be 0.
                    aSr.ReadLine();
                    int aSamplePointNo = 0;
                    while (!aSr.EndOfStream)
                    {
                        aLineNo++;
                        // now read in the raw data
                        aLine = aSr.ReadLine();
                        // Lines that are exactly "=" are skipped. Any other line, including a
                        // blank one, must hold at least three numeric fields or the read fails.
                        if ((aLine != null) && (aLine != "="))
                        {
                            aLine = aLine.Trim().Replace("\"", "");
                            aWords = aLine.Split(aDelimiters, StringSplitOptions.RemoveEmptyEntries);

                            if (aWords.Length >= 3)
                            {
                                // columns are transverse, vertical, longitudinal
                                double T, L, V;
                                // Columns are parsed as T, V, L but stored as radial L, transverse
                                // T, vertical V. Time is the sample index over the sample rate, so
                                // sample 512 at rate 1024 has time 0.5.
                                if (double.TryParse(aWords[0], ns, ci, out T)
                                    && double.TryParse(aWords[1], ns, ci, out V)
                                    && double.TryParse(aWords[2], ns, ci, out L))
                                {
                                    double aVectorSum = Math.Sqrt((L * L) + (T * T) + (V * V));
                                    data._Data.Add(new VibrationData(((double)aSamplePointNo) / aSampleRate, L, T, V, aVectorSum));
                                    aSamplePointNo++;
                                }
                                else
                                {
                                    throw new Exception(aLineNo.ToString());
                                }
                            }
                            else
                            {
                                throw new Exception(aLineNo.ToString());
                            }
                        }

                        // finished reading file                    
                    } // end while !EOF

                    aSr.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                AppUtils.LogError("Instantel read error line " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 
        /// Reads CYCAD text file in format.
        /// Created by CYCAD Version 2.07.1
        /// Number of header lines = 6
        /// Record duration  = 205.63  / 1024.00
        /// Pre-trigger  =)
        /// Geophone model =00000
        /// Geophone sensitivity =
        /// Time    Longitudinal    Transverse      Vertical        Vector Sum      Microphone
        /// 0.0 0.056619012 0.055675394 0.027612496 0.09335576 0.0015703208
        /// 
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="data"></param>
        /// 
        public static bool ReadCycadFile(string filename, VibrationArray data)
        {
            return ReadCycadFile(filename, data, 1);
        }

        /// <summary>
        /// Appends to data without clearing it. Every value except time is divided by scale, so a
        /// longitudinal 0.5 with scale 2 is stored as 0.25. Errors are logged with the failing line
        /// number, or "1" or "2" for the two fixed header lines, and the method returns false.
        /// </summary>
        public static bool ReadCycadFile(string filename, VibrationArray data, double scale)
        {

            CultureInfo ci = CultureInfo.InvariantCulture;
            NumberStyles ns = NumberStyles.Float;

            try
            {
                using (StreamReader aSr = new StreamReader(filename))
                {
                    char[] aDelimiters = { '\t', ' ' };


                    // First read the header lines to find the sample rate

                    string aLine = aSr.ReadLine();

                    // Unlike CheckIsCycad, this check does not trim the line before comparing.
                    if (!aLine.ToUpper().StartsWith("CREATED BY CYCAD"))
                    {
                        throw new Exception("1");
                    }

                    aLine = aSr.ReadLine();

                    if (!aLine.ToUpper().StartsWith("NUMBER OF HEADER LINES = "))
                    {
                        throw new Exception("2");
                    }

                    int nHeaderLines;
                    // "NUMBER OF HEADER LINES = " is 25 characters, so the count is the text after
                    // it. With "Number of header lines = 6", the loop below skips 6 - 2 = 4 more
                    // lines, because two header lines have already been read.
                    if (!int.TryParse(aLine.Substring(25, aLine.Length - 25), out nHeaderLines))
                    {
                        throw new Exception("2");
                    }

                    int aLineNo;
                    for (int i = 0; i < nHeaderLines - 2; i++)
                    {
                        aSr.ReadLine();
                    }

                    // now skipped header lines so at data
                    
                    aLineNo = nHeaderLines;
                    while (!aSr.EndOfStream)
                    {
                        aLine = aSr.ReadLine();
                        string[] aWords = aLine.Split(aDelimiters, StringSplitOptions.RemoveEmptyEntries);

                        // Columns are time, longitudinal, transverse, vertical, then an optional
                        // vector sum. Any later columns, such as the microphone channel, are
                        // ignored.
                        if (aWords.Length >= 4)
                        {
                            double t, l, tr, v;
                            if (double.TryParse(aWords[0], ns, ci, out t)
                                && double.TryParse(aWords[1], ns, ci, out l)
                                && double.TryParse(aWords[2], ns, ci, out tr)
                                && double.TryParse(aWords[3], ns, ci, out v))
                            {
                                double vs;
                                // A fifth column is used as given and is not checked against the
                                // axis values. Without it, the sum is computed from the unscaled
                                // axes and then scaled with them.
                                if (aWords.Length >= 5)
                                {
                                    if (!double.TryParse(aWords[4], ns, ci, out vs))
                                    {
                                        throw new Exception(aLineNo.ToString());
                                    }
                                }
                                else
                                {
                                    vs = Math.Sqrt((l * l) + (tr * tr) + (v * v));
                                }
                                data._Data.Add(new VibrationData(t, l/scale, tr/scale, v/scale, vs/scale));
                            }
                            else
                            {
                                throw new Exception(aLineNo.ToString());
                            }
                        }
                        else
                        {
                            throw new Exception(aLineNo.ToString());
                        }
                        aLineNo++;
                    } // end while !EOF

                    aSr.Close();
                }

                return true;
            }

            catch (Exception e)
            {
                AppUtils.LogError("CYCAD read error line " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// checks seed file for size and duplicate times
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="error"></param>
        /// <returns></returns>

        public static bool TestSeedFile(string filename, out string error)
        {

            if (!File.Exists(filename))
            {
                error = StrResources.stSeedFileDoesNoteExist;
                return (false);
            }
                
            int aCount = 0;
            string[] aTime = new string[10];
            char[] aDelimiters = { '\t', ',', ' ' };

            using (StreamReader aSr = new StreamReader(filename))
            {
                while (!aSr.EndOfStream)
                {
                    string line = aSr.ReadLine();
                    string[] words = line.Split(aDelimiters, StringSplitOptions.RemoveEmptyEntries);
                    if (aCount > 0 && aCount <= aTime.Length && words.Length>1)
                    {
                        aTime[aCount - 1] = words[0];
                    }
                    aCount++;
                }
                aSr.Close();
            }
           
            // A file of 32769 lines fails here, even though its first line is not data.
            if (aCount > MAX_RECORDS)
            {
                error = String.Format(StrResources.stSeedFileMoreThan, MAX_RECORDS);
                return false;
            }

            string prevTime = aTime[0];

            // Only adjacent slots among those first ten data lines are compared for repeated time
            // strings; empty slots (short files, short lines) are skipped. The comparison is
            // textual, so "0.0" and "0" do not match.
            for (int nt = 1; nt < aTime.Length; nt++)
            {
                if (aTime[nt] != null && aTime[nt] == prevTime)
                {
                    error = StrResources.stSeedDuplicateTime;
                    return (false);
                }
                prevTime = aTime[nt];
            }

            error = "";
            return true;
        }

        /// <summary>
        /// Reads a simple three column text file.
        /// will stop reading if the time coukld not be read.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool ReadTextFile(string filename, VibrationArray data)
        {
            return ReadTextFile(filename, data, 1);
        }

        /// <summary>
        /// Appends to data. Reading stops at the first line that does not fit, and the result is
        /// true only if the whole file was read without such a line. Exceptions, such as a missing
        /// file, return false without logging.
        /// </summary>
        public static bool ReadTextFile(string filename, VibrationArray data, double scale)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            NumberStyles ns = NumberStyles.Float;

            try
            {

                char[] aDelimiters = { '\t', ' ', ',' };

                bool aPassedTriggerTime = false;
                bool lFirstLine = true;

                using (StreamReader aSr = new StreamReader(filename))
                {
                    // Blank lines and lines that are just "=" are skipped. A line with two or
                    // three fields, a single field other than "=", or four fields that do not all
                    // parse ends the read as a failure.
                    while (!aSr.EndOfStream && (!aPassedTriggerTime))
                    {
                        string aLine = aSr.ReadLine();
                        string[] aWords = aLine.Split(aDelimiters, StringSplitOptions.RemoveEmptyEntries);

                        if (aWords.Length >= 4)         //4 gets format of Cosmos PICIS values
                        {

                            double t, l, tr, v;
                            if (double.TryParse(aWords[0], ns, ci, out t)
                                && double.TryParse(aWords[1], ns, ci, out l)
                                && double.TryParse(aWords[2], ns, ci, out tr)
                                && double.TryParse(aWords[3], ns, ci, out v))
                            {
                                // The vector sum is computed from unscaled values and then divided
                                // by scale, like the axes. A fifth column, if present, is ignored.
                                double vs = Math.Sqrt((l * l) + (tr * tr) + (v * v));
                                data._Data.Add(new VibrationData(t, l / scale, tr / scale, v / scale, vs / scale));
                            }
                            else
                            {
                                aPassedTriggerTime = true;
                            }
                        }
                        else if (aWords.Length > 1)
                        {
                            aPassedTriggerTime = true;
                        }
                        else if (aWords.Length == 1)
                        {
                            if (aWords[0] != "=")
                            {
                                aPassedTriggerTime = true;
                            }
                        }
                        // The first line is always forgiven, so a title or column-header row does
                        // not fail the read. If it holds valid data, its sample is still added.
                        if (lFirstLine)
                        {
                            aPassedTriggerTime = false;
                            lFirstLine = false;
                        }
                    }
                    aSr.Close();
                }
                // True means end of file was reached. False means reading stopped at an unfitting
                // line, and the samples read before it stay in data.
                return (!(aPassedTriggerTime));

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Finds the last sample whose vector sum is at least 10% of the peak, then requires it to
        /// lie in the later half of the list. With 100 samples and peak 2.0, the threshold is 0.2.
        /// If the last qualifying sample is at index 60, then 60 &gt; 50 and the result is true; at
        /// index 40 it is false.
        /// </summary>
        public static bool CheckSeedContents(VibrationArray data)
        {
            double endPercent = 0.1;
            double numberPercent = 0.5;

            double max = 0;
            foreach (VibrationData d in data._Data)
            {
                max = Math.Max(max, d._VectorSum);
            }

            int endIndex = data._Data.Count - 1;
            double endThreshold = endPercent * max;
            // Walks back from the end and stops at index 0 even if that sample is also below the
            // threshold. When every value is zero the threshold is 0, so the loop stops at once at
            // the last index.
            while (data._Data[endIndex]._VectorSum < endThreshold && endIndex > 0)
            {
                endIndex--;
            }
            
            if (endIndex == 0)
            {
                //never gets above threshold
                return true;
            }

            return (endIndex > numberPercent * data._Data.Count); 

        }

    } // end VibrationDataFiles

}

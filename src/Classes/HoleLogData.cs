/*
 * Holds one named series of depth-indexed log readings as a list of HoleLogDataItem, and keeps the
 * series' minimum, maximum and per-item Percent in step through SetRanges. The series can also be
 * smoothed, looked up by depth with interpolation, written to and read from XML, and cloned.
 * Smooth, DeleteRange and ReadXml each end by running SetRanges, while AssignData and direct edits
 * of Data leave the ranges as they were. HoleTableData is a flat row of design and actual values
 * for one hole, with WaterDepth derived from Water and the hole's length. HoleTypeSummaryRecord
 * carries one summarized quantity for one hole type and formats it with units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adapa.Utils;
using static Galmevo.Utils.UndoManager;
using Adapa.Utils.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Galmevo.SPCommon.Classes
{
    /// <summary>
    /// Stores the log Data. This class is serializable.
    /// </summary>
    [XSerializable]
    public class HoleLogData : IXmlSerializable, ICloneable
    {
        /// <summary>
        /// Cached results of SetRanges; they hold their default of 0 until SetRanges first runs,
        /// and later edits to Data do not change them.
        /// </summary>
        double _MinValue;
        double _MaxValue;
        double _AverageValue;
        public string DataName { get; set; }
        /// <summary>
        /// Items are expected in ascending Depth order, because GetValue scans forward to the first
        /// item whose Depth is not less than the requested one, and Smooth takes each group's depth
        /// from the group's first and last items.
        /// </summary>
        public List<HoleLogDataItem> Data { get; set; }
        public double MaxValue { get => _MaxValue; }
        public double MinValue { get => _MinValue; }

        /// <summary>
        /// Required empty constructor.
        /// </summary>
        public HoleLogData()
        {
            Data = new List<HoleLogDataItem>();
        }

        /// <summary>
        /// Recommended constructor with data name.
        /// </summary>
        /// <param name="name"></param>
        public HoleLogData(string name) : this()
        {
            this.DataName = name;
        }

        /// <summary>
        /// Each Value counts if it lies within 0.001 of 0 or of 1, so 0.9995 passes and 0.5 fails;
        /// an empty list returns true because All holds for no items.
        /// </summary>
        public bool IsBoolean()
        {
            // return whether all y values are 0 or 1
            return Data.All( x => (Math.Abs(x.Value - 0) < 0.001 || Math.Abs(x.Value - 1) < 0.001));
        }

        /// <summary>
        /// Calculate MinValue and MaxValue.
        /// Call after reading or changing Data List.
        /// </summary>
        public void SetRanges()
        {
            // On empty Data the method returns at the next check with MaxValue still at
            // double.MinValue and MinValue at double.MaxValue, and no Percent is touched.
            _MaxValue = double.MinValue;
            _MinValue = double.MaxValue;
            _AverageValue = 0;
            if (Data.Count == 0)
                return;

            // Values below minus the magnitude of the largest value are left out of min, max and
            // average. Example: values 5, -3 and -10000 give a cutoff of -5, so -10000 is skipped
            // and the range is -3 to 5. If every value is negative, say -2 and -5, the cutoff is
            // -2 and only -2 is kept.
            var maxMagnitude = Math.Abs(Data.Select(x => x.Value).Max()); //e.g. sometimes -10,000

            _AverageValue = 0;
            int nAverageCount = 0;
            for (int i = 0; i < Data.Count; i++)
            {
                if (!(Data[i].Value < -maxMagnitude)) // e.g. sometimes -10,000
                {
                    _MaxValue = Math.Max(Data[i].Value, MaxValue);
                    _MinValue = Math.Min(Data[i].Value, MinValue);
                    _AverageValue += Data[i].Value;
                    nAverageCount++;
                }
            }
            if (nAverageCount > 0)
            {
                _AverageValue /= Convert.ToDouble(nAverageCount);
            }
            else
            {
                _AverageValue = 0;
            }

            double range = 0;

            if (MaxValue == double.MinValue)
            {
                // Data must be empty
                _MaxValue = _MinValue = 0;
            }
            else
            {
                range = MaxValue - MinValue;
            }

            // ensure all data.percent values are set
            foreach (HoleLogDataItem item in Data)
            {
                // Percent maps MinValue to 0 and MaxValue to 100; with range -3 to 5, a value of 1
                // gets 50. Items skipped by the cutoff still get a Percent, below 0, and when all
                // kept values are equal every item gets 100.
                if (MaxValue > MinValue)
                {
                    // Everything is relative: 0% being bottom, 100% being top (like other data)
                    item.Percent = ((item.Value - MinValue) / range) * 100.0;
                }
                else
                {
                    item.Percent = 100;
                }
            }
        }

        /// <summary>
        /// Averages consecutive groups of Count / 500 items (integer division), so only lists of
        /// 1000 or more items are thinned. Example: 1700 items give groups of 3 and 566 averaged
        /// items, and the last 2 items, which do not fill a group, are dropped. Each new item's
        /// Depth is the midpoint of its group's first and last depths. SetRanges runs whether or
        /// not the data changed.
        /// </summary>
        public void Smooth()
        {
            int smooth = Data.Count / 500;
            if (smooth > 1)
            {
                List<HoleLogDataItem> newData = new List<HoleLogDataItem>();

                // The bound i <= Count - smooth keeps i + j inside the list for every j in the
                // group.
                for (int i = 0; i <= Data.Count - smooth; i += smooth)
                {
                    HoleLogDataItem item = new HoleLogDataItem();
                    for (int j = 0; j < smooth; j++)
                        item.Value += Data[i + j].Value;

                    item.Depth = (Data[i].Depth + Data[i + smooth - 1].Depth) / 2;
                    item.Value /= smooth;
                    newData.Add(item); 
                }
                // Data now refers to a new list, so a caller still holding the old list reference
                // no longer sees this object's items.
                Data = newData;
            }
            SetRanges();
        }

        /// <summary>
        /// Index access to Y data
        /// </summary>
        /// <param name="i">index</param>
        /// <returns>The i'th log data Y value</returns>
        public double this[int i]
        {
            get
            {
                // An index outside 0..Count-1 throws ArgumentOutOfRangeException from the list.
                return Data[i].Value;
            }
        }

        /// <summary>
        /// List.RemoveRange throws if istart or count is negative or the range runs past the end,
        /// and SetRanges is then not reached; otherwise ranges and percents are recomputed for the
        /// remaining items.
        /// </summary>
        public void DeleteRange(int istart, int count)
        {
            Data.RemoveRange(istart, count);
            SetRanges();
        }

        /// <summary>
        /// A null source or one that is not a HoleLogData throws ArgumentException, since the
        /// as-cast yields null for both. Only DataName and the item list are taken from the source;
        /// MinValue and MaxValue are not recomputed here, so a copy made through Clone reports 0
        /// for both until SetRanges runs.
        /// </summary>
        public void AssignData( object anObj, AssignDataType assignType )
        {
            HoleLogData aThat = anObj as HoleLogData;

            if (aThat == null)
            {
                throw new ArgumentException("Attempted AssignData from non HoleLogData object");
            }

            // shallow copy the value fields
            this.DataName = aThat.DataName;
            // no real need to deep copy, since data items are imutable
            AdapaUtils.DeepCopyList(this.Data, aThat.Data);
        }

        /// <summary>
        /// Returns -1 for empty Data or a depth smaller than the first item's Depth, and the last
        /// Value for depths past the end. Otherwise it interpolates linearly between the first item
        /// whose Depth is not less than depth and the item before it. Example: items at depths 10
        /// and 20 with values 4 and 8, asked for 15, give interp 0.5 and return 6.
        /// </summary>
        public double GetValue(double depth) // this only works for certain types of data
        {
            if (Data.Count == 0 || (depth < Data[0].Depth))
                return -1;

            // The scan is linear, so each call can cost up to Count comparisons.
            int ave = 0;
            while (ave < Data.Count && Data[ave].Depth < depth)
                ave++;

            if (ave >= Data.Count)
                return Data[Data.Count - 1].Value; // we've reached the end - return last value


            // Reached only when depth equals the first item's Depth exactly, since smaller depths
            // already returned -1.
            if (ave == 0)
                return Data[0].Value;

            // When the later neighbour differs from the earlier one by less than 0.01 percent of
            // the earlier value, the later value is returned unchanged; the non-zero check keeps
            // the ratio from dividing by zero.
            if (Data[ave - 1].Value != 0 && Math.Abs(Data[ave].Value / Data[ave - 1].Value - 1) < 0.0001)
                return Data[ave].Value;   // don't interpolate if it's the same value


            // Two items at the same depth would give a zero span; substituting 1 keeps the
            // division finite.
            double interpval = (Data[ave].Depth - Data[ave - 1].Depth);
            // avoid divison by 0, just in case
            if (interpval == 0)
                interpval = 1;
            double interp = (depth - Data[ave - 1].Depth) / interpval;
            return Data[ave].Value * interp + Data[ave - 1].Value * (1 - interp);
        }

        /// <summary>
        /// Finds the Depth of the last item with a positive Value; NaN and negative infinity fail
        /// the comparison, as do zero and negative values. Returns 0 when no item qualifies or Data
        /// is empty.
        /// </summary>
        public double MaxDepth()
        {
            var item = Data.LastOrDefault(x => x.Value > 0); // have to take nan and -inf into account
            return item?.Depth ?? 0;
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Returns whether this object is the same as given, but does not check for same reference.
        /// </summary>
        /// <param name="other">The other hole log data item.</param>
        /// <returns>Whether this is the same as other.</returns>
        public bool IsSame( HoleLogData other )
        {
            // other must not be null, since its DataName is read straight away. Items are compared
            // pairwise by position, so the same items in a different order do not count as the
            // same.
            if (this.DataName != other.DataName)
                return false;

            if (this.Data.Count != other.Data.Count)
                return false;

            for (int i = 0; i < this.Data.Count; i++)
            {
                if (!this.Data[i].IsSame(other.Data[i]))
                    return false;
            }

            return true;
        }

        public XmlSchema GetSchema()
        {
            // Returning null is the usual answer for IXmlSerializable implementations that
            // describe no schema.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Needs the reader to be an XmlExtendedReader; with any other reader the as-cast gives
            // null and the first read throws NullReferenceException. The element names must match
            // those WriteXml writes, and SetRanges runs last so MinValue, MaxValue and Percent
            // reflect the loaded items.
            XmlExtendedReader xerReader = reader as XmlExtendedReader;

            this.DataName = xerReader.ReadString("DataName");
            xerReader.ReadList("Data", (System.Collections.IList)this.Data);
            SetRanges();
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes only DataName and the item list; the ranges are not stored because ReadXml
            // derives them again. The same XmlExtendedWriter cast applies as in ReadXml.
            XmlExtendedWriter xewWriter = writer as XmlExtendedWriter;

            xewWriter.WriteValue("DataName", this.DataName);
            xewWriter.WriteList("Data", this.Data);
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // The copy is built through AssignData with AssignDataType.Normal, so it gets this
            // object's name and items but not its computed ranges.
            HoleLogData newLog = new HoleLogData();

            newLog.AssignData(this, AssignDataType.Normal);

            return newLog;
        }

        #endregion
    }

    /// <summary>
    /// Flat set of values for one hole's table row, pairing design values with actual ones; the
    /// numbered Deck, Actual, Init and Booster groups 1 to 12 repeat the same shape. Most
    /// measurements are nullable, so an unset value stays distinct from zero.
    /// </summary>
    public class HoleTableData
    {
        public string HoleID { get; set; }

        // design values
        public double? DesignDiameter { get; set; }
        public double Diameter { get; set; }

        // actuals
        public double? ActualDiameter { get; set; }
        public double? DesignAngle { get; set; }
        public double Angle { get; set; }
        public double? DesignLength { get; set; }
        public double? DrillAdjustedDesign { get; set; }
        public double? FirstLength { get; set; }
        public double? DipLength { get; set; }
        public double? DrilledLength { get; set; }
        public bool HasDipHistory { get; set; }
        public bool HasDesignHistory { get; set; }
		public int HoleType { get; set; }
        public int MatType { get; set; }
        public string RedrillOf { get; set; }
        public bool HasMaterialTypeHistory { get; set; }
        public bool WetFlag { get; set; }
        public bool HasWaterHistory { get; set; }
        public double? Water
        {
            get;
            set;
        }
        /// <summary>
        /// Kept only as Water; reading and writing go through the conversions below, which measure
        /// against DipLength when it is set, else DesignLength, else Hole.Length.
        /// </summary>
        public double? WaterDepth {
            get => GetWaterDepth();
            set => SetWaterDepth(value);
        }
        public string WaterStateStr { get; set; }
        public bool HasWetSideHistory { get; set; }
        public double? WetSides { get; set; }
        public double? Grade { get; set; }
        public double DesignPowderFactor { get; set; }
        public double ActualPowderFactor { get; set; }
        public double DesignEnergyFactor { get; set; }
        public double ActualEnergyFactor { get; set; }
        public double DesignVolume { get; set; }
        public double ActualVolume { get; set; }
        public string BackfillProduct { get; set; }
        public double? Backfill { get; set; }
        public double? BackfillHorizon { get; set; }
        public double? AltBackfill { get; set; }
        public string ActualBackfillProduct { get; set; }
        public double? ActualBackfill { get; set; }
        public double? ActualBackfillHorizon { get; set; }
        public double? ActualAltBackfill { get; set; }
        public double? Redrill { get; set; }
        public bool NotDrilled { get; set; }
        public bool Abandoned { get; set; }
        public string PotentialMisfire { get; set; }
        public double? Temperature { get; set; }
        public bool HasTempHistory { get; set; }
        public double? SpecificEnergy { get; set; }
        public bool HasSpecificHistory { get; set; }
        public string Comment { get; set; }
        public bool HasCommentHistory { get; set; }
        public string ActualComment { get; set; }
        public string TemplateName { get; set; }
        public double? Stemming { get; set; }
        public double? ActualStemming { get; set; }

        // design deck info in databinding order for easy loops
        public string Deck1Product { get; set; }
        public double? Deck1Length { get; set; }
        public double? Deck1Weight { get; set; }
        public double? Deck1Horizon { get; set; }
        public string Actual1Product { get; set; }
        public double? Actual1Length { get; set; }
        public double? Actual1Weight { get; set; }
        public double? Actual1Horizon { get; set; }
        public string Deck2Product { get; set; }
        public double? Deck2Length { get; set; }
        public double? Deck2Weight { get; set; }
        public double? Deck2Horizon { get; set; }
        public string Actual2Product { get; set; }
        public double? Actual2Length { get; set; }
        public double? Actual2Weight { get; set; }
        public double? Actual2Horizon { get; set; }
        public string Deck3Product { get; set; }
        public double? Deck3Length { get; set; }
        public double? Deck3Weight { get; set; }
        public double? Deck3Horizon { get; set; }
        public string Actual3Product { get; set; }
        public double? Actual3Length { get; set; }
        public double? Actual3Weight { get; set; }
        public double? Actual3Horizon { get; set; }
        public string Deck4Product { get; set; }
        public double? Deck4Length { get; set; }
        public double? Deck4Weight { get; set; }
        public double? Deck4Horizon { get; set; }
        public string Actual4Product { get; set; }
        public double? Actual4Length { get; set; }
        public double? Actual4Weight { get; set; }
        public double? Actual4Horizon { get; set; }
        public string Deck5Product { get; set; }
        public double? Deck5Length { get; set; }
        public double? Deck5Weight { get; set; }
        public double? Deck5Horizon { get; set; }
        public string Actual5Product { get; set; }
        public double? Actual5Length { get; set; }
        public double? Actual5Weight { get; set; }
        public double? Actual5Horizon { get; set; }
        public string Deck6Product { get; set; }
        public double? Deck6Length { get; set; }
        public double? Deck6Weight { get; set; }
        public double? Deck6Horizon { get; set; }
        public string Actual6Product { get; set; }
        public double? Actual6Length { get; set; }
        public double? Actual6Weight { get; set; }
        public double? Actual6Horizon { get; set; }
        public string Deck7Product { get; set; }
        public double? Deck7Length { get; set; }
        public double? Deck7Weight { get; set; }
        public double? Deck7Horizon { get; set; }
        public string Actual7Product { get; set; }
        public double? Actual7Length { get; set; }
        public double? Actual7Weight { get; set; }
        public double? Actual7Horizon { get; set; }
        public string Deck8Product { get; set; }
        public double? Deck8Length { get; set; }
        public double? Deck8Weight { get; set; }
        public double? Deck8Horizon { get; set; }
        public string Actual8Product { get; set; }
        public double? Actual8Length { get; set; }
        public double? Actual8Weight { get; set; }
        public double? Actual8Horizon { get; set; }
        public string Deck9Product { get; set; }
        public double? Deck9Length { get; set; }
        public double? Deck9Weight { get; set; }
        public double? Deck9Horizon { get; set; }
        public string Actual9Product { get; set; }
        public double? Actual9Length { get; set; }
        public double? Actual9Weight { get; set; }
        public double? Actual9Horizon { get; set; }
        public string Deck10Product { get; set; }
        public double? Deck10Length { get; set; }
        public double? Deck10Weight { get; set; }
        public double? Deck10Horizon { get; set; }
        public string Actual10Product { get; set; }
        public double? Actual10Length { get; set; }
        public double? Actual10Weight { get; set; }
        public double? Actual10Horizon { get; set; }
        public string Deck11Product { get; set; }
        public double? Deck11Length { get; set; }
        public double? Deck11Weight { get; set; }
        public double? Deck11Horizon { get; set; }
        public string Actual11Product { get; set; }
        public double? Actual11Length { get; set; }
        public double? Actual11Weight { get; set; }
        public double? Actual11Horizon { get; set; }
        public string Deck12Product { get; set; }
        public double? Deck12Length { get; set; }
        public double? Deck12Weight { get; set; }
        public double? Deck12Horizon { get; set; }
        public string Actual12Product { get; set; }
        public double? Actual12Length { get; set; }
        public double? Actual12Weight { get; set; }
        public double? Actual12Horizon { get; set; }

        public System.Drawing.Color? AlertColor { get; set; }

        public SPHole Hole { get; set; }

        public Galmevo.CommonDesign.DesignModeType DesignMode { get; set; }

		public int[] DeckIns { get; set; }

        public string Init1Product { get; set; }
        public double? Init1Depth { get; set; }
        public string Booster1Product { get; set; }
        public double? Booster1Depth { get; set; }
        public string Init1ActualProduct { get; set; }
        public double? Init1ActualDepth { get; set; }
        public string Booster1ActualProduct { get; set; }
        public double? Booster1ActualDepth { get; set; }

        public string Init2Product { get; set; }
        public double? Init2Depth { get; set; }
        public string Booster2Product { get; set; }
        public double? Booster2Depth { get; set; }
        public string Init2ActualProduct { get; set; }
        public double? Init2ActualDepth { get; set; }
        public string Booster2ActualProduct { get; set; }
        public double? Booster2ActualDepth { get; set; }

        public string Init3Product { get; set; }
        public double? Init3Depth { get; set; }
        public string Booster3Product { get; set; }
        public double? Booster3Depth { get; set; }
        public string Init3ActualProduct { get; set; }
        public double? Init3ActualDepth { get; set; }
        public string Booster3ActualProduct { get; set; }
        public double? Booster3ActualDepth { get; set; }

        public string Init4Product { get; set; }
        public double? Init4Depth { get; set; }
        public string Booster4Product { get; set; }
        public double? Booster4Depth { get; set; }
        public string Init4ActualProduct { get; set; }
        public double? Init4ActualDepth { get; set; }
        public string Booster4ActualProduct { get; set; }
        public double? Booster4ActualDepth { get; set; }

        public string Init5Product { get; set; }
        public double? Init5Depth { get; set; }
        public string Booster5Product { get; set; }
        public double? Booster5Depth { get; set; }
        public string Init5ActualProduct { get; set; }
        public double? Init5ActualDepth { get; set; }
        public string Booster5ActualProduct { get; set; }
        public double? Booster5ActualDepth { get; set; }

        public string Init6Product { get; set; }
        public double? Init6Depth { get; set; }
        public string Booster6Product { get; set; }
        public double? Booster6Depth { get; set; }
        public string Init6ActualProduct { get; set; }
        public double? Init6ActualDepth { get; set; }
        public string Booster6ActualProduct { get; set; }
        public double? Booster6ActualDepth { get; set; }

        public string Init7Product { get; set; }
        public double? Init7Depth { get; set; }
        public string Booster7Product { get; set; }
        public double? Booster7Depth { get; set; }
        public string Init7ActualProduct { get; set; }
        public double? Init7ActualDepth { get; set; }
        public string Booster7ActualProduct { get; set; }
        public double? Booster7ActualDepth { get; set; }

        public string Init8Product { get; set; }
        public double? Init8Depth { get; set; }
        public string Booster8Product { get; set; }
        public double? Booster8Depth { get; set; }
        public string Init8ActualProduct { get; set; }
        public double? Init8ActualDepth { get; set; }
        public string Booster8ActualProduct { get; set; }
        public double? Booster8ActualDepth { get; set; }

        public string Init9Product { get; set; }
        public double? Init9Depth { get; set; }
        public string Booster9Product { get; set; }
        public double? Booster9Depth { get; set; }
        public string Init9ActualProduct { get; set; }
        public double? Init9ActualDepth { get; set; }
        public string Booster9ActualProduct { get; set; }
        public double? Booster9ActualDepth { get; set; }

        public string Init10Product { get; set; }
        public double? Init10Depth { get; set; }
        public string Booster10Product { get; set; }
        public double? Booster10Depth { get; set; }
        public string Init10ActualProduct { get; set; }
        public double? Init10ActualDepth { get; set; }
        public string Booster10ActualProduct { get; set; }
        public double? Booster10ActualDepth { get; set; }

        public string Init11Product { get; set; }
        public double? Init11Depth { get; set; }
        public string Booster11Product { get; set; }
        public double? Booster11Depth { get; set; }
        public string Init11ActualProduct { get; set; }
        public double? Init11ActualDepth { get; set; }
        public string Booster11ActualProduct { get; set; }
        public double? Booster11ActualDepth { get; set; }

        public string Init12Product { get; set; }
        public double? Init12Depth { get; set; }
        public string Booster12Product { get; set; }
        public double? Booster12Depth { get; set; }
        public string Init12ActualProduct { get; set; }
        public double? Init12ActualDepth { get; set; }
        public string Booster12ActualProduct { get; set; }
        public double? Booster12ActualDepth { get; set; }


        /// <summary>
        /// This is the only constructor, so every row is tied to the SPHole given here, which
        /// WaterDepth reads whenever DesignLength is null.
        /// </summary>
        public HoleTableData(SPHole hole)
        {
            this.Hole = hole;
        }
        private double? GetWaterDepth()
        {
            // Hole.Length is read before the null checks, so a null Hole with no DesignLength
            // throws even when Water is null.
            double length = this.DesignLength ?? Hole.Length;
            // A set WetFlag, a missing Water or a Water of 0 all report no water depth. Example:
            // DesignLength 12, DipLength 10 and Water 3 give 10 - 3 = 7, while a Water of 11
            // exceeds the length and gives 0.
            if (Water == null || WetFlag == true)
                return null;
            if (Water == 0)
                return null;
            if (DipLength != null)
                length = DipLength.Value;
            if (Water > length)
                return 0;
            return length - Water.Value;

        }
        private void SetWaterDepth(double? value)
        {
            // A null value does not return early, but the later comparisons with null are false
            // and length minus null is null, so Water still ends up null.
            if (value == null)
                Water = null;
            double length = this.DesignLength ?? Hole.Length;
            if (DipLength != null)
                length = DipLength.Value;
            // Clamps the depth into 0..length and stores Water as length minus depth. Example:
            // length 10 and a depth of 12 clamp to 10 and store Water 0, which the getter then
            // reports as null.
            if (value < 0)
                value = 0;
            if (value > length)
                value = length;
            Water = length - value;
        }
    }


    /// <summary>
    /// One summarized quantity, named by itemName, for one hole type. sortable holds a number used
    /// for ordering, and the display members format quantity with units.
    /// </summary>
    public class HoleTypeSummaryRecord
    {
        public string holeTypeName { get; set; }        // Just a string that's shown to users
        public int numHoles { get; set; }

        public string itemName;
        public string section;
        public int holeTypeId;

        public double quantity;
        public Galmevo.Utils.UnitType unitType;
        public double sortable;     // a computed value to help with sorting... e.g. Linear will be length, Areal will be Area etc

        public bool isInertExplosive;

        /// <summary>
        /// The quantity is passed with the "0.#" pattern, which as a .NET numeric format keeps at
        /// most one decimal, so 12.34 becomes 12.3 and 12.0 becomes 12.
        /// </summary>
        public string DisplayQuantity => Galmevo.Utils.UnitsMgr.DisplayStrWithUnits(quantity, unitType, "0.#");

        /// <summary>
        /// Uses the same pattern with the caller's unit type in place of unitType; quantity itself
        /// is passed unchanged.
        /// </summary>
        public string DisplayQuantityX(Galmevo.Utils.UnitType unitTypeX)
        {
            // Format a quantity, but with a different units than default for this group
            return Galmevo.Utils.UnitsMgr.DisplayStrWithUnits(quantity, unitTypeX, "0.#");
        }
    }
}

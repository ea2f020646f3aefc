/*
 * Holds one hole's parameters as a snapshot that can be built from any IHoleParameters, cloned,
 * overwritten, moved and written to and read from XML. The copy constructor, Clone and AssignData
 * give the result its own intercept arrays, loading and gamma log rather than keeping the source's
 * references, so later edits to the source do not reach the snapshot. WriteXml stores design
 * length, sub-drill and temperature twice: once under older keys with nulls replaced by numbers,
 * and once in nullable form. ReadXml reads the older keys first and then lets the newer ones
 * replace them when they are present. Both XML methods need the extended reader and writer types
 * from Adapa.Utils.IO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Classes;

namespace Galmevo.SPCommon.HoleTracking
{
	// In data using this - Holetracking snapshot
	public class BaseHoleParamsSnapshot : IHoleParameters, IXmlSerializable, ICloneable
	{
		#region IHoleParameters Members

		public HoleLoading ActualLoading { get; set; }
		public T3DVector Coords { get; set; }
		public T3DVector ToePt { get; set; }
		public double Diameter { get; set; }
		public double? DesignLength { get; set; }
		public double? AdjustedDesignLength { get; set; }
		public double? DrilledLength { get; set; }
		public double Length { get; set; }
		public double? DesignSubDrill { get; set; }
		public double? DesignGradeRL { get; set; }
		public double? MeasuredLength { get; set; }
		public double? FirstLength { get; set; }
		public double Angle { get; set; }
		public double Bearing { get; set; }
		public int HoleType { get; set; }
		public int MaterialType { get; set; }
		public double? AmtWater { get; set; }
		public double? WetSides { get; set; }
		public bool AssumeWet { get; set; }
		public double? Temperature { get; set; }
		public double? SpecificEnergy { get; set; }
		public double[] Intercepts { get; set; }

		/// <summary>
		/// Boolean flag array indicating interfaces in the cosmos database
		/// </summary>
		public bool[] CosmosIntercepts { get; set; }

		public WetStateType WetState { get; set; }
		public bool CollarLocked { get; set; }
		public string Comment { get; set; }
		public bool NotDrilled { get; set; }
		public bool IsAbandoned { get; set; }
		public bool IsPotentialMisfire { get; set; }
		public BaseGammaLog GammaLog { get; set; }
		#endregion

		/// <summary>
		/// Builds an empty snapshot: zeroed vectors, a zero-filled intercept array of
		/// MAX_INTERCEPTS entries, average-type loading and an empty SPGammaLog, while
		/// CosmosIntercepts stays null.
		/// </summary>
		public BaseHoleParamsSnapshot()
		{
			Coords = new T3DVector();
			ToePt = new T3DVector();
			Intercepts = new double[CDDefinitions.MAX_INTERCEPTS];

			ActualLoading = new HoleLoading();
			ActualLoading.LoadingType = HoleLoadingType.Avg;

			GammaLog = new SPGammaLog();
		}

		/// <summary>
		/// Copies every parameter from holeParams, which must be non-null and must have non-null
		/// Coords, ToePt and Intercepts.
		/// </summary>
		public BaseHoleParamsSnapshot(IHoleParameters holeParams)
		{
			Coords = new T3DVector(holeParams.Coords);
			ToePt = new T3DVector(holeParams.ToePt);
			Length = holeParams.Length;
			Diameter = holeParams.Diameter;
			DesignLength = holeParams.DesignLength;
			AdjustedDesignLength = holeParams.AdjustedDesignLength;
			MeasuredLength = holeParams.MeasuredLength;
			FirstLength = holeParams.FirstLength;
			DrilledLength = holeParams.DrilledLength;
			DesignSubDrill = holeParams.DesignSubDrill;
			DesignGradeRL = holeParams.DesignGradeRL;
			Angle = holeParams.Angle;
			Bearing = holeParams.Bearing;
			HoleType = holeParams.HoleType;
			MaterialType = holeParams.MaterialType;
			AmtWater = holeParams.AmtWater;
			WetSides = holeParams.WetSides;
			Temperature = holeParams.Temperature;
			SpecificEnergy = holeParams.SpecificEnergy;
			// ToArray gives the snapshot its own array; Intercepts must be non-null, while a null
			// CosmosIntercepts is kept as null.
			Intercepts = holeParams.Intercepts.ToArray();
			CosmosIntercepts = holeParams.CosmosIntercepts?.ToArray();
			WetState = holeParams.WetState;
			CollarLocked = holeParams.CollarLocked;
			Comment = holeParams.Comment;
			NotDrilled = holeParams.NotDrilled;
			IsAbandoned = holeParams.IsAbandoned;
			IsPotentialMisfire = holeParams.IsPotentialMisfire;

			// The loading is created with average type first, then AssignData copies the source
			// loading into it.
			ActualLoading = new HoleLoading();
			ActualLoading.LoadingType = HoleLoadingType.Avg;
			ActualLoading.AssignData(holeParams.ActualLoading);

			if (holeParams.GammaLog != null)
			{
				// No earlier line in this constructor sets GammaLog, so this always creates a new
				// log; a null source log leaves GammaLog null, unlike the default constructor.
				if (GammaLog == null)
					GammaLog = new SPGammaLog();

				GammaLog.AssignData(holeParams.GammaLog);
			}
		}


		#region IXmlSerializable Members

		public virtual void ReadXml(XmlReader reader)
		{
			// The cast yields null for a plain XmlReader, so only an XmlExtendedReader works here;
			// its keyed Read calls supply every value below.
			var rd = reader as XmlExtendedReader;
			rd.ReadWrapper();

			Coords = (T3DVector)rd.ReadObjectValue("Coords");
			ToePt = (T3DVector)rd.ReadObjectValue("Toe");
			Length = rd.ReadDouble("Length");
			Diameter = rd.ReadDouble("Diameter");
			// Held aside because, for files carrying the NullableDesign flag, DesignLength2
			// replaces it further down.
			var designLength = rd.ReadDouble("DesignLength");
			MeasuredLength = rd.ReadNullableDouble("DippedLength");
			Angle = rd.ReadDouble("Angle");
			Bearing = rd.ReadDouble("Bearing");
			HoleType = rd.ReadInt("HoleType");
			MaterialType = rd.ReadInt("MatType");
			AmtWater = rd.ReadDouble("Bearing");
			WetSides = rd.ReadDouble("Bearing");
			Temperature = rd.ReadDouble("Bearing");
			SpecificEnergy = rd.ReadNullableDouble("DippedLength");

			Intercepts = new double[CDDefinitions.MAX_STRATA];
			// The first MAX_INTERCEPTS slots start at 1000, so any slot the file does not supply
			// keeps that value.
			for (var i = 0; i < CDDefinitions.MAX_INTERCEPTS; i++)
				Intercepts[i] = 1000;

			var arrIntercepts = new double[0];
			rd.ReadArray("Intercepts", ref arrIntercepts);
			// Copies at most MAX_INTERCEPTS values; for example a stored array of 3 fills slots 0
			// to 2 and leaves the rest at 1000.
			for (var i = 0; i < Math.Min(arrIntercepts.Length, CDDefinitions.MAX_INTERCEPTS); i++)
				Intercepts[i] = arrIntercepts[i];

			WetState = (WetStateType)rd.ReadEnum("WetState", typeof(WetStateType));
			CollarLocked = rd.ReadBool("CollarLocked");
			Comment = rd.ReadString("Comment");
			DrilledLength = rd.ReadNullableDouble("DrillLength");
			ActualLoading = (HoleLoading)rd.ReadObjectValue("ActualLoading");
			// A missing loading is replaced with the same average-type default the constructors
			// use, so ActualLoading is never left null.
			if (ActualLoading == null)
			{
				ActualLoading = new HoleLoading();
				ActualLoading.LoadingType = HoleLoadingType.Avg;
			}

			var csArr = new List<bool>();
			rd.ReadList("CosmosIntercepts", csArr);
			// Pads the flags with false up to MAX_STRATA entries, so a short or absent list still
			// gives a full-length array.
			while (csArr.Count < CDDefinitions.MAX_STRATA)
				csArr.Add(false);
			CosmosIntercepts = csArr.ToArray();

			NotDrilled = rd.ReadBool("NotDrilled");
			IsAbandoned = rd.ReadBool("IsAbandoned");
			FirstLength = rd.ReadNullableDouble("FirstLength");
			IsPotentialMisfire = rd.ReadBool("IsPotentialMisfire");

			var designSubDrill = rd.ReadDouble("SubDrill");
			DesignGradeRL = rd.ReadNullableDouble("GradeRL");

			var amtWater = rd.ReadNullableDouble("AmtWater");
			// Found reports whether the last key was present; only then does the newer nullable
			// value replace the one read earlier.
			if (rd.Found) AmtWater = amtWater;

			var wetSides = rd.ReadNullableDouble("WetSides");
			if (rd.Found) WetSides = wetSides;

			Temperature = rd.ReadDouble("Temperature");
			// WriteXml stores a null temperature as -300.0 under this key, so that number is
			// turned back into null here.
			if (Temperature == -300.0)
				Temperature = null;


			//Fix up the design vaues if they are nullable and are being read in
			var useNullableDesign = rd.ReadBool("NullableDesign", false);

			// WriteXml always writes this flag as true; the default false covers files without the
			// key, which keep the older non-nullable design values.
			if (useNullableDesign)
			{
				DesignLength = rd.ReadNullableDouble("DesignLength2");
				DesignSubDrill = rd.ReadNullableDouble("DesignSubDrill2");
				Temperature = rd.ReadNullableDouble("Temperature2");
			}
			else
			{
				DesignLength = designLength; ;
				DesignSubDrill = designSubDrill;
			}

			AdjustedDesignLength = rd.ReadNullableDouble("AdjustedDesignLength");

			// May be null if the file holds no gamma log, unlike the default constructor, which
			// always creates one.
			GammaLog = (SPGammaLog)rd.ReadObjectValue("GammaLog");

			// Closes the wrapper opened by ReadWrapper.
			rd.EndWrapper();
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			// Needs an XmlExtendedWriter for the same reason ReadXml needs the extended reader.
			var wr = writer as XmlExtendedWriter;
			wr.WriteWrapper("BaseSnapshot");

			wr.WriteValue("Coords", Coords);
			wr.WriteValue("Toe", ToePt);
			wr.WriteValue("Length", Length);
			wr.WriteValue("Diameter", Diameter);
			// The older key cannot hold null, so a missing design length is written as 0.0; the
			// exact value goes to DesignLength2 further down.
			if (DesignLength.HasValue)
			{
				wr.WriteValue("DesignLength", DesignLength.Value);
			}
			else
			{
				wr.WriteValue("DesignLength", 0.0);
			}
			wr.WriteValue("DippedLength", MeasuredLength);
			wr.WriteValue("Angle", Angle);
			wr.WriteValue("Bearing", Bearing);
			wr.WriteValue("HoleType", HoleType);
			wr.WriteValue("MatType", MaterialType);
			wr.WriteValue("Bearing", AmtWater.GetValueOrDefault());
			wr.WriteValue("Bearing", WetSides.GetValueOrDefault());
			wr.WriteValue("Bearing", Temperature ?? 0.0);
			wr.WriteValue("DippedLength", SpecificEnergy);
			wr.WriteArray("Intercepts", Intercepts);
			wr.WriteValue("WetState", WetState);
			wr.WriteValue("CollarLocked", CollarLocked);
			wr.WriteValue("Comment", Comment);
			wr.WriteValue("DrillLength", DrilledLength);
			wr.WriteValue("ActualLoading", ActualLoading);
			wr.WriteList("CosmosIntercepts", CosmosIntercepts);
			wr.WriteValue("NotDrilled", NotDrilled);
			wr.WriteValue("IsAbandoned", IsAbandoned);
			wr.WriteValue("FirstLength", FirstLength);
			wr.WriteValue("IsPotentialMisfire", IsPotentialMisfire);

			if (DesignSubDrill.HasValue)
			{
				wr.WriteValue("SubDrill", DesignSubDrill.Value);
			}
			else
			{
				wr.WriteValue("SubDrill", 0.0);
			}

			wr.WriteValue("GradeRL", DesignGradeRL);

			wr.WriteValue("AmtWater", AmtWater);
			wr.WriteValue("WetSides", WetSides);
			// -300.0 marks a null temperature for readers of this key; ReadXml maps it back to
			// null.
			wr.WriteValue("Temperature", Temperature ?? -300.0);

			// Tells ReadXml to take design length, sub-drill and temperature from the keys that
			// follow instead of the older keys.
			wr.WriteValue("NullableDesign", true);
			wr.WriteValue("DesignLength2", DesignLength);
			wr.WriteValue("DesignSubDrill2", DesignSubDrill);
			wr.WriteValue("Temperature2", Temperature);
			wr.WriteValue("AdjustedDesignLength", AdjustedDesignLength);

			wr.WriteValue("GammaLog", GammaLog);

			wr.EndWrapper();
		}

		public XmlSchema GetSchema()
		{
			return null;
		}
		#endregion

		public object Clone()
		{
			// MemberwiseClone shares every reference field, so the lines below replace the
			// vectors, arrays, loading and gamma log on the copy.
			var retVal = (BaseHoleParamsSnapshot)MemberwiseClone();
			retVal.Coords = (T3DVector)Coords.Clone();
			retVal.ToePt = (T3DVector)ToePt.Clone();
			retVal.Intercepts = Intercepts?.ToArray();
			retVal.CosmosIntercepts = CosmosIntercepts?.ToArray();
			retVal.ActualLoading = new HoleLoading();
			retVal.ActualLoading.AssignData(ActualLoading);
			// When the source log is null the clone keeps the null copied by MemberwiseClone.
			if (GammaLog != null)
			{
				retVal.GammaLog = new SPGammaLog();
				retVal.GammaLog.AssignData(GammaLog);
			}
			return retVal;
		}

		/// <summary>
		/// Copies the values into this instance's existing vector, loading and gamma log objects
		/// instead of replacing them. The vector and loading objects must therefore already exist.
		/// </summary>
		public void AssignData(object anObj)
		{
			if (anObj is not BaseHoleParamsSnapshot toCopy)
				throw new ArgumentException("Attempted AssignData from non BaseHoleParamsSnapshot object");

			Coords.AssignData(toCopy.Coords);

			ToePt.AssignData(toCopy.ToePt);

			Length = toCopy.Length;
			Diameter = toCopy.Diameter;
			DesignLength = toCopy.DesignLength;
			AdjustedDesignLength = toCopy.AdjustedDesignLength;
			MeasuredLength = toCopy.MeasuredLength;
			FirstLength = toCopy.FirstLength;
			DrilledLength = toCopy.DrilledLength;
			DesignSubDrill = toCopy.DesignSubDrill;
			DesignGradeRL = toCopy.DesignGradeRL;
			Angle = toCopy.Angle;
			Bearing = toCopy.Bearing;
			HoleType = toCopy.HoleType;
			MaterialType = toCopy.MaterialType;
			AmtWater = toCopy.AmtWater;
			WetSides = toCopy.WetSides;
			Temperature = toCopy.Temperature;
			SpecificEnergy = toCopy.SpecificEnergy;
			// Intercepts in the source must be non-null; ToArray gives this instance its own copy.
			Intercepts = toCopy.Intercepts.ToArray();
			CosmosIntercepts = toCopy.CosmosIntercepts?.ToArray();
			WetState = toCopy.WetState;
			CollarLocked = toCopy.CollarLocked;
			Comment = toCopy.Comment;
			ActualLoading.AssignData(toCopy.ActualLoading);

			NotDrilled = toCopy.NotDrilled;
			IsAbandoned = toCopy.IsAbandoned;
			IsPotentialMisfire = toCopy.IsPotentialMisfire;

			// A null source log clears ours; otherwise values go into our existing log, or into a
			// new one if we had none.
			if (toCopy.GammaLog == null)
				GammaLog = null;
			else
			{
				if (GammaLog == null)
					GammaLog = new SPGammaLog();
				GammaLog.AssignData(toCopy.GammaLog);
			}
		}

		/// <summary>
		/// Applies the transform to the collar and toe vectors in place; lengths, angle and bearing
		/// are left unchanged.
		/// </summary>
		public void TransformMove(T3DTransform trans)
		{
			trans.ApplyTransform(Coords);
			trans.ApplyTransform(ToePt);
		}
	}
}

// Galmevo.SPCommon: vibration modelling domains (boundary, elevation limits, modelling locations) and the blast's seed-waveform model.
using System;
using System.Collections.Generic;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Vibration;

namespace Galmevo.SPCommon
{
	/// <summary>A location the vibration and airblast of a blast are modelled at.</summary>
	public class AvmModellingLocation
	{
		public Guid Id { get; set; }
		public string Name { get; set; } = "";
		public T3DVector Coordinates { get; set; } = new T3DVector();
	}

	/// <summary>
	/// A modelling domain of the cloud service: the plan boundary and elevation range a blast must
	/// lie in for the site's model to apply, and the locations it models.
	/// </summary>
	[XSerializable]
	public class AvmDomain
	{
		public Guid Id { get; set; }
		public string Name { get; set; } = "";
		public List<T3DVector> Boundary { get; set; } = new List<T3DVector>();
		public double ElevLimitMin { get; set; }
		public double ElevLimitMax { get; set; }
		public List<AvmModellingLocation> ModellingLocations { get; set; } = new List<AvmModellingLocation>();
	}

	/// <summary>A point of interest of a vibration domain (a monitor location).</summary>
	public class SPVibPointOfInterest
	{
		public string Name { get; set; } = "";
		public T3DVector Coords { get; set; } = new T3DVector();

		/// <summary>Names the monitor point made for this point of interest after it.</summary>
		public void SetMonitorPtData(SPMonitorPointClass monitorPoint)
		{
			monitorPoint.ID = Name;
		}
	}

	/// <summary>A vibration domain of the vibration server: boundary polygon, elevation range and points of interest.</summary>
	public class SPAvmDomain
	{
		public string GlobalID { get; set; } = "";
		public List<T3DVector> Polygon { get; set; } = new List<T3DVector>();
		public double ElevLimitMin { get; set; }
		public double ElevLimitMax { get; set; }
		public List<SPVibPointOfInterest> POIData { get; set; } = new List<SPVibPointOfInterest>();
	}

	/// <summary>A vibration template: the plan bounds and elevation range its seed waveforms were recorded for.</summary>
	public class SPVibrationTemplate
	{
		public List<T3DVector> Bounds { get; set; } = new List<T3DVector>();
		public double MinElevation { get; set; }
		public double MaxElevation { get; set; }
	}

	/// <summary>
	/// The blast's multiple-seed-waveform vibration model: the vibration and airblast seed
	/// waveforms the blast's firing times are superposed on.
	/// </summary>
	[XSerializable]
	public class SPMSWModel
	{
		public VibrationArray VibrationSeed { get; set; } = new VibrationArray();
		public AirBlastArray AirblastSeed { get; set; } = new AirBlastArray();
	}
}

namespace Galmevo.SPCommon.Vibration
{
	/// <summary>Something that holds a seed-waveform vibration model (the blast).</summary>
	public interface IMSWVibrationProvider
	{
		SPMSWModel MSWModel { get; set; }
	}
}

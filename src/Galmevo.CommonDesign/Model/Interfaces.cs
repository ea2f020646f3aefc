// Galmevo.CommonDesign: the interfaces of the hole design model (hole data views, owners, blast context).
using System;
using System.Collections.Generic;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.Utils;
using Galmevo.SPCommon;
using Galmevo.CommonDesign.Classes;

namespace Galmevo.CommonDesign
{
	/// <summary>The hole values a parameter snapshot records (hole type and material are indices).</summary>
	public interface IHoleParameters
	{
		HoleLoading ActualLoading { get; }
		T3DVector Coords { get; }
		T3DVector ToePt { get; }
		double Diameter { get; }
		double? DesignLength { get; }
		double? AdjustedDesignLength { get; }
		double? DrilledLength { get; }
		double Length { get; }
		double? DesignSubDrill { get; }
		double? DesignGradeRL { get; }
		double? MeasuredLength { get; }
		double? FirstLength { get; }
		double Angle { get; }
		double Bearing { get; }
		int HoleType { get; }
		int MaterialType { get; }
		double? AmtWater { get; }
		double? WetSides { get; }
		bool AssumeWet { get; }
		double? Temperature { get; }
		double? SpecificEnergy { get; }
		double[] Intercepts { get; }
		bool[] CosmosIntercepts { get; }
		WetStateType WetState { get; }
		bool CollarLocked { get; }
		string Comment { get; }
		bool NotDrilled { get; }
		bool IsAbandoned { get; }
		bool IsPotentialMisfire { get; }
		BaseGammaLog GammaLog { get; }
	}

	/// <summary>Identity and geometry of a blast hole.</summary>
	public interface IBlastHoleData
	{
		string HoleID { get; }
		Guid Guid { get; }
		T3DVector Coords { get; }
		T3DVector ToePt { get; }
		double Length { get; }
		double Angle { get; }
		double Bearing { get; }
		double Diameter { get; }
		int HoleType { get; }
		T3DVector GetPointDownHole( double depth, bool limitToHole );
	}

	/// <summary>The loadings a hole carries.</summary>
	public interface IHoleLoading
	{
		HoleLoading Loading { get; }
		HoleLoading ActualLoading { get; }
		HoleLoading FinalLoading { get; }
		HoleLoading DesignLoading { get; }
	}

	/// <summary>What the loading rules read from a hole.</summary>
	public interface ILoadingRulesHoleData
	{
		string HoleID { get; }
		int HoleType { get; }
		int MaterialType { get; }
		double Length { get; }
		double Diameter { get; }
		double Angle { get; }
		double? DesignSubDrill { get; }
		double? DesignLength { get; }
		double[] Intercepts { get; }
		bool AssumeWet { get; }
		WetStateType WetState { get; }
		double? DepthToWater { get; }
		double? Temperature { get; }
		bool UseBackfill { get; }
		bool HasIntercepts();
	}

	/// <summary>What the initiation rules read from a hole.</summary>
	public interface IInitiationRulesHoleData
	{
		string HoleID { get; }
		int HoleType { get; }
		double Length { get; }
		double[] Intercepts { get; }
		ChargeInfo[] Charges { get; }
		bool HasIntercepts();
	}

	/// <summary>A state in a hole's history that carries a loading.</summary>
	public interface ISnapshot
	{
		DateTime Timestamp { get; }
		string Username { get; }
		HoleUpdateSource Source { get; }
		DesignModeType DesignMode { get; }
		HoleLoading Loading { get; }
		double Length { get; }
	}

	/// <summary>History (snapshot) operations of a hole.</summary>
	public interface IHoleSnapshotData
	{
		bool UpdateTracking( HoleUpdateSource source, string username, DateTime? timestamp, string extra, bool force = false );
		bool MakeSnapshot( HoleUpdateSource source, string username, DateTime? timestamp, string extra, bool force = false );
		void MarkForSnapshot();
		IEnumerable<ISnapshot> AvailableFinalLoadings();
		IEnumerable<ISnapshot> AvailableDesignLoadings();
		IEnumerable<ISnapshot> AvailableUpdatedLoadings();
	}

	/// <summary>Design data of one hole type, as the blast hands it out.</summary>
	public interface IHoleDesignData
	{
		string Name { get; }
		double Length { get; }
		double Angle { get; }
		double Bearing { get; }
		double DrillDiameter { get; }
		double Burden { get; }
		double Spacing { get; }
		int HoleType { get; }
	}

	/// <summary>Owner of nodes (holes and connection points).</summary>
	public interface INodeOwner { }

	/// <summary>Owner of holes.</summary>
	public interface IHoleOwner { }

	/// <summary>Owner of products (resources) placed in its entities.</summary>
	public interface IResourceOwner { }

	/// <summary>Owner of ties between nodes.</summary>
	public interface ITieOwner { }

	/// <summary>The blast the design model works in (see BlastContext.Context).</summary>
	public interface IBlastContext
	{
		DesignData SPDesignData { get; }
		DesignData BaseDesignData { get; }
		DefaultValues SPDefaultValues { get; }
		ISurfaceMgr SurfaceMgr { get; }
		RMResourceMgr Resources { get; }
		RMPickListMgr PickLists { get; }
		UndoManager UndoManager { get; }
		FileHeader FileHeader { get; }
		BlastHeader BlastHeader { get; }
		string FileName { get; }
		string GIDName { get; }
		double HoleTargetRadius { get; }
		double VisualiseToTime { get; }
	}

	/// <summary>Holds the blast being worked on, for code with no owner at hand.</summary>
	public static class BlastContext
	{
		public static IBlastContext Context { get; set; }
	}
}

namespace Galmevo.EVLibrary.Classes
{
	/// <summary>A hole that takes part in a Voronoi (area) calculation.</summary>
	public interface IVoronoiHole
	{
		Galmevo.EVLibrary.T3DVector Coords { get; }
		System.Guid Guid { get; }
		bool Selected { get; }
	}
}

// Galmevo.CommonDesign: a hole's history: timed snapshots of its parameters and loading, and the gamma log base.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Adapa.Utils.IO;
using Galmevo.CommonDesign.Classes;
using Galmevo.SPCommon.HoleTracking;

namespace Galmevo.CommonDesign
{
	/// <summary>Base of the gamma (MWD) logs a hole can carry.</summary>
	public abstract class BaseGammaLog
	{
		/// <summary>Copies the log of another gamma log.</summary>
		public abstract void AssignData( object anObj );
	}

	/// <summary>A hole's parameters and loading at one time, with who recorded them and what changed.</summary>
	[XSerializable]
	public class HoleParamsSnapshot : BaseHoleParamsSnapshot, ISnapshot
	{
		public DateTime Timestamp { get; set; }
		public string Username { get; set; } = "";
		public HoleUpdateSource Source { get; set; }
		public DesignModeType DesignMode { get; set; }
		public string Extra { get; set; } = "";
		/// <summary>Design loading of the hole at the time.</summary>
		public HoleLoading Loading { get; set; } = new HoleLoading();
		/// <summary>Values that differ from the previous snapshot.</summary>
		public HoleParamChangeMask ChangeMask { get; set; }
		public double? DepthToWater { get; set; }

		public HoleParamsSnapshot() { }

		public HoleParamsSnapshot( BaseHole hole, DateTime timestamp, HoleUpdateSource source, string username, string extra )
			: base( (IHoleParameters)hole )
		{
			Timestamp = timestamp;
			Source = source;
			Username = username ?? "";
			Extra = extra ?? "";
			DesignMode = hole.DesignMode;
			DepthToWater = hole.DepthToWaterEx;
			Loading = new HoleLoading();
			Loading.AssignData( hole.Loading );
		}

		/// <summary>The values that differ between this snapshot and an earlier one (all when there is none).</summary>
		public HoleParamChangeMask CompareWith( HoleParamsSnapshot prev )
		{
			// With no earlier snapshot, the result sets bits 0 through 27 and then clears
			// UserAssigned, so the first snapshot of a hole always counts as a change and
			// AddSnapShot keeps it even when not forced.
			if ( prev == null )
				return (HoleParamChangeMask)( ( 1L << 28 ) - 1 ) & ~HoleParamChangeMask.UserAssigned;
			var m = HoleParamChangeMask.None;
			if ( T3DDiff( Coords, prev.Coords ) ) m |= HoleParamChangeMask.Collar;
			if ( T3DDiff( ToePt, prev.ToePt ) ) m |= HoleParamChangeMask.Toe;
			if ( Diff( Length, prev.Length ) ) m |= HoleParamChangeMask.HoleLength;
			if ( Diff( Diameter, prev.Diameter ) ) m |= HoleParamChangeMask.Diameter;
			if ( Diff( DesignLength, prev.DesignLength ) ) m |= HoleParamChangeMask.DesignLength;
			if ( Diff( AdjustedDesignLength, prev.AdjustedDesignLength ) ) m |= HoleParamChangeMask.AdjustedDesignLength;
			if ( Diff( MeasuredLength, prev.MeasuredLength ) ) m |= HoleParamChangeMask.DippedLength;
			if ( Diff( DrilledLength, prev.DrilledLength ) ) m |= HoleParamChangeMask.DrillLength;
			if ( Diff( FirstLength, prev.FirstLength ) ) m |= HoleParamChangeMask.FirstLength;
			if ( Diff( Angle, prev.Angle ) ) m |= HoleParamChangeMask.Angle;
			if ( Diff( Bearing, prev.Bearing ) ) m |= HoleParamChangeMask.Bearing;
			if ( HoleType != prev.HoleType ) m |= HoleParamChangeMask.HoleType;
			if ( MaterialType != prev.MaterialType ) m |= HoleParamChangeMask.MaterialType;
			// Water amount and depth to water share the Amount flag, so a change in either one
			// marks it.
			if ( Diff( AmtWater, prev.AmtWater ) || Diff( DepthToWater, prev.DepthToWater ) ) m |= HoleParamChangeMask.Amount;
			if ( Diff( WetSides, prev.WetSides ) ) m |= HoleParamChangeMask.WetSides;
			if ( WetState != prev.WetState ) m |= HoleParamChangeMask.WetState;
			if ( Diff( Temperature, prev.Temperature ) ) m |= HoleParamChangeMask.Temperature;
			if ( Diff( SpecificEnergy, prev.SpecificEnergy ) ) m |= HoleParamChangeMask.SpecificEnergy;
			// Null and empty comments are compared as equal, so "" against null records no change.
			if ( ( Comment ?? "" ) != ( prev.Comment ?? "" ) ) m |= HoleParamChangeMask.Comments;
			if ( Diff( DesignSubDrill, prev.DesignSubDrill ) ) m |= HoleParamChangeMask.SubDrill;
			if ( Diff( DesignGradeRL, prev.DesignGradeRL ) ) m |= HoleParamChangeMask.GradeRL;
			if ( NotDrilled != prev.NotDrilled ) m |= HoleParamChangeMask.IsNotDrilled;
			if ( IsAbandoned != prev.IsAbandoned ) m |= HoleParamChangeMask.IsAbandoned;
			if ( IsPotentialMisfire != prev.IsPotentialMisfire ) m |= HoleParamChangeMask.IsPotentialMisfire;
			// Both the design loading and the actual loading feed the single Loading flag.
			if ( !Loading.IsSame( prev.Loading ) || !ActualLoading.IsSame( prev.ActualLoading ) ) m |= HoleParamChangeMask.Loading;
			// Intercept changes are recorded under the Name flag, and only when both arrays are
			// present; a null array on either side records no change.
			if ( Intercepts != null && prev.Intercepts != null && !Intercepts.SequenceEqual( prev.Intercepts ) ) m |= HoleParamChangeMask.Name;
			return m;
		}

		/// <summary>
		/// Two nulls are equal and a null against a value differs; two values differ only when they
		/// are more than 1e-4 apart, so 10.00005 against 10.0 is no change while 10.001 against
		/// 10.0 is.
		/// </summary>
		private static bool Diff( double? a, double? b ) => a.HasValue != b.HasValue || ( a.HasValue && Math.Abs( a.Value - b.Value ) > 1e-4 );
		/// <summary>
		/// Collar and toe points count as moved only when they are more than 1e-4 apart in 3D.
		/// </summary>
		private static bool T3DDiff( Galmevo.EVLibrary.T3DVector a, Galmevo.EVLibrary.T3DVector b ) => Galmevo.EVLibrary.T3DVector.Distance3D( a, b ) > 1e-4;

		public override void ReadXml( XmlReader reader )
		{
			// The cast throws when the reader is not an XmlExtendedReader; WriteXml casts the
			// writer the same way.
			var rd = (XmlExtendedReader)reader;
			rd.ReadWrapper();
			base.ReadXml( reader );
			// The time is read with RoundtripKind to match the "o" format WriteXml uses; a missing
			// or unreadable value becomes DateTime.MinValue rather than failing the read.
			Timestamp = DateTime.TryParse( rd.ReadString( "Time", "" ), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime t ) ? t : DateTime.MinValue;
			Username = rd.ReadString( "User", "" );
			Source = (HoleUpdateSource)rd.ReadInt( "Source" );
			DesignMode = (DesignModeType)rd.ReadInt( "Mode" );
			Extra = rd.ReadString( "Extra", "" );
			Loading = rd.ReadObjectValue( "Loading" ) as HoleLoading ?? new HoleLoading();
			// The mask is stored as a double and read back through long, mirroring the conversion
			// in WriteXml.
			ChangeMask = (HoleParamChangeMask)(long)rd.ReadDouble( "Changes" );
			DepthToWater = rd.ReadNullableDouble( "DepthToWater" );
			rd.EndWrapper();
		}

		public override void WriteXml( XmlWriter writer )
		{
			var wr = (XmlExtendedWriter)writer;
			wr.WriteWrapper( "Snapshot" );
			base.WriteXml( writer );
			wr.WriteValue( "Time", Timestamp.ToString( "o", System.Globalization.CultureInfo.InvariantCulture ) );
			wr.WriteValue( "User", Username );
			wr.WriteValue( "Source", (int)Source );
			wr.WriteValue( "Mode", (int)DesignMode );
			wr.WriteValue( "Extra", Extra );
			wr.WriteValue( "Loading", Loading );
			wr.WriteValue( "Changes", (double)(long)ChangeMask );
			wr.WriteValue( "DepthToWater", DepthToWater );
			wr.EndWrapper();
		}
	}

	/// <summary>The history of a hole: its snapshots in time order, and queries over them.</summary>
	[XSerializable]
	public class HoleLoadingTracking : IXmlSerializable
	{
		/// <summary>
		/// Insert keeps this list in timestamp order, while ReadXml restores it in the order it was
		/// stored.
		/// </summary>
		public List<HoleParamsSnapshot> Snapshots { get; } = new List<HoleParamsSnapshot>();

		/// <summary>Adds a snapshot of the hole when something changed since the last one (or when forced).</summary>
		public bool AddSnapShot( BaseHole hole, DateTime timestamp, HoleUpdateSource source, string username, string extra, bool force )
		{
			var snap = new HoleParamsSnapshot( hole, timestamp, source, username, extra );
			snap.ChangeMask = snap.CompareWith( Snapshots.LastOrDefault() );
			if ( snap.ChangeMask == HoleParamChangeMask.None && !force )
				return false;
			// UserAssigned is added only after the change test, so an edit that changes nothing is
			// still dropped when not forced.
			if ( source == HoleUpdateSource.Edited )
				snap.ChangeMask |= HoleParamChangeMask.UserAssigned;
			Insert( snap );
			return true;
		}

		/// <summary>Adds a snapshot that starts a new design state.</summary>
		public bool AddDesignSnapShot( BaseHole hole, DateTime timestamp, HoleUpdateSource source, string username, string extra, bool force )
		{
			// The mode is set to Label whatever the hole's own mode is, so this snapshot counts as
			// a design state for GetDesignState, GetDesignLoading and the Current scope.
			var snap = new HoleParamsSnapshot( hole, timestamp, source, username, extra ) { DesignMode = DesignModeType.Label };
			snap.ChangeMask = snap.CompareWith( Snapshots.LastOrDefault() );
			if ( snap.ChangeMask == HoleParamChangeMask.None && !force )
				return false;
			Insert( snap );
			return true;
		}

		private void Insert( HoleParamsSnapshot snap )
		{
			// The loop walks back past every snapshot later than the new one, and an equal
			// timestamp stops it, so the new snapshot goes after existing ones with the same time.
			// For example, with times 1, 3 and 5, inserting 4 stops at i = 2 and gives 1, 3, 4, 5.
			int i = Snapshots.Count;
			while ( i > 0 && Snapshots[i - 1].Timestamp > snap.Timestamp )
				i--;
			Snapshots.Insert( i, snap );
		}

		/// <summary>Drops the measured and loaded states, keeping the design states.</summary>
		public void ClearActuals()
		{
			// Every snapshot that is not a Label state is removed, including Updated and Loading
			// states.
			Snapshots.RemoveAll( s => s.DesignMode != DesignModeType.Label );
		}

		/// <summary>A design state counted back from the latest (0 is the latest); null when there are fewer.</summary>
		public HoleParamsSnapshot GetDesignState( int back )
		{
			var states = Snapshots.Where( s => s.DesignMode == DesignModeType.Label ).ToList();
			// For example, with three design states, back 0 gives index 2, back 2 gives index 0,
			// and back 3 gives -1, which returns null.
			int i = states.Count - 1 - back;
			return i >= 0 && i < states.Count ? states[i] : null;
		}

		/// <summary>
		/// The three histories filter on mode, so a snapshot with any other mode appears in none of
		/// them.
		/// </summary>
		public IEnumerable<ISnapshot> GetFinalHistory() => Snapshots.Where( s => s.DesignMode == DesignModeType.Loading );
		public IEnumerable<ISnapshot> GetDesignHistory() => Snapshots.Where( s => s.DesignMode == DesignModeType.Label );
		public IEnumerable<ISnapshot> GetUpdatedHistory() => Snapshots.Where( s => s.DesignMode == DesignModeType.Updated );

		/// <summary>Loading of the latest state in which the hole was drilled and not abandoned.</summary>
		public HoleLoading GetLastActiveLoading()
		{
			HoleParamsSnapshot s = Snapshots.LastOrDefault( x => !x.NotDrilled && !x.IsAbandoned );
			if ( s == null )
				return null;
			// The actual loading is preferred when it is present and not empty; otherwise the
			// design loading of that state is returned.
			return s.ActualLoading != null && !s.ActualLoading.IsEmpty ? s.ActualLoading : s.Loading;
		}

		public HoleLoading GetDesignLoading()
		{
			// This returns null when there are no design states.
			return Snapshots.LastOrDefault( s => s.DesignMode == DesignModeType.Label )?.Loading;
		}

		/// <summary>The latest state with drilling data (drilled or dipped length), or null.</summary>
		public HoleParamsSnapshot GetAsDrilledState()
		{
			return Snapshots.LastOrDefault( s => s.DrilledLength.HasValue || s.MeasuredLength.HasValue );
		}

		/// <summary>
		/// Snapshots in which a parameter was set: Current looks at the states since the latest
		/// design state, SaveChanges at all. With changedOnly, only the snapshots where the value changed.
		/// </summary>
		public IEnumerable<HoleParamsSnapshot> GetParameterHistory( HoleModeQuery mode, HoleParamType param, bool changedOnly = false )
		{
			IEnumerable<HoleParamsSnapshot> scope = Snapshots;
			if ( mode == HoleModeQuery.Current )
			{
				// When there is no design state, FindLastIndex gives -1 and Skip(0) keeps the
				// whole list. With a design state at index 3, the scope starts at index 4.
				int lastDesign = Snapshots.FindLastIndex( s => s.DesignMode == DesignModeType.Label );
				scope = Snapshots.Skip( lastDesign + 1 );
			}
			HoleParamChangeMask flag = MaskOf( param );
			foreach ( HoleParamsSnapshot s in scope )
			{
				// With changedOnly, the stored ChangeMask is tested. Because several parameters
				// share a flag, asking for DepthToWater also matches snapshots where only the
				// water amount changed.
				if ( changedOnly ? s.ChangeMask.HasFlag( flag ) : HasValue( s, param ) )
					yield return s;
			}
		}

		private static HoleParamChangeMask MaskOf( HoleParamType param )
		{
			switch ( param )
			{
				case HoleParamType.MeasuredLength: return HoleParamChangeMask.DippedLength;
				case HoleParamType.DepthToWater: return HoleParamChangeMask.Amount;
				case HoleParamType.WaterReduction: return HoleParamChangeMask.WetSides;
				case HoleParamType.Temperature: return HoleParamChangeMask.Temperature;
				case HoleParamType.NotDrilled: return HoleParamChangeMask.IsNotDrilled;
				// Any parameter type other than the five listed is treated as IsAbandoned.
				default: return HoleParamChangeMask.IsAbandoned;
			}
		}

		private static bool HasValue( HoleParamsSnapshot s, HoleParamType param )
		{
			switch ( param )
			{
				case HoleParamType.MeasuredLength: return s.MeasuredLength.HasValue;
				case HoleParamType.DepthToWater: return s.DepthToWater.HasValue;
				case HoleParamType.WaterReduction: return s.WetSides.HasValue;
				case HoleParamType.Temperature: return s.Temperature.HasValue;
				// For the flag parameters, "set" means true, so a snapshot where the hole is
				// drilled does not count for NotDrilled.
				case HoleParamType.NotDrilled: return s.NotDrilled;
				default: return s.IsAbandoned;
			}
		}

		public XmlSchema GetSchema() { return null; }

		public void ReadXml( XmlReader reader )
		{
			var rd = (XmlExtendedReader)reader;
			rd.ReadWrapper();
			// The list is cleared first so that reading replaces the history instead of appending
			// to it.
			Snapshots.Clear();
			rd.ReadList( "Snapshots", Snapshots );
			rd.EndWrapper();
		}

		public void WriteXml( XmlWriter writer )
		{
			var wr = (XmlExtendedWriter)writer;
			// The wrapper name and list name must match what ReadXml expects when the history is
			// read back.
			wr.WriteWrapper( "Tracking" );
			wr.WriteList( "Snapshots", Snapshots );
			wr.EndWrapper();
		}
	}
}

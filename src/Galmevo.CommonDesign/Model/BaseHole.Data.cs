// Galmevo.CommonDesign: hole history hooks, actual data clearing, design states, copying and XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.CommonDesign
{
	public abstract partial class BaseHole
	{
		#region History (holes that keep one override these)

		/// <summary>Records the hole's state in its history; the base hole keeps none, so nothing is recorded.</summary>
		public virtual bool UpdateTracking( HoleUpdateSource source, string username, DateTime? timestamp, string extra, bool force = false )
		{
			// The base hole keeps no history, so it returns false to say nothing was recorded;
			// holes that keep a history override this.
			return false;
		}

		/// <summary>
		/// Passes its arguments straight to UpdateTracking, so a subclass that overrides only
		/// UpdateTracking also handles every MakeSnapshot call here.
		/// </summary>
		public virtual bool MakeSnapshot( HoleUpdateSource source, string username, DateTime? timestamp, string extra, bool force = false )
		{
			return UpdateTracking( source, username, timestamp, extra, force );
		}

		/// <summary>Records the hole's state for the current user, now.</summary>
		public bool MakeSnapshot( HoleUpdateSource source )
		{
			// Passes null for the user, timestamp and extra text and does not force, so any
			// defaults come from the overriding UpdateTracking.
			return MakeSnapshot( source, null, null, null, false );
		}

		/// <summary>Marks the state before an edit; the base hole keeps no history to mark.</summary>
		public virtual void MarkForSnapshot()
		{
		}

		/// <summary>Records the hole for undo before it is edited.</summary>
		public virtual void MarkEdit()
		{
			// A hole with no owner is edited with no undo record.
			if ( _Owner != null )
				_Owner.UndoManager.MarkForEditUndo( this );
		}

		/// <summary>
		/// Records the snapshot as Edited with the caller's text and does not force it.
		/// </summary>
		public virtual void AddUserSnapShot( string extra )
		{
			MakeSnapshot( HoleUpdateSource.Edited, null, null, extra, false );
		}

		public virtual void AddDesignLengthUpdate( HoleUpdateSource source, string extra )
		{
			// Unlike AddUserSnapShot, this passes force as true and lets the caller choose the
			// source.
			MakeSnapshot( source, null, null, extra, true );
		}

		public virtual IEnumerable<ISnapshot> AvailableFinalLoadings()
		{
			// The base hole has no stored loadings, so this sequence is empty.
			return Enumerable.Empty<ISnapshot>();
		}

		public virtual IEnumerable<ISnapshot> AvailableDesignLoadings()
		{
			return Enumerable.Empty<ISnapshot>();
		}

		public virtual IEnumerable<ISnapshot> AvailableUpdatedLoadings()
		{
			// Because this is empty for a base hole, the Updated state in GetDesignStateLoading
			// and GetDesignStateLength falls back to the design values.
			return Enumerable.Empty<ISnapshot>();
		}

		/// <summary>The loading last in force (the final loading for a base hole).</summary>
		public virtual HoleLoading LastActiveLoading()
		{
			// Without a history, the final loading is the only one in force.
			return FinalLoading;
		}

		/// <summary>Loading of a design state: the design loading, the last updated state, or the final loading.</summary>
		public HoleLoading GetDesignStateLoading( DesignStateType designState )
		{
			switch ( designState )
			{
				case DesignStateType.Updated:
					// Takes the last snapshot the sequence yields; an empty sequence gives null
					// through LastOrDefault and ?. and so falls back to DesignLoading.
					return AvailableUpdatedLoadings().LastOrDefault()?.Loading ?? DesignLoading;
				case DesignStateType.Final:
					return FinalLoading;
				default:
					// Design, Label, Clear and any other state take the design loading.
					return DesignLoading;
			}
		}

		/// <summary>Hole length of a design state.</summary>
		public double GetDesignStateLength( DesignStateType designState )
		{
			switch ( designState )
			{
				case DesignStateType.Updated:
					// Fallback order is snapshot length, then design length, then working length;
					// with no snapshots, a null _DesignLength and _Length of 12, the result is 12.
					return AvailableUpdatedLoadings().LastOrDefault()?.Length ?? _DesignLength ?? _Length;
				case DesignStateType.Final:
					// Final is the working length, which UpdateBestAvailableData sets from the
					// measured, drilled or design length.
					return _Length;
				default:
					return _DesignLength ?? _Length;
			}
		}

		#endregion

		#region Actuals

		/// <summary>Clears the actual loading and every drilled and measured value; the hole returns to its design.</summary>
		public virtual void ClearActuals()
		{
			// With All, both groups are cleared and the design mode is always reset to normal.
			ClearActuals( ClearActualsOptions.All );
		}

		/// <summary>Clears the actual loading (LoadingData) and the drilled and measured values (MeasuredData).</summary>
		public virtual void ClearActuals( ClearActualsOptions options )
		{
			if ( options.HasFlag( ClearActualsOptions.LoadingData ) )
				_ActualLoading = new HoleLoading();
			if ( options.HasFlag( ClearActualsOptions.MeasuredData ) )
			{
				_DrilledCoords = null;
				_DrilledToe = null;
				_DrilledLength = null;
				_DrilledAngle = null;
				_DrilledBearing = null;
				_MeasuredCoords = null;
				_MeasuredToe = null;
				_MeasuredLength = null;
				_MeasuredAngle = null;
				_MeasuredBearing = null;
				_MeasuredDiameter = null;
				_FirstLength = null;
				_DepthToWater = null;
				_WetSidesDepth = null;
				_Temperature = null;
				_SpecificEnergy = null;
				// The three status flags go back to false along with the measured values, so the
				// hole again counts as drilled and intact.
				_NotDrilled = false;
				_IsAbandoned = false;
				_IsPotentialMisfire = false;
				_DrillDataUtc = null;
			}
			// A partial clear resets the mode only when no updated data is left and the actual
			// loading is null or empty; clearing only MeasuredData while the actual loading still
			// has content keeps the current mode.
			if ( options == ClearActualsOptions.All || ( !HasUpdatedHoleData() && ( _ActualLoading == null || _ActualLoading.IsEmpty ) ) )
				_DesignMode = DesignModeType.DesignModeNormal;
			// Recomputes the working collar, angle, bearing and length from whatever data is left;
			// updateLoading is true so a length change reaches the loading, and no undo is marked
			// here.
			UpdateBestAvailableData( true, false );
		}

		#endregion

		#region Copy and serialisation

		public override object Clone()
		{
			// Creates the hole's own runtime type, which needs a public parameterless constructor,
			// then fills it with a full assignment.
			BaseHole copy = (BaseHole)Activator.CreateInstance( GetType() );
			copy.AssignData( this, UndoManager.AssignDataType.adFull );
			return copy;
		}

		/// <summary>
		/// Null stays null; any other vector becomes a new instance, so the copy and the source
		/// never share vectors.
		/// </summary>
		private static T3DVector Copy( T3DVector v ) => v == null ? null : new T3DVector( v );

		private static HoleLoading CopyLoading( HoleLoading l )
		{
			// Never returns null: a null source gives an empty loading.
			var res = new HoleLoading();
			if ( l != null )
				res.AssignData( l );
			return res;
		}

		public override void AssignData( object anObj, UndoManager.AssignDataType assignType )
		{
			base.AssignData( anObj, assignType );
			BaseHole h = anObj as BaseHole;
			if ( h == null )
				throw new ArgumentException( "BaseHole.AssignData anObj is not a hole" );
			_HoleID = h._HoleID;
			_HoleGuid = h._HoleGuid;
			_DesignCoords = Copy( h._DesignCoords );
			_DesignToe = Copy( h._DesignToe );
			_DrilledCoords = Copy( h._DrilledCoords );
			_DrilledToe = Copy( h._DrilledToe );
			_MeasuredCoords = Copy( h._MeasuredCoords );
			_MeasuredToe = Copy( h._MeasuredToe );
			// The toe and grade points keep their own instances and take the source's values in
			// place.
			_ToePt.AssignData( h._ToePt );
			_GradePt.AssignData( h._GradePt );
			_Length = h._Length;
			_Angle = h._Angle;
			_Bearing = h._Bearing;
			_Diameter = h._Diameter;
			_SliceDir = h._SliceDir;
			_DesignLength = h._DesignLength;
			_DesignAngle = h._DesignAngle;
			_DesignBearing = h._DesignBearing;
			_DesignDiameter = h._DesignDiameter;
			_DesignSubDrill = h._DesignSubDrill;
			_DesignBenchHeight = h._DesignBenchHeight;
			_DesignGradeRL = h._DesignGradeRL;
			_AdjustedDesignLength = h._AdjustedDesignLength;
			_DrilledLength = h._DrilledLength;
			_DrilledAngle = h._DrilledAngle;
			_DrilledBearing = h._DrilledBearing;
			_MeasuredLength = h._MeasuredLength;
			_MeasuredAngle = h._MeasuredAngle;
			_MeasuredBearing = h._MeasuredBearing;
			_MeasuredDiameter = h._MeasuredDiameter;
			_FirstLength = h._FirstLength;
			_HoleType = h._HoleType;
			_MaterialType = h._MaterialType;
			_DrillMethod = h._DrillMethod;
			_DrillFromBench = h._DrillFromBench;
			_DrillSurface = h._DrillSurface;
			_MaintainTrack = h._MaintainTrack;
			_DesignMode = h._DesignMode;
			_DrillDataUtc = h._DrillDataUtc;
			ExternalID = h.ExternalID;
			// RedrillOf and HoleFiringSequence are assigned directly, not passed through Copy.
			RedrillOf = h.RedrillOf;
			_OldRedrill = h._OldRedrill;
			HoleFiringSequence = h.HoleFiringSequence;
			// All three loadings are copied through CopyLoading, so none of them is null after
			// assignment.
			_Loading = CopyLoading( h._Loading );
			_ActualLoading = CopyLoading( h._ActualLoading );
			_LoadingTemplate = CopyLoading( h._LoadingTemplate );
			_Temperature = h._Temperature;
			_SpecificEnergy = h._SpecificEnergy;
			_DepthToWater = h._DepthToWater;
			_WetSidesDepth = h._WetSidesDepth;
			_AssumeWet = h._AssumeWet;
			_CollarLocked = h._CollarLocked;
			_Comment = h._Comment;
			_NotDrilled = h._NotDrilled;
			_IsAbandoned = h._IsAbandoned;
			_IsPotentialMisfire = h._IsPotentialMisfire;
			_HoleException = h._HoleException;
			_LoggingException = h._LoggingException;
			_HorizonProgramState = h._HorizonProgramState;
			_ProgramTime = h._ProgramTime;
			// An Undo assignment leaves _Row as it is; every other assign type takes the source's
			// row.
			if ( assignType != UndoManager.AssignDataType.Undo )
				_Row = h._Row;
			// The charges and initiation points are not copied, so they are rebuilt from the
			// copied design loading.
			CalcInholeTiming();
		}

		public override void ReadXml( XmlReader reader )
		{
			// The reader must be an XmlExtendedReader, because rd is used without a null check.
			XmlExtendedReader rd = reader as XmlExtendedReader;
			base.ReadXml( reader );
			_Guid = rd.ReadGuid( "Guid" );
			// A missing or empty Guid is replaced with a new one, so every hole that is read has a
			// non-empty Guid.
			if ( _Guid == Guid.Empty )
				_Guid = Guid.NewGuid();
			_HoleID = rd.ReadString( "HoleID", "" );
			Guid hg = rd.ReadGuid( "HoleGuid" );
			// Guid.Empty maps to null, which is the reverse of WriteXml writing Guid.Empty for a
			// null HoleGuid.
			_HoleGuid = hg == Guid.Empty ? (Guid?)null : hg;
			ExternalID = rd.ReadString( "ExternalID" );
			Guid rg = rd.ReadGuid( "RedrillOf" );
			// The stored redrill guid goes into _OldRedrill; WriteXml writes it back when
			// RedrillOf is not set.
			_OldRedrill = rg == Guid.Empty ? (Guid?)null : rg;
			// A missing element, or one of another type, gives null through the as cast; the
			// design toe is not read, because CalcToePoints rebuilds it.
			_DesignCoords = rd.ReadObjectValue( "DesignCoords" ) as T3DVector;
			_DrilledCoords = rd.ReadObjectValue( "DrilledCoords" ) as T3DVector;
			_DrilledToe = rd.ReadObjectValue( "DrilledToe" ) as T3DVector;
			_MeasuredCoords = rd.ReadObjectValue( "MeasuredCoords" ) as T3DVector;
			_MeasuredToe = rd.ReadObjectValue( "MeasuredToe" ) as T3DVector;
			_Length = rd.ReadDouble( "Length" );
			_Angle = rd.ReadDouble( "Angle" );
			_Bearing = rd.ReadDouble( "Bearing" );
			_Diameter = rd.ReadDouble( "Diameter" );
			_SliceDir = rd.ReadDouble( "SliceDir" );
			_DesignLength = rd.ReadNullableDouble( "DesignLength" );
			_DesignAngle = rd.ReadNullableDouble( "DesignAngle" );
			_DesignBearing = rd.ReadNullableDouble( "DesignBearing" );
			_DesignDiameter = rd.ReadNullableDouble( "DesignDiameter" );
			_DesignSubDrill = rd.ReadNullableDouble( "DesignSubDrill" );
			// Element names such as DesignBench, MatType and WetSides differ from the field names
			// and must stay the same as the names in WriteXml.
			_DesignBenchHeight = rd.ReadNullableDouble( "DesignBench" );
			_DesignGradeRL = rd.ReadNullableDouble( "DesignGradeRL" );
			_AdjustedDesignLength = rd.ReadNullableDouble( "AdjustedDesignLength" );
			_DrilledLength = rd.ReadNullableDouble( "DrilledLength" );
			_DrilledAngle = rd.ReadNullableDouble( "DrilledAngle" );
			_DrilledBearing = rd.ReadNullableDouble( "DrilledBearing" );
			_MeasuredLength = rd.ReadNullableDouble( "MeasuredLength" );
			_MeasuredAngle = rd.ReadNullableDouble( "MeasuredAngle" );
			_MeasuredBearing = rd.ReadNullableDouble( "MeasuredBearing" );
			_MeasuredDiameter = rd.ReadNullableDouble( "MeasuredDiameter" );
			_FirstLength = rd.ReadNullableDouble( "FirstLength" );
			_HoleType = rd.ReadInt( "HoleType" );
			_MaterialType = rd.ReadInt( "MatType" );
			_DrillMethod = (DrillingMethodType)rd.ReadInt( "DrillMethod" );
			_DrillFromBench = rd.ReadBool( "DrillFromBench" );
			_DrillSurface = rd.ReadInt( "DrillSurface" );
			_MaintainTrack = rd.ReadBool( "MaintainTrack" );
			_DesignMode = (DesignModeType)rd.ReadInt( "DesignMode" );
			string utc = rd.ReadString( "DrillDataUtc" );
			// Parsing with the invariant culture and RoundtripKind matches the "o" format written
			// by WriteXml; an empty or unparsable string gives null.
			_DrillDataUtc = DateTime.TryParse( utc, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime d ) ? d : (DateTime?)null;
			// A missing loading becomes an empty one, so none of the three loadings is null after
			// reading.
			_Loading = rd.ReadObjectValue( "Loading" ) as HoleLoading ?? new HoleLoading();
			_ActualLoading = rd.ReadObjectValue( "ActualLoading" ) as HoleLoading ?? new HoleLoading();
			_LoadingTemplate = rd.ReadObjectValue( "LoadingTemplate" ) as HoleLoading ?? new HoleLoading();
			_Temperature = rd.ReadNullableDouble( "Temperature" );
			_SpecificEnergy = rd.ReadNullableDouble( "SpecificEnergy" );
			_DepthToWater = rd.ReadNullableDouble( "DepthToWater" );
			_WetSidesDepth = rd.ReadNullableDouble( "WetSides" );
			_AssumeWet = rd.ReadBool( "AssumeWet" );
			_CollarLocked = rd.ReadBool( "CollarLocked" );
			_Comment = rd.ReadString( "Comment", "" );
			_NotDrilled = rd.ReadBool( "NotDrilled" );
			_IsAbandoned = rd.ReadBool( "IsAbandoned" );
			_IsPotentialMisfire = rd.ReadBool( "IsPotentialMisfire" );
			_LoggingException = rd.ReadInt( "LoggingException" );
			_HorizonProgramState = rd.ReadInt( "HorizonProgramState" );
			// With no ProgramTime element, the hole is left unprogrammed; with no NominalTime
			// element, it counts as having no surface time, because CalcTiming treats a nominal
			// time of MAX_FIRING_TIME or more as unset.
			_ProgramTime = rd.ReadDouble( "ProgramTime", Galmevo.RMLibrary.ISResource.EBS_UNDEF_TIME );
			_NominalTime = rd.ReadDouble( "NominalTime", MAX_FIRING_TIME );
			_MeanTime = rd.ReadDouble( "MeanTime", MAX_FIRING_TIME );
			_Variance = rd.ReadDouble( "Variance" );
			// The toe, design toe and grade points are not stored, so they are rebuilt from the
			// values just read before the charges are timed.
			CalcToePoints();
			CalcInholeTiming();
		}

		public override void WriteXml( XmlWriter writer )
		{
			// The writer must be an XmlExtendedWriter, because wr is used without a null check.
			XmlExtendedWriter wr = writer as XmlExtendedWriter;
			base.WriteXml( writer );
			wr.WriteValue( "Guid", _Guid );
			wr.WriteValue( "HoleID", _HoleID );
			// A null HoleGuid is written as Guid.Empty, and ReadXml turns that back into null.
			wr.WriteValue( "HoleGuid", _HoleGuid ?? Guid.Empty );
			wr.WriteValue( "ExternalID", ExternalID );
			// Uses the linked redrill hole's guid first, then the guid kept from reading, then
			// Guid.Empty.
			wr.WriteValue( "RedrillOf", RedrillOf?.HoleGuid ?? _OldRedrill ?? Guid.Empty );
			wr.WriteValue( "DesignCoords", _DesignCoords );
			wr.WriteValue( "DrilledCoords", _DrilledCoords );
			wr.WriteValue( "DrilledToe", _DrilledToe );
			wr.WriteValue( "MeasuredCoords", _MeasuredCoords );
			wr.WriteValue( "MeasuredToe", _MeasuredToe );
			wr.WriteValue( "Length", _Length );
			wr.WriteValue( "Angle", _Angle );
			wr.WriteValue( "Bearing", _Bearing );
			wr.WriteValue( "Diameter", _Diameter );
			wr.WriteValue( "SliceDir", _SliceDir );
			wr.WriteValue( "DesignLength", _DesignLength );
			wr.WriteValue( "DesignAngle", _DesignAngle );
			wr.WriteValue( "DesignBearing", _DesignBearing );
			wr.WriteValue( "DesignDiameter", _DesignDiameter );
			wr.WriteValue( "DesignSubDrill", _DesignSubDrill );
			wr.WriteValue( "DesignBench", _DesignBenchHeight );
			wr.WriteValue( "DesignGradeRL", _DesignGradeRL );
			wr.WriteValue( "AdjustedDesignLength", _AdjustedDesignLength );
			wr.WriteValue( "DrilledLength", _DrilledLength );
			wr.WriteValue( "DrilledAngle", _DrilledAngle );
			wr.WriteValue( "DrilledBearing", _DrilledBearing );
			wr.WriteValue( "MeasuredLength", _MeasuredLength );
			wr.WriteValue( "MeasuredAngle", _MeasuredAngle );
			wr.WriteValue( "MeasuredBearing", _MeasuredBearing );
			wr.WriteValue( "MeasuredDiameter", _MeasuredDiameter );
			wr.WriteValue( "FirstLength", _FirstLength );
			wr.WriteValue( "HoleType", _HoleType );
			wr.WriteValue( "MatType", _MaterialType );
			wr.WriteValue( "DrillMethod", (int)_DrillMethod );
			wr.WriteValue( "DrillFromBench", _DrillFromBench );
			wr.WriteValue( "DrillSurface", _DrillSurface );
			wr.WriteValue( "MaintainTrack", _MaintainTrack );
			wr.WriteValue( "DesignMode", (int)_DesignMode );
			// A null time is written as an empty string, which ReadXml reads back as null.
			wr.WriteValue( "DrillDataUtc", _DrillDataUtc?.ToString( "o", System.Globalization.CultureInfo.InvariantCulture ) ?? "" );
			wr.WriteValue( "Loading", _Loading );
			wr.WriteValue( "ActualLoading", _ActualLoading );
			wr.WriteValue( "LoadingTemplate", _LoadingTemplate );
			wr.WriteValue( "Temperature", _Temperature );
			wr.WriteValue( "SpecificEnergy", _SpecificEnergy );
			wr.WriteValue( "DepthToWater", _DepthToWater );
			wr.WriteValue( "WetSides", _WetSidesDepth );
			wr.WriteValue( "AssumeWet", _AssumeWet );
			wr.WriteValue( "CollarLocked", _CollarLocked );
			wr.WriteValue( "Comment", _Comment );
			wr.WriteValue( "NotDrilled", _NotDrilled );
			wr.WriteValue( "IsAbandoned", _IsAbandoned );
			wr.WriteValue( "IsPotentialMisfire", _IsPotentialMisfire );
			wr.WriteValue( "LoggingException", _LoggingException );
			wr.WriteValue( "HorizonProgramState", _HorizonProgramState );
			wr.WriteValue( "ProgramTime", _ProgramTime );
			wr.WriteValue( "NominalTime", _NominalTime );
			wr.WriteValue( "MeanTime", _MeanTime );
			wr.WriteValue( "Variance", _Variance );
		}

		#endregion
	}
}

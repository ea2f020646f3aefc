// Galmevo.CommonDesign: hole geometry: drilling the hole, toe and grade points, points down the hole, best available data.
using System;
using System.Collections.Generic;
using Galmevo.EVLibrary;

namespace Galmevo.CommonDesign
{
	public abstract partial class BaseHole
	{
		/// <summary>
		/// Unit vector down a hole with an angle from vertical and a bearing clockwise from north
		/// (X east, Y north, Z up): a vertical hole gives (0, 0, -1).
		/// </summary>
		public static T3DVector HoleDirection( double angle, double bearing )
		{
			return new T3DVector( Math.Sin( angle ) * Math.Sin( bearing ), Math.Sin( angle ) * Math.Cos( bearing ), -Math.Cos( angle ) );
		}

		/// <summary>
		/// The working collar: the measured collar, else the drilled one, else the design collar, so
		/// that changing it changes the collar the hole is laid out from.
		/// </summary>
		public override T3DVector Coords
		{
			get { return _MeasuredCoords ?? _DrilledCoords ?? _DesignCoords ?? _Coords; }
			set
			{
				T3DVector c = Coords;
				c.AssignData( value );
				if ( !ReferenceEquals( c, _Coords ) )
					_Coords.AssignData( value );
			}
		}

		/// <summary>Direction cosines of the hole, collar to toe.</summary>
		public double GetCosX() { return HoleDirection( _Angle, _Bearing ).X; }
		public double GetCosY() { return HoleDirection( _Angle, _Bearing ).Y; }
		public double GetCosZ() { return HoleDirection( _Angle, _Bearing ).Z; }

		/// <summary>
		/// Point at a depth along the hole (collar to toe). With limitToHole, depths outside the hole
		/// give null; otherwise the line is extended.
		/// </summary>
		public T3DVector GetPointDownHole( double depth, bool limitToHole = false )
		{
			if ( limitToHole && ( depth < -0.001 || depth > _Length + 0.001 ) )
				return null;
			T3DVector dir;
			double len = T3DVector.Distance3D( _Coords, _ToePt );
			if ( len > 1e-6 )
			{
				dir = _ToePt - _Coords;
				dir.Scale( 1.0 / len );
			}
			else
				dir = HoleDirection( _Angle, _Bearing );
			dir.Scale( depth );
			return _Coords + dir;
		}

		/// <summary>Point at a depth along the hole, not limited to the hole.</summary>
		public T3DVector GetPositionDownHole( double depth )
		{
			return GetPointDownHole( depth, false );
		}

		/// <summary>Point at a depth along the design track (design collar to design toe); with limitToHole, null past the design length.</summary>
		public T3DVector GetDesignPointDownHole( double depth, bool limitToHole )
		{
			double len = _DesignLength ?? _Length;
			if ( limitToHole && ( depth < -0.001 || depth > len + 0.001 ) )
				return null;
			T3DVector collar = _DesignCoords ?? _Coords;
			T3DVector dir = HoleDirection( _DesignAngle ?? _Angle, _DesignBearing ?? _Bearing );
			dir.Scale( depth );
			return collar + dir;
		}

		/// <summary>Length of the hole along its track: the design length (design) or the working length.</summary>
		public double GetHoleDepth( bool design )
		{
			return design ? ( _DesignLength ?? _Length ) : _Length;
		}

		/// <summary>
		/// Lays the hole out from its design: the collar comes from the design collar (draped onto
		/// the bench when drilled from the bench; moved along the track when the track is kept),
		/// then the best available values and the toe and grade points are worked out.
		/// </summary>
		public virtual void DrillHole()
		{
			if ( _DesignCoords == null )
				_DesignCoords = new T3DVector( _Coords );
			if ( !_DesignAngle.HasValue ) _DesignAngle = _Angle;
			if ( !_DesignBearing.HasValue ) _DesignBearing = _Bearing;
			if ( !_DesignLength.HasValue ) _DesignLength = _Length;
			if ( !_DesignDiameter.HasValue ) _DesignDiameter = _Diameter;

			if ( _DrillFromBench && BlastContext.Context?.SurfaceMgr != null && BlastContext.Context.SurfaceMgr.BenchSurfaceAvailable )
			{
				T3DVector designToe = GetDesignPointDownHole( _DesignLength.Value, false );
				T3DVector collar = new T3DVector( _DesignCoords );
				if ( _MaintainTrack )
				{
					// Slide the collar along the design line until it sits on the bench; the toe stays.
					T3DVector up = HoleDirection( _DesignAngle.Value, _DesignBearing.Value );
					up.Scale( -1 );
					double cosA = Math.Max( 0.05, Math.Cos( _DesignAngle.Value ) );
					for ( int i = 0; i < 10; i++ )
					{
						T3DVector draped = new T3DVector( collar );
						BlastContext.Context.SurfaceMgr.DrapePointOnBench( draped );
						double dz = draped.Z - collar.Z;
						if ( Math.Abs( dz ) < 0.001 )
							break;
						T3DVector step = new T3DVector( up );
						step.Scale( dz / cosA );
						collar.AddVector( step );
					}
					_DesignLength = T3DVector.Distance3D( collar, designToe );
				}
				else
					BlastContext.Context.SurfaceMgr.DrapePointOnBench( collar );
				_DesignCoords.AssignData( collar );
			}
			UpdateBestAvailableData( false, false );
		}

		/// <summary>
		/// Takes the working collar, length, angle, bearing and diameter from the best data held:
		/// measured, else drilled, else design. Then the toe and grade points are recalculated.
		/// With updateLoading, a change of length is passed on to the loading (rules and timing).
		/// </summary>
		public virtual void UpdateBestAvailableData( bool updateLoading = false, bool provUndo = false )
		{
			if ( provUndo )
				BlastContext.Context?.UndoManager.MarkForEditUndo( this );
			double oldLength = _Length;

			T3DVector collar = _MeasuredCoords ?? _DrilledCoords ?? _DesignCoords;
			if ( collar != null )
				_Coords.AssignData( collar );

			T3DVector toe = _MeasuredToe ?? _DrilledToe;
			double? length = _MeasuredLength ?? _DrilledLength;
			if ( toe != null && _MeasuredAngle == null && _DrilledAngle == null )
			{
				// A surveyed toe with no surveyed angles fixes the line from the collar.
				T3DVector d = toe - _Coords;
				double l = d.Magnitude();
				if ( l > 1e-6 )
				{
					_Angle = Math.Acos( Math.Max( -1, Math.Min( 1, -d.Z / l ) ) );
					_Bearing = EVVectorLib.LimitAngleRange2PI( Math.Atan2( d.X, d.Y ) );
					length = length ?? l;
				}
			}
			else
			{
				_Angle = _MeasuredAngle ?? _DrilledAngle ?? _DesignAngle ?? _Angle;
				_Bearing = _MeasuredBearing ?? _DrilledBearing ?? _DesignBearing ?? _Bearing;
			}
			_Length = Math.Max( 0, length ?? _DesignLength ?? _Length );
			_Diameter = _MeasuredDiameter ?? _DesignDiameter ?? _Diameter;

			CalcToePoints();

			if ( _Loading != null && !_Loading.ManuallyEditted && _Loading.IsEmpty )
				_Loading.Length = _Length;
			if ( updateLoading && Math.Abs( oldLength - _Length ) > 0.0005 )
				AfterLengthChange();
			InvalidateDisplay();
		}

		/// <summary>Works out the toe (along the working line), the design toe and the grade point.</summary>
		public virtual void CalcToePoints()
		{
			T3DVector dir = HoleDirection( _Angle, _Bearing );
			dir.Scale( _Length );
			_ToePt.AssignData( _Coords + dir );

			if ( _DesignCoords != null )
				_DesignToe = GetDesignPointDownHole( _DesignLength ?? _Length, false );

			T3DVector grade = GetPointDownHole( Math.Max( 0, _Length - SubDrill ), false );
			_GradePt.AssignData( grade );
		}

		/// <summary>Toe of the drilled hole: the surveyed drilled toe, else the toe at the drilled (or working) length.</summary>
		public T3DVector BestDrillToe()
		{
			if ( _DrilledToe != null )
				return new T3DVector( _DrilledToe );
			return GetPointDownHole( _DrilledLength ?? _Length, false );
		}

		/// <summary>Toe at the dipped length (measured toe when surveyed), else the drilled toe.</summary>
		public T3DVector BestDippedToe()
		{
			if ( _MeasuredToe != null )
				return new T3DVector( _MeasuredToe );
			if ( _MeasuredLength.HasValue )
				return GetPointDownHole( _MeasuredLength.Value, false );
			return BestDrillToe();
		}

		/// <summary>Toe at the length first dipped, else the best dipped toe.</summary>
		public T3DVector FirstLengthToe()
		{
			if ( _FirstLength.HasValue )
				return GetPointDownHole( _FirstLength.Value, false );
			return BestDippedToe();
		}

		/// <summary>Puts the hole back on its design track: the drilled and measured positions are dropped.</summary>
		public void ResetDesignTrack()
		{
			_DrilledCoords = null;
			_DrilledToe = null;
			_MeasuredCoords = null;
			_MeasuredToe = null;
			_DrilledAngle = null;
			_DrilledBearing = null;
			_MeasuredAngle = null;
			_MeasuredBearing = null;
			UpdateBestAvailableData( false, false );
		}

		/// <summary>The collar the hole was designed at.</summary>
		public virtual T3DVector GetOldDesignCoords()
		{
			return _DesignCoords ?? _Coords;
		}

		/// <summary>Moves the hole into the updated (measured) state once measured or loaded data arrives.</summary>
		public void EnterUpdatedMode( bool measurements )
		{
			if ( _DesignMode == DesignModeType.DesignModeNormal )
				MakeSnapshot( Galmevo.CommonDesign.Classes.HoleUpdateSource.UpdateData );
			if ( measurements || _DesignMode == DesignModeType.DesignModeNormal )
				_DesignMode = measurements ? DesignModeType.Updated : DesignModeType.Loading;
		}

		#region Entity geometry

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			yield return _Coords;
			yield return _ToePt;
		}

		public List<T3DVector> CoordsList => new List<T3DVector> { new T3DVector( _Coords ), new T3DVector( _ToePt ) };

		public override void Move( T3DVector offset, int grip )
		{
			if ( _DesignCoords != null ) _DesignCoords.AddVector( offset );
			if ( _DrilledCoords != null ) _DrilledCoords.AddVector( offset );
			if ( _DrilledToe != null ) _DrilledToe.AddVector( offset );
			if ( _MeasuredCoords != null ) _MeasuredCoords.AddVector( offset );
			if ( _MeasuredToe != null ) _MeasuredToe.AddVector( offset );
			base.Move( offset, grip );
			CalcToePoints();
		}

		public override void TransformMove( T3DTransform aMoveTrans, double scale, double angle, T3DTransform rotation, bool provUndo )
		{
			base.TransformMove( aMoveTrans, scale, angle, rotation, provUndo );
			foreach ( T3DVector v in new[] { _DesignCoords, _DrilledCoords, _DrilledToe, _MeasuredCoords, _MeasuredToe } )
				if ( v != null )
					aMoveTrans.ApplyTransform( v );
			_Bearing = EVVectorLib.LimitAngleRange2PI( _Bearing + angle );
			if ( _DesignBearing.HasValue ) _DesignBearing = EVVectorLib.LimitAngleRange2PI( _DesignBearing.Value + angle );
			if ( _DrilledBearing.HasValue ) _DrilledBearing = EVVectorLib.LimitAngleRange2PI( _DrilledBearing.Value + angle );
			if ( _MeasuredBearing.HasValue ) _MeasuredBearing = EVVectorLib.LimitAngleRange2PI( _MeasuredBearing.Value + angle );
			_SliceDir = EVVectorLib.LimitAngleRange2PI( _SliceDir + angle );
			CalcToePoints();
			TransformMoveSnapshots( aMoveTrans );
		}

		/// <summary>Moves the stored history states with the hole.</summary>
		protected virtual void TransformMoveSnapshots( T3DTransform trans )
		{
		}

		#endregion
	}
}

/*
 * Draws one blast hole in an OpenGL view and renders the hole legends for the screen and for
 * print. Draw and DrawForPicking ask the owning blast's HoleVisibilityMgr which parts are switched
 * on: collars, tracks, charges, intercepts, flags, burden markers, labels and encoder tags.
 * DrawForPicking draws the same geometry after registering a pick name, so clicks land on what the
 * user sees. Draw paints each part through private helpers such as DrawHole, DrawHoleFlags,
 * DrawIntercepts and DrawEncoder. The static legend methods let the caller stack legends down the
 * screen through a shared offset. Two static timestamps limit legend error logging to one entry
 * per period across all instances.
 */
using System;
using System.Linq;
using System.Text;
using OpenTK;
using Galmevo.EVLibrary;
using OpenTK.Graphics.OpenGL;
using Galmevo.CommonDesign;
using System.Drawing;
using Hs = Galmevo.SPCommon.Properties.StrResources;
using Adapa.Utils;
using System.Windows.Forms;
using Galmevo.RMLibrary;
using Adapa.WinForms;
using Galmevo.CommonDesign.Classes;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// View object for one SPHole. Entity holds the hole, and the hole's Owner must be an SPBlast
	/// for anything to draw, because Draw and DrawForPicking return early when Blast is null.
	/// </summary>
	public class SPHoleViewObj : EVBaseViewObject, IViewObject
	{
		/// <summary>
		/// Casts Entity on every read. It throws if Entity is set to anything other than an SPHole.
		/// </summary>
		protected SPHole _Hole
		{
			get { return (SPHole)Entity; }
		}

		/// <summary>
		/// Null when the owner is not an SPBlast. ShowSelection, Join and the private helpers use
		/// it without a null check, so they rely on Draw having passed its guard.
		/// </summary>
		protected SPBlast Blast
		{
			get { return Entity.Owner as SPBlast; }
		}

		/// <summary>
		/// When true, Draw renders charge decks as 6-sided cylinders through
		/// OpenGLHelperClass.CreateCone; when false, it uses line strips sampled down the hole.
		/// </summary>
		protected bool DRAW_CYLINDER = true;
		/// <summary>
		/// Minimum gap between two logged errors for the same legend, so a legend that fails on
		/// every repaint writes at most one log entry each 15 minutes.
		/// </summary>
		protected static readonly TimeSpan LEGEND_ERROR_SAMPLING_PERIOD = TimeSpan.FromMinutes(15);

		/// <summary>
		/// Order matches the _Hole.Flags indices 0 to 3 used by CountSegments and DrawHoleFlags.
		/// Reordering it would pair flag bits with the wrong colour.
		/// </summary>
		private static SPHoleVisibilityType[] FLAGS = new SPHoleVisibilityType[] {
			SPHoleVisibilityType.FlagBlue, SPHoleVisibilityType.FlagGreen, SPHoleVisibilityType.FlagOrange,
			SPHoleVisibilityType.FlagRed };
		/// <summary>
		/// Exception types listed in the EBS-exceptions legend, in the order they are stacked on
		/// screen and in print.
		/// </summary>
		private static SPHoleVisibilityType[] EBS_EXCEPTIONS = new SPHoleVisibilityType[] {
			SPHoleVisibilityType.LogExExtraHole, SPHoleVisibilityType.LogExExtraDet,
			SPHoleVisibilityType.LogExMissingDet, SPHoleVisibilityType.LogExNotDrilled,
			SPHoleVisibilityType.LogExBlockedHole, SPHoleVisibilityType.LogExNoLog,
			SPHoleVisibilityType.LogExDeleted };

		/// <summary>
		/// World-unit radius for intercept discs, intercept crosses and the disc at the end of 3D
		/// burden markers.
		/// </summary>
		protected const float INTERCEPT_RADIUS = .5f;
		/// <summary>
		/// Pixel radius for collar pick rectangles and the screen-space burden crossbar. DrawHole
		/// turns it into world units by dividing by PixelsPerMetre.
		/// </summary>
		protected const int HOLE_RADIUS = 3;
		protected const string UNKNOWN_VALUE = "?";
		protected const string UNASSIGNED_TIME = "-";
		protected const string UNPROGRAMMED_DET = "?";
		protected const string TEXT_SEPARATOR = ",";
		protected const string TEXT_SEPARATOR2 = "/";

		/// <summary>
		/// Static, so the sampling is shared by every instance. ResetErrorSampling clears both
		/// values.
		/// </summary>
		protected static DateTime? lastHoleLegendErrorLogged = null;
		protected static DateTime? lastHoleStateLegendErrorLogged = null;

		public SPHoleViewObj( SPHole entity, IDataView viewer )
		{
			Entity = entity;
			Viewer = viewer;
		}

		/// <summary>
		/// Pick pass: registers this object with AddSelectName, then emits geometry that mirrors
		/// Draw so the pick region matches the visible parts. It sets no colours.
		/// </summary>
		public override void DrawForPicking( )
		{
			if ( Blast == null || !_Hole.IsVisible( ) )
				return;

			// A frozen layer emits nothing here, so its holes cannot be picked even though Draw
			// still shows them.
			if ( !_Hole.Layer.Frozen )
			{
				glControl.AddSelectName( this, null );

				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDeviation ) && _Hole.HasBoretrakData( ) )
				{
					GL.Begin( PrimitiveType.LineStrip );
					GL.Vertex3( glControl.WorldToVector3( _Hole.Coords ) );
					foreach ( T3DVector trakCoord in _Hole.Boretrack.TrakPolyline )
						GL.Vertex3( glControl.WorldToVector3( trakCoord ) );
					GL.End( );
				}

				// Each visible collar becomes a 6x6 pixel rectangle centred on its screen point.
				// For example, a collar at (200,150) is pickable over x 197 to 203 and y 147 to
				// 153.
				Point point;
				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.BestCollar ) &&
					glControl.WorldToGLScreen( _Hole.Coords, out point ) )
				{
					Rectangle rect = new Rectangle( point.X - HOLE_RADIUS, point.Y - HOLE_RADIUS,
						2 * HOLE_RADIUS, 2 * HOLE_RADIUS );
					glControl.DrawSelectionRectangle( rect );
				}

				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleCollar ) &&
					_Hole.DesignCoords != null &&
					glControl.WorldToGLScreen( _Hole.DesignCoords, out point ) )
				{
					Rectangle rect = new Rectangle( point.X - HOLE_RADIUS, point.Y - HOLE_RADIUS,
						2 * HOLE_RADIUS, 2 * HOLE_RADIUS );
					glControl.DrawSelectionRectangle( rect );
				}

				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ActualHoleCollar ) &&
					glControl.WorldToGLScreen( _Hole.Coords, out point ) )
				{
					Rectangle rect = new Rectangle( point.X - HOLE_RADIUS, point.Y - HOLE_RADIUS,
						2 * HOLE_RADIUS, 2 * HOLE_RADIUS );
					glControl.DrawSelectionRectangle( rect );
				}

				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.GradePoint ) )
				{
					if ( _Hole.DesignGradeRL != null &&
						glControl.WorldToGLScreen( _Hole.GradePt.X, _Hole.GradePt.Y, _Hole.GradePt.Z, out point ) )
					{
						Rectangle rect = new Rectangle( point.X - HOLE_RADIUS, point.Y - HOLE_RADIUS,
							2 * HOLE_RADIUS, 2 * HOLE_RADIUS );
						glControl.DrawSelectionRectangle( rect );
					}
				}

				// Straight collar-to-toe line, the same segment that Draw dashes for BestTrack.
				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.BestTrack ) )
				{
					GL.Begin( PrimitiveType.LineStrip );
					GL.Vertex3( glControl.WorldToVector3( _Hole.Coords ) );
					GL.Vertex3( glControl.WorldToVector3( _Hole.ToePt ) );
					GL.End( );
				}

				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDesignTrack ) &&
					_Hole.DesignCoords != null && _Hole.DesignToe != null )
				{
					GL.Begin( PrimitiveType.LineStrip );
					GL.Vertex3( glControl.WorldToVector3( _Hole.DesignCoords ) );
					GL.Vertex3( glControl.WorldToVector3( _Hole.DesignToe ) );
					GL.End( );
				}

				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.DippedTrack ) )
				{
					if ( _Hole.MeasuredLength != null )
					{
						// The dipped track starts at the measured collar if there is one,
						// otherwise at the hole's Coords.
						T3DVector measuredCollar = _Hole.MeasuredCoords != null ? _Hole.MeasuredCoords : _Hole.Coords;
						T3DVector measuredToe = new T3DVector( );
						if ( _Hole.MeasuredToe != null )
							measuredToe = _Hole.MeasuredToe;
						else
						{
							// When no measured toe is stored, the toe is projected from the
							// measured length. The angle is taken from vertical and the bearing
							// clockwise from +Y. Measured values fall back to the design angle and
							// bearing. Example: length 10 at angle π/6 gives horiz 5 and a drop of
							// about 8.66. With bearing 0 the toe lies 5 along +Y and 8.66 below
							// the collar.
							double horiz = _Hole.MeasuredLength.Value * Math.Sin( _Hole.MeasuredAngle ?? _Hole.Angle );
							measuredToe.X = measuredCollar.X + horiz * Math.Sin( _Hole.MeasuredBearing ?? _Hole.Bearing );
							measuredToe.Y = measuredCollar.Y + horiz * Math.Cos( _Hole.MeasuredBearing ?? _Hole.Bearing );
							measuredToe.Z = measuredCollar.Z - _Hole.MeasuredLength.Value * Math.Cos( _Hole.MeasuredAngle ?? _Hole.Angle );
						}

						GL.Begin( PrimitiveType.LineStrip );
						GL.Vertex3( glControl.WorldToVector3( measuredCollar ) );
						GL.Vertex3( glControl.WorldToVector3( measuredToe ) );
						GL.End( );
					}
				}

				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDrilledTrack ) &&
					_Hole.DrilledCoords != null && _Hole.DrilledToe != null )
				{
					GL.Begin( PrimitiveType.LineStrip );
					GL.Vertex3( glControl.WorldToVector3( _Hole.DrilledCoords ) );
					GL.Vertex3( glControl.WorldToVector3( _Hole.DrilledToe ) );
					GL.End( );
				}

				// A horizon bit mask that selects which decks and encoder links are drawn. It
				// covers every horizon unless strata timing is on in the design and the strata
				// feature is enabled, in which case the blast's calculation mask is used.
				int showHorizons = CDDefinitions.ALL_HORIZONS_MASK;
				if ( Blast != null && Blast.SPDesignData.EBSStrataTiming && SPFeatures.StrataBlasting )
					showHorizons = Blast.HorizonCalculationMask;

				if ( !_Hole.Loading.IsEmpty )
				{
					if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Charges ) )
					{
						// With deviation shown, deck points follow the surveyed path
						// (GetPointDownHole with useDeviation true). Without it, increment becomes
						// 100.
						bool useDeviation = Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDeviation );
						double increment = 1;
						if ( !useDeviation )
							increment = 100;
						foreach ( HoleLoadingDeck deck in _Hole.Loading.Decks )
						{
							if ( ( showHorizons & SPBlast.GetHorizonMask( _Hole.DepthToHorizon( deck.DeckStart ) ) ) != 0 )
							{
								GL.Begin( PrimitiveType.LineStrip );
								GL.Vertex3( glControl.WorldToVector3(
									_Hole.GetPointDownHole( deck.DeckStart, useDeviation ) ) );
								// Intermediate vertices are one depth unit apart, added while i +
								// increment is below DeckEnd. With increment 100, a deck from 3 to
								// 15 gets only its start and end vertices, because 3 + 100 is not
								// below 15.
								for ( double i = deck.DeckStart; i + increment < deck.DeckEnd; i++ )
									GL.Vertex3( glControl.WorldToVector3( _Hole.GetPointDownHole( i, useDeviation ) ) );
								GL.Vertex3( glControl.WorldToVector3( _Hole.GetPointDownHole( deck.DeckEnd, useDeviation ) ) );
								GL.End( );
							}
						}
					}
				}

				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ActualChargeTrack ) )
				{
					bool useDeviation = Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDeviation );
					double increment = 1;
					if ( !useDeviation )
						increment = 100;
					// Only non-empty actual-loading decks are drawn. Each is a separate strip so
					// the deck gaps stay open.
					foreach ( HoleLoadingDeck deck in _Hole.ActualLoading.Decks.Where( x => !x.IsEmpty ) )
					{
						GL.Color3( glControl.GetColor( LoadingColourLookup.GetDeckColor( deck ) ) );
						GL.Begin( PrimitiveType.LineStrip );
						GL.Vertex3( glControl.WorldToVector3( _Hole.GetPointDownHole( deck.DeckStart, useDeviation ) ) );
						for ( double i = deck.DeckStart; i + increment < deck.DeckEnd; i++ )
							GL.Vertex3( glControl.WorldToVector3( _Hole.GetPointDownHole( i, useDeviation ) ) );
						GL.Vertex3( glControl.WorldToVector3( _Hole.GetPointDownHole( deck.DeckEnd, useDeviation ) ) );
						GL.End( );
					}
				}
			}

		}

		/// <summary>
		/// Main paint pass. It does nothing without an owning blast or when the hole is hidden,
		/// then draws each enabled part in a fixed order, finishing with labels, encoder tags and
		/// the overlap bitmap.
		/// </summary>
		public override void Draw( Set<ViewObjectMode> mode )
		{
			if ( Blast == null || !_Hole.IsVisible( ) )
				return;

			// The layer colour outlines the hole and a locked layer outlines it in red.
			// innerHoleColor keeps the unlocked colour.
			Color holeColor = glControl.GetColor( _Hole.Layer.LayerColor );
			Color innerHoleColor = holeColor;
			if ( _Hole.Layer.Locked )
				holeColor = Color.Red;
			Color bgColor = glControl.GetBackgroundColor( Color.White );
			T3DVector designCollar = _Hole.DesignCoords;
			T3DVector actualCollar = _Hole.HasActualCollar( ) ? _Hole.Coords : null;

			// The inner fill shows loading state: background white for an empty hole, green for
			// manually edited loading, and aqua for other loaded holes. These are the same three
			// colours shown by DrawHoleStateLegend and PrintRenderHoleStateLegend.
			if ( !_Hole.Loading.IsHoleEmpty( ) )
			{
				if ( _Hole.Loading.ManuallyEditted )
					bgColor = glControl.GetBackgroundColor( Color.Green );
				else
					bgColor = glControl.GetBackgroundColor( Color.Aqua );
			}

			// Resets line width and stipple left by earlier objects, because OpenGL state carries
			// over between draws.
			GL.LineWidth( 1f );
			GL.Disable( EnableCap.LineStipple );
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.BestCollar ) )
			{
				glControl.SetLineStyle( BaseLayer.LayerLineStyle.Continuous );
				// Depth range 0.999 draws this collar marginally in front of geometry at the same
				// depth. See DrawHole.
				DrawHole( _Hole.Coords, mode, holeColor, bgColor, .999 );
				if ( BlastContext.Context.HoleTargetRadius > 0 )
					DrawWorldCircle( glControl.WorldToVector3( _Hole.Coords ), (float)BlastContext.Context.HoleTargetRadius );
			}

			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleCollar ) &&
				designCollar != null )
			{
				glControl.SetLineStyle( BaseLayer.LayerLineStyle.Continuous );
				// If an actual collar exists and the actual or best collar is also shown, the
				// design collar is drawn in solid black so it reads as the secondary marker.
				// Otherwise it gets the normal hole colours.
				if ( actualCollar != null && ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ActualHoleCollar ) ||
					Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.BestCollar ) ) )
					DrawHole( designCollar, mode, glControl.GetColor( Color.Black ), glControl.GetColor( Color.Black ), .999 );
				else
					DrawHole( designCollar, mode, holeColor, bgColor, .999 );

				if ( BlastContext.Context.HoleTargetRadius > 0 )
					DrawWorldCircle( glControl.WorldToVector3( designCollar ), (float)BlastContext.Context.HoleTargetRadius );
			}

			// Depth range 0.998 puts the actual collar just in front of a design collar drawn at
			// 0.999 in the same place.
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ActualHoleCollar ) && actualCollar != null )
			{
				holeColor = glControl.GetColor( _Hole.Layer.LayerColor );
				if ( _Hole.Layer.Locked )
					holeColor = Color.Red;
				glControl.SetLineStyle( BaseLayer.LayerLineStyle.Continuous );
				DrawHole( actualCollar, mode, holeColor, bgColor, .998 );
				if ( BlastContext.Context.HoleTargetRadius > 0 )
					DrawWorldCircle( glControl.WorldToVector3( actualCollar ), (float)BlastContext.Context.HoleTargetRadius );
			}

			// A dotted light-grey line joins the design and actual collars when both collars are
			// shown, making the collar offset visible.
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleCollar ) &&
				Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ActualHoleCollar ) &&
				designCollar != null && actualCollar != null )
			{
				glControl.SetLineStyle( BaseLayer.LayerLineStyle.Continuous );
				GL.Color3( glControl.GetColor( Color.LightGray ) );
				glControl.SetLineStyle( BaseLayer.LayerLineStyle.Dot );
				GL.Begin( PrimitiveType.LineStrip );
				GL.Vertex3( glControl.WorldToVector3( designCollar ) );
				GL.Vertex3( glControl.WorldToVector3( actualCollar ) );
				GL.End( );
			}

			// Flags go on Coords whenever the best or actual collar is shown or there is no design
			// collar, and on the design collar otherwise. ShowSelection places its grip by the
			// same rule.
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.BestCollar ) ||
				Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ActualHoleCollar ) ||
				designCollar == null )
				DrawHoleFlags( _Hole.Coords );
			else
				DrawHoleFlags( designCollar );

			// Unlike the pick pass, the grade cross also needs the AdvDrilling feature.
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.GradePoint ) &&
				SPFeatures.AdvDrilling )
			{
				if ( _Hole.DesignGradeRL != null )
					DrawGrade( _Hole.GradePt );
			}

			// Best track: dashed, 2 px wide, grey when an actual collar exists and dark grey
			// otherwise, with the toe dot on top. Width and style are restored afterwards for the
			// steps that follow.
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.BestTrack ) )
			{
				if ( actualCollar != null )
					GL.Color3( glControl.GetColor( Color.Gray ) );
				else
					GL.Color3( glControl.GetColor( Color.DarkGray ) );
				GL.LineWidth( 2.0f );
				glControl.SetLineStyle( BaseLayer.LayerLineStyle.Dash );
				GL.Begin( PrimitiveType.LineStrip );
				GL.Vertex3( glControl.WorldToVector3( _Hole.Coords ) );
				GL.Vertex3( glControl.WorldToVector3( _Hole.ToePt ) );
				GL.End( );
				GL.LineWidth( 1f );

				glControl.SetLineStyle( BaseLayer.LayerLineStyle.Continuous );
				DrawToe( _Hole.ToePt, mode );
			}

			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDesignTrack ) &&
				_Hole.DesignCoords != null && _Hole.DesignToe != null )
			{
				GL.Color3( glControl.GetColor( Color.DarkGray ) );
				GL.LineWidth( 2.0f );
				glControl.SetLineStyle( BaseLayer.LayerLineStyle.Dash );
				GL.Begin( PrimitiveType.LineStrip );
				GL.Vertex3( glControl.WorldToVector3( _Hole.DesignCoords ) );
				GL.Vertex3( glControl.WorldToVector3( _Hole.DesignToe ) );
				GL.End( );
				GL.LineWidth( 1f );

				glControl.SetLineStyle( BaseLayer.LayerLineStyle.Continuous );
			}

			// Dipped track drawn spotted blue. The toe comes from the same projection used in
			// DrawForPicking.
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.DippedTrack ) )
			{
				if ( _Hole.MeasuredLength != null )
				{
					T3DVector measuredCollar = _Hole.MeasuredCoords != null ? _Hole.MeasuredCoords : _Hole.Coords;
					T3DVector measuredToe = new T3DVector( );
					if ( _Hole.MeasuredToe != null )
						measuredToe = _Hole.MeasuredToe;
					else
					{
						double horiz = _Hole.MeasuredLength.Value * Math.Sin( _Hole.MeasuredAngle ?? _Hole.Angle );
						measuredToe.X = measuredCollar.X + horiz * Math.Sin( _Hole.MeasuredBearing ?? _Hole.Bearing );
						measuredToe.Y = measuredCollar.Y + horiz * Math.Cos( _Hole.MeasuredBearing ?? _Hole.Bearing );
						measuredToe.Z = measuredCollar.Z - _Hole.MeasuredLength.Value * Math.Cos( _Hole.MeasuredAngle ?? _Hole.Angle );
					}

					GL.Color3( glControl.GetColor( Color.Blue ) );
					GL.LineWidth( 1f );
					glControl.SetLineStyle( BaseLayer.LayerLineStyle.Spot );

					GL.Begin( PrimitiveType.LineStrip );
					GL.Vertex3( glControl.WorldToVector3( measuredCollar ) );
					GL.Vertex3( glControl.WorldToVector3( measuredToe ) );
					GL.End( );

					glControl.SetLineStyle( BaseLayer.LayerLineStyle.Continuous );
				}
			}

			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDrilledTrack ) &&
				_Hole.DrilledCoords != null && _Hole.DrilledToe != null )
			{
				GL.Color3( glControl.GetColor( Color.Red ) );
				glControl.SetLineStyle( BaseLayer.LayerLineStyle.Dot );
				GL.LineWidth( 1f );
				GL.Begin( PrimitiveType.LineStrip );
				GL.Vertex3( glControl.WorldToVector3( _Hole.DrilledCoords ) );
				GL.Vertex3( glControl.WorldToVector3( _Hole.DrilledToe ) );
				GL.End( );

				glControl.SetLineStyle( BaseLayer.LayerLineStyle.Continuous );
			}

			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDeviation ) && _Hole.HasBoretrakData( ) )
			{
				GL.Color3( glControl.GetColor( Color.Blue ) );
				GL.LineWidth( 2.0f );
				glControl.SetLineStyle( BaseLayer.LayerLineStyle.Continuous );
				GL.Begin( PrimitiveType.LineStrip );
				GL.Vertex3( glControl.WorldToVector3( _Hole.Coords ) );
				foreach ( T3DVector trakCoord in _Hole.Boretrack.TrakPolyline )
					GL.Vertex3( glControl.WorldToVector3( trakCoord ) );
				GL.End( );

				GL.LineWidth( 1f );
			}

			// Recomputed here so that showHorizons can be reused and overwritten later in the
			// encoder section.
			int showHorizons = CDDefinitions.ALL_HORIZONS_MASK;
			if ( Blast != null && Blast.SPDesignData.EBSStrataTiming && SPFeatures.StrataBlasting )
				showHorizons = Blast.HorizonCalculationMask;
			if ( !_Hole.Loading.IsEmpty && Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Charges ) )
			{
				bool useDeviation = Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDeviation );
				double increment = 1;
				if ( !useDeviation )
					increment = 100;
				GL.Disable( EnableCap.LineStipple );
				GL.LineWidth( 2f );
				// The cylinder radius is 2.4 pixels turned into world units, so cylinders keep a
				// constant screen thickness as the view zooms.
				double radius = 2.4d / glControl.PixelsPerMetre( );
				foreach ( HoleLoadingDeck deck in _Hole.Loading.Decks )
				{
					if ( ( showHorizons & SPBlast.GetHorizonMask( _Hole.DepthToHorizon( deck.DeckStart ) ) ) != 0 )
					{
						GL.Color3( glControl.GetColor( LoadingColourLookup.GetDeckColor( deck ) ) );

						// Deck end points are shifted by glControl.Origin, the same offset
						// Draw3DBurdenMarker applies by hand to raw world coordinates.
						if ( this.DRAW_CYLINDER )
						{
							OpenGLHelperClass.CreateCone( _Hole.GetPointDownHole( deck.DeckStart, useDeviation ) - glControl.Origin,
								_Hole.GetPointDownHole( deck.DeckEnd, useDeviation ) - glControl.Origin, radius, radius, 6, 0, 2 * Math.PI );
						}
						else
						{
							GL.Begin( PrimitiveType.LineStrip );
							GL.Vertex3( glControl.WorldToVector3( _Hole.GetPointDownHole( deck.DeckStart, useDeviation ) ) );
							for ( double i = deck.DeckStart; i + increment < deck.DeckEnd; i++ )
								GL.Vertex3( glControl.WorldToVector3( _Hole.GetPointDownHole( i, useDeviation ) ) );
							GL.Vertex3( glControl.WorldToVector3( _Hole.GetPointDownHole( deck.DeckEnd, useDeviation ) ) );
							GL.End( );
						}
					}
				}
				GL.LineWidth( 1f );
			}

			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ActualChargeTrack ) )
			{
				bool useDeviation = Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDeviation );
				double increment = 1;
				if ( !useDeviation )
					increment = 100;
				
				// Actual-loading decks use the same cylinder or strip choice as design decks, but
				// have no horizon filter.
				if ( DRAW_CYLINDER )
				{
					double radius = 2.4d / glControl.PixelsPerMetre( );
					foreach ( HoleLoadingDeck deck in _Hole.ActualLoading.Decks.Where( x => !x.IsEmpty ) )
					{
						GL.Color3( glControl.GetColor( LoadingColourLookup.GetDeckColor( deck ) ) );

						OpenGLHelperClass.CreateCone( _Hole.GetPointDownHole( deck.DeckStart, useDeviation ) - glControl.Origin,
							_Hole.GetPointDownHole( deck.DeckEnd, useDeviation ) - glControl.Origin, radius, radius, 6, 0, 2 * Math.PI );
					}
				}
				else
				{
					GL.Disable( EnableCap.LineStipple );
					GL.LineWidth( 3f );
					// Depth range 0.9 pulls these 3 px lines forward so they show over hole and
					// cylinder geometry at similar depths. It is restored to 0 to 1 after the
					// loop.
					GL.DepthRange( 0, .9 );
					foreach ( HoleLoadingDeck deck in _Hole.ActualLoading.Decks.Where( x => !x.IsEmpty ) )
					{
						GL.Color3( glControl.GetColor( LoadingColourLookup.GetDeckColor( deck ) ) );

						GL.Begin( PrimitiveType.LineStrip );
						GL.Vertex3( glControl.WorldToVector3( _Hole.GetPointDownHole( deck.DeckStart, useDeviation ) ) );
						for ( double i = deck.DeckStart; i + increment < deck.DeckEnd; i++ )
							GL.Vertex3( glControl.WorldToVector3( _Hole.GetPointDownHole( i, useDeviation ) ) );
						GL.Vertex3( glControl.WorldToVector3( _Hole.GetPointDownHole( deck.DeckEnd, useDeviation ) ) );
						GL.End( );
					}

					GL.DepthRange( 0, 1 );
					GL.LineWidth( 1f );
				}
			}

			// The profile comes from DevProfile when present, otherwise BaseProfile. A profile
			// with no EditVertProfile produces an empty Begin/End pair.
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleProfile ) )
			{
				SPProfile profile = _Hole.DevProfile ?? _Hole.BaseProfile;
				if ( profile != null )
				{
					GL.Color3( glControl.GetColor( Color.Blue ) );
					GL.Begin( PrimitiveType.LineStrip );

					if ( profile.EditVertProfile != null )
					{
						foreach ( T3DVector p in profile.EditVertProfile )
							GL.Vertex3( glControl.WorldToVector3( p ) );
					}

					GL.End( );
				}
			}

			// Intercept markers are drawn on every pass and DrawIntercept checks each one's
			// visibility itself. The flag only controls the coal lines.
			DrawIntercepts( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.DrawCoal ) );

			if ( _Hole.Layer.ShowLabels && !mode.Contains( ViewObjectMode.OpenGLExport ) &&
				!mode.Contains( ViewObjectMode.SPDX ) )
			{
				bgColor = glControl.GetColor( Color.Black );
					
				TextBlock leftBlock = _Hole.GetLeftTextBlock( bgColor, (glControl as Control).BackColor,
					glControl.GetColor( Color.Blue ), glControl.GetColor( Color.Purple ), glControl.GetColor( Color.Red ) );
				bgColor = glControl.GetColor( Color.Black );
					
				TextBlock rightBlock = _Hole.GetRightTextBlock( bgColor, (glControl as Control).BackColor,
					glControl.GetColor( Color.Blue ) );
				Point pointGL;
				bool inSight = false;
				// The label anchor follows the first visible collar type in priority order: best,
				// actual, design (falling back to Coords), then grade point. With none visible
				// there is no anchor and nothing is drawn, unless bounds are being calculated.
				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.BestCollar ) )
					inSight = glControl.WorldToGLScreen( _Hole.Coords, out pointGL );
				else if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ActualHoleCollar ) )
					inSight = glControl.WorldToGLScreen( _Hole.Coords, out pointGL );
				else if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleCollar ) )
					inSight = glControl.WorldToGLScreen( _Hole.DesignCoords ?? _Hole.Coords, out pointGL );
				else if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.GradePoint ) )
					inSight = glControl.WorldToGLScreen( _Hole.GradePt, out pointGL );
				else
				{
					inSight = false;
					pointGL = Point.Empty;
				}
				// An anchor that projects but lies outside the viewport is treated as out of
				// sight.
				inSight &= glControl.PtInScreen( pointGL );

				if ( inSight || mode.Contains( ViewObjectMode.CalculateBounds ) )
				{
					RectangleF size = glControl.MeasureString( "A" );
					// Text offsets are in half character cells. With an "A" 8 px wide and
					// TextXOffset 3, dx is 12. The left block is shifted by +12 and the right
					// block by −12.
					int dx = System.Convert.ToInt32( size.Width * System.Convert.ToSingle( Blast.HoleVisibilityMgr.TextXOffset ) / 2 );
					int dy = System.Convert.ToInt32( size.Height * System.Convert.ToSingle( Blast.HoleVisibilityMgr.TextYOffset ) / 2 );
					// Depth testing is off while labels are drawn so terrain or other holes cannot
					// hide them, and it is switched back on right after.
					GL.Disable( EnableCap.DepthTest );
					leftBlock.Draw( glControl, pointGL, dx, dy, Blast.HoleVisibilityMgr.TextAngle );
					rightBlock.Draw( glControl, pointGL, -dx, dy, Blast.HoleVisibilityMgr.TextAngle );
					GL.Enable( EnableCap.DepthTest );
				}
			}

			if ( Blast.LayerManager.IsLayerVisible( EBViewFilters.ENCODERID ) )
			{
				// With an encoder filter set, a tag is drawn only if this hole starts a path for
				// the filtered horizon and charge. The encoder number comes from
				// IsEncodingPathStart.
				if ( Blast.EncoderFilter > -1 )
				{
					int encoder;
					if ( _Hole.IsEncodingPathStart( -1, Blast.HorizonFilter ,Blast.ChargeFilter, out encoder ) )
						DrawEncoder( _Hole.Coords, encoder, Blast.ChargeFilter, Blast.HorizonFilter );
				}
				else
				{
					// With no filter, a tag is drawn for each outgoing link that has no incoming
					// link with the same encoder, horizon and charge, so only the hole that starts
					// each chain is tagged.
					foreach ( SPEncoderLink link in _Hole.NextEncoderLinks )
					{
						if ( _Hole.PrevEncoderLinks.FirstOrDefault( e => e.Encoder == link.Encoder &&
							e.Horizon == link.Horizon && e.ChargeNum == link.ChargeNum ) == null )
						{
							showHorizons = CDDefinitions.ALL_HORIZONS_MASK;
							if ( Blast != null && Blast.SPDesignData.EBSStrataTiming && SPFeatures.StrataBlasting )
								showHorizons = Blast.HorizonCalculationMask;
							if ( ( SPBlast.GetHorizonMask( link.Horizon ) & showHorizons ) != 0 )
							{
								// An ActiveChargeNum of zero or below means every charge is shown.
								if ( Blast.ActiveChargeNum <= 0 || link.ChargeNum == Blast.ActiveChargeNum )
								{
									T3DVector coords = _Hole.Coords;
									// When charges are shown, the tag moves from the collar to the
									// charge's position down the hole.
									if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Charges ) )
										coords = _Hole.GetEncoderPathPosition( link.Horizon, link.ChargeNum );

									DrawEncoder( coords, link.Encoder, link.ChargeNum, link.Horizon );
								}
							}
						}
					}
				}
			}

			// Overlap icon is drawn last so it sits over the other collar graphics.
			if ( _Hole.HoleFiringOverlap )
				DrawBitmap( );
		}

		/// <summary>
		/// Upper-cases only the first character. Null or empty input is returned as is, and "all"
		/// becomes "All".
		/// </summary>
		string ProperCase( string instr )
		{
			if( string.IsNullOrEmpty( instr ) )	return instr;
			instr = char.ToUpper( instr[0] ) + instr.Substring( 1 );
			return instr;
		}

		/// <summary>
		/// Draws a filled five-sided tag pointing at loc, holding a horizon/charge line and an
		/// encoder line. Hidden GIDs draw nothing. When an encoder filter is set, tags for other
		/// encoders are light grey instead of blue.
		/// </summary>
		private void DrawEncoder( T3DVector loc, int encoder, int charge, int horizon )
		{
			if ( !Blast.HoleVisibilityMgr.IsGIDVisible( encoder ) )
				return;
			Color col = glControl.GetColor( Color.Blue );
			if ( Blast.EncoderFilter != -1 && encoder != Blast.EncoderFilter )
				col = glControl.GetColor( Color.LightGray );
			Color backColor = glControl.GetColor( Color.White );
			// Encoder numbers are 0-based, so they are shown plus one after the GIDName prefix.
			// Encoder 4 is shown as GIDName followed by 5.
			string encoderString = string.Format( "{0}{1}", BlastContext.Context.GIDName, encoder + 1);
			string chargeString = string.Format( "H{0} C{1}", horizon, charge );
			// The whole-hole override charge is shown as the resource word for all instead of a
			// charge number.
			if( charge == CDDefinitions.HOLE_ENCODER_OVERRIDE )
				chargeString = string.Format( "H{0} {1}", horizon , ProperCase(Hs.stAll) );
			// Sizing example: if "fg" measures 16x12, then width is 4, height 12 and block 6. With
			// a charge string 40 px wide, width2 is 20 and the tag is 2 × 24 px wide.
			RectangleF size = glControl.MeasureString( "fg" );
			int width = System.Convert.ToInt32( size.Width ) / 4;
			int height = System.Convert.ToInt32( size.Height );
			int block = height / 2;
			size = glControl.MeasureString( chargeString );
			int width2 = System.Convert.ToInt32( size.Width ) / 2;
			int totalwidth = width + width2;
			Point point;
			if ( glControl.WorldToGLScreen( loc.X, loc.Y, loc.Z, out point ) )
			{
				GL.Color3( col );
				GL.LineWidth( 2f );
				glControl.Prepare2DGraphics( );
				GL.PolygonMode( MaterialFace.FrontAndBack, PolygonMode.Fill );
				// The tip is at the point. The sides start block pixels away from it and the tag
				// body spans two text lines beyond that.
				GL.Begin( PrimitiveType.Polygon );
				GL.Vertex2( point.X, point.Y );
				GL.Vertex2( point.X + totalwidth, point.Y - block );
				GL.Vertex2( point.X + totalwidth, point.Y - block - height * 2 );
				GL.Vertex2( point.X - totalwidth, point.Y - block - height * 2 );
				GL.Vertex2( point.X - totalwidth, point.Y - block );
				GL.End( );
				glControl.DrawString( chargeString, new Point( point.X - width2, point.Y - block ), backColor );
				glControl.DrawString( encoderString, new Point( point.X - width * 6, point.Y - block - height ), backColor );

				glControl.End2DGraphics( );
				GL.LineWidth( 1f );
			}
	}

		/// <summary>
		/// Single grip on whichever collar the flags are drawn at, so the grip follows the visible
		/// marker.
		/// </summary>
		public override void ShowSelection( )
		{
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.BestCollar ) ||
				Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ActualHoleCollar ) ||
				_Hole.DesignCoords == null )
				glControl.DrawGrip( _Hole.Coords, Entity.Layer.Locked );
			else
				glControl.DrawGrip( _Hole.DesignCoords, Entity.Layer.Locked );
		}

		/// <summary>
		/// Draws only the hole circle, moved by the drag offset. An empty mode set leaves out the
		/// programming arrow, but DrawHole still adds burden markers when they are visible because
		/// that part does not depend on mode.
		/// </summary>
		public override void DrawStretchOutline( int gripIndex, T3DVector offset )
		{
			GL.LineWidth( 1f );
			DrawHole( T3DVector.Add( _Hole.Coords, offset ), new Set<ViewObjectMode>( ),
				glControl.GetColor( _Hole.Layer.LayerColor ), glControl.GetBackgroundColor( Color.White ) );
		}

		public override void DrawDragOutline( T3DVector offset )
		{
			GL.LineWidth( 1f );
			DrawHole( T3DVector.Add( _Hole.Coords, offset ), new Set<ViewObjectMode>( ),
				glControl.GetColor( _Hole.Layer.LayerColor ), glControl.GetBackgroundColor( Color.White ) );
		}

		/// <summary>
		/// Bounds include collar, grade point and toe. The design, measured and drilled points are
		/// not added.
		/// </summary>
		public override void GetExtents( T3DRectPrism rect )
		{
			rect.Include( _Hole.Coords );
			rect.Include( _Hole.GradePt );
			rect.Include( _Hole.ToePt );
		}

		/// <summary>
		/// Snaps coordinates to the hole. Grip 0 is the collar and grip 1 the toe. Any other grip
		/// finds the closest screen-space point on the collar-to-toe segment to the mouse and maps
		/// its parameter back to world space.
		/// </summary>
		public override bool Join( int mouseX, int mouseY, int targetGrip, ref T3DVector coords )
		{
			if ( targetGrip == 0 )
			{
				coords.AssignData( _Hole.Coords );
				return true;
			}

			// The toe defaults to DesignToe, falling back to ToePt. When the dipped track is shown
			// and a measured length exists, ToePt is used instead.
			T3DVector toe = _Hole.DesignToe ?? _Hole.ToePt;
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.DippedTrack ) )
			{
				if ( _Hole.MeasuredLength != null )
					toe = _Hole.ToePt;
			}
			if ( targetGrip == 1 )
			{
				coords.AssignData( toe );
				return true;
			}

			// Both ends are projected to screen space with Z zeroed, so the closest approach is
			// found in 2D pixel space.
			T3DVector mouse = new T3DVector( mouseX, mouseY, 0 );
			Point point;
			glControl.WorldToScreen( _Hole.Coords.X, _Hole.Coords.Y, _Hole.Coords.Z, out point );
			Point point2;
			glControl.WorldToScreen( toe.X, toe.Y, toe.Z, out point2 );

			T3DVector collar = new T3DVector( point.X, point.Y, 0 );
			T3DVector toePt = new T3DVector( point2.X, point2.Y, 0 );
			T3DVector intercept = new T3DVector( );
			double param;
			EVGeometricAlgor.FindClosestApproachSegment( mouse, collar, toePt, intercept, out param );

			// param is the fraction along the screen segment and is applied linearly in world
			// space. A value of 0.5 returns the 3D midpoint of collar and toe.
			coords.X = _Hole.Coords.X + param * ( toe.X - _Hole.Coords.X );
			coords.Y = _Hole.Coords.Y + param * ( toe.Y - _Hole.Coords.Y );
			coords.Z = _Hole.Coords.Z + param * ( toe.Z - _Hole.Coords.Z );

			return true;
		}

		public override bool CanJoin( int grip )
		{
			return true;
		}

		public override bool Stretchable
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Draws the label-layout legend as left and right text blocks around a sample hole circle,
		/// placed 75 px from the left and leftTopLegendOffset up from the bottom edge. It then
		/// advances the offset so the next legend stacks above.
		/// </summary>
		public static void DrawHoleLegend( SPBaseBlast blast, EVOpenGLControl glControl, ref int leftTopLegendOffset )
		{
			try
			{
				Point LeftTopCorner = new Point( 75, ( glControl as Control ).Height - leftTopLegendOffset );
				TextBlock leftBlock = TextBlock.CreateLeftBlock( );
				Color black = glControl.GetColor( Color.Black );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ExplosivesPerHole ) )
					leftBlock.Add( Hs.stHoleLegendDeckWeight, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Sequence ) )
					leftBlock.Add( Hs.stHoleLegendSequence, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ExplosivesPerDeck ) )
					leftBlock.Add( Hs.stHoleLegendDecks, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ChargeSequence ) )
					leftBlock.Add( Hs.stHoleLegendSequence, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.InholeDelayNumbers ) )
					leftBlock.Add( Hs.stHoleLegendDelayNum, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.SurfaceNominal ) )
					leftBlock.Add( Hs.stHoleLegendSurfaceDelay, Color.Red, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ProgramTime ) )
					leftBlock.Add( Hs.stHoleLegendProgramDelay, Color.Red, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.InholeNominal ) )
				{
					leftBlock.Add( Hs.stHoleLegendInHole2, glControl.GetColor( Color.Purple ), (glControl as Control).BackColor );
					leftBlock.Add( Hs.stHoleLegendInHole, glControl.GetColor( Color.Blue ), (glControl as Control).BackColor );
				}
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.IkonDetonatorIds ) )
					leftBlock.Add( Hs.stHoleLegendIkonID, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.WirelessDrxId ) &&
					blast.SPDefaultValues.IsWireless( ) )
					leftBlock.Add( Hs.stHoleLegendWebsDrx, black, ( glControl as Control ).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.WirelessBoosterId ) &&
					blast.SPDefaultValues.IsWireless( ) )
					leftBlock.Add( Hs.stHoleLegendWebsBooster, black, ( glControl as Control ).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.WirelessDetId ) &&
					blast.SPDefaultValues.IsWireless( ) )
					leftBlock.Add( Hs.stHoleLegendWebsDet, black, ( glControl as Control ).BackColor );

				TextBlock rightBlock = TextBlock.CreateRightBlock( );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Angle ) )
					rightBlock.Add( Hs.stHoleLegendAngle, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleLabels ) )
					rightBlock.Add( Hs.stHoleLegendHoleID, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Elevation ) )
					rightBlock.Add( Hs.stHoleLegendElevation, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleToeRL ) )
					rightBlock.Add( Hs.stHoleLegendToeRL, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Diameter ) )
					rightBlock.Add( Hs.stHoleLegendDiam, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Depth ) )
					rightBlock.Add( Hs.stHoleLegendDepth, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Bearing ) )
					rightBlock.Add( Hs.stHoleLegendBearing, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Subdrill ) )
					rightBlock.Add( Hs.stHoleLegendSubdrill, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Temperature ) )
					rightBlock.Add( Hs.stHoleLegendTemperature, black, (glControl as Control).BackColor );
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.SpecificEnergy ) )
					rightBlock.Add( Hs.stSpecificEnergyLegend, black, (glControl as Control).BackColor );
                if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FragmentationPrediction ) )
                    rightBlock.Add( Hs.stHoleLegendFragmentation, black, (glControl as Control).BackColor );

                if (blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.StemmingAmt))
                    rightBlock.Add(Hs.stHoleLegendStemming, black, (glControl as Control).BackColor);

                RectangleF size = glControl.MeasureString( "A" );
				leftBlock.Draw( glControl, LeftTopCorner, 0, 0, 0 );
				rightBlock.Draw( glControl, LeftTopCorner, 0, 0, 0 );
				DrawHoleCircle( glControl, LeftTopCorner, Color.Empty );

				// Advances the offset by the taller block plus two lines and 20 px. With 3 left
				// items, 5 right items and 14 px text, that is (5+2)·14+20 = 118.
				leftTopLegendOffset += System.Convert.ToInt32( ( Math.Max( rightBlock.Items.Count, leftBlock.Items.Count ) + 2 ) * size.Height ) + 20;
			}
			catch ( Exception ex )
			{
				// Logs only if nothing has been logged yet or the last entry is older than the
				// sampling period. An on-screen red message is attempted on every failure, and any
				// error from that attempt is swallowed.
				DateTime now = DateTime.Now;
				if ( !lastHoleLegendErrorLogged.HasValue || now.Subtract( lastHoleLegendErrorLogged.Value ) > LEGEND_ERROR_SAMPLING_PERIOD )
				{
					AppUtils.LogSession( string.Format( "An error occurred drawing the Hole Legend:{0}{1}", Environment.NewLine, ex ) );
					lastHoleLegendErrorLogged = now;
				}

				try
				{
					RectangleF size = glControl.MeasureString( Properties.StrResources.stErrorOccurredDrawingHoleLegend );
					glControl.DrawString( Properties.StrResources.stErrorOccurredDrawingHoleLegend,
						new Point( 10, ( glControl as Control ).Height - 10 ), Color.Red );
				}
				catch { }
			}
		}

		/// <summary>
		/// Clears both legend timestamps so the next legend error is logged immediately.
		/// </summary>
		public static void ResetErrorSampling( )
		{
			SPHoleViewObj.lastHoleLegendErrorLogged = null;
			SPHoleViewObj.lastHoleStateLegendErrorLogged = null;
		}

		/// <summary>
		/// A 3 px screen circle at loc, filled first with innerColor unless that colour is
		/// Color.Empty, then outlined in black.
		/// </summary>
		public static void DrawHoleCircle( EVOpenGLControl glControl, Point loc, Color innerColor )
		{
			glControl.Prepare2DGraphics( );
			if ( innerColor != Color.Empty )
			{
				GL.Color3( innerColor );
				glControl.DrawCircle2D( loc.X, loc.Y, 3, true );
			}
			GL.Color3( glControl.GetColor( Color.Black ) );
			glControl.DrawCircle2D( loc.X, loc.Y, 3, false );
			glControl.End2DGraphics( );
		}

		/// <summary>
		/// Loading-state legend with three rows (aqua, green, white circles) matching the inner
		/// fills chosen in Draw. Each row is one text height below the last. The offset advances by
		/// five text heights plus 20 px.
		/// </summary>
		public static void DrawHoleStateLegend( SPBaseBlast blast, EVOpenGLControl glControl,
			ref int leftTopLegendOffset )
		{
			Point LeftTopCorner = new Point( 45, ( glControl as Control ).Height - leftTopLegendOffset );
			Point textPoint = new Point( 55, ( glControl as Control ).Height - leftTopLegendOffset );
			Rectangle size = Rectangle.Truncate( glControl.MeasureString( "A" ) );
			textPoint.Offset( 0, size.Height / 2 );

			try
			{
				DrawHoleCircle( glControl, LeftTopCorner, glControl.GetColor( Color.Aqua ) );
				glControl.DrawString( Hs.stHoleStateLegend6, textPoint, glControl.GetColor( Color.Black ) );
				LeftTopCorner.Offset( 0, -size.Height );
				textPoint.Offset( 0, -size.Height );
				DrawHoleCircle( glControl, LeftTopCorner, glControl.GetColor( Color.Green ) );
				glControl.DrawString( Hs.stHoleStateLegend9, textPoint, glControl.GetColor( Color.Black ) );
				LeftTopCorner.Offset( 0, -size.Height );
				textPoint.Offset( 0, -size.Height );
				DrawHoleCircle( glControl, LeftTopCorner, glControl.GetColor( Color.White ) );
				glControl.DrawString( Hs.stHoleStateLegend7, textPoint, glControl.GetColor( Color.Black ) );

				leftTopLegendOffset += 5 * size.Height + 20;
			}
			catch ( Exception ex )
			{
				DateTime now = DateTime.Now;
				if ( !lastHoleStateLegendErrorLogged.HasValue || now.Subtract( lastHoleStateLegendErrorLogged.Value ) > LEGEND_ERROR_SAMPLING_PERIOD )
				{
					AppUtils.LogSession( string.Format( "An error occurred drawing the Hole State Legend:{0}{1}", Environment.NewLine, ex ) );
					lastHoleStateLegendErrorLogged = now;
				}

				try
				{
					RectangleF errorSize = glControl.MeasureString( Properties.StrResources.stErrorOccurredDrawingHoleStateLegend );
					LeftTopCorner.Offset( 0, -size.Height );
					glControl.DrawString( Properties.StrResources.stErrorOccurredDrawingHoleStateLegend,
						LeftTopCorner, Color.Red );
				}
				catch { }
			}
		}

		/// <summary>
		/// Legend for the active flag scheme. Checks run in the same priority order as
		/// DrawHoleFlags: generic, hole types, material types, then EBS exceptions. Errors are
		/// swallowed without logging.
		/// </summary>
		public static void DrawHoleFlagsLegend( SPBaseBlast blast, EVOpenGLControl glControl, ref int leftTopLegendOffset )
		{
			Point LeftTopCorner = new Point( 45, ( glControl as Control ).Height - leftTopLegendOffset );
			Point textPoint = new Point( 55, ( glControl as Control ).Height - leftTopLegendOffset );
			Rectangle size = Rectangle.Truncate( glControl.MeasureString( "A" ) );
			textPoint.Offset( 0, size.Height / 2 );

			try
			{
				if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseGeneric ) )
				{
					foreach ( SPHoleVisibilityType type in FLAGS )
					{
						DrawHoleCircle( glControl, LeftTopCorner, glControl.GetColor( blast.HoleVisibilityMgr.HoleColors[type] ) );
						glControl.DrawString( blast.HoleVisibilityMgr.TypeNames[type], textPoint, glControl.GetColor( Color.Black ) );
						LeftTopCorner.Offset( 0, -size.Height );
						textPoint.Offset( 0, -size.Height );
					}
				}
				else if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseHoleTypes ) )
				{
					for ( int i = 0; i < CDDefinitions.MAX_HOLE_TYPES; i++ )
					{
						// Hole-type and material-type visibility values form consecutive ranges
						// from FlagHoleType0 and FlagMaterialType0. Type i maps to base + i, so
						// the loop limits must stay within the enum range.
						SPHoleVisibilityType type = SPHoleVisibilityType.FlagHoleType0 + i;
						DrawHoleCircle( glControl, LeftTopCorner, glControl.GetColor( blast.HoleVisibilityMgr.HoleColors[type] ) );
						glControl.DrawString( blast.HoleTypeNames[i], textPoint, glControl.GetColor( Color.Black ) );
						LeftTopCorner.Offset( 0, -size.Height );
						textPoint.Offset( 0, -size.Height );
					}
				}
				else if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseMaterialTypes ) )
				{
					for ( int i = 0; i < CDDefinitions.MAX_MATERIAL_TYPES; i++ )
					{
						SPHoleVisibilityType type = SPHoleVisibilityType.FlagMaterialType0 + i;
						DrawHoleCircle( glControl, LeftTopCorner, glControl.GetColor( blast.HoleVisibilityMgr.HoleColors[type] ) );
						glControl.DrawString( blast.SPDefaultValues.MaterialTypes[i], textPoint, glControl.GetColor( Color.Black ) );
						LeftTopCorner.Offset( 0, -size.Height );
						textPoint.Offset( 0, -size.Height );
					}
				}
				else if ( blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseEbsExceptions ) )
				{
					foreach ( SPHoleVisibilityType type in EBS_EXCEPTIONS )
					{
						DrawHoleCircle( glControl, LeftTopCorner, glControl.GetColor( blast.HoleVisibilityMgr.HoleColors[type] ) );
						glControl.DrawString( blast.HoleVisibilityMgr.TypeNames[type], textPoint, glControl.GetColor( Color.Black ) );
						LeftTopCorner.Offset( 0, -size.Height );
						textPoint.Offset( 0, -size.Height );
					}
				}

				// The offset advances by five rows whatever the number drawn, and also when no
				// flag scheme is active.
				leftTopLegendOffset += 5 * size.Height + 20;
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Blue at alpha 64 (about a quarter opacity) with standard alpha blending, used for the
		/// target-radius circle around collars. Blending is switched off again afterwards.
		/// </summary>
		private void DrawWorldCircle( Vector3 p, float r )
		{
			Color circleFill = Color.FromArgb( 64, Color.Blue );
			GL.Color4( circleFill );
			GL.Enable( EnableCap.Blend );
			GL.BlendFunc( BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha );
			GL.PolygonMode( MaterialFace.FrontAndBack, PolygonMode.Fill );
			glControl.DrawWorldCircle( p, r );
			GL.Disable( EnableCap.Blend );
		}

		/// <summary>
		/// Screen-space burden marker: a line from the collar toward SliceDir for the burden
		/// distance, ending in a crossbar 12 px long at right angles to it.
		/// </summary>
		private void DrawBurdenMarker( T3DVector coord, double burden )
		{
			glControl.Prepare2DGraphics( );

			// SliceDir is read as a bearing clockwise from +Y, because X uses sin and Y uses cos.
			T3DVector toeXYDesign = coord +
				burden * new T3DVector( Math.Sin( _Hole.SliceDir ),
					Math.Cos( _Hole.SliceDir ), 0 );

			Point ptDesignX, ptCollarGL;
			if ( glControl.WorldToGLScreen( toeXYDesign, out ptDesignX ) &&
					glControl.WorldToGLScreen( coord, out ptCollarGL ) )
			{
				// A zero-length projection, such as a burden that rounds to the same pixel, draws
				// nothing and avoids a division by zero.
				double length = Math.Sqrt( Math.Pow( ptDesignX.X - ptCollarGL.X, 2 ) +
					Math.Pow( ptDesignX.Y - ptCollarGL.Y, 2 ) );
				if ( length > 0 )
				{
					// (d1,d2) is the unit direction scaled to 2·HOLE_RADIUS = 6 px. The crossbar
					// uses (d2,−d1), the perpendicular. A direction of (1,0) gives a crossbar from
					// (x, y−6) to (x, y+6).
					int d1 = System.Convert.ToInt32( ( System.Convert.ToDouble( ptDesignX.X - ptCollarGL.X ) / length ) *
						HOLE_RADIUS * 2 );
					int d2 = System.Convert.ToInt32( System.Convert.ToDouble( ptDesignX.Y - ptCollarGL.Y ) / length *
						HOLE_RADIUS * 2 );

					// Colour marks the hole kind: red for temporary shift holes, green for primary
					// design holes, black otherwise. Draw3DBurdenMarker uses the same rule.
					if ( _Hole.HoleType == CDDefinitions.HOLE_TYPE_TEMPSHIFT )
						GL.Color3( Color.Red );
					else if ( _Hole.GetDesignData( ).Primary )
						GL.Color3( Color.Green );
					else
						GL.Color3( glControl.GetColor( Color.Black ) );

					GL.Begin( PrimitiveType.Lines );

					GL.Vertex2( ptCollarGL.X, ptCollarGL.Y );
					GL.Vertex2( ptDesignX.X, ptDesignX.Y );
					GL.Vertex2( ptDesignX.X + d2, ptDesignX.Y - d1 );
					GL.Vertex2( ptDesignX.X - d2, ptDesignX.Y + d1 );
					GL.End( );
				}
			}
			glControl.End2DGraphics( );
		}

		/// <summary>
		/// World-space burden marker: a line from coord for the burden distance along SliceDir, a
		/// 1-unit crossbar across its end, and a disc of INTERCEPT_RADIUS standing upright at the
		/// end.
		/// </summary>
		private void Draw3DBurdenMarker( T3DVector coord, double burden )
		{
			T3DVector toeXYDesign = new T3DVector( Math.Sin( _Hole.SliceDir ), Math.Cos( _Hole.SliceDir ), 0 );
			toeXYDesign.Scale( burden );

			// (cos, −sin) is perpendicular to the slice direction (sin, cos). Scaling by 0.5 makes
			// the crossbar half a unit each side.
			T3DVector toeBurdenVector = new T3DVector( Math.Cos( _Hole.SliceDir ), -Math.Sin( _Hole.SliceDir ), 0 );
			toeBurdenVector.Scale( 0.5 );

			toeXYDesign.AddVector( coord );

			if ( _Hole.HoleType == CDDefinitions.HOLE_TYPE_TEMPSHIFT )
				GL.Color3( Color.Red );
			else if ( _Hole.GetDesignData( ).Primary )
				GL.Color3( Color.Green );
			else
				GL.Color3( glControl.GetColor( Color.Black ) );

			GL.Begin( PrimitiveType.Lines );
			// Raw world coordinates are shifted by glControl.Origin by hand here, where other code
			// calls WorldToVector3.
			GL.Vertex3( coord.X - glControl.Origin.X, coord.Y - glControl.Origin.Y, coord.Z - glControl.Origin.Z );
			GL.Vertex3( toeXYDesign.X - glControl.Origin.X, toeXYDesign.Y - glControl.Origin.Y, toeXYDesign.Z - glControl.Origin.Z );
			GL.Vertex3( toeBurdenVector.X + toeXYDesign.X - glControl.Origin.X, toeBurdenVector.Y + toeXYDesign.Y - glControl.Origin.Y, toeXYDesign.Z - glControl.Origin.Z );
			GL.Vertex3( -toeBurdenVector.X + toeXYDesign.X - glControl.Origin.X,	-toeBurdenVector.Y + toeXYDesign.Y - glControl.Origin.Y, toeXYDesign.Z - glControl.Origin.Z );
			GL.End();

			GL.Enable( EnableCap.Blend );
			GL.BlendFunc( BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha );
			GL.PolygonMode( MaterialFace.FrontAndBack, PolygonMode.Fill );

			// The disc is turned to face along the slice direction: the Z rotation converts
			// SliceDir to degrees, with the sign flipped for the clockwise bearing, and the X
			// rotation stands it up. Push/Pop keeps the modelview matrix unchanged for the caller.
			GL.MatrixMode( MatrixMode.Modelview );
			GL.PushMatrix( );
			GL.Translate( glControl.WorldToVector3( toeXYDesign ) );
			GL.Rotate( -_Hole.SliceDir * 180 / Math.PI, Vector3d.UnitZ );
			GL.Rotate( 90, Vector3d.UnitX );

			glControl.DrawWorldCircle( Vector3.Zero, INTERCEPT_RADIUS );
			GL.MatrixMode( MatrixMode.Modelview );
			GL.PopMatrix( );

			GL.Disable( EnableCap.Blend );
		}

		/// <summary>
		/// Draws the toe as a 2 px black dot. Nothing is drawn when the toe is off-projection or
		/// when only bounds are being calculated. Every path ends 2D mode.
		/// </summary>
		private void DrawToe( T3DVector p, Set<ViewObjectMode> mode )
		{
			glControl.Prepare2DGraphics( );
			Point pointSC;
			if ( !glControl.WorldToGLScreen( p.X, p.Y, p.Z, out pointSC ) || mode.Contains( ViewObjectMode.CalculateBounds ) )
			{
				glControl.End2DGraphics( );
				return;
			}
			GL.Color3( Color.Black );
			GL.PointSize( 2.0f );
			GL.Begin( PrimitiveType.Points );
			// The half-pixel offset centres the point on a pixel.
			GL.Vertex2( pointSC.X + 0.5, pointSC.Y + 0.5 );
			GL.End( );

			GL.PointSize( 1.0f );
			glControl.End2DGraphics( );
		}

		/// <summary>
		/// Number of generic flags both switched on in the view and set on this hole, 0 to 4. It is
		/// always 0 when the generic scheme is off.
		/// </summary>
		private int CountSegments( )
		{
			if ( !Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseGeneric ) )
				return 0;
			int num = 0;
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagBlue ) && _Hole.Flags[0] )
				num++;
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagGreen ) && _Hole.Flags[1] )
				num++;
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagOrange ) && _Hole.Flags[2] )
				num++;
			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagRed ) && _Hole.Flags[3] )
				num++;
			return num;
		}

		/// <summary>
		/// Draws flag markers for the active scheme in the same priority order as the legends.
		/// Circles and pies are centred on the hole's Coords, while EBS triangles use the coords
		/// argument.
		/// </summary>
		private void DrawHoleFlags( T3DVector coords )
		{
			Point ptHoleSC;
			if ( !glControl.WorldToGLScreen( coords, out ptHoleSC ) && glControl.PtInScreen( ptHoleSC ) )
				return;

			// The marker radius comes from user settings and is passed unchanged to the
			// world-circle and pie helpers.
			float radius = (float)Blast.UserSettings.HoleFlagsIndicatorSize;

			if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseGeneric ) )
			{
				int number = CountSegments( );
				if ( number > 0 )
				{
					int i = 0;
					int seg = 0;
					// i indexes FLAGS and _Hole.Flags together, and seg counts only drawn flags,
					// so slices stay contiguous. With 3 active flags the slices cover 0–2π/3,
					// 2π/3–4π/3 and 4π/3–2π.
					foreach ( SPHoleVisibilityType type in FLAGS )
					{
						if ( Blast.HoleVisibilityMgr.IsVisible( type ) && _Hole.Flags[i] )
						{
							if ( number == 1 )
								glControl.DrawSmoothWorldCircleFill( glControl.WorldToVector3( _Hole.Coords ), radius, Blast.HoleVisibilityMgr.HoleColors[type], OpenGLPolygonStipple.Stipple50 );
							else
							{
								double start = Math.PI * 2 * seg / number;
								double end = Math.PI * 2 * ( seg + 1 ) / number;
								glControl.DrawPie( _Hole.Coords, radius, start, end, Blast.HoleVisibilityMgr.HoleColors[type], OpenGLPolygonStipple.Stipple50 );

								seg++;
							}
						}
						i++;
					}
					return;
				}
			}
			else if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseHoleTypes ) )
			{
				// HoleType and MaterialType are added to the range bases directly, so their values
				// must fall inside the enum ranges.
				SPHoleVisibilityType type = SPHoleVisibilityType.FlagHoleType0 + _Hole.HoleType;
				if ( Blast.HoleVisibilityMgr.IsVisible( type ) )
				{
					glControl.DrawSmoothWorldCircleFill( glControl.WorldToVector3( _Hole.Coords ), radius, Blast.HoleVisibilityMgr.HoleColors[type], OpenGLPolygonStipple.Stipple50 );
					return;
				}
			}
			else if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseMaterialTypes ) )
			{
				SPHoleVisibilityType type = SPHoleVisibilityType.FlagMaterialType0 + _Hole.MaterialType;
				if ( Blast.HoleVisibilityMgr.IsVisible( type ) )
				{
					glControl.DrawSmoothWorldCircleFill( glControl.WorldToVector3( _Hole.Coords ), radius, Blast.HoleVisibilityMgr.HoleColors[type], OpenGLPolygonStipple.Stipple50 );
					return;
				}
			}
			else if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseEbsExceptions ) )
			{
				// Each logging-exception bit that is set and visible adds its own triangle.
				// Several can stack, each with a different colour and a final argument stepping
				// from 0 to 120 by 20.
				if( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.LogExBlockedHole ) &&
					( _Hole.LoggingException & (int)LoggedExceptions.Blocked ) != 0 )
					glControl.DrawWorldTriangleFill( glControl.WorldToVector3( coords ), radius, Color.Purple,
						OpenGLPolygonStipple.Stipple50, 0f );
				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.LogExExtraDet ) &&
					( _Hole.LoggingException & (int)LoggedExceptions.ExtraDet ) != 0 )
					glControl.DrawWorldTriangleFill( glControl.WorldToVector3( coords ), radius, Color.Green,
						OpenGLPolygonStipple.Stipple50, 20f );
				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.LogExExtraHole ) &&
					( _Hole.LoggingException & (int)LoggedExceptions.ExtraHole ) != 0 )
					glControl.DrawWorldTriangleFill( glControl.WorldToVector3( coords ), radius, Color.FromArgb( 0, 64, 0 ),
						OpenGLPolygonStipple.Stipple50, 40f );
				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.LogExMissingDet ) &&
					( _Hole.LoggingException & (int)LoggedExceptions.MissingDet ) != 0 )
					glControl.DrawWorldTriangleFill( glControl.WorldToVector3( coords ), radius, Color.Orange,
						OpenGLPolygonStipple.Stipple50, 60f );
				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.LogExNoLog ) &&
					( _Hole.LoggingException & (int)LoggedExceptions.NoLogged ) != 0 )
					glControl.DrawWorldTriangleFill( glControl.WorldToVector3( coords ), radius, Color.Red,
						OpenGLPolygonStipple.Stipple50, 80f );
				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.LogExNotDrilled ) &&
					( _Hole.LoggingException & (int)LoggedExceptions.NotDrilled ) != 0 )
					glControl.DrawWorldTriangleFill( glControl.WorldToVector3( coords ), radius, Color.Blue,
						OpenGLPolygonStipple.Stipple50, 100f );
				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.LogExDeleted ) &&
					( _Hole.LoggingException & (int)LoggedExceptions.Deleted ) != 0 )
					glControl.DrawWorldTriangleFill( glControl.WorldToVector3( coords ), radius, Color.Red,
						OpenGLPolygonStipple.Stipple50, 120f );
			}
		}

		/// <summary>
		/// Draws the collar circle at p and, depending on mode and visibility, the
		/// unassigned-detonator arrow and burden markers. It ends by resetting the colour to
		/// holeCol and checking for GL errors.
		/// </summary>
		private void DrawHole( T3DVector p, Set<ViewObjectMode> mode, Color holeCol, Color innerCol, double depthRange = 1d )
		{
			// Restricting the depth range to [0, depthRange] moves the circle's depth values
			// slightly toward the viewer, so it wins over geometry at the same depth. The range is
			// restored immediately afterwards.
			GL.DepthRange( 0, depthRange );
			// HOLE_RADIUS pixels converted to world units, so the circle keeps a fixed screen size
			// at any zoom.
			glControl.DrawPerpendicularCircle( p, HOLE_RADIUS / glControl.PixelsPerMetre( ), holeCol, innerCol );
			GL.DepthRange( 0, 1 );

			// The arrow appears only in normal programming mode, for a hole that still has an
			// unassigned detonator.
			if ( mode.Contains( ViewObjectMode.Normal ) && mode.Contains( ViewObjectMode.Programming ) &&
				_Hole.GetUnassignedGolddet( null ) != null )
			{
				glControl.Prepare2DGraphics( );
				Point pt;
				if ( !glControl.WorldToGLScreen( p.X, p.Y, p.Z, out pt ) || mode.Contains( ViewObjectMode.CalculateBounds ) ||
					!glControl.PtInScreen( pt ) )
				{
					glControl.End2DGraphics( );
					return;
				}

				GL.Color3( glControl.GetColor( Color.Black ) );
				// Arrow from the hole to a point 10 px away in each axis, with a triangular head
				// there. For pt (100,100) the head tip is (110,110) and its base corners are
				// (107.5,102.5) and (102.5,107.5).
				Point pos2 = new Point( pt.X + 10, pt.Y + 10 );
				PointF outVector = new PointF( HOLE_RADIUS + 2, HOLE_RADIUS + 2 );
				PointF normal = new PointF( outVector.Y / 2, -outVector.X / 2 );
				GL.Begin( PrimitiveType.Lines );
				GL.Vertex2( pt.X, pt.Y );
				GL.Vertex2( pos2.X, pos2.Y );
				GL.End( );
				GL.PolygonMode( MaterialFace.FrontAndBack, PolygonMode.Fill );
				GL.Begin( PrimitiveType.Polygon );
				GL.Vertex2( pos2.X, pos2.Y );
				GL.Vertex2( pos2.X - outVector.X + normal.X, pos2.Y - outVector.Y + normal.Y );
				GL.Vertex2( pos2.X - outVector.X - normal.X, pos2.Y - outVector.Y - normal.Y );
				GL.End( );

				glControl.End2DGraphics( );
			}

			// The burden comes from the design data, is replaced by the row's burden for rows
			// after the first when the row is an SPRow, and is finally replaced by the average
			// front burden when averages have been calculated.
			double burden = _Hole.GetDesignData( ).Burden;
			if ( _Hole.RowNum > 1 && _Hole.Row is SPRow )
				burden = ( _Hole.Row as SPRow ).Burden;
			if ( _Hole.AverageCalculated )
				burden = _Hole.AverageData.FrontBurden;
			// The design marker uses 3D markers when a design track or deviation is shown, and the
			// flat screen marker otherwise. With charges visible, markers go at each charge
			// instead of collar and toe.
			if ( burden > 0 && Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.BurdenMarker ) )
			{
				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDesignTrack ) ||
					Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDeviation ) )
				{
					int showHorizons = CDDefinitions.ALL_HORIZONS_MASK;
					if ( Blast != null && Blast.SPDesignData.EBSStrataTiming && SPFeatures.StrataBlasting )
						showHorizons = Blast.HorizonCalculationMask;

					if ( _Hole.Charges.Length != 0 && Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Charges ) )
					{
						DrawChargeBurdenMarkers( showHorizons, burden, true );
					}
					else
					{
						// Markers at the design collar and at the design point at the hole's full
						// length. Each falls back to Coords when the design value is null.
						Draw3DBurdenMarker( _Hole.DesignCoords ?? _Hole.Coords, burden );
						Draw3DBurdenMarker( _Hole.GetDesignPointDownHole( _Hole.Length, true ) ?? _Hole.Coords, burden );
					}
				}
				else
					DrawBurdenMarker( _Hole.DesignCoords ?? _Hole.Coords, burden );
			}
			// The actual marker mirrors the design marker but uses the surveyed collar and
			// down-hole points.
			if ( burden > 0 && Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.ActualBurdenMarker ) )
			{
				if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDrilledTrack ) ||
					Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.HoleDeviation ) )
				{
					int showHorizons = CDDefinitions.ALL_HORIZONS_MASK;
					if ( Blast != null && Blast.SPDesignData.EBSStrataTiming && SPFeatures.StrataBlasting )
						showHorizons = Blast.HorizonCalculationMask;

					if ( _Hole.Charges.Length != 0 && Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.Charges ) )
					{
						DrawChargeBurdenMarkers( showHorizons, burden, false );
					}
					else
					{
						Draw3DBurdenMarker( _Hole.Coords, burden );
						Draw3DBurdenMarker( _Hole.GetPointDownHole( _Hole.Length, true ), burden );
					}
				}
				else
					DrawBurdenMarker( _Hole.Coords, burden );
			}

			GL.Color3( holeCol );
			EVOpenGLControl.CheckError( "end hole view object" );
		}

		/// <summary>
		/// For each charge in a shown horizon, draws burden markers at its start and end depths and
		/// a red 2 px line joining the marker ends. This shows how far the charge sits from the
		/// free face. useDesign chooses design or surveyed down-hole points.
		/// </summary>
		private void DrawChargeBurdenMarkers( int showHorizons, double burden, bool useDesign )
		{
			for ( int i = 0; i < _Hole.Charges.Length; i++ )
			{
				if ( ( showHorizons & SPBlast.GetHorizonMask( _Hole.Charges[i].Horizon ) ) != 0 )
				{
					T3DVector p1 = useDesign ? _Hole.GetDesignPointDownHole( _Hole.Charges[i].StartDepth, true ) : _Hole.GetPointDownHole( _Hole.Charges[i].StartDepth, true );
					T3DVector p2 = useDesign ? _Hole.GetDesignPointDownHole( _Hole.Charges[i].EndDepth, true ) : _Hole.GetPointDownHole( _Hole.Charges[i].EndDepth, true );
					Draw3DBurdenMarker( p1, burden );
					Draw3DBurdenMarker( p2, burden );
					T3DVector toeXYDesign = burden *new T3DVector( Math.Sin( _Hole.SliceDir ),
						Math.Cos( _Hole.SliceDir ), 0 );
					GL.LineWidth( 2.0f );
					GL.Color3( Color.Red );
					GL.Begin( PrimitiveType.Lines );
					GL.Vertex3( glControl.WorldToVector3( p1 + toeXYDesign ) );
					GL.Vertex3( glControl.WorldToVector3( p2 + toeXYDesign ) );
					GL.End( );
					GL.LineWidth( 1f );
				}
			}
		}

		/// <summary>
		/// 5 px black cross at the grade point. Off-projection points draw nothing, but 2D mode is
		/// still ended.
		/// </summary>
		private void DrawGrade( T3DVector p )
		{
			GL.Color3( Color.Black );
			glControl.Prepare2DGraphics( );
			Point pointSC;
			if ( glControl.WorldToGLScreen( p.X, p.Y, p.Z, out pointSC ) )
			{
				GL.Begin( PrimitiveType.Lines );
				GL.Vertex2( pointSC.X - 2.5, pointSC.Y );
				GL.Vertex2( pointSC.X + 2.5, pointSC.Y );
				GL.Vertex2( pointSC.X, pointSC.Y - 2.5 );
				GL.Vertex2( pointSC.X, pointSC.Y + 2.5 );
				GL.End( );
			}
			glControl.End2DGraphics( );
		}

		/// <summary>
		/// Draws the overlap icon as a textured quad centred on the collar, sized to
		/// CollarBitmapSize. It needs a texture provider and an on-screen collar, and disables
		/// blending and texturing afterwards.
		/// </summary>
		private void DrawBitmap( )
		{
			if ( glControl.TextureProvider == null )
				return;
			Point pointSC;
			bool visible = glControl.WorldToGLScreen( _Hole.Coords, out pointSC ) && glControl.PtInScreen( pointSC );
			if ( !visible )
				return;
			GL.Color3( Color.White );
			GL.Enable( EnableCap.Texture2D );
			GL.BindTexture( TextureTarget.Texture2D, glControl.TextureProvider.GetTexture( SPHoleBitmaps.ICON ) );
			GL.PolygonMode( MaterialFace.FrontAndBack, PolygonMode.Fill );
			GL.Enable( EnableCap.Blend );
			GL.BlendFunc( BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha );
			glControl.Prepare2DGraphics( );

			GL.Begin( PrimitiveType.Quads );
			// The V texture coordinate is 1 at the lower screen Y, which flips the image
			// vertically to match the 2D projection.
			GL.TexCoord2( 0.0f, 1.0f );
			GL.Vertex2( pointSC.X - SPHoleBitmaps.CollarBitmapSize.Width / 2, pointSC.Y - SPHoleBitmaps.CollarBitmapSize.Height / 2 );
			GL.TexCoord2( 1.0f, 1.0f );
			GL.Vertex2( pointSC.X + SPHoleBitmaps.CollarBitmapSize.Width / 2, pointSC.Y - SPHoleBitmaps.CollarBitmapSize.Height / 2 );
			GL.TexCoord2( 1.0f, 0.0f );
			GL.Vertex2( pointSC.X + SPHoleBitmaps.CollarBitmapSize.Width / 2, pointSC.Y + SPHoleBitmaps.CollarBitmapSize.Height / 2 );
			GL.TexCoord2( 0.0f, 0.0f );
			GL.Vertex2( pointSC.X - SPHoleBitmaps.CollarBitmapSize.Width / 2, pointSC.Y + SPHoleBitmaps.CollarBitmapSize.Height / 2 );
			GL.End( );
			glControl.End2DGraphics( );
			GL.Disable( EnableCap.Blend );
			GL.Disable( EnableCap.Texture2D );
		}

		private void DrawIntercepts( bool drawCoal )
		{
			// 6 intercepts by default, 12 or 24 with the matching feature. If both features are
			// on, 24 wins because it is checked last.
			int numIntercepts = 6;
			if ( SPFeatures.Allow12Intercepts )
				numIntercepts = 12;
			if ( SPFeatures.Allow24Intercepts )
				numIntercepts = 24;

			for ( int i = 0; i < numIntercepts; i++ )
			{
				// An asterisk marks intercepts flagged in CosmosIntercepts. Intercept 2 becomes
				// "C*".
				string spacer = "";
				if ( _Hole.CosmosIntercepts[i] )
					spacer = "*";

				// The first 12 intercepts map onto the HoleDepth1 range and the rest onto the
				// HorizonInt1 range, so intercept 13 (index 12) uses HorizonInt1 and is labelled
				// "M".
				if( i < 12 )
					DrawIntercept( SPHoleVisibilityType.HoleDepth1 + i, _Hole.Intercepts[i], ( Blast.SPDefaultValues as DefaultValues ).StrataDefinedColours[i],
						( (char)( 'A' + i ) ).ToString() + spacer );
				else
					DrawIntercept( SPHoleVisibilityType.HorizonInt1 + i - 12, _Hole.Intercepts[i], ( Blast.SPDefaultValues as DefaultValues ).StrataDefinedColours[i],
						( ( char )( 'A' + i ) ).ToString() + spacer );
			}

			//draw coal lines
			if ( drawCoal )
			{
				GL.LineWidth( 5 );
				GL.Color3( Color.FromArgb( 20, 20, 20 ) );
				// Horizon i lies between intercept i−1 and intercept i. The loop runs to
				// numIntercepts inclusive so the horizon below the last intercept is included,
				// which needs HorizonIsCoal to have numIntercepts+1 entries.
				for ( int i = 0; i <= numIntercepts; i++ )
				{
					// A negative intercept closes no horizon, so that horizon is skipped. The last
					// horizon has no closing intercept and is never skipped here.
					if ( i < numIntercepts && _Hole.Intercepts[i] < 0 )
						continue;

					if ( BlastContext.Context.SPDefaultValues.HorizonIsCoal[i] )
					{
						// The first horizon starts at the collar and the last ends at the hole
						// length. Both ends are clamped to 0 to Length. With intercepts 2 and 5
						// and coal at i = 1, the line runs from depth 2 to depth 5.
						double top = i == 0 ? -1000 : _Hole.Intercepts[i - 1];
						if ( top < 0 )
							top = 0;
						double bottom = i == numIntercepts ? 1000 : _Hole.Intercepts[i];
						if ( bottom > _Hole.Length )
							bottom = _Hole.Length;
						// A horizon whose top lies below its bottom after clamping draws nothing.
						if ( top > bottom )
							continue;
						T3DVector topCoord = GetPointDownHole( top );
						T3DVector bottomCoord = GetPointDownHole( bottom );

						GL.Disable( EnableCap.DepthTest );
						GL.Begin( PrimitiveType.Lines );
						GL.Vertex3( glControl.WorldToVector3( topCoord ) );
						GL.Vertex3( glControl.WorldToVector3( bottomCoord ) );
						GL.End( );
						GL.Enable( EnableCap.DepthTest );
					}
				}
				GL.LineWidth( 1 );
			}
		}

		private void DrawIntercept( SPHoleVisibilityType interceptType, double depth, Color color, string label )
		{
			// Depths of ±1000 or beyond are treated as unset, and so are positions that come back
			// null.
			if ( Blast.HoleVisibilityMgr.IsVisible( interceptType ) && depth > -1000 && depth < 1000 )
			{
				T3DVector p = GetPointDownHole( depth );
				if ( p != null )
				{
					GL.Color3( glControl.GetColor( color ) );
					glControl.DrawWorldCircleFill( glControl.WorldToVector3( p ), INTERCEPT_RADIUS );

					GL.LineWidth( 2f );
					GL.Begin( PrimitiveType.Lines );
					// A world-space cross with arms of INTERCEPT_RADIUS in X and Y over the filled
					// disc.
					GL.Vertex3( glControl.WorldToVector3( p - new T3DVector( INTERCEPT_RADIUS, 0, 0 ) ) );
					GL.Vertex3( glControl.WorldToVector3( p + new T3DVector( INTERCEPT_RADIUS, 0, 0 ) ) );
					GL.Vertex3( glControl.WorldToVector3( p - new T3DVector( 0, INTERCEPT_RADIUS, 0 ) ) );
					GL.Vertex3( glControl.WorldToVector3( p + new T3DVector( 0, INTERCEPT_RADIUS, 0 ) ) );
					GL.End( );
					GL.LineWidth( 1 );

					if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.InterceptLabels ) )
						DrawInterceptLabel( label, p, color );
				}
			}
		}

		/// <summary>
		/// Virtual so derived views can place or style intercept labels differently. By default the
		/// text is drawn at the world point in the intercept colour.
		/// </summary>
		protected virtual void DrawInterceptLabel( string label, T3DVector p, Color color )
		{
			glControl.DrawString( label, p, glControl.GetColor( color ) );
		}

		/// <summary>
		/// Point at the given depth from collar toward ToePt, found with
		/// T3DVector.FindIntermediateAtStepFull. It ignores deviation data, unlike
		/// _Hole.GetPointDownHole, and DrawIntercept allows it to return null.
		/// </summary>
		private T3DVector GetPointDownHole( double depth )
		{
			return T3DVector.FindIntermediateAtStepFull( _Hole.Coords, _Hole.ToePt, depth );
		}

		/// <summary>
		/// Prints the flag legend with GDI+ for the same scheme priority as the screen legend.
		/// startY is an offset from 5 mm below rect.Top on entry and is set to the next free Y on
		/// return. Errors are logged without sampling.
		/// </summary>
		public static void PrintRenderHoleFlagsLegend( Graphics gr, RectangleF rect, SPBlast Blast, bool blackAndWhite, float fontHeight,
			bool screenPrint, ref int startY)
		{
			try
			{
				// Screen printing uses 1 unit per millimetre. Paper output converts 1 mm to
				// document units.
				float mm = DefaultReportViewport.MMToDocument( 1.0f );
				if ( screenPrint )
					mm = 1.0f;

				float indent = 2 * mm;
				float width = 6 * mm;
				float topEnd = rect.Top + mm * 5 + startY;

				using ( IdentityViewport viewport = new IdentityViewport( ) )
				{
					viewport.TextPrintFont = new Font( viewport.TextPrintFont.FontFamily, fontHeight );
					viewport.BlackAndWhite = blackAndWhite;
					SizeF size = gr.MeasureString("X", viewport.TextPrintFont );
					RectangleF rCircle = new RectangleF( new PointF( rect.Left + indent, topEnd ), new SizeF( size.Height, size.Height ) );
					PointF pText = new PointF( rCircle.Left + rCircle.Width + 2, topEnd );
					// Rows are one text height plus 3 units apart, and the circle is a square one
					// text height wide.
					float inc = size.Height + 3;

					if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseGeneric ) )
					{
						foreach ( SPHoleVisibilityType type in FLAGS )
						{
							PrintRenderHoleStateOneLine( gr, viewport, rCircle, pText, Blast.HoleVisibilityMgr.HoleColors[type],
								Blast.HoleVisibilityMgr.TypeNames[type], viewport.TextPrintFont );
							rCircle.Offset( 0, inc );
							pText.Y += inc;
						}
					}
					else if( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseHoleTypes ) )
					{
						for ( int i = 0; i < CDDefinitions.MAX_HOLE_TYPES; i++ )
						{
							SPHoleVisibilityType type = SPHoleVisibilityType.FlagHoleType0 + i;
							PrintRenderHoleStateOneLine( gr, viewport, rCircle, pText, Blast.HoleVisibilityMgr.HoleColors[type],
								Blast.HoleTypeNames[i], viewport.TextPrintFont );
							rCircle.Offset( 0, inc );
							pText.Y += inc;
						}
					}
					else if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseMaterialTypes ) )
					{
						for ( int i = 0; i < CDDefinitions.MAX_MATERIAL_TYPES; i++ )
						{
							SPHoleVisibilityType type = SPHoleVisibilityType.FlagMaterialType0 + i;
							PrintRenderHoleStateOneLine( gr, viewport, rCircle, pText, Blast.HoleVisibilityMgr.HoleColors[type],
								Blast.SPDefaultValues.MaterialTypes[i], viewport.TextPrintFont );
							rCircle.Offset( 0, inc );
							pText.Y += inc;
						}
					}
					else if ( Blast.HoleVisibilityMgr.IsVisible( SPHoleVisibilityType.FlagsUseEbsExceptions ) )
					{
						foreach ( SPHoleVisibilityType type in EBS_EXCEPTIONS )
						{
							PrintRenderHoleStateOneLine( gr, viewport, rCircle, pText, Blast.HoleVisibilityMgr.HoleColors[type],
								Blast.HoleVisibilityMgr.TypeNames[type], viewport.TextPrintFont );
							rCircle.Offset( 0, inc );
							pText.Y += inc;
						}
					}

					startY = (int) pText.Y;
				}
			}
			catch ( Exception ex )
			{
				AppUtils.LogSession( string.Format( "An error occurred printing the Hole Legend:{0}{1}", Environment.NewLine, ex ) );
			}
		}

		/// <summary>
		/// Prints the three loading-state rows (aqua, green, white) in the same order and with the
		/// same strings as DrawHoleStateLegend, using the same startY handling as
		/// PrintRenderHoleFlagsLegend.
		/// </summary>
		public static void PrintRenderHoleStateLegend( Graphics gr, RectangleF rect, bool blackAndWhite, float fontHeight,
			bool screenPrint, ref int startY )
		{
			try
			{
				float mm = DefaultReportViewport.MMToDocument( 1.0f );
				if ( screenPrint )
					mm = 1.0f;

				float indent = 2 * mm;
				float width = 6 * mm;
				float topEnd = rect.Top + mm * 5 + startY;

				using ( IdentityViewport viewport = new IdentityViewport( ) )
				{
					viewport.TextPrintFont = new Font( viewport.TextPrintFont.FontFamily, fontHeight );
					viewport.BlackAndWhite = blackAndWhite;
					SizeF size = gr.MeasureString( "X", viewport.TextPrintFont );
					RectangleF rCircle = new RectangleF( new PointF( rect.Left + indent, topEnd ), new SizeF( size.Height, size.Height ) );
					PointF pText = new PointF( rCircle.Left + rCircle.Width + 2, topEnd );
					float inc = size.Height + 3;

					PrintRenderHoleStateOneLine( gr, viewport, rCircle, pText, Color.Aqua,
						Hs.stHoleStateLegend6, viewport.TextPrintFont );
					rCircle.Offset( 0, inc );
					pText.Y += inc;

					PrintRenderHoleStateOneLine( gr, viewport, rCircle, pText, Color.Green,
						Hs.stHoleStateLegend9, viewport.TextPrintFont );
					rCircle.Offset( 0, inc );
					pText.Y += inc;

					PrintRenderHoleStateOneLine( gr, viewport, rCircle, pText, Color.White,
						Hs.stHoleStateLegend7, viewport.TextPrintFont );
					rCircle.Offset( 0, inc );
					pText.Y += inc;

					startY = (int)pText.Y;
				}
			}
			catch ( Exception ex )
			{
				AppUtils.LogSession( string.Format( "An error occurred printing the Hole Legend:{0}{1}", Environment.NewLine, ex ) );
			}
		}

		/// <summary>
		/// Prints one legend row: an ellipse filled with the colour after the viewport's
		/// CheckPrintColor adjustment and outlined in black, followed by black text at p2.
		/// </summary>
		private static void PrintRenderHoleStateOneLine( Graphics gr, IScalePrintViewport viewport, RectangleF r1, PointF p2,
			Color color, string s, Font font )
		{
			// The brush is disposed straight after use. The stock Pens and Brushes objects are
			// shared and are not disposed.
			using ( SolidBrush bFill = new SolidBrush( viewport.CheckPrintColor( color ) ) )
			{
				gr.FillEllipse( bFill, r1 );
				gr.DrawEllipse( Pens.Black, r1 );
			}
			gr.DrawString( s, font, Brushes.Black, p2 );
		}
	}
}

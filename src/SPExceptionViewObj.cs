/*
 * Draws one blast hole in an exception-analysis view, colouring or decorating its collar according
 * to the chosen SPHoleException mode, and draws the matching geometry for mouse picking. The
 * constructor fixes the mode, submode, draw flags and display options, and settles whether the
 * collar is drawn as the hole's collar polygon (voronoi) or as a sized circle. Draw walks the
 * DrawElements flags in order: hole marker, track, toe, indicator, then label. The indicator step
 * also leaves the screen point where the label goes, so the label must be drawn last.
 * DrawForPicking mirrors the visible hole features with selection rectangles and GL line strips.
 */
using Adapa;
using Adapa.Utils;
using OpenTK.Graphics.OpenGL;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.HoleTracking;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Galmevo.SPCommon
{
    public partial class SPExceptionViewObj : EVBaseViewObject
    {
        #region Local Variables

        /// <summary>
        /// The hole we're viewing
        /// </summary>
        public SPHole _Hole => Entity as SPHole;

        /// <summary>
        /// Aid for drawing things at sub-metre level
        /// </summary>
        protected float ExceptionCircleMultiplier = 0.0075f;

        /// <summary>
        /// The blast of our hole
        /// </summary>
        protected SPBaseBlast Blast => Entity.Owner as SPBaseBlast;

        /// <summary>
        /// Parallel value to SPHoleException enum. Used to determine factors such as threshold values
        /// </summary>
        private readonly SPHoleException _Mode;

        /// <summary>
        /// Which graph mode of the mode it's using. Used in 'modes with submodes'
        /// </summary>
        private readonly int _SubMode;

        /// <summary>
        /// If we're doing this normally through the exception analyser or through a voronoi mode
        /// </summary>
        private readonly bool _VoronoiMode;

        /// <summary>
        /// If the collar indicator should be replaced by abandoned
        /// </summary>
        private readonly bool _ShowAbandoned;

        /// <summary>
        /// If the collar should instead pile on 'not drilled'
        /// </summary>
        private readonly bool _ShowNotDrilled;

        /// <summary>
        /// If the collar should be instead rendered as a pirple circle due to potential misfire
        /// </summary>
        private readonly bool _ShowPotentialMisfire;

        /// <summary>
        /// Determine what we're going to render out from the hole
        /// </summary>
        private readonly SPExceptionViewObj.DrawElements _DrawElements;

        private readonly string _StrataName = "";

        #endregion Local Variables

        #region Methods

        /// <summary>
        /// New hole and viewer
        /// </summary>
        public SPExceptionViewObj(SPHole entity, IDataView viewer, SPHoleException mode, int submode, bool voronoiMode, bool showAbandoned, bool showNotDrilled, DrawElements drawElements, string strataName, bool showPotentialMisfire)
        {
            Entity = entity;
            Viewer = viewer;
            _Mode = mode;
            _SubMode = submode;
            _DrawElements = drawElements;
            _StrataName = strataName;
            var userSettings = (Blast as SPBlast).UserSettings;
            // Hole state, the drill-phase range, and powder or energy factor in pie mode (setting
            // value 2) always use circles, whatever voronoiMode was passed. For example,
            // voronoiMode true with PowderFactor and ExceptionPowderFactorMode 2 leaves
            // _VoronoiMode false.
            var voronoiModeOverride = _Mode == SPHoleException.HoleState || (_Mode >= SPHoleException.DrillPhaseHoleStatus && _Mode <= SPHoleException.DrillPhaseHolesPerHour) ||
                (_Mode == SPHoleException.PowderFactor && userSettings.ExceptionPowderFactorMode == 2) || (_Mode == SPHoleException.EnergyFactor && userSettings.ExceptionEnergyFactorMode == 2);
            _VoronoiMode = voronoiMode && !voronoiModeOverride;

            // These three flags only steer the indicator branch of Draw; they have no effect on
            // picking.
            _ShowAbandoned = showAbandoned;
            _ShowNotDrilled = showNotDrilled;
            _ShowPotentialMisfire = showPotentialMisfire;
        }

        /// <summary>
        /// Registers this object as the current selection name and then draws every visible hole
        /// feature, so a click on the collar, design collar, grade point or any shown track
        /// resolves to this hole.
        /// </summary>
        public override void DrawForPicking()
        {
            // Where the hole is not present, drawing its circle overflows the stack
            if (Blast == null)
            {
                return;
            }
            // Hidden holes and holes on frozen layers draw nothing and so can never be picked.
            if (!_Hole.IsVisible() || _Hole.Layer.Frozen)
            {
                return;
            }

            //Keep hole selection drawing code
            glControl.AddSelectName(this);

            // The pick square is centred on the actual collar, with side 2 × HOLE_RADIUS pixels,
            // so it stays the same screen size at any zoom. If the point does not project,
            // WorldToGLScreen returns false and no square is drawn.
            if (glControl.WorldToGLScreen(_Hole.Coords, out var scrPt))
            {
                var r = new Rectangle(scrPt.X - HOLE_RADIUS, scrPt.Y - HOLE_RADIUS, HOLE_RADIUS * 2, HOLE_RADIUS * 2);
                glControl.DrawSelectionRectangle(r);
            }

            // Where the hole is not present, drawing its circle overflows the stack
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDesignTrack) && _Hole.DesignCoords != null && _Hole.DesignToe != null)
            {
                // The design track is drawn only when both design collar and design toe exist, as
                // a single segment from one to the other.
                GL.Begin(PrimitiveType.LineStrip);

                GL.Vertex3(glControl.WorldToVector3(_Hole.DesignCoords));
                var toe = _Hole.DesignToe;
                GL.Vertex3(glControl.WorldToVector3(toe));

                GL.End();
            }

            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDeviation) && _Hole.HasBoretrakData())
            {
                // The deviation track starts at the actual collar and then follows every point of
                // the Boretrack polyline in order.
                GL.Begin(PrimitiveType.LineStrip);

                GL.Vertex3(glControl.WorldToVector3(_Hole.Coords));
                foreach (var pt in _Hole.Boretrack.TrakPolyline)
                    GL.Vertex3(glControl.WorldToVector3(pt));

                GL.End();
            }

            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.DippedTrack))
            {
                // A dipped track is drawn only once a measured length is known; it runs from the
                // collar to ToePt.
                if (_Hole.MeasuredLength.HasValue)
                {
                    GL.Begin(PrimitiveType.LineStrip);

                    GL.Vertex3(glControl.WorldToVector3(_Hole.Coords));
                    var toe = _Hole.ToePt;
                    GL.Vertex3(glControl.WorldToVector3(toe));

                    GL.End();
                }
            }

            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleCollar))
            {
                // This falls back to the actual collar when there are no design coordinates, so
                // the design-collar square then overlaps the actual-collar one.
                var designPt = _Hole.DesignCoords ?? _Hole.Coords;
                if (glControl.WorldToGLScreen(designPt, out scrPt))
                {
                    var r = new Rectangle(scrPt.X - HOLE_RADIUS, scrPt.Y - HOLE_RADIUS, HOLE_RADIUS * 2, HOLE_RADIUS * 2);
                    glControl.DrawSelectionRectangle(r);
                }
            }

            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.ActualHoleCollar))
            {
                if (glControl.WorldToGLScreen(_Hole.Coords, out scrPt))
                {
                    var r = new Rectangle(scrPt.X - HOLE_RADIUS, scrPt.Y - HOLE_RADIUS, HOLE_RADIUS * 2, HOLE_RADIUS * 2);
                    glControl.DrawSelectionRectangle(r);
                }
            }

            // GradePt is projected component by component; if it is off-screen, nothing is drawn
            // for it.
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.GradePoint) && glControl.WorldToGLScreen(_Hole.GradePt.X, _Hole.GradePt.Y, _Hole.GradePt.Z, out scrPt))
            {
                var r = new Rectangle(scrPt.X - HOLE_RADIUS, scrPt.Y - HOLE_RADIUS, HOLE_RADIUS * 2, HOLE_RADIUS * 2);
                glControl.DrawSelectionRectangle(r);
            }

            // The as-drilled state is looked up even when its track is hidden; the track is drawn
            // only if the state is non-null.
            var asDrilled = _Hole.LoadingTracking.GetAsDrilledState();
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDrilledTrack) && asDrilled != null)
            {
                GL.Begin(PrimitiveType.LineStrip);

                GL.Vertex3(glControl.WorldToVector3(asDrilled.Coords));
                GL.Vertex3(glControl.WorldToVector3(asDrilled.ToePt));

                GL.End();
            }
        }

        /// <summary>
        /// This only comes into effect when we are not drawing voronoi
        /// </summary>
        private void DrawToeIndicator()
        {
            // This returns at once unless _VoronoiMode is set, so the toe outline only appears in
            // voronoi mode. It also needs the owner to be an SPBlast and VolumeCalc to give a toe
            // polygon.
            if (!_VoronoiMode)
                return;
            var blast = _Hole.Owner as SPBlast;
            if (blast == null)
                return;
            var pts = blast.VolumeCalc.GetActualToePolygon(_Hole);
            if (pts == null)
                return;
            // The toe polygon is drawn unfilled in the layer colour, so it does not cover the
            // filled collar polygon.
            glControl.DrawUnfilledPolygon(pts.ToList(), glControl.GetColor(_Hole.Layer.LayerColor));
        }

        /// <summary>
        /// Shorthand that draws the collar at the hole's actual coordinates, with the layer colour
        /// as border.
        /// </summary>
        private void DrawCollarIndicator(float radius, Color fillColor)
        {
            DrawCollarIndicator(_Hole.Coords, radius, _Hole.Layer.LayerColor, fillColor);
        }

        /// <summary>
        /// In voronoi mode this fills the hole's collar polygon from VolumeCalc. It falls back to a
        /// circle of radius metres around coords when the owner is not an SPBlast or no polygon is
        /// returned. In both cases the fill uses COLLAR_INDICATOR_ALPHA and the border stays
        /// opaque.
        /// </summary>
        private void DrawCollarIndicator(T3DVector coords, float radius, Color borderColor, Color fillColor)
        {
            if (_VoronoiMode)
            {
                var blast = _Hole.Owner as SPBlast;
                if (blast != null)
                {
                    var pts = blast.VolumeCalc.GetActualCollarPolygon(_Hole);
                    if (pts != null)
                    {
                        glControl.DrawFilledConvexPolygon(pts.ToList(), glControl.GetColor(borderColor), Color.FromArgb(COLLAR_INDICATOR_ALPHA, glControl.GetColor(fillColor)));
                        // This return stops the fallback circle from also being drawn over the
                        // polygon.
                        return;
                    }
                }
            }
            glControl.DrawSmoothWorldCircleFillBound(glControl.WorldToVector3(coords), radius, glControl.GetColor(borderColor), Color.FromArgb(COLLAR_INDICATOR_ALPHA, glControl.GetColor(fillColor)));
        }

        /// <summary>
        /// Only display the text
        /// </summary>
        public void DrawLabel()
        {
            // The success flag from WorldToGLScreen is ignored here, so the text is drawn even
            // when the collar does not project.
            glControl.WorldToGLScreen(_Hole.Coords, out var scrPt);
            var exceptionText = _Hole.GetExceptionLegendText(glControl.GetColor(Color.Black), glControl.BackColor, (int)_Mode, _SubMode);
            if (!_VoronoiMode)
            {
                // Outside voronoi mode the label moves below the indicator circle. For example, 20
                // pixels per metre with an indicator size of 1.5 gives radiusPixels 30, an offset
                // of 25 pixels.
                var size = (float)(Blast as SPBlast).UserSettings.ExceptionIndicatorSize;
                var radiusPixels = Convert.ToInt32(glControl.PixelsPerMetre() * size);
                scrPt.Offset(0, radiusPixels - 5);
            }
            exceptionText.Draw(glControl, scrPt);
        }

        /// <summary>
        /// Draws the parts chosen in _DrawElements, in this order: hole marker, track, toe, collar
        /// indicator, label. Each indicator branch sets scrPt to where the label should go. The
        /// &amp;= with WorldToGLScreen stops the label when the collar falls off-screen.
        /// </summary>
        public override void Draw(Set<ViewObjectMode> mode)
        {
            if (Blast == null) return;

            var userSettings = (Blast as SPBlast).UserSettings;
            // In voronoi mode the collar is a polygon, so the multiplier is 1 metre. Otherwise it
            // is the user's ExceptionIndicatorSize in metres. holeSize is the diameter in pixels
            // and radiusPixels the radius; at 20 pixels per metre and size 1, that gives 40 and
            // 20.
            var indicatorMultiplier = _VoronoiMode ? 1.0f : (float)(Blast as SPBlast).UserSettings.ExceptionIndicatorSize;
            var holeSize = Convert.ToSingle(glControl.PixelsPerMetre() * indicatorMultiplier * 2);
            var holeRect = new SizeF(holeSize, holeSize);
            var radiusPixels = Convert.ToInt32(glControl.PixelsPerMetre() * indicatorMultiplier);

            var scrPt = Point.Empty;
            var drawLabel = _DrawElements.HasFlag(DrawElements.Label);
            var vorMode = _VoronoiMode;
            // The small fixed-size hole marker and the toe outline are only drawn in voronoi mode.
            // The track is drawn in both modes.
            if (_DrawElements.HasFlag(DrawElements.Collar) && vorMode)
                DrawHole(_Hole.Coords);
            if (_DrawElements.HasFlag(DrawElements.Track))
                DrawHoleTrack();
            if (_DrawElements.HasFlag(DrawElements.Toe) && vorMode)
                DrawToeIndicator();
            if (_DrawElements.HasFlag(DrawElements.Indicator))
            {
                // notDone is set when an abandoned or not-drilled hole has already been handled,
                // and it skips the exception colouring below.
                var notDone = false;
                if (!vorMode)
                {
                    // Outside voronoi mode the order of checks is: shown not-drilled bitmap first,
                    // then shown abandoned bitmap, then, only when neither option is on, the
                    // generic state bitmap for any abandoned or not-drilled hole. If one option is
                    // on but the hole has the other state, none of these match and the hole falls
                    // through to exception colouring.
                    if (_ShowNotDrilled && _Hole.NotDrilled)
                    {
                        DrawBitmap3D(glControl, _Hole.Coords, indicatorMultiplier, _Hole.GetNotDrilledStateIndex());
                        drawLabel &= glControl.WorldToGLScreen(_Hole.Coords, out scrPt);
                        if (drawLabel)
                            scrPt.Offset(0, radiusPixels - 5);
                        notDone = true;
                    }
                    else if (_ShowAbandoned && _Hole.IsAbandoned)
                    {
                        DrawBitmap3D(glControl, _Hole.Coords, indicatorMultiplier, _Hole.GetAbandonedStateIndex());
                        drawLabel &= glControl.WorldToGLScreen(_Hole.Coords, out scrPt);
                        if (drawLabel)
                            scrPt.Offset(0, radiusPixels - 5);
                        notDone = true;
                    }
                    else if (!_ShowAbandoned && !_ShowNotDrilled && (_Hole.IsAbandoned || _Hole.NotDrilled))
                    {
                        DrawBitmap3D(glControl, _Hole.Coords, indicatorMultiplier, _Hole.GetCosmosStateIndex());
                        drawLabel &= glControl.WorldToGLScreen(_Hole.Coords, out scrPt);
                        if (drawLabel)
                            scrPt.Offset(0, radiusPixels - 5);
                        notDone = true;
                    }
                }
                else if (_Hole.IsAbandoned || _Hole.NotDrilled)
                {
                    drawLabel &= glControl.WorldToGLScreen(_Hole.Coords, out scrPt);
                    if (drawLabel)
                        scrPt.Offset(0, radiusPixels - 5);
                    notDone = true;
                }
                
                if (!notDone)
                {
                    // A HoleException of zero or less means no exception. Such holes get the
                    // background-coloured collar in the else branch at the end.
                    if (_Hole.HoleException > 0)
                    {
                        glControl.SetBlendOn();
                        if (_Mode == SPHoleException.LoadingAccuracy || _Mode == SPHoleException.LoadingAccuracyMass)
                        {
                            // CountBits decides the layout. A result of 1 gives a plain collar in
                            // loading colour 0. Any other count gives a pie with that many slices,
                            // coloured by GetLoadingExceptionColor for indices 0 to numBits−1 and
                            // outlined in black.
                            var numBits = CountBits(_Hole.HoleException);
                            if (numBits == 1)
                                DrawCollarIndicator(indicatorMultiplier, _Hole.GetLoadingExceptionColor(0));
                            else
                                glControl.DrawPie(_Hole.Coords, indicatorMultiplier, numBits,
                                    Enumerable.Range(0, numBits).Select(x => _Hole.GetLoadingExceptionColor(x)).ToArray(),
                                    Color.Black);
                            drawLabel &= glControl.WorldToGLScreen(_Hole.Coords, out scrPt);
                            // Unlike most branches, this offset is applied even when drawLabel is
                            // already false; scrPt is then unused.
                            scrPt.Offset(0, radiusPixels - 5);
                        }
                        else if (_Mode == SPHoleException.HoleState)
                        {
                            // Hole state draws a screen-space bitmap chosen by
                            // GetCosmosStateIndex, sized by holeRect. Prepare2DGraphics and
                            // End2DGraphics must bracket it. The label then goes half the bitmap
                            // height minus 5 below the centre.
                            glControl.Prepare2DGraphics();
                            DrawBitmap(glControl, _Hole.Coords, holeRect, _Hole.GetCosmosStateIndex());
                            glControl.End2DGraphics();
                            drawLabel &= glControl.WorldToGLScreen(_Hole.Coords, out scrPt);
                            if (drawLabel)
                                scrPt.Offset(0, Convert.ToInt32(holeSize) / 2 - 5);
                        }
                        else if (_Mode >= SPHoleException.DrillPhaseHoleStatus && _Mode <= SPHoleException.DrillPhaseHolesPerHour)
                        {
                            // For drill-phase modes, HoleException itself is the bitmap index, not
                            // a bit count.
                            int numBits = _Hole.HoleException;
                            if (numBits != -1)
                            {
                                glControl.Prepare2DGraphics();
                                DrawBitmap(glControl, _Hole.Coords, holeRect, numBits);
                                glControl.End2DGraphics();
                                drawLabel &= glControl.WorldToGLScreen(_Hole.Coords, out scrPt);
                                if (drawLabel)
                                    scrPt.Offset(0, Convert.ToInt32(holeSize) / 2 - 5);
                            }
                        }
                        else if (_Mode == SPHoleException.DrillingBearing)
                        {
                            // The collar is filled with the background colour so the bearing arrow
                            // stands out. A zero Angle passes null instead of Bearing.
                            DrawCollarIndicator(indicatorMultiplier, glControl.GetBackgroundColor());
                            DrawBearingIndicator(_Hole.Coords, indicatorMultiplier, Color.Black, _Hole.Angle == 0d ? (double?)null : _Hole.Bearing);
                            drawLabel &= glControl.WorldToGLScreen(_Hole.Coords, out scrPt);
                            scrPt.Offset(0, radiusPixels - 5);
                        }
                        else if (_Mode == SPHoleException.PowderFactor)
                        {
                            // Mode 0 colours the collar from DesignPowderFactor and mode 1 from
                            // ActualPowderFactor, each placed between the user's min and max on
                            // ExceptionColoursBlastIQ. Any other mode draws a two-slice pie
                            // holding both values.
                            var actualPowderFactor = _Hole.DesignPowderFactor();
                            var reportedPowderFactor = _Hole.ActualPowderFactor();
                            if (userSettings.ExceptionPowderFactorMode == 0)
                            {
                                DrawCollarIndicator(indicatorMultiplier, GetColorFromRange(userSettings.ExceptionPowderFactorMin, userSettings.ExceptionPowderFactorMax,
                                    actualPowderFactor, BaseHole.ExceptionColoursBlastIQ));
                            }
                            else if (userSettings.ExceptionPowderFactorMode == 1)
                            {
                                DrawCollarIndicator(indicatorMultiplier, GetColorFromRange(userSettings.ExceptionPowderFactorMin, userSettings.ExceptionPowderFactorMax,
                                    reportedPowderFactor, BaseHole.ExceptionColoursBlastIQ));
                            }
                            else
                            {
                                glControl.DrawPie(_Hole.Coords, indicatorMultiplier, 2,
                                    new Color[] {
                                         Color.FromArgb(COLLAR_INDICATOR_ALPHA, GetColorFromRange(userSettings.ExceptionPowderFactorMin, userSettings.ExceptionPowderFactorMax, actualPowderFactor, BaseHole.ExceptionColoursBlastIQ))
                                        ,Color.FromArgb(COLLAR_INDICATOR_ALPHA, GetColorFromRange(userSettings.ExceptionPowderFactorMin, userSettings.ExceptionPowderFactorMax, reportedPowderFactor, BaseHole.ExceptionColoursBlastIQ)),
                                    },
                                    Color.Black);
                            }

                            drawLabel &= glControl.WorldToGLScreen(_Hole.Coords, out scrPt);
                            scrPt.Offset(0, radiusPixels - 5);
                        }
                        else if (_Mode == SPHoleException.EnergyFactor)
                        {
                            // Same three-way choice as the powder factor branch, using the energy
                            // factor values and the energy min and max settings.
                            var actualEnergyFactor = _Hole.DesignEnergyFactor();
                            var reportedEnergyFactor = _Hole.ActualEnergyFactor();
                            if (userSettings.ExceptionEnergyFactorMode == 0)
                            {
                                DrawCollarIndicator(indicatorMultiplier, GetColorFromRange(userSettings.ExceptionEnergyFactorMin, userSettings.ExceptionEnergyFactorMax,
                                    actualEnergyFactor, BaseHole.ExceptionColoursBlastIQ));
                            }
                            else if (userSettings.ExceptionEnergyFactorMode == 1)
                            {
                                DrawCollarIndicator(indicatorMultiplier, GetColorFromRange(userSettings.ExceptionEnergyFactorMin, userSettings.ExceptionEnergyFactorMax,
                                    reportedEnergyFactor, BaseHole.ExceptionColoursBlastIQ));
                            }
                            else
                            {
                                glControl.DrawPie(_Hole.Coords, indicatorMultiplier, 2,
                                    new Color[] {
                                         Color.FromArgb(COLLAR_INDICATOR_ALPHA, GetColorFromRange(userSettings.ExceptionEnergyFactorMin, userSettings.ExceptionEnergyFactorMax, actualEnergyFactor, BaseHole.ExceptionColoursBlastIQ))
                                        ,Color.FromArgb(COLLAR_INDICATOR_ALPHA, GetColorFromRange(userSettings.ExceptionEnergyFactorMin, userSettings.ExceptionEnergyFactorMax, reportedEnergyFactor, BaseHole.ExceptionColoursBlastIQ)),
                                    },
                                    Color.Black);
                            }

                            drawLabel &= glControl.WorldToGLScreen(_Hole.Coords, out scrPt);
                            scrPt.Offset(0, radiusPixels - 5);
                        }
                        else
                        {
                            // Every other mode uses the hole's own exception colour for that mode.
                            // Temperature adds a trend marker, and XY drilling variance adds a
                            // design point.
                            var exceptionCol = _Hole.ExceptionColour((int)_Mode);
                            DrawCollarIndicator(indicatorMultiplier, exceptionCol);
                            drawLabel &= glControl.WorldToGLScreen(_Hole.Coords, out scrPt);
                            scrPt.Offset(0, radiusPixels - 5);
                            if (_Mode == SPHoleException.TemperatureAll)
                                DrawTrendIndicator(_Hole.Coords, radiusPixels, Color.Black, _Hole.ExceptionTrend((int)_Mode));
                            if (_Mode == SPHoleException.DrillingVarianceXY)
                            {
                                if (_Hole.DesignCoords != null && _Hole.DesignToe != null)
                                {
                                    // The design collar is marked when either the collar or the
                                    // tolerance option is on; otherwise the design toe is marked.
                                    var designPt = (Blast as SPBlast).UserSettings.ExceptionDrillingVarianceCollar ||
                                        (Blast as SPBlast).UserSettings.ExceptionDrillingVarianceUseTolerances ?
                                        _Hole.DesignCoords : _Hole.DesignToe;
                                    DrawDesignPoint(designPt);
                                }
                            }
                        }
                        glControl.SetBlendOff();
                    }
                    else
                    {
                        // For hole state and drill-phase modes with no exception, the empty circle
                        // shrinks to 26/32 of the bitmap size used above. For example, holeSize 40
                        // gives size 32.5 and radiusPixels 16, which is then turned back into
                        // metres for the circle.
                        if (_Mode == SPHoleException.HoleState || (_Mode >= SPHoleException.DrillPhaseHoleStatus && _Mode <= SPHoleException.DrillPhaseHolesPerHour))
                        {
                            var size = holeSize * 26f / 32f;
                            radiusPixels = Convert.ToInt32(size / 2);
                            indicatorMultiplier = Convert.ToSingle(radiusPixels / glControl.PixelsPerMetre());
                        }
                        // Holes with no exception still get a collar, filled with the background
                        // colour, so they stay visible and pickable.
                        DrawCollarIndicator(indicatorMultiplier, glControl.GetBackgroundColor());
                        drawLabel &= glControl.WorldToGLScreen(_Hole.Coords, out scrPt);
                        scrPt.Offset(0, radiusPixels - 5);
                    }
                }
            }
            // The legend text is built with black, mapped through the control, on the control's
            // back colour, for the current mode and submode.
            if (drawLabel)
            {
                var exceptionText = _Hole.GetExceptionLegendText(glControl.GetColor(Color.Black), glControl.BackColor, (int)_Mode, _SubMode);
                exceptionText.Draw(glControl, scrPt);
            }
        }

        public override void ShowSelection()
        {
            // The grip sits on the actual collar; the layer's Locked flag is passed through to how
            // the grip is drawn.
            glControl.DrawGrip(_Hole.Coords, Entity.Layer.Locked);
        }

        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
        }

        public override void DrawDragOutline(T3DVector offset)
        {
        }

        public override void GetExtents(T3DRectPrism rect)
        {
            // Only the actual collar goes into the extents, so tracks, toes and design points are
            // not part of them.
            rect.Include(_Hole.Coords);
        }

        #endregion Methods

        /// <summary>
        /// Draws a circle of HOLE_RADIUS screen pixels around the projected point, so its size
        /// ignores zoom; nothing is drawn when the point does not project. The 2D begin and end
        /// calls always run as a pair, whether or not it does.
        /// </summary>
        private void DrawHole(T3DVector p)
        {
            glControl.Prepare2DGraphics();

            if (glControl.WorldToGLScreen(p.X, p.Y, p.Z, out var scrPt))
            {
                glControl.DrawCircle2D(scrPt.X, scrPt.Y, HOLE_RADIUS);
            }

            glControl.End2DGraphics();
        }
    }
}

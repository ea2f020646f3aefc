/*
 * Renders one blast hole in a fragmentation view with OpenGL. Draw paints a small collar marker,
 * design and actual tracks, a Voronoi toe outline and a translucent collar indicator, choosing
 * parts from the DrawElements flags and from the display options fixed at construction.
 * DrawForPicking emits simpler geometry under this object's select name so clicks can find the
 * hole. Both methods read the owning blast's HoleVisibilityMgr to decide which tracks appear, and
 * both return at once when the owner is not an SPBaseBlast. DrawLabel is public and is not called
 * by Draw, so callers draw labels in their own pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Galmevo.EVLibrary;
using Galmevo.CommonDesign;
using OpenTK.Graphics.OpenGL;
using Adapa.Utils;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
    public class SPFragmentationHoleViewObj : EVBaseViewObject
    {
        /// <summary>
        /// Bit flags that can be combined with |; All is 0x1F, the five single bits from Collar to
        /// Label set together.
        /// </summary>
        [Flags]
        public enum DrawElements
        {
            None = 0x0000,
            Collar = 0x0001,
            Track = 0x0002,
            Indicator = 0x0004,
            Toe = 0x0008,
            Label = 0x0010,
            All = 0x001F,
        }

        public enum TrendLine
        {
            None = 0,
            Up = 1,
            Level = 2,
            Down = 3,
        }

        public static int LEGEND_LINE_HEIGHT = 15;

        #region ────────[ Private data ]────────
        /// <summary>
        /// Size in screen pixels, not metres. It gives 6x6 pick rectangles, the 3 px collar circle,
        /// the 2 px toe point (2*3-4) and, through 0.8 of it, the charge cone radius.
        /// </summary>
        private static readonly int HOLE_RADIUS = 3;
        /// <summary>
        /// Alpha out of 255 applied to the fill colour of the collar indicator, leaving the border
        /// colour opaque.
        /// </summary>
        private static readonly int COLLAR_INDICATOR_ALPHA = 205;

        /// <summary>
        /// In Voronoi mode the indicator and toe come from VolumeCalc polygons, and the indicator
        /// size is fixed at 1 instead of the user setting.
        /// </summary>
        private readonly bool _VoronoiMode;
        private readonly Color _CollarColour;
        /// <summary>
        /// When either of these is false, holes in the matching state (abandoned or not drilled)
        /// lose their track and indicator and draw only the small collar circle.
        /// </summary>
        private readonly bool _ShowAbandoned;
        private readonly bool _ShowNotDrilled;
        private readonly DrawElements _DrawElements;
        #endregion

        #region ────────[ Public properties ]────────
        /// <summary>
        /// Cast with as, so this is null unless Entity is an SPHole; the constructor only accepts
        /// an SPHole.
        /// </summary>
        public SPHole _Hole
        {
            get
            {
                return Entity as SPHole;
            }
        }

        /// <summary>
        /// Null when the entity has no owner or the owner is not an SPBaseBlast. The drawing
        /// methods treat null as a signal to draw nothing.
        /// </summary>
        protected SPBaseBlast Blast
        {
            get { return Entity.Owner as SPBaseBlast; }
        }

        protected float ExceptionCircleMultiplier = 0.0075f;
        #endregion

        #region ────────[ Constructors ]────────
        /// <summary>
        /// All options are stored in readonly fields, so a change of display option needs a new
        /// view object.
        /// </summary>
        public SPFragmentationHoleViewObj(SPHole entity, IDataView viewer, bool voronoiMode, bool showAbandoned, bool showNotDrilled, DrawElements drawElements, Color color)
        {
            Entity = entity;
            Viewer = viewer;
            _DrawElements = drawElements;
            _CollarColour = color;
            _VoronoiMode = voronoiMode;
            _ShowAbandoned = showAbandoned;
            _ShowNotDrilled = showNotDrilled;
        }
        #endregion

        #region ────────[ IViewObject methods ]────────

        #region ────────[ DrawForPicking ]────────
        /// <summary>
        /// After AddSelectName, each primitive drawn here is tagged with this object for
        /// hit-testing. No colours or line styles are set, only geometry that mirrors the visible
        /// parts.
        /// </summary>
        public override void DrawForPicking()
        {
            if (Blast == null)
                return;

            // Hidden holes and holes on frozen layers are never pickable.
            if (!_Hole.IsVisible() || _Hole.Layer.Frozen)
                return;

            glControl.AddSelectName(this, null);

            Point p;

            // The rectangle is added only when the screen conversion reports success.
            if (glControl.WorldToGLScreen(_Hole.Coords, out p))
            {
                // Centred square: p = (100, 50) gives a rectangle at (97, 47) sized 6x6.
                Rectangle holeRect = new Rectangle(p.X - HOLE_RADIUS, p.Y - HOLE_RADIUS, HOLE_RADIUS * 2, HOLE_RADIUS * 2);
                glControl.DrawSelectionRectangle(holeRect);
            }

            // Both ends of the design track must exist before the line is drawn.
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDesignTrack) && _Hole.DesignCoords != null && _Hole.DesignToe != null)
            {
                GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.LineStrip);
                GL.Vertex3(glControl.WorldToVector3(_Hole.DesignCoords));
                T3DVector t = _Hole.DesignToe;
                GL.Vertex3(glControl.WorldToVector3(t));
                GL.End();
            }

            // The deviation strip starts at the actual collar and then follows every boretrack
            // polyline point.
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDeviation) && _Hole.HasBoretrakData())
            {
                GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.LineStrip);
                GL.Vertex3(glControl.WorldToVector3(_Hole.Coords));

                foreach (T3DVector pt in _Hole.Boretrack.TrakPolyline)
                    GL.Vertex3(glControl.WorldToVector3(pt));

                GL.End();
            }

            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.DippedTrack) )
            {
                // The dipped track, from the collar to ToePt, exists only once a measured length
                // is recorded.
                if (_Hole.MeasuredLength != null)
                {
                    GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.LineStrip);
                    GL.Vertex3(glControl.WorldToVector3(_Hole.Coords));
                    T3DVector t = _Hole.ToePt;
                    GL.Vertex3(glControl.WorldToVector3(t));
                    GL.End();
                }
            }
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleCollar))
            {
                // Uses the actual collar when there is no design collar.
                if (glControl.WorldToGLScreen(_Hole.DesignCoords ?? _Hole.Coords, out p))
                {
                    Rectangle collarRectangle = new Rectangle(p.X - HOLE_RADIUS, p.Y - HOLE_RADIUS, HOLE_RADIUS * 2, HOLE_RADIUS * 2);
                    glControl.DrawSelectionRectangle(collarRectangle);
                }
            }
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.ActualHoleCollar))
            {
                if (glControl.WorldToGLScreen(_Hole.Coords, out p))
                {
                    Rectangle collarRectangle = new Rectangle(p.X - HOLE_RADIUS, p.Y - HOLE_RADIUS, HOLE_RADIUS * 2, HOLE_RADIUS * 2);
                    glControl.DrawSelectionRectangle(collarRectangle);
                }
            }

            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.GradePoint))
            {
                if (glControl.WorldToGLScreen(_Hole.GradePt.X, _Hole.GradePt.Y, _Hole.GradePt.Z, out p))
                {
                    Rectangle gradePtRectangle = new Rectangle(p.X - HOLE_RADIUS, p.Y - HOLE_RADIUS, HOLE_RADIUS * 2, HOLE_RADIUS * 2);
                    glControl.DrawSelectionRectangle(gradePtRectangle);
                }
            }

            // May be null, in which case the drilled track is not pickable.
            var drilledState = _Hole.LoadingTracking.GetAsDrilledState();
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDrilledTrack) && drilledState != null)
            {
                GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.LineStrip);
                GL.Vertex3(glControl.WorldToVector3(drilledState.Coords));
                GL.Vertex3(glControl.WorldToVector3(drilledState.ToePt));
                GL.End();
            }
        }
        #endregion

        #region ────────[ Draw ]────────
        /// <summary>
        /// Parts are drawn in a fixed order: collar circle, track, toe outline, then indicator. The
        /// early return inside the indicator branch comes last, so it cannot suppress the other
        /// parts.
        /// </summary>
        public override void Draw(Set<ViewObjectMode> mode)
        {
            if (Blast == null)
                return;

            SPUserSettings UserSettings = (Blast as SPBlast).UserSettings;
            // Size in world units: 1 in Voronoi mode, otherwise the blast's
            // FragmentationIndicatorSize setting.
            float indicatorSize = _VoronoiMode ? 1.0f : (float)(Blast as SPBlast).UserSettings.FragmentationIndicatorSize;
            float diameterInPixels = Convert.ToSingle(glControl.PixelsPerMetre() * indicatorSize * 2.0f);
            SizeF indicatorSizeInPixels = new SizeF(diameterInPixels, diameterInPixels);
            int indicatorRadiusPixels = Convert.ToInt32(glControl.PixelsPerMetre() * indicatorSize);

            Point holePos = Point.Empty;

            // && binds tighter than ||, so this reads Voronoi or (abandoned and hidden) or (not
            // drilled and hidden). Example: in normal mode an abandoned hole with _ShowAbandoned
            // false gives true, so it gets the small circle and skips the indicator. A visible
            // hole in normal mode gives false and shows only the indicator.
            bool flag = (_VoronoiMode || (_Hole.IsAbandoned && !_ShowAbandoned || _Hole.NotDrilled && !_ShowNotDrilled));

            if (_DrawElements.HasFlag(DrawElements.Collar) && flag)
                DrawHole(_Hole.Coords);

            if (_DrawElements.HasFlag(DrawElements.Track))
                DrawHoleTrack();

            // Toe polygons exist only in Voronoi mode.
            if (_DrawElements.HasFlag(DrawElements.Toe) && _VoronoiMode)
                DrawToeIndicator();

            if (_DrawElements.HasFlag(DrawElements.Indicator))
            {
                // Holes in a hidden state stop here, before blending is switched on.
                if ((_Hole.IsAbandoned && !_ShowAbandoned) || _Hole.NotDrilled && !_ShowNotDrilled)
                    return;

                // Blending lets the alpha 205 fill show what lies beneath. It is switched off
                // again so the blend state does not carry into other drawing.
                glControl.SetBlendOn();

                DrawCollarIndicator(indicatorSize, _CollarColour);

                glControl.SetBlendOff();
            }
        }
        #endregion

        #region ────────[ DrawToeIndicator ]────────
        /// <summary>
        /// Outlines the actual toe polygon from the blast's VolumeCalc in the layer colour. It
        /// draws nothing if the owner is not an SPBlast or no polygon is returned.
        /// </summary>
        void DrawToeIndicator()
        {
            if (_VoronoiMode)
            {
                SPBlast blast = Entity.Owner as SPBlast;
                if (blast != null)
                {
                    var pts = blast.VolumeCalc.GetActualToePolygon(_Hole);
                    if (pts != null)
                        glControl.DrawUnfilledPolygon(pts.ToList(), glControl.GetColor(_Hole.Layer.LayerColor));
                }
            }
        }
        #endregion

        #region ────────[ DrawCollarIndicator ]────────
        /// <summary>
        /// Uses the actual collar position and the layer colour as the border.
        /// </summary>
        void DrawCollarIndicator(float radius, Color fillColor)
        {
            DrawCollarIndicator(_Hole.Coords, radius, _Hole.Layer.LayerColor, fillColor);
        }
        #endregion

        #region ────────[ DrawCollarIndicator ]────────
        /// <summary>
        /// In Voronoi mode with a polygon available, it fills that convex polygon and returns.
        /// Otherwise it falls back to a world-space circle of the given radius around coords. Both
        /// shapes use the same border colour and the same alpha-205 fill.
        /// </summary>
        void DrawCollarIndicator(T3DVector coords, float radius, Color borderColor, Color fillColor)
        {
            if (_VoronoiMode)
            {
                SPBlast blast = Entity.Owner as SPBlast;
                if (blast != null)
                {
                    IEnumerable<T3DVector> pts = blast.VolumeCalc.GetCollarPolygon(_Hole);
                    if (pts != null)
                    {
                        glControl.DrawFilledConvexPolygon(pts.ToList(), glControl.GetColor(borderColor), Color.FromArgb(COLLAR_INDICATOR_ALPHA, glControl.GetColor(fillColor)));
                        return;
                    }
                }
            }

            glControl.DrawSmoothWorldCircleFillBound(glControl.WorldToVector3(coords), radius, glControl.GetColor(borderColor), Color.FromArgb(COLLAR_INDICATOR_ALPHA, glControl.GetColor(fillColor)));
        }
        #endregion

        #region ────────[ DrawLabel ]────────
        /// <summary>
        /// Places the two text blocks around the collar's screen position. Outside Voronoi mode the
        /// anchor is first shifted in y by the exception indicator size in pixels minus 5. Example:
        /// ExceptionIndicatorSize 0.5 at 20 px/m gives 10 px and a shift of 5. A hole in a hidden
        /// state uses HOLE_RADIUS instead, giving 3 - 5 = -2.
        /// </summary>
        public void DrawLabel()
        {
            Point holePos;
            glControl.WorldToGLScreen(_Hole.Coords, out holePos);

            if (!_VoronoiMode)
            {
                float realIndicatorSize = (float)(Blast as SPBlast).UserSettings.ExceptionIndicatorSize;

                int pxIndicatorSize = ((_Hole.IsAbandoned && !_ShowAbandoned) || (_Hole.NotDrilled && !_ShowNotDrilled)) ? HOLE_RADIUS : Convert.ToInt32(glControl.PixelsPerMetre() * realIndicatorSize);
                holePos.Offset(0, pxIndicatorSize - 5);
            }

            // Go by the values, not the names: blackColor holds converted Blue. The argument order
            // of GetLeftTextBlock decides which role each colour plays.
            var realBackColor = glControl.GetColor(Color.Black);
            var blackColor = glControl.GetColor(Color.Blue);
            var purpleColor = glControl.GetColor(Color.Purple);
            var redColor = glControl.GetColor(Color.Red);

            TextBlock leftLabel = _Hole.GetLeftTextBlock(realBackColor, glControl.BackColor, blackColor, purpleColor, redColor);

            realBackColor = glControl.GetColor(Color.Black);
            TextBlock rightLabel = _Hole.GetRightTextBlock(realBackColor, glControl.BackColor, glControl.GetColor(Color.Blue));

            SizeF letterSize = glControl.MeasureString("A").Size;

            // Half the letter width times TextXOffset. Example: width 8 and TextXOffset 3 give 12.
            // The left block uses +12 and the right block uses -12, which places them on opposite
            // sides of the anchor.
            int centerTextWidth = Convert.ToInt32(letterSize.Width * Convert.ToSingle(Blast.HoleVisibilityMgr.TextXOffset) / 2.0);
            int centerTextHeight = Convert.ToInt32(letterSize.Height * Convert.ToSingle(Blast.HoleVisibilityMgr.TextYOffset) / 2.0);

            leftLabel.Draw(glControl, holePos, centerTextWidth, centerTextHeight, Blast.HoleVisibilityMgr.TextAngle);
            rightLabel.Draw(glControl, holePos, -centerTextWidth, centerTextHeight, Blast.HoleVisibilityMgr.TextAngle);
        }
        #endregion

        #region ────────[ ShowSelection ]────────
        /// <summary>
        /// The grip sits at the actual collar, and the layer's lock state is passed through to it.
        /// </summary>
        public override void ShowSelection()
        {
            glControl.DrawGrip(_Hole.Coords, Entity.Layer.Locked);
        }
        #endregion

        #region ────────[ DrawStretchOutline ]────────
        /// <summary>
        /// No outline is drawn while stretching a hole.
        /// </summary>
        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
        }
        #endregion

        #region ────────[ DrawDragOutline ]────────
        /// <summary>
        /// No outline is drawn while dragging a hole.
        /// </summary>
        public override void DrawDragOutline(T3DVector offset)
        {
        }
        #endregion

        #region ────────[ GetExtents ]────────
        /// <summary>
        /// Only the actual collar counts toward the extents, so toes, tracks and indicators outside
        /// it are not included.
        /// </summary>
        public override void GetExtents(T3DRectPrism rect)
        {
            rect.Include(_Hole.Coords);
        }
        #endregion

        #endregion

        #region ────────[ Private methods ]────────
        /// <summary>
        /// Draws a 3 px screen circle at p. The Prepare2DGraphics and End2DGraphics pair runs even
        /// when projection fails, so the 2D state is always restored.
        /// </summary>
        void DrawHole(T3DVector p)
        {
            glControl.Prepare2DGraphics();

            Point ps;

            if (glControl.WorldToGLScreen(p.X, p.Y, p.Z, out ps))
            {
                glControl.DrawCircle2D(ps.X, ps.Y, HOLE_RADIUS, false);
            }

            glControl.End2DGraphics();
        }

        /// <summary>
        /// Draws each enabled track layer in turn. Each layer restores a 1 px solid line after
        /// itself, so the next layer starts from the same state. It has its own checks for a
        /// missing blast, hidden holes and hidden states because it returns without drawing in
        /// those cases.
        /// </summary>
        void DrawHoleTrack()
        {
            if (Blast == null)
                return;

            if (!_Hole.IsVisible())
                return;

            if ((_Hole.IsAbandoned && !_ShowAbandoned) || _Hole.NotDrilled && !_ShowNotDrilled)
                return;

            Color c = glControl.GetColor(_Hole.Layer.LayerColor);
            Color gray = c;

            T3DVector des = _Hole.DesignCoords;
            T3DVector toe = _Hole.DesignToe;
            T3DVector collar = _Hole.Coords;

            GL.LineWidth(1.0f);

            GL.Disable(EnableCap.LineStipple);
            // A black 5 px screen cross at the grade point, shown only when the AdvDrilling
            // feature is on.
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.GradePoint) && SPFeatures.AdvDrilling)
            {
                GL.Color3(Color.Black);
                glControl.Prepare2DGraphics();
                Point ptScreen;
                if (glControl.WorldToGLScreen(_Hole.GradePt, out ptScreen))
                {
                    GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Lines);
                    GL.Vertex2(ptScreen.X - 2.5, ptScreen.Y);
                    GL.Vertex2(ptScreen.X + 2.5, ptScreen.Y);
                    GL.Vertex2(ptScreen.X, ptScreen.Y - 2.5);
                    GL.Vertex2(ptScreen.X, ptScreen.Y + 2.5);
                    GL.End();
                }
                glControl.End2DGraphics();
            }

            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDesignTrack) && des != null && toe != null)
            {
                // The dashed design line appears when BestTrack is visible, or when no measured or
                // drilled length exists and the design is the only track available.
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.BestTrack) || (_Hole.MeasuredLength == null && _Hole.DrilledLength == null))
                {
                    // collar here is the actual Coords: gray when present, dark gray when null.
                    if (collar != null)
                        GL.Color3(glControl.GetColor(Color.Gray));
                    else
                        GL.Color3(glControl.GetColor(Color.DarkGray));
                    GL.LineWidth(2.0f);
                    glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dashed);
                    GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.LineStrip);
                    GL.Vertex3(glControl.WorldToVector3(des));
                    GL.Vertex3(glControl.WorldToVector3(toe));
                    GL.End();
                    GL.LineWidth(1.0f);
                    glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
                }
            }

            // A blue 2 px line from the collar along the boretrack polyline.
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDeviation) && _Hole.HasBoretrakData())
            {
                GL.Color3(glControl.GetColor(Color.Blue));
                GL.LineWidth(2.0f);
                GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.LineStrip);
                GL.Vertex3(glControl.WorldToVector3(_Hole.Coords));

                foreach (T3DVector p in _Hole.Boretrack.TrakPolyline)
                    GL.Vertex3(glControl.WorldToVector3(p));
                GL.End();
                GL.LineWidth(1.0f);
            }

            // A blue dash-dot line from the collar to the dipped toe, followed by a black dot at
            // that toe.
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.DippedTrack))
            {
                if (_Hole.MeasuredLength != null)
                {
                    GL.Color3(glControl.GetColor(Color.Blue));
                    glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dashdot);
                    GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.LineStrip);
                    GL.Vertex3(glControl.WorldToVector3(_Hole.Coords));
                    GL.Vertex3(glControl.WorldToVector3(_Hole.ToePt));
                    GL.End();
                    glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
                    DrawToe(_Hole.ToePt);
                }
            }

            var drilledState = _Hole.LoadingTracking.GetAsDrilledState();
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDrilledTrack) && drilledState != null)
            {
                // The end point is rebuilt from the drilled length, the angle from vertical and
                // the bearing from +Y toward +X, all in radians. Example: length 10 at angle 0
                // ends 10 straight down. At angle π/6 with bearing 0 it moves 5 along +Y and 8.66
                // down.
                if (drilledState.DrilledLength != null)
                {
                    GL.Color3(glControl.GetColor(Color.Red));
                    glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dotted);
                    GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.LineStrip);
                    GL.Vertex3(glControl.WorldToVector3(drilledState.Coords));
                    double horLength = drilledState.DrilledLength.Value * Math.Sin(drilledState.Angle);
                    T3DVector end = new T3DVector(
                        drilledState.Coords.X + (horLength * Math.Sin(drilledState.Bearing)),
                        drilledState.Coords.Y + (horLength * Math.Cos(drilledState.Bearing)),
                        drilledState.Coords.Z - (drilledState.DrilledLength.Value * Math.Cos(drilledState.Angle)));
                    GL.Vertex3(glControl.WorldToVector3(end));
                    GL.End();
                    glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
                }
            }

            // The default sets the low 25 bits, so any deck whose horizon bit falls among them
            // passes. With strata timing and the StrataBlasting feature, the blast's own mask
            // limits which horizons are drawn.
            int horizonMask = 0x1FFFFFF;
            if (Blast != null && Blast.SPDesignData.EBSStrataTiming && SPFeatures.StrataBlasting)
                horizonMask = Blast.HorizonCalculationMask;

            if (!_Hole.Loading.IsEmpty && Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Charges))
            {
                bool isVisibleToe = Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDeviation);

                GL.Disable(OpenTK.Graphics.OpenGL.EnableCap.LineStipple);
                GL.LineWidth(2.0f);
                // Converts 2.4 px (3*0.8) into metres so the cones keep the same screen thickness
                // at any zoom. Example: 40 px/m gives 0.06 m.
                double radius = (HOLE_RADIUS * 0.8) / glControl.PixelsPerMetre();
                foreach (HoleLoadingDeck deck in _Hole.Loading.Decks)
                {
                    if ((horizonMask & SPBlast.GetHorizonMask(_Hole.DepthToHorizon(deck.DeckStart))) != 0)
                    {
                        // Stemming decks are gray and all other decks are red.
                        GL.Color3((deck.IsStemming ? glControl.GetColor(Color.Gray) : glControl.GetColor(Color.Red)));

                        // Six-sided cylinders (equal radii at both ends, full 0 to 2π sweep)
                        // between the deck ends, placed relative to glControl.Origin. The
                        // HoleDeviation visibility is passed through to GetPointDownHole.
                        OpenGLHelperClass.CreateCone(_Hole.GetPointDownHole(deck.DeckStart, isVisibleToe) - glControl.Origin,
                            _Hole.GetPointDownHole(deck.DeckEnd, isVisibleToe) - glControl.Origin,
                            radius,
                            radius,
                            6,
                            0,
                            2 * Math.PI);
                    }
                }

                GL.LineWidth(1.0f);
            }

            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.ActualChargeTrack))
            {
                bool isVisibleToe = Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDeviation);

                GL.Color3(glControl.GetColor(Color.Red));
                double radius = (HOLE_RADIUS * 0.8) / glControl.PixelsPerMetre();
                // Actual loading skips non-explosive decks and draws every other deck in red. It
                // applies no horizon mask and does not set line width.
                foreach (HoleLoadingDeck deck in _Hole.ActualLoading.Decks.Where(x => !(x.IsNonExplosive)))
                {
                    OpenGLHelperClass.CreateCone(_Hole.GetPointDownHole(deck.DeckStart, isVisibleToe) - glControl.Origin,
                        _Hole.GetPointDownHole(deck.DeckEnd, isVisibleToe) - glControl.Origin,
                        radius,
                        radius,
                        6,
                        0,
                        2 * Math.PI);
                }
            }

        }

        /// <summary>
        /// Draws a black 2 px point at the toe's screen position, offset by half a pixel. Both exit
        /// paths call End2DGraphics, and point size is reset to 1 afterwards.
        /// </summary>
        void DrawToe(T3DVector p)
        {
            glControl.Prepare2DGraphics();

            Point ps;

            if (!glControl.WorldToGLScreen(p.X, p.Y, p.Z, out ps))
            {
                glControl.End2DGraphics();
                return;
            }

            GL.Color3(Color.Black);
            GL.PointSize((2 * HOLE_RADIUS) - 4);
            GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Points);
            GL.Vertex2((float)ps.X + 0.5, (float)ps.Y + 0.5);
            GL.End();
            GL.PointSize(1);

            glControl.End2DGraphics();
        }
        #endregion


    }

}

/*
 * Draws one blast hole in an OpenGL view and lets it be picked. Draw renders a fixed-size collar
 * circle, an optional dashed collar-to-toe track with red charge segments, two text blocks placed
 * beside the collar or grade point, and a firing-state texture overlay. What appears is decided by
 * two sources read together: the option set given to the constructor and the owning blast's
 * HoleVisibilityMgr. Draw does nothing when the hole has no owning SPBaseBlast. Drag and stretch
 * outlines reuse the collar-circle drawing at an offset position, and GetExtents reports only the
 * collar.
 */
using System;
using System.Drawing;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using Adapa.Utils;

using Galmevo.RMLibrary;

using Galmevo.Utils;

using Galmevo.EVLibrary;

using Galmevo.CommonDesign.Classes;

using Galmevo.CommonDesign;

using Galmevo.WinForms;

namespace Galmevo.SPCommon
{
    /// <summary>
    /// View object for a single hole; the Entity passed in must be a BaseHole, because every access
    /// goes through the _Hole cast.
    /// </summary>
    public class SPTimingHoleViewObj : EVBaseViewObject, IViewObject
    {
        /// <summary>
        /// Label placeholder for missing values: no charges, a firing sequence below 1, an
        /// undefined detonator time or ID, or no temperature.
        /// </summary>
        const String UNKNOWN_VALUE = "?";
        /// <summary>
        /// Shown for in-hole times at or above BaseNode.MAX_FIRING_TIME; the surface-time label
        /// writes the same "-" as a literal.
        /// </summary>
        const String UNASSIGNED_TIME = "-";
        /// <summary>
        /// Written in place of a charge's sequence when that sequence is negative.
        /// </summary>
        const String UNPROGRAMMED_DET = "?";
        /// <summary>
        /// Joins per-charge weights and per-charge sequences, while TEXT_SEPARATOR2 joins
        /// per-charge delay numbers.
        /// </summary>
        const String TEXT_SEPARATOR = ",";
        const String TEXT_SEPARATOR2 = "/";
        /// <summary>
        /// Screen-pixel radius of the collar circle, and half the side of the pick square.
        /// </summary>
        const Int32 HOLE_RADIUS = 3;
        /// <summary>
        /// Caller-supplied options. For the design track and charges they are ORed with the blast
        /// manager's flags; TimingFlash is read only from here.
        /// </summary>
        Set<SPHoleVisibilityType> _VisibilityOptions;
        /// <summary>
        /// Explicit cast on every access, so an Entity that is not a BaseHole throws
        /// InvalidCastException.
        /// </summary>
        BaseHole _Hole { get { return (BaseHole)this.Entity; } }

        /// <summary>
        /// Uses `as`, so the result is null both when there is no owner and when the owner is not
        /// an SPBaseBlast.
        /// </summary>
        private SPBaseBlast Blast
        {
            get
            {
                if (Entity.Owner != null)
                    return Entity.Owner as SPBaseBlast;
                else
                    return null;
            }
        }

        /// <summary>
        /// Stores the entity, the viewer and the option set for later draw calls.
        /// </summary>
        public SPTimingHoleViewObj(BaseHole entity, IDataView viewer, Set<SPHoleVisibilityType> visibilityOptions)
        {
            this.Entity = entity;
            this.Viewer = viewer;
            this._VisibilityOptions = visibilityOptions;
        }

        /// <summary>
        /// Holes on frozen layers emit nothing here, so they cannot be selected.
        /// </summary>
        public override void DrawForPicking()
        {
            if (!_Hole.Layer.Frozen)
            {
                // Registers this object as the current select name before any primitive is
                // emitted, so a hit on the primitives below maps back to this hole.
                glControl.AddSelectName(this, null);
                System.Drawing.Point lPt;
                // When the collar does not project to screen, no pick rectangle is drawn.
                if (glControl.WorldToGLScreen(_Hole.Coords.X, _Hole.Coords.Y, _Hole.Coords.Z, out lPt))
                {
                    // A square centred on the projected collar; a collar at (100, 50) gives the
                    // rectangle (97, 47, 6, 6).
                    Rectangle lTestBounds = new Rectangle(lPt.X - HOLE_RADIUS, lPt.Y - HOLE_RADIUS, HOLE_RADIUS * 2, HOLE_RADIUS * 2);
                    glControl.DrawSelectionRectangle(lTestBounds);
                }
                // The local option alone is enough, which is why Blast is null-checked before its
                // manager is read.
                if (_VisibilityOptions.Contains(SPHoleVisibilityType.HoleDesignTrack) || (Blast != null && Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDesignTrack)))
                {
                    T3DVector lPt2;
                    GL.Begin(PrimitiveType.LineStrip);
                    // Uses the design collar and design toe when they exist, and otherwise the
                    // actual collar and toe, so a hole without design data still gets a track.
                    GL.Vertex3(glControl.WorldToVector3(_Hole.DesignCoords ?? _Hole.Coords ));
                    lPt2 = _Hole.DesignToe ?? _Hole.ToePt;
                    GL.Vertex3(glControl.WorldToVector3(lPt2));
                    GL.End();
                }
            }
        }

        /// <summary>
        /// Drawing order: collar circle, then track and charges, then labels, then timing overlay.
        /// Line state is reset between stages so one stage's style does not carry into the next.
        /// </summary>
        public override void Draw(Adapa.Utils.Set<ViewObjectMode> mode)
        {
            // Without an owning blast nothing is drawn, not even the collar circle, because almost
            // every later step reads the blast's visibility manager.
            if (Blast == null)
                return;
            GL.Color3(glControl.GetColor(_Hole.Layer.LayerColor));
            GL.LineWidth(1.0f);
            // Turns stippling off so a dashed style left over from earlier drawing does not apply
            // to the circle.
            GL.Disable(EnableCap.LineStipple);
            DrawHole(_Hole.Coords);
            // The dashed actual collar-to-toe line is drawn when any of three manager flags is on
            // or the local Charges option is set.
            if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDesignTrack) ||
               Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.DippedTrack) ||
               Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Charges) || _VisibilityOptions.Contains(SPHoleVisibilityType.Charges))
            {
                glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dashed);

                GL.Begin(PrimitiveType.LineStrip);
                // Vertices are world coordinates minus glControl.Origin; the charge segments below
                // use the same subtraction so they line up with this track.
                GL.Vertex3(_Hole.Coords.X - glControl.Origin.X, _Hole.Coords.Y - glControl.Origin.Y, _Hole.Coords.Z - glControl.Origin.Z);
                GL.Vertex3(_Hole.ToePt.X - glControl.Origin.X, _Hole.ToePt.Y - glControl.Origin.Y, _Hole.ToePt.Z - glControl.Origin.Z);
                GL.End();
                // Restores the solid style so the charge segments and later lines are not dashed.
                glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
                
                // Default horizon mask. It is replaced by the blast's HorizonCalculationMask only
                // when strata timing is enabled in the design data and the StrataBlasting feature
                // is on.
                Int32 lHorizonMask = 0x01FFFFFF;
                if (Blast != null && Blast.SPDesignData.EBSStrataTiming && Utils.SPFeatures.StrataBlasting)
                {
                    lHorizonMask = Blast.HorizonCalculationMask;
                }

                // Charge segments need both at least one charge and the Charges option, from
                // either the manager or the local set.
                if (_Hole.Charges.Length > 0)
                    if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Charges) || _VisibilityOptions.Contains(SPHoleVisibilityType.Charges))
                    {
                        GL.Color3(glControl.GetColor(Color.Red));
                        GL.Disable(EnableCap.LineStipple);
                        GL.LineWidth(2.0f);
                        T3DVector lCollar, lToe;
                        for (int i = 0; i < _Hole.Charges.Length; i++)
                        {
                            // A charge is drawn only when its horizon mask shares at least one set
                            // bit with lHorizonMask; a charge whose mask has no common bit is
                            // skipped.
                            if ((lHorizonMask & SPBlast.GetHorizonMask(_Hole.Charges[i].Horizon)) != 0)
                            {
                                // Start and end depths become 3D points along the hole, so each
                                // charge becomes one 2-pixel red segment.
                                lCollar = _Hole.GetPointDownHole(_Hole.Charges[i].StartDepth, true);
                                lToe = _Hole.GetPointDownHole(_Hole.Charges[i].EndDepth, true);
                                GL.Begin(PrimitiveType.LineStrip);
                                GL.Vertex3(lCollar.X - glControl.Origin.X, lCollar.Y - glControl.Origin.Y, lCollar.Z - glControl.Origin.Z);
                                GL.Vertex3(lToe.X - glControl.Origin.X, lToe.Y - glControl.Origin.Y, lToe.Z - glControl.Origin.Z);
                                GL.End();
                            }
                        }
                        // Resets the width so the 2-pixel setting does not leak into later
                        // drawing.
                        GL.LineWidth(1.0f);
                    }
            }

            // Labels appear only when the layer shows labels and the mode set does not contain
            // Standard.
            if (_Hole.Layer.ShowLabels && !(mode.Contains(ViewObjectMode.Standard))) //Draw Labels
            {
                // The left block collects explosive and timing values and the right block collects
                // geometry; both are drawn from the same anchor with mirrored horizontal offsets.
                TextBlock lla = TextBlock.CreateLeftBlock();
                TextBlock lra = TextBlock.CreateRightBlock();

                Color lForeColor = glControl.GetColor(Color.Black);
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.ExplosivesPerHole))
                    lla.Add(UIEditControlsMgr.DecimalFormatStr("DECK_WEIGHT", _Hole.ExplWeight, UnitType.Mass), lForeColor, glControl.BackColor);

                // A sequence below 1 counts as unassigned, so 0 shows "?" and 4 shows "4", both in
                // the layer colour.
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Sequence))
                    if (_Hole.HoleFiringSequence < 1)
                        lla.Add(UNKNOWN_VALUE, glControl.GetColor(_Hole.Layer.LayerColor), glControl.BackColor);
                    else
                        lla.Add(_Hole.HoleFiringSequence.ToString(), glControl.GetColor(_Hole.Layer.LayerColor), glControl.BackColor);

                // One pass over the charges builds three joined strings. For two charges with
                // sequences 3 and -1 and delay numbers 25 and 42, this gives "3,?" and "25/42".
                // Weights are converted to mass units and formatted with the DECK_WEIGHT format.
                string holedeck = "";
                string holedetsequence = "";
                string holedetdelay = "";
                for (int j = 0; j < _Hole.Charges.Length; j++)
                {
                    if (j != 0)
                        holedeck += TEXT_SEPARATOR;
                    holedeck += UnitsMgr.Convert(_Hole.Charges[j].ExplWeight, UnitType.Mass).ToString(UIEditControlsMgr.DecimalFormatStr("DECK_WEIGHT"));
                    if (j != 0)
                        holedetsequence += TEXT_SEPARATOR;

                    if (_Hole.Charges[j].Sequence < 0)
                        holedetsequence += UNPROGRAMMED_DET;
                    else
                        holedetsequence += _Hole.Charges[j].Sequence.ToString();

                    if (j != 0)
                        holedetdelay += TEXT_SEPARATOR2;

                    holedetdelay += _Hole.Charges[j].DelayNum;
                }
                // With no charges the loop leaves empty strings, so each is replaced by "?" and
                // the label still shows something.
                if (_Hole.Charges.Length == 0)
                {
                    holedeck = UNKNOWN_VALUE;
                    holedetsequence = UNKNOWN_VALUE;
                    holedetdelay = UNKNOWN_VALUE;
                }
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.ExplosivesPerDeck))
                    lla.Add(holedeck, lForeColor, glControl.BackColor);
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.ChargeSequence))
                    lla.Add(holedetsequence, lForeColor, glControl.BackColor);

                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.InholeDelayNumbers))
                    lla.Add(holedetdelay, lForeColor, glControl.BackColor);

                // Surface time comes from NominalTime when UseNomTimesOnly is set and from
                // MeanTime otherwise. Values at or above MAX_FIRING_TIME show "-", and "F0" rounds
                // to whole units, so 42.6 shows "43".
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.SurfaceNominal))
                {
                    if (BlastContext.Context.SPDesignData.UseNomTimesOnly)
                    {
                        if (_Hole.NominalTime < BaseNode.MAX_FIRING_TIME)
                            lla.Add(_Hole.NominalTime.ToString("F0"), Color.Red, glControl.BackColor);
                        else
                            lla.Add("-", Color.Red, glControl.BackColor);
                    }
                    else if (_Hole.MeanTime < BaseNode.MAX_FIRING_TIME)
                        lla.Add(_Hole.MeanTime.ToString("F0"), Color.Red, glControl.BackColor);
                    else
                        lla.Add("-", Color.Red, glControl.BackColor);
                }
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.InholeNominal))
                {

                    // Shows only the earliest positive charge mean time; zero or negative times
                    // are ignored. For charges at 0, 35 and 20 the label is "20". When no charge
                    // qualifies, an EBS loading shows "?" and any other loading shows "-".
                    if (BlastContext.Context.SPDesignData.ShowFirstTimeOnly)
                    {
                        Double lShowTime = BaseNode.MAX_FIRING_TIME;

                        for (int i = 0; i < _Hole.Charges.Length; i++)
                        {
                            if (_Hole.Charges[i].MeanTime > 0 && _Hole.Charges[i].MeanTime < lShowTime)
                                lShowTime = _Hole.Charges[i].MeanTime;
                        }
                        if (lShowTime < BaseNode.MAX_FIRING_TIME)
                            lla.Add(lShowTime.ToString("F0"), lForeColor, glControl.BackColor);
                        else if (_Hole.Loading.ContainsEBS())
                            lla.Add(UNKNOWN_VALUE, lForeColor, glControl.BackColor);
                        else
                            lla.Add(UNASSIGNED_TIME, lForeColor, glControl.BackColor);
                    }
                    else
                    {
                        // Otherwise there is one entry per initiation point. An EBS point shows
                        // its own time, with "*" appended when it was set manually and
                        // MarkManualTimes is on. Any other point shows its time plus the hole's
                        // mean time, so 25 plus 100 shows "125". For a cord point, an undefined
                        // time stays undefined instead of being summed.
                        for (int i = 0; i < _Hole.InitPoints.Length; i++)
                        {
                            Double lShowTime;
                            Color lShowPointColor;
                            String lTrialText = "";
                            if (_Hole.InitPoints[i].EBS)
                            {
                                lShowTime = _Hole.InitPoints[i].MeanTime;
                                if ((!_Hole.InitPoints[i].AutoTime) && BlastContext.Context.SPDesignData.MarkManualTimes)
                                    lTrialText = "*";
                            }
                            else if (_Hole.InitPoints[i].CordInit) //Add Initiation time plus nominal time i.e. deck to surface
                            {
                                if (_Hole.InitPoints[i].MeanTime == ISResource.EBS_UNDEF_TIME)
                                    lShowTime = ISResource.EBS_UNDEF_TIME;
                                else
                                    lShowTime = _Hole.InitPoints[i].MeanTime + _Hole.MeanTime;
                            }
                            else
                                lShowTime = _Hole.InitPoints[i].MeanTime + _Hole.MeanTime;

                            // Safety initiation points are drawn in purple and all others in blue.
                            if (_Hole.InitPoints[i].Safety)
                                lShowPointColor = Color.Purple;
                            else
                                lShowPointColor = Color.Blue;

                            // The undefined check comes first, so an undefined time shows "?" even
                            // if its value is at or above MAX_FIRING_TIME.
                            if (lShowTime == ISResource.EBS_UNDEF_TIME)
                                lla.Add(UNKNOWN_VALUE, lShowPointColor, glControl.BackColor);
                            else if (lShowTime >= BaseNode.MAX_FIRING_TIME)
                                lla.Add(UNASSIGNED_TIME, lShowPointColor, glControl.BackColor);
                            else
                                lla.Add(lShowTime.ToString("F0") + lTrialText, lShowPointColor, glControl.BackColor);
                        }
                    }
                }
                // Lists the ID of each EBS initiation point as eight uppercase hex digits, so 255
                // shows "#000000FF"; an undefined ID shows "#?".
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.IkonDetonatorIds))
                    for (int i = 0; i < _Hole.InitPoints.Length; i++)
                        if (_Hole.InitPoints[i].EBS)
                        {
                            if (_Hole.InitPoints[i].IkonID == ISResource.EBS_UNDEF_ID)
                                lla.Add("#" + UNKNOWN_VALUE, lForeColor, glControl.BackColor);
                            else
                                lla.Add("#" + _Hole.InitPoints[i].IkonID.ToString("X8"), lForeColor, glControl.BackColor);
                        }


                // Right-block entries are added in a fixed order: label, angle, collar elevation,
                // toe elevation, diameter, length, bearing, subdrill, temperature.
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleLabels))
                    lra.Add(_Hole.HoleID, lForeColor, glControl.BackColor);
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Angle))
                    lra.Add(UIEditControlsMgr.DecimalFormatStr("HOLE_ANGLE", _Hole.Angle, UnitType.Angle), lForeColor, glControl.BackColor);
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Elevation))
                    lra.Add(UIEditControlsMgr.DecimalFormatStr("COORD", _Hole.Coords.Z, UnitType.Length), lForeColor, glControl.BackColor);

                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleToeRL))
                    lra.Add(UIEditControlsMgr.DecimalFormatStr("COORD", _Hole.ToePt.Z, UnitType.Length), lForeColor, glControl.BackColor);
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Diameter))
                    lra.Add(UIEditControlsMgr.DecimalFormatStr("DIAMETER", _Hole.Diameter, UnitType.Diameter), lForeColor, glControl.BackColor);
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Depth))
                    lra.Add(UIEditControlsMgr.DecimalFormatStr("HOLE_LENGTH", _Hole.Length, UnitType.Length), lForeColor, glControl.BackColor);
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Bearing))
                    lra.Add(UIEditControlsMgr.DecimalFormatStr("BEARING", _Hole.Bearing, UnitType.Bearing), lForeColor, glControl.BackColor);
                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Subdrill))
                    lra.Add(_Hole.DesignSubDrill.HasValue? UIEditControlsMgr.DecimalFormatStr("HOLE_LENGTH", _Hole.DesignSubDrill.Value , UnitType.Length): "", lForeColor, glControl.BackColor);

                if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Temperature))
                    if (_Hole.Temperature.HasValue)
                        lra.Add(UIEditControlsMgr.DecimalFormatStr("TEMPERATURE", _Hole.Temperature.Value, UnitType.Temperature), lForeColor, glControl.BackColor);
                    else
                        lra.Add(UNKNOWN_VALUE, lForeColor, glControl.BackColor);

                System.Drawing.Point lPt;
                bool lGradePt;
                // Labels are anchored at the grade point only when the collar option is off and
                // the grade-point option is on; in every other case they anchor at the collar.
                if ((!Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleCollar)) && Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.GradePoint))
                {
                    lGradePt = glControl.WorldToGLScreen(_Hole.GradePt.X, _Hole.GradePt.Y, _Hole.GradePt.Z, out lPt);
                }
                else
                {
                    lGradePt = glControl.WorldToGLScreen(_Hole.Coords.X, _Hole.Coords.Y, _Hole.Coords.Z, out lPt);
                }
                // When the anchor does not project to screen, neither text block is drawn.
                if (lGradePt)
                {
                    // Offsets scale with the size of one "A". A glyph 8 pixels wide with
                    // TextXOffset 3 gives 8 * 3 / 2 = 12 pixels. Convert.ToInt32 rounds a half to
                    // the nearest even integer, so 12.5 becomes 12.
                    RectangleF lSize = glControl.MeasureString("A");
                    Int32 lHorizOffset = Convert.ToInt32((lSize.Width * Convert.ToSingle(Blast.HoleVisibilityMgr.TextXOffset)) / 2.0);
                    Int32 lVerticalOffset = Convert.ToInt32((lSize.Height * Convert.ToSingle(Blast.HoleVisibilityMgr.TextYOffset)) / 2.0);

                    lla.Draw(glControl, lPt, lHorizOffset, lVerticalOffset, Blast.HoleVisibilityMgr.TextAngle);
                    // The right block uses the negated horizontal offset, so the two blocks sit
                    // mirrored on either side of the anchor.
                    lra.Draw(glControl, lPt, -lHorizOffset, lVerticalOffset, Blast.HoleVisibilityMgr.TextAngle);
                }
            }

            // The overlay depends only on the local TimingFlash option and needs a texture
            // provider; the manager's flags are not consulted here.
            if (_VisibilityOptions.Contains(SPHoleVisibilityType.TimingFlash) && glControl.TextureProvider != null) // Timing Overlay
            {
                var lTextureProvider = glControl.TextureProvider;
                // Each firing state maps to one provider texture index, drawn as a screen-space
                // icon at the collar.
                HoleFiringType lHoleFiringState = _Hole.HoleFiringState;
                switch (lHoleFiringState)
                {
                    case HoleFiringType.NoInit:
                        DrawBitmap(lTextureProvider.GetTexture((int)SPTextureProvider.EntryIndices.NoInit), _Hole.Coords);
                        break;
                    case HoleFiringType.ShockTube:
                        DrawBitmap(lTextureProvider.GetTexture((int)SPTextureProvider.EntryIndices.ShockTube), _Hole.Coords);
                        break;
                    case HoleFiringType.Detonator:
                        DrawBitmap(lTextureProvider.GetTexture((int)SPTextureProvider.EntryIndices.MechanicalInit), _Hole.Coords);
                        break;
                    case HoleFiringType.Delay:
                        DrawBitmap(lTextureProvider.GetTexture((int)SPTextureProvider.EntryIndices.MechDelay), _Hole.Coords);
                        break;
                    case HoleFiringType.Cord:
                        DrawBitmap(lTextureProvider.GetTexture((int)SPTextureProvider.EntryIndices.Detonating), _Hole.Coords);
                        break;
                    case HoleFiringType.ShockTubeCord:
                        DrawBitmap(lTextureProvider.GetTexture((int)SPTextureProvider.EntryIndices.ShockTubeCord), _Hole.Coords);
                        break;
                    case HoleFiringType.EBS:
                        // Counts the charges that have fired by VisualiseToTime; when none have,
                        // nothing is drawn for an EBS hole.
                        Int32 lChargeCount = 0;
                        {
                            foreach (ChargeInfo item in _Hole.Charges)
                                if (item.MeanTime <= BlastContext.Context.VisualiseToTime)
                                    lChargeCount++;
                        }
                        if (lChargeCount > 0)
                        {
                            Int32 lChargeNumber = 0;

                            foreach (ChargeInfo item in _Hole.Charges)
                                if (item.MeanTime <= BlastContext.Context.VisualiseToTime)
                                {
                                    // With VisualizeAtCollar set, the EBS collar icon is drawn
                                    // once per fired charge at the same collar position. Otherwise
                                    // texture -1 is drawn as a cross spanning that charge's design
                                    // start and end depths.
                                    if ((BlastContext.Context != null) && BlastContext.Context.SPDefaultValues.VisualizeAtCollar)
                                    {
                                        DrawBitmap(lTextureProvider.GetTexture((int)SPTextureProvider.EntryIndices.EBS), _Hole.Coords);
                                    }
                                    else
                                    {
                                        DrawBitmap(lTextureProvider.GetTexture(-1), _Hole.GetDesignPointDownHole(item.StartDepth, true), _Hole.GetDesignPointDownHole(item.EndDepth, true));
                                    }

                                    lChargeNumber++;
                                }
                        }
                        break;
                    case HoleFiringType.NonEL:
                        DrawBitmap(lTextureProvider.GetTexture((int)SPTextureProvider.EntryIndices.NonEL), _Hole.Coords);
                        break;
                    case HoleFiringType.ELNoCharges:
                        DrawBitmap(lTextureProvider.GetTexture((int)SPTextureProvider.EntryIndices.ELNoCharges), _Hole.Coords);
                        break;
                    // Any state not listed draws no overlay.
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The stretch outline ignores the grip index and moves the whole collar circle by the
        /// offset, the same as the drag outline.
        /// </summary>
        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
            GL.Color3(glControl.GetColor(_Hole.Layer.LayerColor));
            GL.LineWidth(1.0f);
            DrawHole(T3DVector.Add(_Hole.Coords, offset));
        }

        public override void DrawDragOutline(T3DVector offset)
        {
            GL.Color3(glControl.GetColor(_Hole.Layer.LayerColor));
            GL.LineWidth(1.0f);
            DrawHole(T3DVector.Add(_Hole.Coords, offset));
        }

        /// <summary>
        /// Only the collar is added, so the toe, the track and the labels do not widen the extents.
        /// </summary>
        public override void GetExtents(T3DRectPrism rect)
        {
            rect.Include(_Hole.Coords);
        }

        /// <summary>
        /// Draws a screen-aligned, alpha-blended quad of CollarBitmapSize centred on the projected
        /// point. Blending and texturing are switched off afterwards so later drawing is
        /// untextured. End2DGraphics runs even when projection fails, keeping it paired with
        /// Prepare2DGraphics.
        /// </summary>
        private void DrawBitmap(int texture, T3DVector coords)
        {
            GL.Color3(Color.White);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, texture);
            glControl.Prepare2DGraphics();
            float lX, lY;
            if (glControl.WorldToGLScreen(coords, out lX, out lY))
            {
                GL.Begin(PrimitiveType.Quads);
                // Texture coordinates follow the corners in order, with t=1 on the edge at lY
                // minus half the height.
                GL.TexCoord2(0.0f, 1.0f);
                GL.Vertex2(lX - SPHoleBitmaps.CollarBitmapSize.Width / 2, lY - SPHoleBitmaps.CollarBitmapSize.Height / 2);
                GL.TexCoord2(1.0f, 1.0f);
                GL.Vertex2(lX + SPHoleBitmaps.CollarBitmapSize.Width / 2, lY - SPHoleBitmaps.CollarBitmapSize.Height / 2);
                GL.TexCoord2(1.0f, 0.0f);
                GL.Vertex2(lX + SPHoleBitmaps.CollarBitmapSize.Width / 2, lY + SPHoleBitmaps.CollarBitmapSize.Height / 2);
                GL.TexCoord2(0.0f, 0.0f);
                GL.Vertex2(lX - SPHoleBitmaps.CollarBitmapSize.Width / 2, lY + SPHoleBitmaps.CollarBitmapSize.Height / 2);
                GL.End();
            }
            glControl.End2DGraphics();
            GL.Disable(EnableCap.Blend);
            GL.Disable(EnableCap.Texture2D);
        }

        /// <summary>
        /// World-space overload for charge decks: it draws a cross between the two origin-relative
        /// endpoints without blending or 2D setup.
        /// </summary>
        private void DrawBitmap(int texture, T3DVector deckTop, T3DVector deckBottom)
        {
            GL.Color3(Color.White);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, texture);
            OpenGLHelperClass.CreateCross(deckTop.Sub(glControl.Origin), deckBottom.Sub(glControl.Origin), 1);
            GL.Disable(EnableCap.Texture2D);
        }

        /// <summary>
        /// The circle has a fixed pixel radius after projection, so its size on screen does not
        /// change with zoom.
        /// </summary>
        private void DrawHole(T3DVector p)
        {
            glControl.Prepare2DGraphics();
            System.Drawing.Point lHolePt;
            if (glControl.WorldToGLScreen(p.X, p.Y, p.Z, out lHolePt))
            {
                glControl.DrawCircle2D(lHolePt.X, lHolePt.Y, HOLE_RADIUS, false);
            }
            glControl.End2DGraphics();
        }

        /// <summary>
        /// Draws a small plus sign, 5 pixels across, at the projected point, inside the same 2D
        /// begin/end bracket as DrawHole.
        /// </summary>
        private void DrawGrade(T3DVector p)
        {
            glControl.Prepare2DGraphics();
            System.Drawing.Point lGradePt;
            if (glControl.WorldToGLScreen(p.X, p.Y, p.Z, out lGradePt))
            {
                GL.Begin(PrimitiveType.Lines);
                const double HALF_CROSS = 2.5;
                GL.Vertex2(lGradePt.X - HALF_CROSS, lGradePt.Y);
                GL.Vertex2(lGradePt.X + HALF_CROSS, lGradePt.Y);
                GL.Vertex2(lGradePt.X, lGradePt.Y - HALF_CROSS);
                GL.Vertex2(lGradePt.X, lGradePt.Y + HALF_CROSS);
                GL.End();
            }
            glControl.End2DGraphics();
        }
    }
}

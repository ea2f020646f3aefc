/*
 * Draws one hole's tracks, markers and charges with OpenGL, and provides static helpers that draw
 * legends and a vertical gradient. DrawHoleTrack is the main routine. It returns early for holes
 * that are filtered out, then draws the grade point, design, deviation, dipped and drilled tracks
 * in turn, and finally either strata sections or charge cylinders, each gated by the blast's
 * HoleVisibilityMgr. Most blocks set line width or line style and then restore them, because GL
 * state carries over to later drawing. The legend helpers take legendTop by ref and lower it as
 * they draw, so successive calls stack their output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Galmevo.EVLibrary;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.SPCommon.Properties;
using Galmevo.Utils;
using OpenTK.Graphics.OpenGL;

using SDict = System.Collections.Generic.Dictionary<string, decimal>;
using System.Xml.Linq;
using Galmevo.SPCommon.HoleTracking;
using OpenTK;

namespace Galmevo.SPCommon
{
	public partial class SPExceptionViewObj : EVBaseViewObject, IViewObject
	{
		#region Drawing Routines

		/// <summary>
		/// Draws up to five track types plus charges. _Mode chooses between strata sections and
		/// design/actual charge cylinders.
		/// </summary>
		private void DrawHoleTrack()
		{
			// Without a blast there are no visibility settings to consult, so nothing is drawn.
			if (Blast == null || !_Hole.IsVisible())
				return;
			if (_Hole.IsAbandoned && !_ShowAbandoned) return;
			if (_Hole.NotDrilled && !_ShowNotDrilled) return;
			Color color = glControl.GetColor(_Hole.Layer.LayerColor);
			Color baseTrackColor = color;

			T3DVector toeCoords = _Hole.DesignCoords ?? _Hole.Coords;
			T3DVector coords = _Hole.Coords;

			// Resets width and stipple so state left by earlier drawing does not leak into the
			// tracks.
			GL.LineWidth(1);

			GL.Disable(EnableCap.LineStipple);

			// Draw the grade point
			if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.GradePoint) && SPFeatures.AdvDrilling)
			{
				// The colour is set before entering 2D mode, so the cross is drawn in black.
				GL.Color3(Color.Black);
				glControl.Prepare2DGraphics();
				// When the point does not project to the screen, no cross is drawn, but
				// End2DGraphics still runs so it stays paired with Prepare2DGraphics.
				if (glControl.WorldToGLScreen(_Hole.GradePt, out Point gradePtPoint))
				{
					GL.Begin(PrimitiveType.Lines);
					// The cross arms span 2.5 pixels each side: a grade point at (100,50) gives a
					// horizontal arm from 97.5 to 102.5.
					GL.Vertex2(gradePtPoint.X - 2.5, gradePtPoint.Y);
					GL.Vertex2(gradePtPoint.X + 2.5, gradePtPoint.Y);

					GL.Vertex2(gradePtPoint.X, gradePtPoint.Y - 2.5);
					GL.Vertex2(gradePtPoint.X, gradePtPoint.Y + 2.5);
					GL.End();
				}
				glControl.End2DGraphics();
			}

			// Draw the design track
			if (this.Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDesignTrack) && _Hole.DesignCoords != null && _Hole.DesignToe != null)
			{
				// The design track shows when best-track display is on, or when the hole has
				// neither a measured nor a drilled length, so that it has some track.
				if ((Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.BestTrack)) || (!_Hole.MeasuredLength.HasValue && !_Hole.DrilledLength.HasValue))
				{
					// Gray when actual collar coordinates exist, darker gray when only design data
					// exists.
					if (coords != null)
						GL.Color3(glControl.GetColor(Color.Gray));
					else
						GL.Color3(glControl.GetColor(Color.DarkGray));
					GL.LineWidth(2);
					glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dash);
					GL.Begin(PrimitiveType.LineStrip);
					GL.Vertex3(glControl.WorldToVector3(_Hole.DesignCoords));
					GL.Vertex3(glControl.WorldToVector3(_Hole.DesignToe));

					GL.End();

					// Restores the defaults set at the top of the method for the blocks that
					// follow.
					GL.LineWidth(1);
					glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
				}
			}

			// Draw the deviation
			if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDeviation) && _Hole.HasBoretrakData())
			{
				GL.Color3(glControl.GetColor(Color.Blue));
				GL.LineWidth(2);
				GL.Begin(PrimitiveType.LineStrip);
				// The deviation polyline starts at the actual collar and then visits every point
				// of the Boretrack trace.
				GL.Vertex3(glControl.WorldToVector3(_Hole.Coords));
				foreach (T3DVector point in _Hole.Boretrack.TrakPolyline)
				{
					GL.Vertex3(glControl.WorldToVector3(point));
				}
				GL.End();

				GL.LineWidth(1);
			}

			// Draw the dipped track
			if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.DippedTrack))
			{
				// The dipped track is a straight line from collar to ToePt, capped with a toe dot
				// by DrawToe.
				if (_Hole.MeasuredLength.HasValue)
				{
					GL.Color3(glControl.GetColor(Color.Blue));
					glControl.SetLineStyle(BaseLayer.LayerLineStyle.DashDot);
					GL.Begin(PrimitiveType.LineStrip);
					GL.Vertex3(glControl.WorldToVector3(_Hole.Coords));
					GL.Vertex3(glControl.WorldToVector3(_Hole.ToePt));
					GL.End();

					glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);

					DrawToe(_Hole.ToePt);
				}
			}

			// Draw the drilled track
			HoleParamsSnapshot toeHole = _Hole.LoadingTracking.GetAsDrilledState();
			// GetAsDrilledState can yield null, and then no drilled track is drawn.
			if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDrilledTrack) && toeHole != null)
			{
				if (toeHole.DrilledLength.HasValue)
				{
					GL.Color3(glControl.GetColor(Color.Red));
					glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dash);
					GL.Begin(PrimitiveType.LineStrip);
					GL.Vertex3(glControl.WorldToVector3(toeHole.Coords));

					// Angle is measured from vertical and Bearing clockwise from +Y, both in
					// radians. For length 10 and angle 30°, hDist is 5 and the drop is 8.66. A
					// bearing of 90° then puts the toe 5 along +X and 8.66 below the collar.
					double hDist = toeHole.DrilledLength.Value * Math.Sin(toeHole.Angle);
					var drillToeWorldPos = new T3DVector(toeHole.Coords.X + hDist * Math.Sin(toeHole.Bearing), toeHole.Coords.Y + hDist * Math.Cos(toeHole.Bearing), toeHole.Coords.Z - toeHole.DrilledLength.Value * Math.Cos(toeHole.Angle));
					GL.Vertex3(glControl.WorldToVector3(drillToeWorldPos));

					GL.End();
					glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
				}
			}

			// Default mask with the low 25 bits set. It is replaced by the blast's horizon mask
			// only when strata timing is on and strata blasting is licensed.
			int dipHorizonMask = 0x1FFFFFF;
			if (Blast is not null && Blast.SPDesignData.EBSStrataTiming && SPFeatures.StrataBlasting)
				dipHorizonMask = Blast.HorizonCalculationMask;


			if (_Mode == SPHoleException.StrataDefinition)
			{
				// Draw the hole as coloured sections
				List<MwdRockStrataDefinition.MwdSection> sections = (Blast as SPBlast).RockStrataDefinition.GetMWDSections(_Hole, _StrataName);
				bool followDeviation = Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDeviation);
				// Dividing a pixel size by pixels per metre gives a world radius, which keeps the
				// on-screen thickness constant when zooming. For example, 4 pixels at 20 px/m
				// gives 0.2 m.
				double radius = (HOLE_RADIUS * 0.8) / glControl.PixelsPerMetre();
				foreach (MwdRockStrataDefinition.MwdSection sec in sections)
				{
					// Sections with no colour, or starting at or beyond the hole length, are
					// skipped; the section end is clamped to Length below.
					if (sec._Color.IsEmpty)
						continue;
					if (sec._Start >= _Hole.Length)
						continue;
					GL.Color3(glControl.GetColor(sec._Color));
					// Equal start and end radii with 6 sides give a hexagonal cylinder.
					// Subtracting glControl.Origin converts world points into GL-local
					// coordinates. followDeviation makes the points follow the surveyed path.
					OpenGLHelperClass.CreateCone(_Hole.GetPointDownHole(sec._Start, followDeviation) - glControl.Origin, _Hole.GetPointDownHole(Math.Min(_Hole.Length, sec._End), followDeviation) - glControl.Origin, radius, radius, 6, 0.0, 2.0 * Math.PI);
				}
			}
			else
			{
				// Draw design charges
				if (_Hole.Loading.IsEmpty == false)
				{
					if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Charges))
					{
						bool followDeviation = Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDeviation);
						GL.Disable(EnableCap.LineStipple);

						GL.LineWidth(2);
						double radius = (HOLE_RADIUS * 0.8) / glControl.PixelsPerMetre();
						foreach (HoleLoadingDeck deck in _Hole.Loading.Decks)
						{
							// A deck is skipped when the horizon mask at its start depth shares no
							// bit with dipHorizonMask.
							if ((dipHorizonMask & SPBlast.GetHorizonMask(_Hole.DepthToHorizon(deck.DeckStart))) == 0) continue;
							GL.Color3(glControl.GetColor(LoadingColourLookup.GetDeckColor(deck)));
							OpenGLHelperClass.CreateCone(_Hole.GetPointDownHole(deck.DeckStart, followDeviation) - glControl.Origin, _Hole.GetPointDownHole(deck.DeckEnd, followDeviation) - glControl.Origin, radius, radius, 6, 0.0, 2.0 * Math.PI);
						}
						GL.LineWidth(1);
					}
				}

				// Actual charges are drawn independently of design loading, as red cylinders for
				// explosive decks only.
				if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.ActualChargeTrack))
				{
					bool followDeviation = Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleDeviation);
					GL.Color3(glControl.GetColor(Color.Red));
					double radius = (HOLE_RADIUS * 0.8) / glControl.PixelsPerMetre();
					foreach (HoleLoadingDeck deck in _Hole.ActualLoading.Decks.Where(x => !x.IsNonExplosive))
					{
						OpenGLHelperClass.CreateCone(_Hole.GetPointDownHole(deck.DeckStart, followDeviation) - glControl.Origin, _Hole.GetPointDownHole(deck.DeckEnd, followDeviation) - glControl.Origin, radius, radius, 6, 0.0, 2.0 * Math.PI);
					}
				}
			}
		}

		/// <summary>
		/// Draws the toe as a screen-space dot. When the point is off screen, it ends 2D mode
		/// before returning, to keep the Prepare/End pair balanced.
		/// </summary>
		private void DrawToe(T3DVector p)
		{
			glControl.Prepare2DGraphics();
			if (glControl.WorldToGLScreen(p.X, p.Y, p.Z, out Point temp) == false)
			{
				glControl.End2DGraphics();
				return;
			}
			GL.Color3(Color.Black);
			// Dot size is derived from the hole radius, and point size is reset to 1 afterwards.
			GL.PointSize(2 * HOLE_RADIUS - 4);
			GL.Begin(PrimitiveType.Points);
			GL.Vertex2(temp.X + 0.5f, temp.Y + 0.5f);
			GL.End();
			GL.PointSize(1);

			glControl.End2DGraphics();
		}

		/// <summary>
		/// Draws a small filled circle at the design collar. Depth testing is turned off so 3D
		/// geometry cannot hide it, then turned back on.
		/// </summary>
		private void DrawDesignPoint(T3DVector p)
		{
			if (_Hole.DesignCoords == null) return;
			GL.Disable(EnableCap.DepthTest);
			glControl.Prepare2DGraphics();
			if (glControl.WorldToGLScreen(_Hole.DesignCoords, out float posX, out float posY) == true)
			{
				glControl.DrawCircle2D(posX, posY, 2F, true);
			}
			glControl.End2DGraphics();
			GL.Enable(EnableCap.DepthTest);
		}


		#endregion

		#region Helper Routines

		/// <summary>
		/// Counts set bits in the low 16 bits only, so higher bits are ignored. For n = 0b1011, the
		/// count is 3.
		/// </summary>
		protected static int CountBits(int n)
		{
			int count = 0;
			for (int i = 0; i < 16; i++)
			{
				if ((n & 1) == 1)
					count++;
				n >>= 1;
			}
			return count;
		}

		/// <summary>
		/// The top edge gets colourTop and the bottom edge colourBottom, and GL interpolates
		/// between them down the quad. Blending is enabled for the alpha channel and then disabled
		/// again.
		/// </summary>
		public static void GradVertical(Rectangle rect, Color colorBottom, Color colorTop)
		{
			GL.Enable(EnableCap.Blend);
			GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			GL.Begin(PrimitiveType.Quads);
			GL.Color4(Translucent(colorTop));
			GL.Vertex2(rect.Left, rect.Top);
			GL.Vertex2(rect.Right, rect.Top);
			GL.Color4(Translucent(colorBottom));
			GL.Vertex2(rect.Right, rect.Bottom);
			GL.Vertex2(rect.Left, rect.Bottom);
			GL.End();
			GL.Disable(EnableCap.Blend);
		}

		/// <summary>
		/// Builds a text block with the hole ID line plus one line chosen by exceptionType; other
		/// types get only the ID line. It draws the block and then a reference hole circle at its
		/// anchor.
		/// </summary>
		public static void RenderHoleLegend(EVOpenGLControl glControl, ref int legendTop, SPHoleException exceptionType)
		{
			Color clr = glControl.GetColor(Color.Black);
			TextBlock block = TextBlock.CreateTopBlock();
			block.Add(StrResources.stHoleLegendHoleID, clr, glControl.BackColor);
			Point ptCntr;
			switch (exceptionType)
			{
				case SPHoleException.TemperatureAll:
					block.Add(StrResources.stHoleLegendTemperature, clr, glControl.BackColor);
					break;
				case SPHoleException.DrillingAccuracy:
					// Drilling accuracy adds the variance line only when the blast's flag is set.
					if ((BlastContext.Context as SPBlast).ExceptionDrillingAccuracyShowVariance == true)
						block.Add(StrResources.stHoleLegendDrillingVariance, clr, glControl.BackColor);
					break;
				case SPHoleException.WaterDepth:
					block.Add(StrResources.stHoleLegendWater, clr, glControl.BackColor);
					break;
				case SPHoleException.WaterRecharge:
					block.Add(StrResources.stHoleLegendWaterRecharge, clr, glControl.BackColor);
					break;
				case SPHoleException.PowderFactor:
					block.Add(StrResources.stExceptPowderFactor, clr, glControl.BackColor);
					break;
				case SPHoleException.EnergyFactor:
					block.Add(StrResources.stExceptEnergyFactor, clr, glControl.BackColor);
					break;
				case SPHoleException.StemmingAccuracy:
					block.Add(StrResources.stExceptStemmingAccuracy, clr, glControl.BackColor);
					break;
				case SPHoleException.CollarProximity:
					block.Add(StrResources.stExceptDistToNearest, clr, glControl.BackColor);
					break;
				case SPHoleException.DrillingBearing:
					block.Add(StrResources.stHoleLegendBearing, clr, glControl.BackColor);
					break;
				case SPHoleException.DrillingDiameter:
					block.Add(StrResources.stHoleLegendDiam, clr, glControl.BackColor);
					break;
				case SPHoleException.DrillingDrillToMethod:
					block.Add(StrResources.stHoleLegendDrillTo, clr, glControl.BackColor);
					break;
				case SPHoleException.DrillingVarianceXY:
				case SPHoleException.DrillingVarianceZ:
					block.Add(StrResources.stHoleLegendDrillingVariance, clr, glControl.BackColor);
					break;
				case SPHoleException.MwdValue:
					block.Add(StrResources.stExceptMwdValue, clr, glControl.BackColor);
					break;
				case SPHoleException.LoadingAccuracy:
					string resText = StrResources.stExceptTolLoadValue;
					// Tolerance text is appended according to a user setting; LoadingAccuracy
					// checks ExceptionLoadingShowHorzTols.
					if ((BlastContext.Context as SPBlast).UserSettings.ExceptionLoadingShowHorzTols == true)
						resText += StrResources.stExceptTolValue;
					block.Add(resText, clr, glControl.BackColor);
					break;
				case SPHoleException.LoadingAccuracyMass:
					// resText was declared in the previous case, because switch sections share one
					// scope, so here it is only reassigned. This case checks
					// ExceptionLoadingShowTols.
					resText = StrResources.stExceptTolMassValue;
					if ((BlastContext.Context as SPBlast).UserSettings.ExceptionLoadingShowTols == true)
						resText += StrResources.stExceptTolValue;
					block.Add(resText, clr, glControl.BackColor);
					break;
				default:
					break;
			}

			// The caller's font is saved and restored around the legend text.
			glControl.SaveTextPrintFont();
			glControl.SetTextPrintFont(8.25f, FontStyle.Regular);
			// With 2 items and line height h, the block anchors at legendTop - 2h, and legendTop
			// then falls by 3h, leaving one line of gap.
			ptCntr = new Point(3 * LEGEND_LINE_HEIGHT, (legendTop - (block.Items.Count * LEGEND_LINE_HEIGHT)));
			block.Draw(glControl, ptCntr, 0, 0);
			legendTop = legendTop - (block.Items.Count + 1) * LEGEND_LINE_HEIGHT;
			glControl.RestoreTextPrintFont();

			// Powder and energy factor legends have no reference circle; RenderHoleIndicator draws
			// their symbol.
			switch (exceptionType)
			{
				case SPHoleException.PowderFactor:
				case SPHoleException.EnergyFactor:
					break;
				default:
					glControl.Prepare2DGraphics();
					GL.Color3(glControl.GetColor(Color.Black));
					glControl.DrawCircle2D(ptCntr.X, ptCntr.Y, HOLE_RADIUS, false);
					glControl.End2DGraphics();
					break;
			}
		}

		/// <summary>
		/// Lays out two right-aligned columns, caption and count, against the control's right edge,
		/// one row per entry.
		/// </summary>
		public static void RenderHoleCounts(EVOpenGLControl glControl, ref int legendTop, List<HoleExceptionCount> exceptionCounts)
		{
			Color clr = glControl.GetColor(Color.Black);
			glControl.SaveTextPrintFont();
			glControl.SetTextPrintFont(8.25f, FontStyle.Regular);
			// Both widths are seeded with the size of "A", so an empty list still yields a valid
			// size.
			var captionSize = glControl.MeasureString("A");
			var countSize = glControl.MeasureString("A");
			foreach (var exceptionCount in exceptionCounts)
			{
				// The first pass unions the measured rectangles to find the widest caption and
				// count; the second pass places every row using them.
				captionSize = RectangleF.Union(captionSize, glControl.MeasureString(exceptionCount.Caption));
				countSize = RectangleF.Union(countSize, glControl.MeasureString(exceptionCount.Count.ToString()));
			}

			foreach (var exceptionCount in exceptionCounts)
			{
				// The caption column ends one line height left of the count column, and the count
				// column ends one line height from the right edge.
				glControl.DrawString(exceptionCount.Caption, new Point((glControl.Width - (2 * LEGEND_LINE_HEIGHT) - (int)(captionSize.Width + countSize.Width)), legendTop), clr);
				glControl.DrawString(exceptionCount.Count.ToString(), new Point((glControl.Width - LEGEND_LINE_HEIGHT - (int)(countSize.Width)), legendTop), clr);

				// Each row moves legendTop down by one line height.
				legendTop = legendTop - LEGEND_LINE_HEIGHT;
			}
			glControl.RestoreTextPrintFont();
		}

		/// <summary>
		/// Only PowderFactor and EnergyFactor draw anything, using the same symbol; other types
		/// just save and restore the font.
		/// </summary>
		public static void RenderHoleIndicator(EVOpenGLControl glControl, ref int legendTop, SPHoleException exceptionType)
		{
			Color clr = glControl.GetColor(Color.Black);
			glControl.SaveTextPrintFont();
			glControl.SetTextPrintFont(7, FontStyle.Regular);
			int radius = 4 * HOLE_RADIUS;
			PointF ptCntr = new PointF(3 * LEGEND_LINE_HEIGHT, legendTop);
			if (exceptionType == SPHoleException.PowderFactor)
			{
				glControl.Prepare2DGraphics();
				//Draw design circle
				GL.Color3(glControl.GetColor(Color.Black));
				// Circle of radius 4 × HOLE_RADIUS, centred HOLE_RADIUS below legendTop, with a
				// horizontal diameter drawn 2 pixels below legendTop.
				glControl.DrawCircle2D(ptCntr.X, ptCntr.Y - HOLE_RADIUS, radius, false);
				//Draw horizontal line
				GL.Begin(PrimitiveType.Lines);
				GL.Vertex2(ptCntr.X - radius, ptCntr.Y - 2);
				GL.Vertex2(ptCntr.X + radius, ptCntr.Y - 2);
				GL.End();
				glControl.End2DGraphics();

				TextBlock block = TextBlock.CreateRightBlock();
				block.Add(StrResources.stDesign, clr, glControl.BackColor);
				block.Add(StrResources.stActual, clr, glControl.BackColor);

				// The Design/Actual labels start half a radius below the indicator's anchor.
				ptCntr = new PointF(3 * LEGEND_LINE_HEIGHT, ptCntr.Y - 0.5F * radius);
				// Point.Truncate drops the fractional part of the float anchor.
				block.Draw(glControl, Point.Truncate(ptCntr), 8, 0);
				// Two labels move legendTop down by three line heights.
				legendTop = legendTop - (block.Items.Count + 1) * LEGEND_LINE_HEIGHT;
			}
			else if (exceptionType == SPHoleException.EnergyFactor)
			{
				glControl.Prepare2DGraphics();
				//Draw design circle
				GL.Color3(glControl.GetColor(Color.Black));
				glControl.DrawCircle2D(ptCntr.X, ptCntr.Y - HOLE_RADIUS, radius, false);
				//Draw horizontal line
				GL.Begin(PrimitiveType.Lines);
				GL.Vertex2(ptCntr.X - radius, ptCntr.Y - 2);
				GL.Vertex2(ptCntr.X + radius, ptCntr.Y - 2);
				GL.End();
				glControl.End2DGraphics();

				TextBlock block = TextBlock.CreateRightBlock();
				block.Add(StrResources.stDesign, clr, glControl.BackColor);
				block.Add(StrResources.stActual, clr, glControl.BackColor);

				ptCntr = new PointF(3 * LEGEND_LINE_HEIGHT, ptCntr.Y - 0.5F * radius);
				block.Draw(glControl, Point.Truncate(ptCntr), 8, 0);
				legendTop = legendTop - (block.Items.Count + 1) * LEGEND_LINE_HEIGHT;
			}

			glControl.RestoreTextPrintFont();
		}

		#endregion

	}
}

/*
 * Draws a simple plan view of a hole. Depending on a fixed set of visibility options it shows a
 * collar circle, a grade cross, a dotted design track, a blue Boretrak deviation line, red
 * segments for charges and actual loading decks, and ID and depth labels. The SPHole constructor
 * uses a default set of options. The BaseHole constructor takes a caller's set and allows entities
 * that are not SPHoles. DrawForPicking gives the collar, grade point and design track selectable
 * shapes under the same options. Charge and deck segments are built by stepping down the hole in
 * 0.5 increments and then closing on the exact end depth. When the owner is an SPBaseBlast, label
 * offsets and angle come from its HoleVisibilityMgr.
 */
using System;
using Galmevo.Utils;
using Adapa.Utils;
using OpenTK;
using Galmevo.EVLibrary;
using System.Drawing;
using System.Windows.Forms;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using Galmevo.CommonDesign;
using System.Linq;

namespace Galmevo.SPCommon
{
	public class SPSimpleHoleViewObj : EVBaseViewObject
	{
		/// <summary>
		/// Radius in screen pixels of the collar circle and of the half-size of the 6x6 pick
		/// squares.
		/// </summary>
		private const int HOLE_RADIUS = 3;
		private Set<SPHoleVisibilityType> _VisibilityOptions;

		private BaseHole _Hole
		{
			get { return (BaseHole)Entity; }
		}

		private SPHole _SPHole
		{
			// This is null when the entity is a plain BaseHole. The deviation code relies on that
			// through the null-conditional call.
			get { return Entity as SPHole; }
		}

		public SPSimpleHoleViewObj(SPHole entity, IDataView viewer)
		{
			Entity = entity;
			Viewer = viewer;
			// By default the collar, grade point and design track are shown.
			_VisibilityOptions = DefaultVisibilityOptions();
		}

		public SPSimpleHoleViewObj(BaseHole entity, IDataView viewer, Set<SPHoleVisibilityType> visibilityOptions)
		{
			Entity = entity;
			Viewer = viewer;
			_VisibilityOptions = visibilityOptions;
		}

		private Set<SPHoleVisibilityType> DefaultVisibilityOptions()
		{
			Set<SPHoleVisibilityType> visibilityOptions = new Set<SPHoleVisibilityType>(new List<SPHoleVisibilityType>()
			{
				SPHoleVisibilityType.HoleCollar,
				SPHoleVisibilityType.GradePoint,
				SPHoleVisibilityType.HoleDesignTrack,
			});
			return visibilityOptions;
		}

		private SPBaseBlast Blast
		{
			get
			{
				// Returns null when there is no owner or when the owner is not an SPBaseBlast.
				// Label placement then falls back to zero offsets.
				if (Entity.Owner == null) return null;
				return Entity.Owner as SPBaseBlast;
			}
		}

		public override void DrawForPicking()
		{
			if (!_Hole.Layer.Frozen)
			{
				glControl.AddSelectName(this);

				if (_VisibilityOptions.Contains(SPHoleVisibilityType.HoleDesignTrack))
				{
					GL.Begin(PrimitiveType.LineStrip);
					// When design coordinates are absent, the actual collar and toe are used
					// instead.
					GL.Vertex3(glControl.WorldToVector3(_Hole.DesignCoords ?? _Hole.Coords));
					T3DVector toe = _Hole.DesignToe ?? _Hole.ToePt;
					GL.Vertex3(toe.X - glControl.Origin.X, toe.Y - glControl.Origin.Y, toe.Z - glControl.Origin.Z);
					GL.End();
				}

				Point wp;
				// A point that WorldToGLScreen reports as failing gets no pick square.
				if (_VisibilityOptions.Contains(SPHoleVisibilityType.HoleCollar)
						&& glControl.WorldToGLScreen(_Hole.Coords.X, _Hole.Coords.Y, _Hole.Coords.Z, out wp))
				{
					Rectangle rect = new Rectangle(wp.X - HOLE_RADIUS, wp.Y - HOLE_RADIUS, HOLE_RADIUS * 2, HOLE_RADIUS * 2);
					glControl.DrawSelectionRectangle(rect);
				}

				if (_VisibilityOptions.Contains(SPHoleVisibilityType.GradePoint)
						&& glControl.WorldToGLScreen(_Hole.GradePt.X, _Hole.GradePt.Y, _Hole.GradePt.Z, out wp))
				{
					Rectangle rect = new Rectangle(wp.X - HOLE_RADIUS, wp.Y - HOLE_RADIUS, HOLE_RADIUS * 2, HOLE_RADIUS * 2);
					glControl.DrawSelectionRectangle(rect);
				}
			}
		}

		public override void Draw(Set<ViewObjectMode> mode)
		{
			GL.Color3(glControl.GetColor(_Hole.Layer.LayerColor));
			GL.LineWidth(1.0f);
			// Stippling is turned off so that a line stipple left on by earlier drawing does not
			// dash this hole.
			GL.Disable(EnableCap.LineStipple);
			if (_VisibilityOptions.Contains(SPHoleVisibilityType.HoleCollar))
			{
				DrawHole(_Hole.Coords);
			}
			if (_VisibilityOptions.Contains(SPHoleVisibilityType.GradePoint))
			{
				DrawGrade(_Hole.GradePt);
			}
			bool hasBoretrakData = _SPHole?.HasBoretrakData() ?? false;
			// The dotted design track is also drawn when charges are requested but the hole has
			// none, or when the dipped track is requested.
			if (_VisibilityOptions.Contains(SPHoleVisibilityType.HoleDesignTrack)
				|| (_VisibilityOptions.Contains(SPHoleVisibilityType.Charges) && _Hole.Charges.Length == 0)
				|| _VisibilityOptions.Contains(SPHoleVisibilityType.DippedTrack))
			{
				glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dot);
				GL.Begin(PrimitiveType.LineStrip);
				GL.Vertex3(glControl.WorldToVector3(_Hole.DesignCoords ?? _Hole.Coords));
				GL.Vertex3(glControl.WorldToVector3(_Hole.DesignToe ?? _Hole.ToePt));
				GL.End();
				glControl.SetLineStyle(BaseLayer.LayerLineStyle.Normal);
			}
			// hasBoretrakData can only be true when _SPHole is non-null, so Boretrack is safe to
			// read here.
			if (hasBoretrakData && _VisibilityOptions.Contains(SPHoleVisibilityType.HoleDeviation))
			{
				GL.Color3(glControl.GetColor(Color.Blue));
				GL.LineWidth(2.0f);
				GL.Begin(PrimitiveType.LineStrip);
				foreach (T3DVector polyline in _SPHole.Boretrack.TrakPolyline)
				{
					GL.Vertex3(glControl.WorldToVector3(polyline));
				}
				GL.End();
				GL.LineWidth(1.0f);
			}
			if (_Hole.Charges.Length != 0 && _VisibilityOptions.Contains(SPHoleVisibilityType.Charges))
			{
				GL.Color3(glControl.GetColor(Color.Red));
				GL.Disable(EnableCap.LineStipple);
				GL.LineWidth(2.0f);

				// Vertices are placed every 0.5 from StartDepth while below EndDepth, then
				// EndDepth is added unless the last sample is within 0.1 of it. For example, start
				// 2 and end 3.2 give 2, 2.5 and 3, and then 3.2. An end of 3.05 stops at 3.
				for (int i = 0; i < _Hole.Charges.Length; i++)
				{
					GL.Begin(PrimitiveType.LineStrip);
					double j = _Hole.Charges[i].StartDepth;
					for (; j < _Hole.Charges[i].EndDepth; j += .5)
					{
						GL.Vertex3(glControl.WorldToVector3(_Hole.GetPointDownHole(j, true)));
					}
					if (Math.Abs((j - .5) - _Hole.Charges[i].EndDepth) > 0.1)
					{
						GL.Vertex3(glControl.WorldToVector3(_Hole.GetPointDownHole(_Hole.Charges[i].EndDepth, true)));
					}
					GL.End();
				}
				GL.LineWidth(1.0f);
			}
			if (_VisibilityOptions.Contains(SPHoleVisibilityType.ActualChargeTrack))
			{
				GL.Color3(glControl.GetColor(Color.Red));
				GL.Disable(EnableCap.LineStipple);
				GL.LineWidth(2.0f);

				// Actual loading decks use the same 0.5 stepping and end-point rule as the charges
				// above.
				foreach (HoleLoadingDeck deck in _Hole.ActualLoading.Decks)
				{
					GL.Begin(PrimitiveType.LineStrip);
					double i = deck.DeckStart;
					for (; i < deck.DeckEnd; i += .5)
					{
						GL.Vertex3(glControl.WorldToVector3(_Hole.GetPointDownHole(i, true)));
					}
					if (Math.Abs((i - .5) - deck.DeckEnd) > 0.1)
					{
						GL.Vertex3(glControl.WorldToVector3(_Hole.GetPointDownHole(deck.DeckEnd, true)));
					}
					GL.End();
				}
				GL.LineWidth(1.0f);
			}
			// Labels are left out in Select mode, so text is not drawn into picking or selection
			// passes.
			if (_Hole.Layer.ShowLabels && !mode.Contains(ViewObjectMode.Select))
			{
				TextBlock leftBlock = TextBlock.CreateLeftBlock();
				Color textColor = glControl.GetColor(Color.Black);
				TextBlock rightBlock = TextBlock.CreateRightBlock();
				// Only the right block gets text: the hole ID, then the depth when Depth is
				// visible.
				rightBlock.Add(_Hole.HoleID, textColor, glControl.BackColor);
				if (_VisibilityOptions.Contains(SPHoleVisibilityType.Depth))
				{
					rightBlock.Add(string.Format(Properties.StrResources.stFrontRowDepthFormat, UnitsMgr.Convert(_Hole.Length, UnitType.distanceRL), UnitsMgr.UnitStr(UnitType.distanceRL)), textColor, glControl.BackColor);
				}
				Point p;
				if (glControl.WorldToGLScreen(_Hole.Coords.X, _Hole.Coords.Y, _Hole.Coords.Z, out p))
				{
					if (Blast != null)
					{
						// The offsets scale the size of one letter "A" by the manager's factors
						// and halve it. A width of 8 with TextXOffset 3 gives 12 px, which moves
						// the left block right and the right block left.
						RectangleF offsetSize = glControl.MeasureString("A");
						int offsetX = Convert.ToInt32((offsetSize.Width * Convert.ToSingle(Blast.HoleVisibilityMgr.TextXOffset)) / 2.0);
						int offsetY = Convert.ToInt32((offsetSize.Height * Convert.ToSingle(Blast.HoleVisibilityMgr.TextYOffset)) / 2.0);
						leftBlock.Draw(glControl, p, offsetX, offsetY, Blast.HoleVisibilityMgr.TextAngle);
						rightBlock.Draw(glControl, p, -offsetX, offsetY, Blast.HoleVisibilityMgr.TextAngle);
					}
					else
					{
						leftBlock.Draw(glControl, p, 0, 0, 0);
						rightBlock.Draw(glControl, p, 0, 0, 0);
					}
				}
			}
		}

		private void DrawHole(T3DVector p)
		{
			// Everything is drawn between Prepare2DGraphics and End2DGraphics. The circle is in
			// screen pixels, so its size stays the same at any zoom.
			glControl.Prepare2DGraphics();
			Point screenPoint;
			if (glControl.WorldToGLScreen(p.X, p.Y, p.Z, out screenPoint))
			{
				glControl.DrawCircle2D(screenPoint.X, screenPoint.Y, HOLE_RADIUS, false);
			}
			glControl.End2DGraphics();
		}

		private void DrawGrade(T3DVector p)
		{
			glControl.Prepare2DGraphics();
			Point screenPoint;
			if (glControl.WorldToGLScreen(p.X, p.Y, p.Z, out screenPoint))
			{
				GL.Begin(PrimitiveType.Lines);
				// The grade mark is a plus sign whose arms reach 2.5 px each way from the screen
				// point.
				GL.Vertex2(screenPoint.X - 2.5, (double)screenPoint.Y);
				GL.Vertex2(screenPoint.X + 2.5, (double)screenPoint.Y);
				GL.Vertex2((double)screenPoint.X, screenPoint.Y - 2.5);
				GL.Vertex2((double)screenPoint.X, screenPoint.Y + 2.5);
				GL.End();
			}
			glControl.End2DGraphics();
		}
	}
}

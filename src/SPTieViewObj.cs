/*
 * Draws a tie between two blast nodes as a screen-space 2D line in OpenGL, and also handles its
 * picking shape, its selection grip and its extents. Draw projects both node positions to the
 * screen and hands them to DrawTie, which draws arrow heads, the (possibly bent) line, mid-line
 * marks and a value label. When collars are hidden but grade points are shown, hole nodes are
 * placed at their grade points instead. DrawTie stores the screen delta and perpendicular in
 * fields that DrawForPicking and ShowSelection reuse for bent ties, so those two rely on a prior
 * DrawTie call.
 */
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Drawing;
using Adapa.Utils;
using ItemType = Galmevo.RMLibrary.SelectorType;

namespace Galmevo.SPCommon
{
	public class SPTieViewObj : EVBaseViewObject, IViewObject
	{
		/// <summary>
		/// Number of straight pieces used to approximate a bent tie.
		/// </summary>
		private const int   		BEND_SEGMENTS = 6;
		private const float 		MAX_HEAD_SIZE = 15.0f;
		private const float 		FIXED_HEAD_SIZE = 10.0f;
		private SPTie 		_Tie { get { return (SPTie)base.Entity; } }
	    private IHoleVisibilityOwner Blast => base.Entity.Owner as IHoleVisibilityOwner;
		/// <summary>
		/// Screen-space scratch state written by DrawTie. perpx/perpy is the delta rotated a
		/// quarter turn and is not normalised, so a bend displacement is a fraction of the tie's
		/// screen length: on a 100 px tie, a displacement of 0.1 moves a point 10 px sideways.
		/// </summary>
		private float		   		dx, dy, dirx, diry, perpx, perpy, dist;
		/// <summary>
		/// Used only when the tie has no layer; a layer's own line weight wins.
		/// </summary>
		private readonly float _LineWeight = 1.0f;

		public SPTieViewObj(SPTie entity, IDataView viewer)
		{
			_BackgroundDraw = true;
			Entity = entity;
			Viewer = viewer;
		}

		public SPTieViewObj(SPTie entity, IDataView viewer, float lineWeight)
		{
			_BackgroundDraw = true;
			Entity = entity;
			Viewer = viewer;
			_LineWeight = lineWeight;
		}

		public override void DrawForPicking()
		{
			if (!_Tie.Node1.IsVisible() || !_Tie.Node2.IsVisible())
			{
				return;
			}

			// A frozen layer's ties get no picking shape, so they cannot be selected.
			if (!_Tie.Layer.Frozen)
			{
				int   segs = BEND_SEGMENTS;

				T3DVector loc1 = _Tie.Node1.Coords;
				T3DVector loc2 = _Tie.Node2.Coords;
				// Holes are drawn at their grade points when only grade points are visible, so the
				// tie must follow them; non-hole nodes keep their Coords.
				if (!Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleCollar) && Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.GradePoint))
				{
					if (_Tie.Node1 is BaseHole)
					{
						loc1 = (_Tie.Node1 as BaseHole).GradePt;
					}
					if (_Tie.Node2 is BaseHole)
					{
						loc2 = (_Tie.Node2 as BaseHole).GradePt;
					}
				}

				Point p1, p2;
				if (glControl.WorldToGLScreen(loc1.X, loc1.Y, loc1.Z, out p1))
				{
					if (glControl.WorldToGLScreen(loc2.X, loc2.Y, loc2.Z, out p2))
					{
						glControl.AddSelectName(this, null);
						GL.Begin(PrimitiveType.LineStrip);
						{
							if (_Tie.Bent != SPTie._Bend.None)
							{
								// Emits interior points at 1/6 through 5/6 of the length, using
								// dx, dy and the perpendicular left by the last DrawTie.
								for (int i = 1; i < segs; i++)
								{
									float step = i * 1.0f / segs;
									float disp = _Tie.GetBendDisp(step);
									Vector3 pt;
									glControl.GLScreenToClipPlane(p1.X + Convert.ToInt32(step * dx + disp * perpx), p1.Y + Convert.ToInt32(step * dy + disp * perpy), out pt);
									GL.Vertex3(pt);
								}
							}
							else
							{
								// A straight tie's picking line covers only its middle three
								// fifths: for p1 (0,0) and p2 (100,50) the vertices are (20,10)
								// and (80,40), leaving the ends near the nodes free.
								float dx2 = p2.X - p1.X;
								float dy2 = p2.Y - p1.Y;
								dx2 /= 5;
								dy2 /= 5;

								Vector3 pt;
								glControl.GLScreenToClipPlane(p1.X + (int)dx2, p1.Y + (int)dy2, out pt);
								GL.Vertex3(pt);
								glControl.GLScreenToClipPlane(p2.X - (int)dx2, p2.Y - (int)dy2, out pt);
								GL.Vertex3(pt);
							}
						}
						GL.End();
					}
				}
			}
		}

		public override void Draw(Set<ViewObjectMode> mode)
		{
			if (!_Tie.Node1.IsVisible() || !_Tie.Node2.IsVisible())
			{
				return;
			}

			T3DVector loc1 = _Tie.Node1.Coords;
			T3DVector loc2 = _Tie.Node2.Coords;
			if (!Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleCollar) && Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.GradePoint))
			{
				if (_Tie.Node1 is BaseHole)
				{
					loc1 = (_Tie.Node1 as BaseHole).GradePt;
				}
				if (_Tie.Node2 is BaseHole)
				{
					loc2 = (_Tie.Node2 as BaseHole).GradePt;
				}
			}

			Point p1, p2;
			if (glControl.WorldToGLScreen(loc1.X, loc1.Y, loc1.Z, out p1))
			{
				if (glControl.WorldToGLScreen(loc2.X, loc2.Y, loc2.Z, out p2))
				{
					DrawTie(mode, p1, p2);
				}
			}
		}


		/// <summary>
		/// Does nothing beyond resetting the line style when both points coincide, because the
		/// direction would be undefined.
		/// </summary>
		public void DrawTie(Set<ViewObjectMode> mode, Point node1, Point node2)
		{
            // ensure line style is back to normal
			glControl.SetLineStyle(BaseLayer.LayerLineStyle.Normal);
			dx = node2.X - node1.X;
			dy = node2.Y - node1.Y;
			dist = (float)Math.Sqrt(Convert.ToDouble(dx * dx) + Convert.ToDouble(dy * dy));
			// get dir
			if (dist != 0)
			{
				dirx = dx / dist;
				diry = dy / dist;
			}
			else
			{
				dirx = 0;
				diry = 0;
			}
			perpx = -dy;
			perpy = dx;
			int segs = BEND_SEGMENTS;
			if (dist != 0)
			{
				float size;

				// Signal ties are a plain straight node-to-node line with no heads, bend, marks or
				// label; depth testing is restored before the early return.
				if (_Tie.TieType == BaseTie.InholeTieType.Signal)
				{
					Color colour = BlastContext.Context.SPDefaultValues.UseColorTies ? _Tie.Selector.DeviceColor : Color.Black;
					GL.Color3(glControl.GetColor(colour));
					GL.Disable(EnableCap.DepthTest);
					glControl.Prepare2DGraphics();
					GL.Begin(PrimitiveType.LineStrip);
					GL.Vertex2(node1.X, node1.Y);
					GL.Vertex2(node2.X, node2.Y);
					GL.End();
					glControl.End2DGraphics();
					GL.Enable(EnableCap.DepthTest);
					return;
				}

				int    heads;
				int    labels;
				string val;
				SPTie._LabelStyle   labelstyle;
				bool   filled;
				SPTie._LineStyle   linestyle;
                bool barbs;

				// Heads, marks, label text and styles all come from the selector and the program
				// delay.
				SPTie.GetTieDisplayProperties(_Tie.Selector, _Tie.ProgramDelay, out heads, out labels, out val, out labelstyle, out filled, out linestyle, out barbs);
                size = FIXED_HEAD_SIZE;
				// draw arrow and end
				GL.Disable(EnableCap.DepthTest);
				glControl.Prepare2DGraphics();
                System.Drawing.Color colour2 = BlastContext.Context.SPDefaultValues.UseColorTies ? _Tie.Selector.DeviceColor : System.Drawing.Color.Black;
                GL.Color3(glControl.GetColor(colour2));
				float percent = 1.0f;
				// Heads are stacked back from node2, each FIXED_HEAD_SIZE long. percent ends as
				// the fraction of the length where the last head's base sits: on a 100 px tie with
				// 2 heads it is 0.8, and with no heads it stays 1.
				for (int i = 0; i < heads; i++)
				{
					PointF p1 = new PointF(node2.X - (size * i * dirx), node2.Y - (size * i * diry));
					PointF p2 = new PointF(node2.X - (size * (i + 1) * dirx), node2.Y - (size * (i + 1) * diry));
					percent = 1.0f - ((size * (i + 1)) / dist);
					if (_Tie.Bent != SPTie._Bend.None)
					{
						float disp = _Tie.GetBendDisp(1.0f - ((size * i) / dist));
						p1.X += Convert.ToInt32(disp * perpx);
						p1.Y += Convert.ToInt32(disp * perpy);
						disp = _Tie.GetBendDisp(percent);
						p2.X += Convert.ToInt32(disp * perpx);
						p2.Y += Convert.ToInt32(disp * perpy);

					}
					// now arrow is between p1->dist and perpendiculars thru p2.
					PointF p1p2 = new PointF(p2.X - p1.X, p2.Y - p1.Y);
					// perp
					PointF p1p2p = new PointF(p1p2.Y / 2, -p1p2.X / 2);
					if (filled)
					{
						GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
						GL.Begin(PrimitiveType.Polygon);
						GL.Vertex2(p1.X, p1.Y);
						GL.Vertex2(p2.X + p1p2p.X, p2.Y + p1p2p.Y);
						GL.Vertex2(p2.X - p1p2p.X, p2.Y - p1p2p.Y);
						GL.End();
					}
					else
					{
						GL.Begin(PrimitiveType.LineStrip);
						GL.Vertex2(p1.X, p1.Y);
						GL.Vertex2(p2.X + p1p2p.X, p2.Y + p1p2p.Y);
						GL.Vertex2(p2.X - p1p2p.X, p2.Y - p1p2p.Y);
						GL.Vertex2(p1.X, p1.Y);
						GL.End();
					}
				}

				if (linestyle == SPTie._LineStyle.Wire)
				{
					glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dotted);
				}
				else
				{
					glControl.SetLineStyle(BaseLayer.LayerLineStyle.Normal);
				}

				// Width applies to the main line only and is put back to 1 after the marks.
				float layerLineWeight = _Tie.Layer == null ? _LineWeight : _Tie.Layer.LineWeight;
				GL.LineWidth(layerLineWeight);
				GL.Begin(PrimitiveType.LineStrip);
				GL.Vertex2(node1.X, node1.Y);
				if (_Tie.Bent != SPTie._Bend.None)
				{
					// Steps run from percent/6 up to percent, so the bent line stops at the base
					// of the last head rather than under the heads.
					for (int i = 1; i <= segs; i++)
					{
						float step = i * percent / segs;
						float disp = _Tie.GetBendDisp(step);
						GL.Vertex2(node1.X + step * dx + disp * perpx, node1.Y + step * dy + disp * perpy);
					}
				}
				else
				{
					GL.Vertex2(node1.X + percent * dx, node1.Y + percent * dy);
				}
				GL.End();
				glControl.SetLineStyle(BaseLayer.LayerLineStyle.Normal);
				// draw barbs
				// position in the middle..
				PointF start = new PointF(((node1.X + node2.X) / 2.0f) - ((labels * size * dirx) / 4.0f), ((node1.Y + node2.Y) / 2.0f) - ((labels * size * diry) / 4.0f));
				for (int i = 0; i < labels; i++)
				{
					PointF head = new PointF(start.X + (i * size * dirx / 2.0f), start.Y + (i * size * diry / 2.0f));
					// Every mark gets the bend offset of the midpoint.
					if (_Tie.Bent != SPTie._Bend.None)
					{
						float disp = _Tie.GetBendDisp(0.5f);
						head.X += Convert.ToInt32(disp * perpx);
						head.Y += Convert.ToInt32(disp * perpy);
					}
					float ldx = size * dirx / 2;
					float ldy = size * diry / 2;
					GL.Begin(PrimitiveType.LineStrip);
					// Without barbs each mark is a chevron pointing along the tie; with barbs it
					// is a single slash through the mark point.
					if (!barbs)
					{
						GL.Vertex2(head.X - ldx + ldy, head.Y - ldx - ldy);
						GL.Vertex2(head.X, head.Y);
						GL.Vertex2(head.X - ldx - ldy, head.Y + ldx - ldy);
					}
					else
					{
						GL.Vertex2(head.X + ldx - ldy, head.Y + ldx + ldy);
						GL.Vertex2(head.X - ldx + ldy, head.Y - ldx - ldy);
					}
					GL.End();
				}
				glControl.End2DGraphics();
				GL.Enable(EnableCap.DepthTest);
				GL.LineWidth(1.0f);

				if (val != "")
				{
					GL.Disable(EnableCap.DepthTest);
					// draw value
					float dp = _Tie.Selector.ItemType == ItemType.Exp ? 0.5f : 0.8f;
					float dp1 = 1.0f - dp;
					PointF labelPos = new PointF(
						dp1 * node1.X + dp * node2.X,
						dp1 * node1.Y + dp * node2.Y);
					if (_Tie.Bent != SPTie._Bend.None)
					{
						float disp = _Tie.GetBendDisp(0.8f);
						labelPos.X += Convert.ToInt32(disp * perpx);
						labelPos.Y += Convert.ToInt32(disp * perpy);
					}
					// Boxed draws black text on white with a box, Solid inverts to white on black,
					// and any other style draws black on white unboxed.
					if (labelstyle == SPTie._LabelStyle.Boxed)
					{
						glControl.DrawStringCached(val, labelPos, Color.Black, Color.White, 7.0f, true, true);
					}
					else
					{
						if (labelstyle == SPTie._LabelStyle.Solid)
						{
							glControl.DrawStringCached(val, labelPos, Color.White, Color.Black, 7.0f, false, true);
						}
						else
						{
							glControl.DrawStringCached(val, labelPos, Color.Black, Color.White, 7.0f, false, true);
						}
					}
					GL.Enable(EnableCap.DepthTest);
				}
			}
		}

		public override void ShowSelection()
		{
			BaseHole h1 = _Tie.Node1 as BaseHole;
			BaseHole h2 = _Tie.Node2 as BaseHole;

			T3DVector loc1 = _Tie.Node1.Coords;
			T3DVector loc2 = _Tie.Node2.Coords;
			// The grip follows the same grade-point placement as the drawn tie.
			if (!Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.HoleCollar) && Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.GradePoint))
			{
				if (h1 != null)
				{
					loc1 = h1.GradePt;
				}
				if (h2 != null) 
				{
					loc2 = h2.GradePt;
				}
			}

			// Mid-point in world space, projected to screen, then pushed sideways by the bend at
			// 0.5 using the perpendicular from the last DrawTie.
			T3DVector pt = loc1.Add(loc2);
			pt.Scale(0.5);
			Point p;
			
			if (glControl.WorldToGLScreen(pt.X, pt.Y, pt.Z, out p))
			{
				if (_Tie.Bent != SPTie._Bend.None)
				{
					float disp = _Tie.GetBendDisp(0.5f);
					p.X += Convert.ToInt32(disp * perpx);
					p.Y += Convert.ToInt32(disp * perpy);
				}
				glControl.DrawGrip(p, true);
			}
		}

		public override void DrawStretchOutline(int gripIndex, T3DVector offset) { }

		public override void DrawDragOutline(T3DVector offset) { }

		/// <summary>
		/// Extents use node Coords only, even when the tie is drawn at grade points.
		/// </summary>
		public override void GetExtents(T3DRectPrism rect)
		{
			rect.Include(_Tie.Node1.Coords);
			rect.Include(_Tie.Node2.Coords);
		}
	}
}

// Galmevo.SPCommon: the exception view object's constants, indicator glyphs, legends and printed holes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Properties;
using Galmevo.Utils;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.SPCommon
{
	public partial class SPExceptionViewObj
	{
		/// <summary>Bit flags chosen by the caller; each bit gates one part of Draw.</summary>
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

		/// <summary>Direction of the last change of a value kept in the hole history.</summary>
		public enum TrendLine
		{
			None = 0,
			Up = 1,
			Level = 2,
			Down = 3,
		}

		/// <summary>Height in pixels of one legend line.</summary>
		public static int LEGEND_LINE_HEIGHT = 15;
		/// <summary>Half-size in pixels of the collar circle and picking squares.</summary>
		private static readonly int HOLE_RADIUS = 3;
		/// <summary>Alpha (of 255) of the indicator fill, so lines below still show through.</summary>
		private static readonly int COLLAR_INDICATOR_ALPHA = 205;
		private const int TRANSLUCENT_ALPHA = 128;

		#region Colours

		/// <summary>
		/// Colour of value on a scale from min to max split into equal bands, one per colour: values
		/// at or below min take the first colour and values at or above max the last. With 5 colours
		/// from 0 to 1, a value of 0.5 falls in the third band.
		/// </summary>
		public static Color GetColorFromRange(double min, double max, double value, Color[] colours)
		{
			if (colours == null || colours.Length == 0)
				return Color.White;
			if (double.IsNaN(value))
				return Color.White;
			if (max <= min)
				return value < min ? colours[0] : colours[colours.Length - 1];
			double t = (value - min) / (max - min);
			int index = (int)Math.Floor(t * colours.Length);
			return colours[Math.Max(0, Math.Min(colours.Length - 1, index))];
		}

		/// <summary>The colour at half opacity.</summary>
		public static Color Translucent(Color color)
		{
			return Color.FromArgb(TRANSLUCENT_ALPHA, color.R, color.G, color.B);
		}

		#endregion

		#region Indicator glyphs

		/// <summary>
		/// Draws the state icon of the given index as a screen-space square of size pixels centred on
		/// the hole. The caller has already entered 2D graphics; without a texture a hollow circle
		/// marks the hole instead.
		/// </summary>
		protected static void DrawBitmap(EVOpenGLControl gl, T3DVector coords, SizeF size, int index)
		{
			if (!gl.WorldToGLScreen(coords, out float x, out float y))
				return;
			int texture = gl.TextureProvider?.GetTexture(index) ?? 0;
			float hw = size.Width / 2, hh = size.Height / 2;
			if (texture == 0)
			{
				GL.Color3(gl.GetColor(Color.Black));
				gl.DrawCircle2D(x, y, Math.Min(hw, hh), false);
				return;
			}
			GL.Color3(Color.White);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			GL.Enable(EnableCap.Blend);
			GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
			GL.Enable(EnableCap.Texture2D);
			GL.BindTexture(TextureTarget.Texture2D, texture);
			GL.Begin(PrimitiveType.Quads);
			// Texture v = 1 goes with the smaller screen y, so the icon is upright.
			GL.TexCoord2(0.0f, 1.0f); GL.Vertex2(x - hw, y - hh);
			GL.TexCoord2(1.0f, 1.0f); GL.Vertex2(x + hw, y - hh);
			GL.TexCoord2(1.0f, 0.0f); GL.Vertex2(x + hw, y + hh);
			GL.TexCoord2(0.0f, 0.0f); GL.Vertex2(x - hw, y + hh);
			GL.End();
			GL.Disable(EnableCap.Texture2D);
			GL.Disable(EnableCap.Blend);
		}

		/// <summary>
		/// Draws the state icon of the given index as a horizontal world-space square of half-side
		/// radius metres at the hole, so it scales with the zoom like the exception circles.
		/// </summary>
		protected static void DrawBitmap3D(EVOpenGLControl gl, T3DVector coords, float radius, int index)
		{
			int texture = gl.TextureProvider?.GetTexture(index) ?? 0;
			var c = gl.WorldToVector3(coords);
			if (texture == 0)
			{
				gl.DrawSmoothWorldCircleFillBound(c, radius, gl.GetColor(Color.Black), gl.GetBackgroundColor());
				return;
			}
			GL.Color3(Color.White);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			GL.Enable(EnableCap.Blend);
			GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
			GL.Enable(EnableCap.Texture2D);
			GL.BindTexture(TextureTarget.Texture2D, texture);
			GL.Begin(PrimitiveType.Quads);
			// World +Y is up on a plan view, so texture v = 0 (the bitmap's top row) goes there.
			GL.TexCoord2(0.0f, 1.0f); GL.Vertex3(c.X - radius, c.Y - radius, c.Z);
			GL.TexCoord2(1.0f, 1.0f); GL.Vertex3(c.X + radius, c.Y - radius, c.Z);
			GL.TexCoord2(1.0f, 0.0f); GL.Vertex3(c.X + radius, c.Y + radius, c.Z);
			GL.TexCoord2(0.0f, 0.0f); GL.Vertex3(c.X - radius, c.Y + radius, c.Z);
			GL.End();
			GL.Disable(EnableCap.Texture2D);
			GL.Disable(EnableCap.Blend);
		}

		/// <summary>
		/// Draws an arrow from the collar along the bearing (radians from north), reaching the edge of
		/// the indicator circle of radius metres. A null bearing (vertical hole) gets a cross instead.
		/// </summary>
		private void DrawBearingIndicator(T3DVector coords, float radius, Color color, double? bearing)
		{
			GL.Color3(glControl.GetColor(color));
			GL.LineWidth(2);
			GL.Begin(PrimitiveType.Lines);
			if (bearing == null)
			{
				double d = radius * 0.5;
				GL.Vertex3(glControl.WorldToVector3(coords.X - d, coords.Y - d, coords.Z));
				GL.Vertex3(glControl.WorldToVector3(coords.X + d, coords.Y + d, coords.Z));
				GL.Vertex3(glControl.WorldToVector3(coords.X - d, coords.Y + d, coords.Z));
				GL.Vertex3(glControl.WorldToVector3(coords.X + d, coords.Y - d, coords.Z));
			}
			else
			{
				double b = bearing.Value;
				var tip = new T3DVector(coords.X + radius * Math.Sin(b), coords.Y + radius * Math.Cos(b), coords.Z);
				GL.Vertex3(glControl.WorldToVector3(coords));
				GL.Vertex3(glControl.WorldToVector3(tip));
				// Two barbs at 150 degrees either side of the bearing, a third of the radius long.
				foreach (double side in new[] { -1.0, 1.0 })
				{
					double a = b + Math.PI + side * Math.PI / 6;
					GL.Vertex3(glControl.WorldToVector3(tip));
					GL.Vertex3(glControl.WorldToVector3(tip.X + radius / 3 * Math.Sin(a), tip.Y + radius / 3 * Math.Cos(a), tip.Z));
				}
			}
			GL.End();
			GL.LineWidth(1);
		}

		/// <summary>
		/// Draws the trend of the hole's history beside the indicator, radiusPixels to the right of
		/// the collar: an up arrow, a down arrow or a level bar. None draws nothing.
		/// </summary>
		private void DrawTrendIndicator(T3DVector coords, int radiusPixels, Color color, TrendLine trend)
		{
			if (trend == TrendLine.None || !glControl.WorldToGLScreen(coords, out float x, out float y))
				return;
			glControl.Prepare2DGraphics();
			GL.Color3(glControl.GetColor(color));
			GL.LineWidth(2);
			float left = x + radiusPixels + 3, h = 5;
			GL.Begin(PrimitiveType.Lines);
			switch (trend)
			{
				case TrendLine.Up:
				case TrendLine.Down:
					// Screen y grows downward, so an up arrow points to smaller y.
					float dir = trend == TrendLine.Up ? -1 : 1;
					float cx = left + h;
					GL.Vertex2(cx, y - dir * h); GL.Vertex2(cx, y + dir * h);
					GL.Vertex2(cx, y + dir * h); GL.Vertex2(cx - h * 0.6f, y + dir * h * 0.4f);
					GL.Vertex2(cx, y + dir * h); GL.Vertex2(cx + h * 0.6f, y + dir * h * 0.4f);
					break;
				case TrendLine.Level:
					GL.Vertex2(left, y); GL.Vertex2(left + 2 * h, y);
					break;
			}
			GL.End();
			GL.LineWidth(1);
			glControl.End2DGraphics();
		}

		#endregion

		#region Legend

		/// <summary>
		/// The legend lines of a check: each is a colour with its caption. Range checks list their
		/// colour bands with the values bounding them; state filters add their own lines.
		/// </summary>
		private static List<Tuple<Color, string>> GetLegendEntries(SPHoleException exceptionType, int subMode, SPUserSettings settings, bool showNotDrilled, bool showAbandoned)
		{
			var entries = new List<Tuple<Color, string>>();
			Color[] scale = BaseHole.ExceptionColoursBlastIQ;
			switch (exceptionType)
			{
				case SPHoleException.PowderFactor:
					AddRangeEntries(entries, settings.ExceptionPowderFactorMin, settings.ExceptionPowderFactorMax, UnitType.PowderFactor, "f2");
					break;
				case SPHoleException.EnergyFactor:
					AddRangeEntries(entries, settings.ExceptionEnergyFactorMin, settings.ExceptionEnergyFactorMax, UnitType.EnergyFactor, "f2");
					break;
				case SPHoleException.TemperatureAll:
					string warm = UnitsMgr.DisplayStrWithUnits(settings.DipTemperatureWarm, UnitType.Temperature, "f0");
					string hot = UnitsMgr.DisplayStrWithUnits(settings.DipTemperatureHot, UnitType.Temperature, "f0");
					string extreme = UnitsMgr.DisplayStrWithUnits(settings.DipTemperatureExtreme, UnitType.Temperature, "f0");
					entries.Add(Tuple.Create(settings.DipTemperatureColdColor, "< " + warm));
					entries.Add(Tuple.Create(settings.DipTemperatureWarmColor, warm + " - " + hot));
					entries.Add(Tuple.Create(settings.DipTemperatureHotColor, hot + " - " + extreme));
					entries.Add(Tuple.Create(settings.DipTemperatureExtremeColor, ">= " + extreme));
					break;
				case SPHoleException.WaterDepth:
					// A wet hole is category 1 (the first colour of the scale); dry and undipped holes stay white.
					entries.Add(Tuple.Create(scale[0], "Wet"));
					entries.Add(Tuple.Create(Color.White, "Dry or not dipped"));
					break;
				case SPHoleException.DrillingAccuracy:
					// Hole exception 1 is within tolerance, 2 short of it, 3 past it, 4 without a length.
					// The sub-mode is the length compared with the design: drilled, first or dipped.
					bool underOver = settings.ExceptionDrillingAccuracyType == 0;
					string compared = subMode == 1 ? StrResources.stFirstLength : subMode == 2 ? StrResources.stDippedLength : StrResources.stDrilledDepth;
					entries.Add(Tuple.Create(scale[0], compared + " = " + StrResources.stDesignDepth));
					entries.Add(Tuple.Create(scale[1], underOver ? StrResources.stUnderdrill : StrResources.stRedrill));
					entries.Add(Tuple.Create(scale[2], underOver ? StrResources.stOverdrill : StrResources.stBackfill));
					entries.Add(Tuple.Create(scale[3], StrResources.stNotDrilled));
					break;
				case SPHoleException.DrillingDrillToMethod:
					entries.Add(Tuple.Create(scale[0], StrResources.stExceptLegendDrillToRL));
					entries.Add(Tuple.Create(scale[1], StrResources.stExceptLegendDrillToLength));
					entries.Add(Tuple.Create(scale[2], StrResources.stExceptLegendDrillToBenchHeight));
					break;
			}
			if (showNotDrilled)
				entries.Add(Tuple.Create(Color.LightGray, StrResources.stNotDrilled));
			if (showAbandoned)
				entries.Add(Tuple.Create(Color.DimGray, StrResources.stAbandoned));
			return entries;
		}

		/// <summary>One line per colour band between min and max, e.g. "0.40 - 0.60 kg/m³".</summary>
		private static void AddRangeEntries(List<Tuple<Color, string>> entries, double min, double max, UnitType unit, string format)
		{
			Color[] scale = BaseHole.ExceptionColoursBlastIQ;
			double step = (max - min) / scale.Length;
			for (int i = 0; i < scale.Length; i++)
			{
				string from = UnitsMgr.DisplayStrWithUnits(min + i * step, unit, format);
				string to = UnitsMgr.DisplayStrWithUnits(min + (i + 1) * step, unit, format);
				string caption = i == 0 ? "< " + to : i == scale.Length - 1 ? ">= " + from : from + " - " + to;
				entries.Add(Tuple.Create(scale[i], caption));
			}
		}

		/// <summary>Caption of a check, as in the exception list of the analytics window.</summary>
		private static string GetExceptionTitle(SPHoleException exceptionType)
		{
			switch (exceptionType)
			{
				case SPHoleException.CollarProximity: return StrResources.stExceptCollarProximity;
				case SPHoleException.TemperatureAll: return StrResources.stExceptTemperature;
				case SPHoleException.WaterDepth: return StrResources.stExceptWaterDepth;
				case SPHoleException.WaterRecharge: return StrResources.stExceptWaterRecharge;
				case SPHoleException.HoleType: return StrResources.stExceptHoleType;
				case SPHoleException.MaterialType: return StrResources.stExceptMaterialType;
				case SPHoleException.StrataDefinition: return StrResources.stExceptStrataDefinition;
				case SPHoleException.DrillingAccuracy: return StrResources.stExceptDrillAccuracy;
				case SPHoleException.DrillingHoleDepth: return StrResources.stExceptDrillingHoleDepth;
				case SPHoleException.DrillingBearing: return StrResources.stExceptDrillingBearing;
				case SPHoleException.DrillingDiameter: return StrResources.stExceptDrillingDiameter;
				case SPHoleException.DrillingDrillToMethod: return StrResources.stExceptDrillingDrillToMethod;
				case SPHoleException.DrillingVarianceXY: return StrResources.stExceptDrillingVarianceXY;
				case SPHoleException.DrillingVarianceZ: return StrResources.stExceptDrillingVarianceZ;
				case SPHoleException.LoadingAccuracy: return StrResources.stExceptLoadAccuracyHorizon;
				case SPHoleException.LoadingAccuracyMass: return StrResources.stExceptLoadAccuracyMass;
				case SPHoleException.StemmingAccuracy: return StrResources.stExceptStemmingAccuracy;
				case SPHoleException.PowderFactor: return StrResources.stExceptPowderFactor;
				case SPHoleException.EnergyFactor: return StrResources.stExceptEnergyFactor;
				case SPHoleException.MwdValue: return StrResources.stExceptProfileLog;
				default: return StrResources.stExceptionView;
			}
		}

		/// <summary>
		/// Draws the legend of the check in the top-left corner of the view, going down: each line
		/// is a swatch (a square for zone-of-influence cells, else a circle) and its caption, under
		/// the check's name when showTitle. legendTop is the top of the next line in GL window pixels
		/// (y up); 0 or less starts at the top of the view. On return it is the top of the line
		/// below the legend.
		/// </summary>
		public static void RenderLegend(EVOpenGLControl glControl, ref int legendTop, SPHoleException exceptionType, int subMode, SPUserSettings settings, bool zoneOfInfluence, bool showNotDrilled, bool showAbandoned, bool showTitle)
		{
			if (legendTop <= 0)
				legendTop = glControl.Height - LEGEND_LINE_HEIGHT / 2;
			var entries = GetLegendEntries(exceptionType, subMode, settings, showNotDrilled, showAbandoned);
			Color text = glControl.GetColor(Color.Black);
			glControl.SaveTextPrintFont();
			glControl.SetTextPrintFont(8.25f, FontStyle.Regular);
			int x = 3 * LEGEND_LINE_HEIGHT, half = LEGEND_LINE_HEIGHT / 2 - 2;
			if (showTitle)
			{
				glControl.DrawString(GetExceptionTitle(exceptionType), new Point(x - half, legendTop), text);
				legendTop -= LEGEND_LINE_HEIGHT;
			}
			foreach (var entry in entries)
			{
				int y = legendTop - LEGEND_LINE_HEIGHT / 2;
				glControl.Prepare2DGraphics();
				glControl.SetBlendOn();
				if (zoneOfInfluence)
				{
					glControl.Fill2DPolygon(new List<Point> { new Point(x - half, y - half), new Point(x + half, y - half), new Point(x + half, y + half), new Point(x - half, y + half) },
						Color.FromArgb(COLLAR_INDICATOR_ALPHA, glControl.GetColor(entry.Item1)));
				}
				else
				{
					GL.Color4(Color.FromArgb(COLLAR_INDICATOR_ALPHA, glControl.GetColor(entry.Item1)));
					glControl.DrawCircle2D(x, y, half, true);
				}
				glControl.SetBlendOff();
				GL.Color3(text);
				glControl.DrawCircle2D(x, y, half, false);
				glControl.End2DGraphics();
				glControl.DrawString(entry.Item2, new Point(x + LEGEND_LINE_HEIGHT, legendTop), text);
				legendTop -= LEGEND_LINE_HEIGHT;
			}
			glControl.RestoreTextPrintFont();
		}

		/// <summary>
		/// Prints the same legend as RenderLegend into the top-left corner of rect, going down.
		/// legendTop is the offset of the next line below the top of rect in page units and grows by
		/// one line per entry. Black and white prints grey swatches; textSize is the font size in
		/// millimetres.
		/// </summary>
		public static void PrintRenderLegend(Graphics gr, RectangleF rect, ref int legendTop, SPHoleException exceptionType, int subMode, SPUserSettings settings, bool zoneOfInfluence, bool showNotDrilled, bool showAbandoned, bool blackAndWhite, int textSize, bool showTitle)
		{
			var entries = GetLegendEntries(exceptionType, subMode, settings, showNotDrilled, showAbandoned);
			float points = Math.Max(4f, textSize / 25.4f * 72f);
			using (var font = new Font("Tahoma", points))
			using (var pen = new Pen(Color.Black))
			{
				float lineHeight = font.GetHeight(gr) * 1.2f, swatch = lineHeight * 0.7f;
				float x = rect.Left + lineHeight;
				if (showTitle)
				{
					gr.DrawString(GetExceptionTitle(exceptionType), font, Brushes.Black, x, rect.Top + legendTop);
					legendTop += (int)Math.Ceiling(lineHeight);
				}
				foreach (var entry in entries)
				{
					float y = rect.Top + legendTop;
					Color fill = entry.Item1;
					if (blackAndWhite)
					{
						int grey = (int)(fill.R * 0.3 + fill.G * 0.59 + fill.B * 0.11);
						fill = Color.FromArgb(grey, grey, grey);
					}
					var box = new RectangleF(x, y + (lineHeight - swatch) / 2, swatch, swatch);
					using (var brush = new SolidBrush(fill))
					{
						if (zoneOfInfluence)
						{
							gr.FillRectangle(brush, box);
							gr.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
						}
						else
						{
							gr.FillEllipse(brush, box);
							gr.DrawEllipse(pen, box);
						}
					}
					gr.DrawString(entry.Item2, font, Brushes.Black, x + swatch + lineHeight / 3, y);
					legendTop += (int)Math.Ceiling(lineHeight);
				}
			}
		}

		#endregion

		#region Printing

		/// <summary>
		/// Prints one hole of the exception view: its design track, its indicator filled with the
		/// exception colour (sized from the user's indicator size, in world metres), the collar and
		/// the hole ID. Holes hidden by the abandoned and not drilled filters print nothing; their
		/// state shows as a grey indicator when the filter lets them through.
		/// </summary>
		public static void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, SPHole hole, SPHoleException exceptionType, int subMode, bool showLabels, DrawElements drawElements,
			bool zoneOfInfluence, bool showAbandoned, bool showNotDrilled, string strataName)
		{
			if (hole == null || !hole.IsVisible())
				return;
			if ((hole.IsAbandoned && !showAbandoned) || (hole.NotDrilled && !showNotDrilled))
				return;
			var blast = hole.Owner as SPBlast;
			double size = blast?.UserSettings.ExceptionIndicatorSize ?? 1.0;
			Point centre = viewport.WorldToRect(hole.Coords, rect);
			Point edge = viewport.WorldToRect(hole.Coords.Add(size, 0, 0), rect);
			float radius = Math.Max(HOLE_RADIUS, (float)Math.Sqrt(Math.Pow(edge.X - centre.X, 2) + Math.Pow(edge.Y - centre.Y, 2)));
			Color line = viewport.CheckPrintColor(Color.Black);

			using (var pen = new Pen(line))
			{
				if (drawElements.HasFlag(DrawElements.Track) && hole.DesignCoords != null && hole.DesignToe != null)
				{
					pen.DashStyle = DashStyle.Dash;
					gr.DrawLine(pen, viewport.WorldToRect(hole.DesignCoords, rect), viewport.WorldToRect(hole.DesignToe, rect));
					pen.DashStyle = DashStyle.Solid;
				}
				// The strata check prints the hole's sections of the chosen trace in their colours.
				if (drawElements.HasFlag(DrawElements.Track) && exceptionType == SPHoleException.StrataDefinition && blast != null)
				{
					foreach (var section in blast.RockStrataDefinition.GetMWDSections(hole, strataName))
					{
						if (section._Color.IsEmpty || section._Start >= hole.Length)
							continue;
						using (var sectionPen = new Pen(viewport.CheckPrintColor(section._Color), 3))
							gr.DrawLine(sectionPen, viewport.WorldToRect(hole.GetPointDownHole(section._Start, true), rect),
								viewport.WorldToRect(hole.GetPointDownHole(Math.Min(hole.Length, section._End), true), rect));
					}
				}
				if (drawElements.HasFlag(DrawElements.Indicator))
				{
					Color fill;
					if (hole.IsAbandoned)
						fill = Color.DimGray;
					else if (hole.NotDrilled)
						fill = Color.LightGray;
					else if (exceptionType == SPHoleException.PowderFactor && blast != null)
						fill = GetColorFromRange(blast.UserSettings.ExceptionPowderFactorMin, blast.UserSettings.ExceptionPowderFactorMax,
							blast.UserSettings.ExceptionPowderFactorMode == 1 ? hole.ActualPowderFactor() : hole.DesignPowderFactor(), BaseHole.ExceptionColoursBlastIQ);
					else if (exceptionType == SPHoleException.EnergyFactor && blast != null)
						fill = GetColorFromRange(blast.UserSettings.ExceptionEnergyFactorMin, blast.UserSettings.ExceptionEnergyFactorMax,
							blast.UserSettings.ExceptionEnergyFactorMode == 1 ? hole.ActualEnergyFactor() : hole.DesignEnergyFactor(), BaseHole.ExceptionColoursBlastIQ);
					else if (exceptionType == SPHoleException.LoadingAccuracy || exceptionType == SPHoleException.LoadingAccuracyMass)
						fill = hole.GetLoadingExceptionColor(0);
					else
						fill = hole.HoleException > 0 ? hole.ExceptionColour((int)exceptionType) : Color.White;
					if (viewport.BlackAndWhite)
					{
						int grey = (int)(fill.R * 0.3 + fill.G * 0.59 + fill.B * 0.11);
						fill = Color.FromArgb(grey, grey, grey);
					}
					var box = new RectangleF(centre.X - radius, centre.Y - radius, 2 * radius, 2 * radius);
					using (var brush = new SolidBrush(Color.FromArgb(COLLAR_INDICATOR_ALPHA, fill)))
					{
						if (zoneOfInfluence)
							gr.FillRectangle(brush, box);
						else
							gr.FillEllipse(brush, box);
					}
					if (zoneOfInfluence)
						gr.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
					else
						gr.DrawEllipse(pen, box);
				}
				if (drawElements.HasFlag(DrawElements.Collar))
					gr.DrawEllipse(pen, centre.X - HOLE_RADIUS, centre.Y - HOLE_RADIUS, 2 * HOLE_RADIUS, 2 * HOLE_RADIUS);
			}
			if (showLabels && drawElements.HasFlag(DrawElements.Label))
			{
				using (var brush = new SolidBrush(line))
				{
					SizeF textSize = gr.MeasureString(hole.HoleID, viewport.TextPrintFont);
					gr.DrawString(hole.HoleID, viewport.TextPrintFont, brush, centre.X - textSize.Width / 2, centre.Y + radius);
				}
			}
		}

		#endregion
	}
}

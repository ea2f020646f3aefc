/*
 * Labels a blast hole drawn in a section view with depth values: one at each intercept depth and
 * one at the start of each loading deck. Each label sits at the point that lies that far along the
 * straight line from the collar to the toe. Draw returns early when there is no blast or the hole
 * is hidden. Otherwise it lets the base class draw the hole and then adds the labels the
 * constructor flags ask for. Intercept values and intercept labels are pushed half a unit to
 * opposite sides along the section's plan direction, so the two don't overlap.
 */
using System;
using System.Text;
using Galmevo.EVLibrary;
using Galmevo.CommonDesign;
using Galmevo.Utils;
using Adapa.Utils;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.SPCommon
{
	public class SPSectionHoleViewObj : SPHoleViewObj
	{
		private readonly SPSectionClass _Section;
		private readonly bool _ShowInterceptHorizons;
		private readonly bool _ShowDeckHorizons;

		public SPSectionHoleViewObj(SPHole entity, IDataView viewer, SPSectionClass section, bool showInterceptHorizons, bool showDeckHorizons)
				: base(entity, viewer)
		{
			_Section = section;
			_ShowInterceptHorizons = showInterceptHorizons;
			_ShowDeckHorizons = showDeckHorizons;
		}

		public override void Draw(Set<ViewObjectMode> mode)
		{
			// Deck labels also need charges or the actual charge track to be visible, so depth
			// text never appears without the charge drawing it marks.
			if (Blast == null || !_Hole.IsVisible()) return;
			base.Draw(mode);
			if (_ShowInterceptHorizons) DrawIntercepts();
			if (_ShowDeckHorizons)
			{
				if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Charges) || Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.ActualChargeTrack)) DrawDeckHorizons();
			}
		}

		private void DrawDeckHorizons()
		{
			foreach (HoleLoadingDeck deck in _Hole.Loading.Decks)
				DrawDeck(deck.DeckStart);
		}

		private void DrawIntercepts()
		{
			// The count becomes 24 when both feature flags are set, because the later check wins.
			// Intercepts must hold at least that many entries.
			int numIntercepts = 6;
			if (SPFeatures.Allow12Intercepts) numIntercepts = 12;
			if (SPFeatures.Allow24Intercepts) numIntercepts = 24;
			for (int i = 0; i < numIntercepts; i++)
				DrawIntercept(_Hole.Intercepts[i]);
		}

		private void DrawIntercept(double depth)
		{
			// Only depths strictly between -1000 and 1000 get a label; any other value is left
			// undrawn.
			if (depth > -1000 && depth < 1000)
			{
				T3DVector p = GetPointDownHole(depth);
				if (p != null && _Section != null)
				{
					T3DVector d = _Section.EndCoords - _Section.StartCoords;
					// Dropping Z before normalizing gives a unit step along the section line in
					// plan, whatever the line's slope.
					d = new T3DVector(d.X, d.Y, 0).Normalized();
					// The value is placed 0.5 before the point, against the section direction.
					// DrawInterceptLabel places its text 0.5 past it, so the value and its label
					// sit on opposite sides of the hole.
					glControl.DrawString(UnitsMgr.Convert(depth, UnitType.distanceRL).ToString("F1"), p - 0.5 * d, glControl.GetColor(Color.Black), null, Math.PI / 2, TextPrinter.TextAlignment.Center, TextPrinter.TextAlignment.Trailing);
				}
			}
		}

		protected override void DrawInterceptLabel(string label, T3DVector p, Color color)
		{
			// With no section there is no direction to offset along, so the base placement is
			// used.
			if (_Section == null)
			{
				base.DrawInterceptLabel(label, p, color);
				return;
			}

			T3DVector d = _Section.EndCoords - _Section.StartCoords;
			d = new T3DVector(d.X, d.Y, 0).Normalized();
			glControl.DrawString(label, p + 0.5 * d, glControl.GetColor(color), null, Math.PI / 2, TextPrinter.TextAlignment.Leading, TextPrinter.TextAlignment.Trailing);
		}

		private void DrawDeck(double depth)
		{
			T3DVector p = GetPointDownHole(depth);
			if (p != null)
			{
				// The leading space keeps the deck value from touching the hole line.
				glControl.DrawString(" " + UnitsMgr.Convert(depth, UnitType.distanceRL).ToString("F1"), p, glControl.GetColor(Color.Black), null, Math.PI / 2, TextPrinter.TextAlignment.Leading, TextPrinter.TextAlignment.Trailing);
			}
		}

		/// <summary>
		/// Callers skip drawing when this returns null.
		/// </summary>
		private T3DVector GetPointDownHole(double depth)
		{
			return T3DVector.FindIntermediateAtStepFull(this._Hole.Coords, this._Hole.ToePt, depth);
		}
	}
}

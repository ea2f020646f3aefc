/*
 * Builds a DevExpress printing document for a blast profile report: one front page with a six-row
 * summary of the blast header and a fitted overview of the whole blast, then one page for each
 * hole in the list. Each hole page holds two burden tables with loading decks, a perpendicular and
 * a 3D profile image, a location overview, a face view and a numeric summary. The constructor
 * stores its inputs, sets page defaults, attaches margin and page-settings handlers and builds the
 * document. Those handlers rebuild the whole document, so every layout is derived again from the
 * current client page size. Dispose detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using Galmevo.EVLibrary;
using Galmevo.Utils;
using Galmevo.CommonDesign;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Properties;
using Adapa.Utils;
using Galmevo.SPCommon.Printing;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// Holds event subscriptions on the PrintingSystem from construction until Dispose, so each
	/// instance should be disposed once its preview is no longer needed.
	/// </summary>
	public class ProfilePrintManagerEmea : IDisposable
	{
		/// <summary>
		/// Replaced by the constructor argument and handed to every print viewport built here.
		/// </summary>
		private double _TextSize = 3.5;
		private EVOpenGLControl _Viewport;
		private List<SPHole> _Holes;
		private SPBlast _Blast;
		private List<EVPolyline> _Contours;
		private bool _BlackAndWhite;
		/// <summary>
		/// The constructor sets this to zero, and the SetPrintScale overloads treat zero as "fit to
		/// the viewport" rather than as a user-chosen scale.
		/// </summary>
		private double _UserPrintScale;
		/// <summary>
		/// Overwritten for each hole in CreateDetail_Holes by a fit-to-cell value, so it only holds
		/// the last hole's scale once the document is built.
		/// </summary>
		private double _PrintScale;
		/// <summary>
		/// Only read here; CreateDetail_Holes copies it into a local set before adding options, so
		/// the caller's set keeps its contents.
		/// </summary>
		private Set<ProfilePrintOptions> _UserOptions;

		public PaperKind _PaperKind;

		// print preview reference to currently used PrintingSystem
		private PrintingSystem _PrintingSystem = null;

		/// <summary>
		/// DefaultSettings runs before the handlers are attached, so its margin writes cannot reach
		/// the rebuild handlers; the single explicit CreateDocument call then builds the first
		/// document.
		/// </summary>
		public ProfilePrintManagerEmea(PrintingSystem ps, EVOpenGLControl viewport, double textSize, bool blackAndWhite, List<SPHole> holes, SPBlast blast, List<EVPolyline> contours, Set<ProfilePrintOptions> userOptions)
		{
			_PrintingSystem = ps;
			_Viewport = viewport;
			_UserPrintScale = 0;

			_TextSize = textSize;
			_BlackAndWhite = blackAndWhite;

			_Holes = holes;
			_Blast = blast;
			_Contours = contours;
			_UserOptions = userOptions;

			// All rectangles in this class are in document units (1/300 inch), which is why sizes
			// go through MM to convert from millimetres.
			_PrintingSystem.Graph.PageUnit = GraphicsUnit.Document;
			_PrintingSystem.PageSettings.Landscape = true;

			// set default options and settings
			DefaultSettings();

			// attach listeners for restoring defaults when the PrintingSystem is changed
			_PrintingSystem.AfterMarginsChange += printingSystem1_AfterMarginsChange;
			_PrintingSystem.PageSettingsChanged += printingSystem1_PageSettingsChanged;

			CreateDocument();
		}

		/// <summary>
		/// With a user scale, 1000 mm converted to document units (about 11811) divided by the
		/// scale denominator gives document units per metre; at 1:500 that is about 23.6.
		/// </summary>
		private void SetPrintScale()
		{
			if (_UserPrintScale == 0d)
			{
				_PrintScale = (float)_Viewport.PixelsPerMetre();
			}
			else
			{
				_PrintScale = GraphicsUnitConverter.Convert(1000f, GraphicsUnit.Millimeter, GraphicsUnit.Document) / _UserPrintScale;
			}
		}

		/// <summary>
		/// Without a user scale, fits the viewport to the paper on its limiting axis: paper
		/// 3000x2000 (aspect 1.5) and viewport 800x400 (aspect 2.0) give paperAspect &lt;
		/// pixelsAspect, so the width limits and the scale is pixels-per-metre times 3000/800.
		/// </summary>
		private void SetPrintScale(SizeF paperSize)
		{
			if (_UserPrintScale == 0d)
			{
				float paperAspect = paperSize.Width / paperSize.Height;
				double pixelsAspect = (double)_Viewport.Width / (double)_Viewport.Height;
				if (paperAspect < pixelsAspect)
				{
					_PrintScale = _Viewport.PixelsPerMetre() * paperSize.Width / _Viewport.Width;
				}
				else
				{
					_PrintScale = _Viewport.PixelsPerMetre() * paperSize.Height / _Viewport.Height;
				}
			}
			else
			{
				_PrintScale = GraphicsUnitConverter.Convert(1000f, GraphicsUnit.Millimeter, GraphicsUnit.Document) / _UserPrintScale;
			}
		}

		public void SettingsChanged()
		{
			PrintingSystem printingSystem = _PrintingSystem;
		}

		/// <summary>
		/// Margins are all set to 40, and Landscape is set to false; because the constructor calls
		/// this after setting Landscape to true, this later write is the value that stands.
		/// </summary>
		protected void DefaultSettings()
		{
			if (_PrintingSystem != null)
			{
				_PrintingSystem.PageSettings.LeftMargin = 40;
				_PrintingSystem.PageSettings.TopMargin = 40;
				_PrintingSystem.PageSettings.RightMargin = 40;
				_PrintingSystem.PageSettings.BottomMargin = 40;

				_PrintingSystem.PageSettings.LeftMargin = 40;
				_PrintingSystem.PageSettings.Landscape = false;
			}

			SettingsChanged();
		}

		// Creates a bricked document 
		private void CreateDocument()
		{
			// begin document initialization
			_PrintingSystem.Begin();

			// The same BrickGraphics object is shared by every draw method, so a font set by one
			// method stays in force for the next until it is replaced.
			BrickGraphics gr = _PrintingSystem.Graph;					// get BrickGraphics
			// Text defaults to near (left) alignment horizontally and centred vertically; the
			// methods below override horizontal alignment per brick.
			gr.StringFormat = new BrickStringFormat(StringAlignment.Near, StringAlignment.Center);

			gr.BorderColor = SystemColors.ControlDark;
			gr.Font = new Font("Tahoma", 10f, FontStyle.Regular);

			CreateDetail(gr);

			// finalize your document
			_PrintingSystem.End();
		}

		/// <summary>
		/// PageRect is the printable area inside the margins, so a margin or paper change alters
		/// every cell size on rebuild.
		/// </summary>
		private void CreateDetail(BrickGraphics gr)
		{
			gr.Modifier = BrickModifier.Detail;

			// drawRect is moved down by one page height after each page, so all pages share one
			// long vertical coordinate space.
			Rectangle PageRect = new Rectangle(0, 0, (int)_PrintingSystem.Graph.ClientPageSize.Width, (int)_PrintingSystem.Graph.ClientPageSize.Height);
			// drawRect tracks the position and location we are drawing into.
			Rectangle drawRect = new Rectangle(PageRect.Location, PageRect.Size);

			// Must run first: it advances drawRect by a page, so the hole pages begin on page two.
			CreateDetail_FrontPage(gr, PageRect, ref drawRect);
			CreateDetail_Holes(gr, PageRect, ref drawRect);
		}

		/// <summary>
		/// Places the 100 x 36 mm summary table at the top left of the page and lets the blast
		/// overview fill the full width below it.
		/// </summary>
		void CreateDetail_FrontPage(BrickGraphics gr, Rectangle pageRect, ref Rectangle drawRect)
		{
			RectangleF title = new RectangleF(drawRect.Left, drawRect.Top, MM(100), MM(36));
			// The same width as the normal block
			DrawSummaryTable(gr, title);

			SizeF overviewSize = new SizeF(drawRect.Width - 1, drawRect.Height - title.Height);
			RectangleF overviewRect = new RectangleF(new PointF(drawRect.Left, drawRect.Top + title.Height), overviewSize);

			ProfileOverviewOwner overview = new ProfileOverviewOwner(_Blast, _Contours, null);
			overview.Baseline = null;
			T3DRectPrism overviewExtents = overview.GetExtents();
			overview.SetGrid(overviewExtents);
			// Whichever axis has the larger extent-to-size ratio limits the fit, and 0.9 leaves a
			// 10% border; extents 400 x 200 m in a 3000 x 2000 rect give 0.1 < 0.133, so ppm =
			// 3000/400*0.9 = 6.75.
			double ppm;
			if ((overviewExtents.YExtent / overviewRect.Height) < (overviewExtents.XExtent / overviewRect.Width))
				ppm = (overviewRect.Width / overviewExtents.XExtent) * 0.9;
			else
				ppm = (overviewRect.Height / overviewExtents.YExtent) * 0.9;

			OverviewPrintScaleViewport overviewViewport = new OverviewPrintScaleViewport(Convert.ToInt32(overviewSize.Width), Convert.ToInt32(overviewSize.Height), overview.GetTransform(), ppm, _TextSize, _BlackAndWhite);

			// [1] base image
			gr.DrawBrick(new PrintablePanelBrick(overview, overviewViewport, null, AfterBrickPaint, null), overviewRect);

			// end this page and start a new one
			_PrintingSystem.InsertPageBreak((int)drawRect.Bottom);	// compensate for graphics offset
			// Shifts the drawing origin past the break so the following content lands on the new
			// page.
			drawRect.Offset(0, pageRect.Height);			// move start of new page by offset
		}

		/// <summary>
		/// Each hole page has a 45 mm table column on the left, a 70 mm information column on the
		/// right and the profile images between them, in two rows of half the page height.
		/// </summary>
		void CreateDetail_Holes(BrickGraphics gr, Rectangle pageRect, ref Rectangle drawRect)
		{
			SizeF TextTableSize = new SizeF(MM(45), MM(0));
			SizeF HoleInfoSize = new SizeF(MM(70), MM(52));
			// The profile width is whatever the two fixed columns leave: a 3300-unit client width
			// minus about 531 and 827 units gives about 1942.
			SizeF ProfileSize = new SizeF((pageRect.Width - HoleInfoSize.Width - TextTableSize.Width), pageRect.Height / 2);
			// Sits in the right column under the 52 mm hole summary and reaches down to the middle
			// of the page; it is built once in absolute coordinates, so it must be offset with
			// drawRect on every page.
			RectangleF OverviewRect = new RectangleF(drawRect.Right - HoleInfoSize.Width, drawRect.Top + HoleInfoSize.Height, HoleInfoSize.Width, ProfileSize.Height - HoleInfoSize.Height);

			// Make a copy of the user setting so we don't permanently modify it when we add burden printing
			Set<ProfilePrintOptions> userOptions = new Set<ProfilePrintOptions>();
			// Merges the caller's options into the copy, so adding BurdenAllDepths next changes
			// only this printout.
			userOptions.Add(_UserOptions);
			userOptions.Add(ProfilePrintOptions.BurdenAllDepths);

			// One page for each hole; with an empty list only the front page is produced.
			foreach (SPHole hole in _Holes)
			{
				float left_Table = drawRect.Left;
				float right_Table = drawRect.Left + TextTableSize.Width;
				float left_Profile = drawRect.Left + TextTableSize.Width;
				float right_Profile = drawRect.Right - HoleInfoSize.Width;
				float right_Right = drawRect.Right;
				float top_First = drawRect.Top;
				float top_Second = (drawRect.Top + drawRect.Bottom) / 2;
				float top_Overview = drawRect.Top + HoleInfoSize.Height;
				float bottom_Second = drawRect.Bottom;

				// Top Profile
				DrawProfileTable(gr, new RectangleF(left_Table, top_First, right_Table - left_Table, top_Second - top_First), hole, true);
				// Bottom Profile
				DrawProfileTable(gr, new RectangleF(left_Table, top_Second, right_Table - left_Table, top_Second - top_First), hole, false);
				// Hole Summary
				DrawProfileSummary(gr, new RectangleF(right_Profile, top_First, right_Right - right_Profile, top_Overview - top_First), hole);

				// ShowGrid comes from the caller's own options, not from the copy that has burden
				// printing added.
				ProfileWorkboxEntityOwner image = frmProfileToolWorkbox.ProfileImageOwner(hole, userOptions, BurdenValRec.BurdenType.Perpendicular, StrResources.stProfilePrintTitle1, _UserOptions.Contains(ProfilePrintOptions.ShowGrid));
				T3DRectPrism extents = image.GetExtents();
				// Same fit rule as the overview, but on horizontal and vertical (Z) extents: the
				// limiting axis sets the scale, reduced by 10%.
				if ((extents.ZExtent / ProfileSize.Height) < extents.HorizExtent / ProfileSize.Width)
					_PrintScale = (ProfileSize.Width / extents.HorizExtent) * 0.9;
				else
					_PrintScale = (ProfileSize.Height / extents.ZExtent) * 0.9;

				// This viewport is built from the perpendicular image's scale and reused for the
				// 3D image below, so both profile images share one scale.
				ProfilePrintScaleViewport viewport = frmProfileToolWorkbox.ProfileImageViewport(hole, ProfileSize.Width, ProfileSize.Height, _PrintScale, _TextSize, _BlackAndWhite, frmProfileToolWorkbox.ProfileViewOrientation.Profile);

				gr.DrawBrick(new PrintablePanelBrick(image, viewport, BeforeBrickPaint, AfterBrickPaint, null), new RectangleF(left_Profile, top_First, ProfileSize.Width, ProfileSize.Height));

				// 3D Profile
				image = frmProfileToolWorkbox.ProfileImageOwner(hole, userOptions, BurdenValRec.BurdenType.ThreeD, StrResources.stProfilePrintTitle2, _UserOptions.Contains(ProfilePrintOptions.ShowGrid));
				// Same cell size as the top profile, one half-page lower.
				gr.DrawBrick(new PrintablePanelBrick(image, viewport, BeforeBrickPaint, AfterBrickPaint, null), new RectangleF(left_Profile, top_Second, ProfileSize.Width, ProfileSize.Height));
				DrawOverview(gr, OverviewRect, hole);
				DrawFaceView(gr, new RectangleF(right_Profile, top_Second, right_Right - right_Profile, ProfileSize.Height), hole);

				// end this page and start a new one
				_PrintingSystem.InsertPageBreak((int)drawRect.Bottom);	// compensate for graphics offset
				drawRect.Offset(0, pageRect.Height);			// move start of new page by offset
				// Keeps the overview cell in step with drawRect for the next hole's page.
				OverviewRect.Offset(0, pageRect.Height);
			}
		}

		/// <summary>
		/// Fits an overview that is built with the current hole passed in, using the same
		/// 10%-margin fit as the front page; unlike the front page, Baseline is not cleared.
		/// </summary>
		void DrawOverview(BrickGraphics gr, RectangleF overviewRect, SPHole hole)
		{
			ProfileOverviewOwner overview = new ProfileOverviewOwner(_Blast, _Contours, hole);
			T3DRectPrism overviewExtents = overview.GetExtents();
			overview.SetGrid(overviewExtents);
			double ppm;
			if ((overviewExtents.YExtent / overviewRect.Height) < (overviewExtents.XExtent / overviewRect.Width))
				ppm = (overviewRect.Width / overviewExtents.XExtent) * 0.9;
			else
				ppm = (overviewRect.Height / overviewExtents.YExtent) * 0.9;

			OverviewPrintScaleViewport overviewViewport = new OverviewPrintScaleViewport(Convert.ToInt32(overviewRect.Width), Convert.ToInt32(overviewRect.Height), overview.GetTransform(), ppm, _TextSize, _BlackAndWhite);

			// [2] base image
			gr.DrawBrick(new PrintablePanelBrick(overview, overviewViewport, null, AfterBrickPaint, null), overviewRect);
		}

		// 3D Profile section
		void DrawFaceView(BrickGraphics gr, RectangleF faceViewRect, SPHole hole)
		{
			// The face view is centred on the hole collar coordinates and titled from the
			// resources.
			ProfileFaceViewOwner faceView = new ProfileFaceViewOwner(hole);
			faceView._PrintTitle = StrResources.stFaceView;
			faceView._Origin = hole.Coords;
			T3DRectPrism extents = faceView.GetExtents();

			double ppm;
			// Same fit rule on horizontal and Z extents; the extents are also passed to the
			// viewport after it is built.
			if ((extents.ZExtent / faceViewRect.Height) < (extents.HorizExtent / faceViewRect.Width))
				ppm = (faceViewRect.Width / extents.HorizExtent) * 0.9;
			else
				ppm = (faceViewRect.Height / extents.ZExtent) * 0.9;

			FaceViewPrintScaleViewport faceViewViewport = new FaceViewPrintScaleViewport(Convert.ToInt32(faceViewRect.Width), Convert.ToInt32(faceViewRect.Height), faceView.GetTransform(hole), ppm, _TextSize, _BlackAndWhite);
			faceViewViewport.SetExtents(extents);

			gr.DrawBrick(new PrintablePanelBrick(faceView, faceViewViewport, BeforeBrickPaint, AfterBrickPaint, null), faceViewRect);
		}

		/// <summary>
		/// Converts millimetres to document units; MM(1) is about 11.81 and MM(45) about 531.5.
		/// </summary>
		float MM(float mm)
		{
			return GraphicsUnitConverter.Convert(mm, GraphicsUnit.Millimeter, GraphicsUnit.Document);
		}

		/// <summary>
		/// Six label/value rows of 6 mm fill exactly the 36 mm height of the front-page title rect;
		/// the label column is 25 mm wide and the value column takes the rest, 75 mm at 100 mm
		/// wide.
		/// </summary>
		void DrawSummaryTable(BrickGraphics gr, RectangleF rect)
		{
			gr.Font = new Font(gr.Font.FontFamily, 8, FontStyle.Regular);
			// BeginUnionRect and EndUnionRect group the bricks drawn between them so the library
			// handles them as one block.
			gr.BeginUnionRect();
			float TitleWidth = MM(25);
			float ValueColumn = rect.Width - TitleWidth - 0;
			float LeftColumn = rect.Left;
			float RightColumn = LeftColumn + TitleWidth;

			float Line1 = MM(6);

			float Row = rect.Top;
			// Line 1
			gr.DrawString(StrResources.stProfilePrintHeading36, new RectangleF(LeftColumn, Row, TitleWidth, Line1));
			gr.DrawString(System.IO.Path.GetFileName(_Blast.DataFileMgr.Filename), new RectangleF(RightColumn, Row, ValueColumn, Line1));
			Row += Line1;

			gr.DrawString(StrResources.stProfilePrintHeading37, new RectangleF(LeftColumn, Row, TitleWidth, Line1));
			// A null survey time prints blank; otherwise the "D" long-date format of the current
			// culture is used.
			gr.DrawString(_Blast.BlastHeader.SurveyTime == null ? "" : _Blast.BlastHeader.SurveyTime.Value.ToString("D"), new RectangleF(RightColumn, Row, ValueColumn, Line1));
			Row += Line1;

			gr.DrawString(StrResources.stProfilePrintHeading38, new RectangleF(LeftColumn, Row, TitleWidth, Line1));
			gr.DrawString(_Blast.BlastHeader.Surveyer, new RectangleF(RightColumn, Row, ValueColumn, Line1));
			Row += Line1;

			gr.DrawString(StrResources.stProfilePrintHeading39, new RectangleF(LeftColumn, Row, TitleWidth, Line1));
			gr.DrawString(_Blast.BlastHeader.Mine, new RectangleF(RightColumn, Row, ValueColumn, Line1));
			Row += Line1;

			gr.DrawString(StrResources.stProfilePrintHeading40, new RectangleF(LeftColumn, Row, TitleWidth, Line1));
			gr.DrawString(_Blast.FileHeader.Title, new RectangleF(RightColumn, Row, ValueColumn, Line1));
			Row += Line1;

			gr.DrawString(StrResources.stProfilePrintHeading41, new RectangleF(LeftColumn, Row, TitleWidth, Line1));
			gr.DrawString(_Blast.BlastHeader.ProfileComment, new RectangleF(RightColumn, Row, ValueColumn, Line1));
			gr.EndUnionRect();
		}

		/// <summary>
		/// Draws a header row, then one row per burden record, showing depth and either
		/// perpendicular burden (top view) or vertical minimum distance; a further column shows
		/// loading decks scaled to the same rows.
		/// </summary>
		void DrawProfileTable(BrickGraphics gr, RectangleF rect, SPHole hole, bool topView)
		{
			gr.Font = new Font(gr.Font.FontFamily, 8, FontStyle.Regular);
			gr.BeginUnionRect();
			float TextTableWidth = MM(15);
			float BurdenTableWidth = MM(15);

			float LeftColumn = rect.Left;
			float MiddleColumn = LeftColumn + TextTableWidth;
			float RightColumn = MiddleColumn + TextTableWidth;
			float Line = MM(4);

			gr.DrawString(StrResources.stProfilePrintHeading20, new RectangleF(LeftColumn, rect.Top, TextTableWidth, Line));
			gr.DrawString(topView ? StrResources.stProfilePrintHeading22 : StrResources.stProfilePrintHeading30, new RectangleF(MiddleColumn, rect.Top, TextTableWidth, Line)).HorzAlignment = HorzAlignment.Center;

			double fPerpMinBurdenDef = hole.GetDesignData().MinBurden;
			double fPerpMaxBurdenDef = hole.GetDesignData().MaxBurden;
			List<BurdenValRec> lst;
			// The deviation profile is preferred when present; otherwise the base profile's
			// records are used.
			if (hole.DevProfile != null)
				lst = hole.DevProfile.EditVertBurdenArray;
			else
				lst = hole.BaseProfile.EditVertBurdenArray;
			// Caps the rows at what fits in the rect: a height of 1000 with 4 mm rows (about 47.24
			// units) allows floor(21.17) = 21.
			int cnt = Math.Min(lst.Count, Convert.ToInt32(Math.Floor(rect.Height / Line)));

			float LinesDrawn = Line;

			for (int ii = 0; ii < cnt; ii++)
			{
				double Dist = lst[ii].Dist;
				// Depths within 0.001 of zero print as blank cells.
				string drawOne = (Math.Abs(Dist) > 0.001) ? UnitsMgr.Convert(Dist, Galmevo.Utils.UnitType.Distance).ToString("F1") : "";
				gr.DrawString(drawOne, new RectangleF(LeftColumn, rect.Top + LinesDrawn, TextTableWidth, Line));

				if (topView)
				{
					double actual = (ii < lst.Count) ? lst[ii].Burden : -999;
					DrawActualBurdenString(gr, actual, fPerpMinBurdenDef, fPerpMaxBurdenDef, true, new RectangleF(MiddleColumn, rect.Top + LinesDrawn, TextTableWidth, Line));
				}
				else
				{
					double actual = (ii < lst.Count) ? lst[ii].AbsVertMinDist : -999;
					DrawActualBurdenString(gr, actual, fPerpMinBurdenDef, fPerpMaxBurdenDef, true, new RectangleF(MiddleColumn, rect.Top + LinesDrawn, TextTableWidth, Line));
				}
				LinesDrawn += Line;

				// The header already uses the first row, so with the 21-row example the loop stops
				// after 20 data rows and stays inside the rect.
				if (LinesDrawn > rect.Height - Line)
				{
					break;
				}
			}

			if (lst.Count > 0)
			{
				BrickStringFormat vert = new BrickStringFormat(StringFormatFlags.DirectionVertical, StringAlignment.Center, StringAlignment.Center);

				// The first record's depth is taken as the depth step of one row: with drawDepth
				// 0.5, a deck starting at depth 3 begins 6 rows below the header.
				double drawDepth = lst[0].Dist;


				foreach (HoleLoadingDeck deck in hole.FinalLoading.Decks)
				{
					float offset = (float)((deck.DeckStart) * Line / drawDepth);
					float startPos = rect.Top + Line + offset;
					// Decks that start below the table are skipped, and decks that run past the
					// bottom are cut to end at it.
					if (startPos > rect.Bottom) continue;
					float length = (float)(deck.Length * Line / drawDepth);
					bool water = deck.Explosive.Stemming;

					//Deal with decks that have part of their length out of the recordable area. This could have been caused by a reduced section being shown.
					if (startPos + length > rect.Bottom)
					{
						length = rect.Bottom - startPos;
					}
					
					TextBrick loadingTitle;
					RectangleF loadingRectangle = new RectangleF(RightColumn, startPos, BurdenTableWidth, length);
					// Stemming decks and black-and-white prints get a grey background; other decks
					// get a red border and a pink background.
					if (water || _BlackAndWhite)
					{
						loadingTitle = gr.DrawString(deck.Explosive.Name, loadingRectangle);
						loadingTitle.BackColor = Color.LightGray;
					}
					else
					{
						loadingTitle = gr.DrawString(deck.Explosive.Name,Color.Red, loadingRectangle, BorderSide.All);
						loadingTitle.BackColor = Color.LightPink;
					}
					// Turns the explosive name to run vertically along the deck's tall, narrow
					// cell.
					loadingTitle.StringFormat = vert;
				}
			}

			gr.EndUnionRect();
		}

		/// <summary>
		/// 9999 draws an empty cell and returns; -999 prints blank without a highlight; other
		/// values above 0.001 print converted to one decimal. Values below the minimum burden are
		/// highlighted, so with minimum 3.0 a burden of 2.5 prints right-aligned on yellow (grey in
		/// black-and-white).
		/// </summary>
		void DrawActualBurdenString(BrickGraphics gr, double actual, double fMinBurdenDef, double fMaxBurdenDef, bool alwaysDraw, RectangleF rect)
		{
			if (actual == 9999)
			{
				gr.DrawString("", rect);
				return;
			}

			string str;
			if (actual == -999)
				str = "";
			else
			{
				if (actual > 0.001)
					str = UnitsMgr.Convert(actual, Galmevo.Utils.UnitType.Distance).ToString("F1");
				else
					str = "";
			}
			// A value at or below 0.001 still gets the highlight when it is under the minimum, but
			// with blank text.
			if (actual != -999 && actual < fMinBurdenDef)
			{
				TextBrick brk = gr.DrawString(str, rect);
				brk.HorzAlignment = HorzAlignment.Far;
				brk.BackColor = _BlackAndWhite ? Color.LightGray : Color.Yellow;
			}
			else if (alwaysDraw)
			{
				TextBrick brk = gr.DrawString(str, rect);
				brk.HorzAlignment = HorzAlignment.Far;
			}
		}

		/// <summary>
		/// A 7 mm header row followed by nine 5 mm rows ends at 52 mm, the same height as the hole
		/// summary cell. Labels take the first 35 mm, and the rest is split into a design column
		/// and an actual column.
		/// </summary>
		void DrawProfileSummary(BrickGraphics gr, RectangleF rect, SPHole hole)
		{
			gr.Font = new Font(gr.Font.FontFamily, 8, FontStyle.Regular);

			float MiddleColumn = rect.Left + MM(35);
			float RightNumericColumn = (MiddleColumn + rect.Right) / 2;

			float Line1 = rect.Top;
			float Line2 = rect.Top + MM(7);
			float Line3 = rect.Top + MM(12);
			float Line4 = rect.Top + MM(17);
			float Line5 = rect.Top + MM(22);
			float Line6 = rect.Top + MM(27);
			float Line7 = rect.Top + MM(32);
			float Line8 = rect.Top + MM(37);
			float Line9 = rect.Top + MM(42);
			float Line10 = rect.Top + MM(47);

			float Line1Height = MM(7);
			float Line2Height = MM(5);

			gr.BeginUnionRect();

			gr.DrawString(StrResources.stProfilePrintHeading35, new RectangleF(rect.Left, Line1, MiddleColumn - rect.Left, Line1Height));
			TextBrick vert1 = (gr.DrawString(StrResources.stProfilePrintHeading21, new RectangleF(MiddleColumn, Line1, RightNumericColumn - MiddleColumn, Line1Height)));
			// NoWrap keeps this heading on one line in its narrower cell.
			vert1.StringFormat = vert1.StringFormat.ChangeFormatFlags(StringFormatFlags.NoWrap);
			vert1.HorzAlignment = HorzAlignment.Center;
			gr.DrawString(StrResources.stProfilePrintHeading23, new RectangleF(RightNumericColumn, Line1, rect.Right - RightNumericColumn, Line1Height)).HorzAlignment = HorzAlignment.Center;

			gr.DrawString(StrResources.stProfilePrintHeading12, new RectangleF(rect.Left, Line2, MiddleColumn - rect.Left, Line2Height));
			gr.DrawString(StrResources.stProfilePrintHeading11, new RectangleF(rect.Left, Line3, MiddleColumn - rect.Left, Line2Height));
			gr.DrawString(StrResources.stProfilePrintHeading9, new RectangleF(rect.Left, Line4, MiddleColumn - rect.Left, Line2Height));
			gr.DrawString(StrResources.stProfilePrintHeading10a, new RectangleF(rect.Left, Line5, MiddleColumn - rect.Left, Line2Height));

			gr.DrawString(StrResources.stProfilePrintHeading42, new RectangleF(rect.Left, Line6, MiddleColumn - rect.Left, Line2Height));

			gr.DrawString(StrResources.stProfilePrintHeading43, new RectangleF(rect.Left, Line7, MiddleColumn - rect.Left, Line2Height));

			gr.DrawString(StrResources.stProfilePrintHeading45, new RectangleF(rect.Left, Line8, MiddleColumn - rect.Left, Line2Height));

			gr.DrawString(StrResources.stProfilePrintHeading46, new RectangleF(rect.Left, Line9, MiddleColumn - rect.Left, Line2Height));

			gr.DrawString(StrResources.stProfilePrintHeading44, new RectangleF(rect.Left, Line10, MiddleColumn - rect.Left, Line2Height));

			gr.Font = new Font(gr.Font.FontFamily, 14);
			// The hole ID is drawn at 14 pt into the same first-row cell as the first heading,
			// right-aligned, with transparent background and border so the bricks overlap as one
			// cell.
			TextBrick vert2 = (gr.DrawString(hole.HoleID, new RectangleF(rect.Left, Line1, MiddleColumn - rect.Left, Line1Height)));
			vert2.HorzAlignment = HorzAlignment.Far;
			vert2.Style.BackColor = Color.Transparent;
			vert2.Style.BorderColor = Color.Transparent;
			// The font stays at 10 pt for the rest of the summary and for whatever the shared
			// graphics draws next.
			gr.Font = new Font(gr.Font.FontFamily, 10);
			double x;
			double y;
			double z;
			// Coordinates are made local to the hole's row; a hole without a row prints 0 for
			// both.
			if (hole.Row != null)
				hole.Row.GetLocalCoords(hole.Coords, out x, out y, out z);
			else
			{
				x = 0;
				y = 0;
			}

			gr.DrawString(hole.DesignLength.HasValue ? UnitsMgr.Convert(hole.DesignLength.Value, Galmevo.Utils.UnitType.Distance).ToString("f1") : "", new RectangleF(MiddleColumn, Line2, RightNumericColumn - MiddleColumn, Line2Height)).HorzAlignment = HorzAlignment.Far;
			gr.DrawString(hole.DesignAngle.HasValue ? UnitsMgr.Convert(hole.DesignAngle.Value, Galmevo.Utils.UnitType.Angle).ToString("f1") : "", new RectangleF(MiddleColumn, Line3, RightNumericColumn - MiddleColumn, Line2Height)).HorzAlignment = HorzAlignment.Far;
			gr.DrawString(UnitsMgr.Convert(x, Galmevo.Utils.UnitType.Distance).ToString("f1"), new RectangleF(MiddleColumn, Line4, RightNumericColumn - MiddleColumn, Line2Height)).HorzAlignment = HorzAlignment.Far;
			gr.DrawString(UnitsMgr.Convert(y, Galmevo.Utils.UnitType.Distance).ToString("f1"), new RectangleF(MiddleColumn, Line5, RightNumericColumn - MiddleColumn, Line2Height)).HorzAlignment = HorzAlignment.Far;
			gr.DrawString(UnitsMgr.DisplayStrWithUnits(hole.SliceDir, Galmevo.Utils.UnitType.Absolute, "f0"), new RectangleF(MiddleColumn, Line10, RightNumericColumn - MiddleColumn, Line2Height)).HorzAlignment = HorzAlignment.Far;

			double maxBurden = 0;
			double maxBurdenDist = 0;
			double minBurden = 0;
			double minBurdenDist = 0;

			// Falls back to the design stemming when the measured stemming depth is zero.
			double stemming = (hole.StemmingDepth() == 0) ? hole.GetDesignData().Stemming : hole.StemmingDepth();
			// Hole height is the collar elevation minus the grade point elevation.
			double dHoleHeight = hole.Coords.Z - hole.GradePt.Z;

			// The deviation profile is preferred; if neither profile exists, the four values stay
			// 0 and print as zero at zero.
			if (hole.DevProfile == null)
			{
				if (hole.BaseProfile != null)
					hole.BaseProfile.SetMaxMinValues(out maxBurdenDist, out maxBurden, out minBurdenDist, out minBurden, stemming, dHoleHeight);
			}
			else
			{
				if (hole.DevProfile != null)
					hole.DevProfile.SetMaxMinValues(out maxBurdenDist, out maxBurden, out minBurdenDist, out minBurden, stemming, dHoleHeight);
			}

			gr.DrawString(string.Format("{0} @ {1}", UnitsMgr.DisplayStrWithUnits(minBurdenDist, Galmevo.Utils.UnitType.Distance, "f1"), UnitsMgr.DisplayStrWithUnits(minBurden, Galmevo.Utils.UnitType.Distance, "f1")), new RectangleF(MiddleColumn, Line6, rect.Right - MiddleColumn, Line2Height)).HorzAlignment = HorzAlignment.Center;
			gr.DrawString(string.Format("{0} @ {1}", UnitsMgr.DisplayStrWithUnits(maxBurdenDist, Galmevo.Utils.UnitType.Distance, "f1"), UnitsMgr.DisplayStrWithUnits(maxBurden, Galmevo.Utils.UnitType.Distance, "f1")), new RectangleF(MiddleColumn, Line7, rect.Right - MiddleColumn, Line2Height)).HorzAlignment = HorzAlignment.Center;

			// The same locals are overwritten with absolute values after the profile values have
			// been drawn, so the order of these calls matters.
			frmProfileToolWorkbox.SetAbsoluteMaxMinValues(hole, out maxBurdenDist, out maxBurden, out minBurdenDist, out minBurden, stemming, dHoleHeight);
			gr.DrawString(string.Format("{0} @ {1}", UnitsMgr.DisplayStrWithUnits(minBurdenDist, Galmevo.Utils.UnitType.Distance, "f1"), UnitsMgr.DisplayStrWithUnits(minBurden, Galmevo.Utils.UnitType.Distance, "f1")), new RectangleF(MiddleColumn, Line8, rect.Right - MiddleColumn, Line2Height)).HorzAlignment = HorzAlignment.Center;
			gr.DrawString(string.Format("{0} @ {1}", UnitsMgr.DisplayStrWithUnits(maxBurdenDist, Galmevo.Utils.UnitType.Distance, "f1"), UnitsMgr.DisplayStrWithUnits(maxBurden, Galmevo.Utils.UnitType.Distance, "f1")), new RectangleF(MiddleColumn, Line9, rect.Right - MiddleColumn, Line2Height)).HorzAlignment = HorzAlignment.Center;

			// Actual length and angle are shown only with survey data; otherwise blank bricks keep
			// the grid cells in place.
			if (hole.HasBoretrakData())
			{
				gr.DrawString(UnitsMgr.Convert(hole.Length, Galmevo.Utils.UnitType.Distance).ToString("f1"), new RectangleF(RightNumericColumn, Line2, rect.Right - RightNumericColumn, Line2Height)).HorzAlignment = HorzAlignment.Far;
				gr.DrawString(UnitsMgr.Convert(hole.Angle, Galmevo.Utils.UnitType.Angle).ToString("f1"), new RectangleF(RightNumericColumn, Line3, rect.Right - RightNumericColumn, Line2Height)).HorzAlignment = HorzAlignment.Far;
			}
			else
			{
				gr.DrawString("", new RectangleF(RightNumericColumn, Line2, rect.Right - RightNumericColumn, Line2Height));
				gr.DrawString("", new RectangleF(RightNumericColumn, Line3, rect.Right - RightNumericColumn, Line2Height));
			}

			// Blank bricks fill the right-hand cells of rows 4, 5 and 10, which have no actual
			// value.
			gr.DrawString("", new RectangleF(RightNumericColumn, Line4, rect.Right - RightNumericColumn, Line2Height));
			gr.DrawString("", new RectangleF(RightNumericColumn, Line5, rect.Right - RightNumericColumn, Line2Height));
			gr.DrawString("", new RectangleF(RightNumericColumn, Line10, rect.Right - RightNumericColumn, Line2Height)).HorzAlignment = HorzAlignment.Far;
			gr.EndUnionRect();
		}

		//Not in use anymore.
		[Obsolete]
		void DrawProfileTitleBox(BrickGraphics gr, RectangleF rect)
		{
			gr.Font = new Font(gr.Font.FontFamily, 8, FontStyle.Regular);

			float lineHeight = MM(5);
			gr.BeginUnionRect();

			gr.Font = new Font(gr.Font, FontStyle.Bold);
			gr.DrawString(StrResources.stProfilePrintHeading1, Color.Black, new RectangleF(rect.Left, rect.Top + MM(10), MM(18), lineHeight), BorderSide.Left | BorderSide.Top | BorderSide.Bottom);
			gr.DrawString(StrResources.stProfilePrintHeading2, Color.Black, new RectangleF(rect.Left, rect.Top + MM(15), MM(18), lineHeight), BorderSide.Left | BorderSide.Top | BorderSide.Bottom);
			gr.DrawString(StrResources.stProfilePrintHeading3, Color.Black, new RectangleF(rect.Left, rect.Top + MM(20), MM(18), lineHeight), BorderSide.Left | BorderSide.Top | BorderSide.Bottom);
			gr.DrawString(StrResources.stProfilePrintHeading4, Color.Black, new RectangleF(rect.Left, rect.Top + MM(25), MM(18), lineHeight), BorderSide.Left | BorderSide.Top | BorderSide.Bottom);
			gr.DrawString(StrResources.stProfilePrintHeading5, Color.Black, new RectangleF(rect.Left, rect.Top + MM(30), MM(18), lineHeight), BorderSide.Left | BorderSide.Top | BorderSide.Bottom);
			gr.DrawString(StrResources.stProfilePrintHeading6, Color.Black, new RectangleF(rect.Left, rect.Top + MM(35), MM(18), lineHeight), BorderSide.Left | BorderSide.Top | BorderSide.Bottom);
			TextBrick title = gr.DrawString(StrResources.stProfilePrintHeading7, Color.Black, new RectangleF(rect.Left, rect.Top + MM(40), MM(18), MM(10)), BorderSide.Left | BorderSide.Top | BorderSide.Bottom);
			title.VertAlignment = VertAlignment.Top;

			Version version = new Version(System.Windows.Forms.Application.ProductVersion);
			gr.Font = new Font(gr.Font, FontStyle.Regular);
			// Uses the no-scale text when _UserPrintScale is zero, otherwise the scale text; both
			// carry the variant name and the two-part application version.
			string scale = (_UserPrintScale == 0) ? string.Format(StrResources.stProfilePrintNoScale, SPFeatures.Variant.ToString(), version.ToString(2)) : string.Format(StrResources.stProfilePrintScale, _UserPrintScale, SPFeatures.Variant.ToString(), version.ToString(2));
			gr.DrawString(scale, Color.Black, new RectangleF(rect.Left + MM(18), rect.Top + MM(10), MM(52), lineHeight), BorderSide.Top | BorderSide.Right | BorderSide.Bottom);
			gr.DrawString(CommonDesign.BlastContext.Context.BlastHeader.Mine, Color.Black, new RectangleF(rect.Left + MM(18), rect.Top + MM(15), MM(52), lineHeight), BorderSide.Top | BorderSide.Right | BorderSide.Bottom);
			gr.DrawString(CommonDesign.BlastContext.Context.BlastHeader.Location, Color.Black, new RectangleF(rect.Left + MM(18), rect.Top + MM(20), MM(52), lineHeight), BorderSide.Top | BorderSide.Right | BorderSide.Bottom);
			gr.DrawString(CommonDesign.BlastContext.Context.FileHeader.Title, Color.Black, new RectangleF(rect.Left + MM(18), rect.Top + MM(25), MM(52), lineHeight), BorderSide.Top | BorderSide.Right | BorderSide.Bottom);
			gr.DrawString(CommonDesign.BlastContext.Context.FileHeader.Author, Color.Black, new RectangleF(rect.Left + MM(18), rect.Top + MM(30), MM(52), lineHeight), BorderSide.Top | BorderSide.Right | BorderSide.Bottom);
			TextBrick fileName = gr.DrawString(System.IO.Path.GetFileName(CommonDesign.BlastContext.Context.FileName), Color.Black, new RectangleF(rect.Left + MM(18), rect.Top + MM(35), MM(52), lineHeight), BorderSide.Top | BorderSide.Right | BorderSide.Bottom);
			fileName.StringFormat = new BrickStringFormat(StringFormatFlags.LineLimit);

			TextBrick comment = gr.DrawString(CommonDesign.BlastContext.Context.BlastHeader.ProfileComment, Color.Black, new RectangleF(rect.Left + MM(18), rect.Top + MM(40), MM(52), MM(10)), BorderSide.Top | BorderSide.Right | BorderSide.Bottom);
			comment.VertAlignment = VertAlignment.Top;

			Bitmap imageLarge = PrintOptions.Image1();
			if (imageLarge != null)
			{
				// Fits the logo into 25 x 10 mm while keeping its aspect ratio, then moves it
				// flush to the right edge and one unit above the top.
				Rectangle imgRect = Utilities.FitRectWithAspect(Rectangle.Round(new RectangleF(rect.Left + MM(40), rect.Top, MM(25), MM(10))), new Rectangle(0, 0, imageLarge.Width, imageLarge.Height));
				imgRect.Location = new Point(Convert.ToInt32(rect.Right - imgRect.Width), (Convert.ToInt32(rect.Top) - 1));
				gr.DrawImage(imageLarge, imgRect, BorderSide.None, Color.White);
			}

			gr.EndUnionRect();
		}

		/// <summary>
		/// Rebuilds the whole document so that every cell is sized again from the new client page
		/// size; CreateDocument repeats its Begin/End pair.
		/// </summary>
		private void printingSystem1_AfterMarginsChange(object sender, MarginsChangeEventArgs e)
		{
			SettingsChanged();
			CreateDocument();
		}

		private void printingSystem1_PageSettingsChanged(object sender, EventArgs e)
		{
			SettingsChanged();
			CreateDocument();
		}

		/// <summary>
		/// Insets the frame by one pixel on each side so the black border is drawn inside the
		/// brick's bounds.
		/// </summary>
		private void AfterBrickPaint(Graphics gr, RectangleF rect, object data)
		{
			Rectangle rc = Rectangle.Truncate(rect);
			rc.Inflate(-1, -1);
			gr.DrawRectangle(Pens.Black, rc);
		}

		private void BeforeBrickPaint(Graphics gr, RectangleF rect, object data)
		{
		}

		/// <summary>
		/// Detaches the two rebuild handlers, so later margin or page-setting changes on the
		/// PrintingSystem no longer rebuild through this instance.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			_PrintingSystem.AfterMarginsChange -= printingSystem1_AfterMarginsChange;
			_PrintingSystem.PageSettingsChanged -= printingSystem1_PageSettingsChanged;
		}

		public void Dispose()
		{
			Dispose(true);
		}
	}
}

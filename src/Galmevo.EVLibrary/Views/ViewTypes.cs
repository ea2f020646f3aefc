// Galmevo.EVLibrary: the enums, delegates and interfaces shared by the views, view objects and tools.
using System.Collections.Generic;
using System.Drawing;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// What a draw pass is for; view objects leave out labels, pick geometry and so on by it.
	/// </summary>
	public enum ViewObjectMode
	{
		Normal,
		Standard,
		Select,
		Picking,
		CalculateBounds,
		Printing,
		Printer = Printing,
		Export,
		OpenGLExport,
		SPDX,
		Programming,
		GroupChildren
	}

	/// <summary>What a tool does with the mouse.</summary>
	public enum ToolMode { None, Select, Point, Action, Zoom, Pan, Rotate }

	/// <summary>Whether the mouse wheel and zoom tools may change the scale of a view.</summary>
	public enum ZoomMode { NoZoom, Yes, Zoomable = Yes }

	/// <summary>The grid a view draws behind its objects.</summary>
	public enum EVGridMode { GridModeNone, GridMode2D, GridMode3DHorizontal, GridMode3DVertical }

	/// <summary>The direction a view looks along, when it is aligned with an axis.</summary>
	public enum ViewAlignmentType { ViewNotAligned, ViewPlanDown, ViewPlanUp, ViewNorth, ViewSouth, ViewEast, ViewWest }

	public delegate void AfterRenderDelegate(EVOpenGLControl openGLControl);

	/// <summary>
	/// Supplies the view objects a control draws, in place of its data owner's.
	/// </summary>
	public delegate IEnumerable<IViewObject> GetViewObjectsDelegate(EVOpenGLControl openGLControl);

	/// <summary>
	/// A view that shows the entities of an owner.
	/// </summary>
	public interface IDataView
	{
		void InitialiseView();
		void ZoomAll();
		void InvalidateView();
	}

	/// <summary>
	/// A window that floats over the main form and shows in its window list.
	/// </summary>
	public interface IFloatingWindow
	{
		string Caption { get; set; }
		string SubCaption { get; }
		Bitmap SmallImage { get; }
		Bitmap LargeImage { get; }
		void ForceClose();
	}

	/// <summary>
	/// The drawing object of one entity in one view.
	/// </summary>
	public interface IViewObject
	{
		BaseEntity Entity { get; }
		IDataView Viewer { get; }
		void Draw(Adapa.Utils.Set<ViewObjectMode> mode);
		void DrawForPicking();
		void ShowSelection();
		void DrawStretchOutline(int gripIndex, T3DVector offset);
		void DrawDragOutline(T3DVector offset);
		void GetExtents(T3DRectPrism rect);
		bool Join(int mouseX, int mouseY, int targetGrip, ref T3DVector coords);
		bool CanJoin(int grip);
		void FreeGlResources();
	}

	/// <summary>
	/// Draws a block of text cells, either on the screen or on a printed page.
	/// </summary>
	public interface IDrawHandler
	{
		void DrawBorder();
		void DrawString(int column, int row, string s);
		void DrawCentredString(int row, string s);
		void SetFont(bool screenPrint);
		void RestoreFont();
	}

	/// <summary>
	/// Hands out GL texture names for the icons a view draws.
	/// </summary>
	public interface ITextureProvider
	{
		int GetTexture(int index);
	}

	/// <summary>
	/// A handle on an entity that can be dragged: its index in the entity and its position.
	/// </summary>
	public class BaseGrip
	{
		public int Index;
		public T3DVector Coords;

		public BaseGrip(int index, T3DVector coords)
		{
			Index = index;
			Coords = coords;
		}
	}
}

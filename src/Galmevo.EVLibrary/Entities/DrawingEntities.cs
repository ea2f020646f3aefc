// Galmevo.EVLibrary: the plain drawing entities (points, polylines, circles, text, tagged lines).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.Utils;

namespace Galmevo.EVLibrary
{
	/// <summary>The kinds of polyline, under every spelling the callers use.</summary>
	public enum PolylineClassType
	{
		/// <summary>
		/// Several names share one value, so code that compares values treats them as the same
		/// kind: Polygon, POLY and ptPolygon all equal Closed. Formatting such a value as a string
		/// gives only one of its names.
		/// </summary>
		Open = 0, OPEN = 0, NotClosed = 0, Polyline = 0, ptNormal = 0, Line = 0,
		Closed = 1, Polygon = 1, POLY = 1, ptPolygon = 1,
		BlastBoundaryOpenLoop = 2,
		BlastBoundaryCloseLoop = 3
	}

	/// <summary>Maps a layer line style onto a GDI+ dash style.</summary>
	internal static class PrintStyles
	{
		/// <summary>
		/// Callers own the returned pen and dispose of it. Width is the layer weight times the
		/// scale, clamped to at least 1: weight 2 with screenPrint 1.5 gives 3, and weight 0 gives
		/// 1. A null layer gives a solid pen of width 1.
		/// </summary>
		public static Pen MakePen(Color color, ILayer layer, float screenPrint)
		{
			// screenPrint scales line widths for screen copies; 0 when printing.
			float scale = screenPrint > 0 ? screenPrint : 1f;
			Pen pen = new Pen(color, Math.Max(1f, (layer == null ? 1 : layer.LineWeight) * scale));
			// Styles not listed here, Solid among them, keep the pen's default solid dash. Wide
			// triples the clamped width, so weight 1 becomes 3.
			switch (layer == null ? BaseLayer.LayerLineStyle.Solid : layer.LineStyle)
			{
				case BaseLayer.LayerLineStyle.Dashed: pen.DashStyle = DashStyle.Dash; break;
				case BaseLayer.LayerLineStyle.Dot: pen.DashStyle = DashStyle.Dot; break;
				case BaseLayer.LayerLineStyle.DashDot: pen.DashStyle = DashStyle.DashDot; break;
				case BaseLayer.LayerLineStyle.Wide: pen.Width *= 3; break;
			}
			return pen;
		}

		public static Color PrintColor(BaseEntity e, IScalePrintViewport viewport)
		{
			// The entity picks its colour with useLayerColor always true, and the viewport's
			// CheckPrintColor then gets the final say for printing.
			return viewport.CheckPrintColor(e.GetColor(viewport.BlackAndWhite, true));
		}
	}

	/// <summary>
	/// An entity at a single location.
	/// </summary>
	[XSerializable()]
	public abstract class BasePoint : BaseEntity, ICoordinate
	{
		/// <summary>
		/// Coords, GetGrip and GetExtentPoints return this same object, so a caller that changes it
		/// moves the entity.
		/// </summary>
		protected T3DVector _Coords = new T3DVector();

		protected BasePoint() { }

		protected BasePoint(T3DVector coords, ILayer layer) : base(layer)
		{
			// The vector is copied so the entity never shares a vector with the caller.
			_Coords = new T3DVector(coords);
		}

		public T3DVector Coords
		{
			get { return _Coords; }
		}

		public override T3DVector GetOrigin()
		{
			// Unlike Coords, this returns a copy, so changing it leaves the entity where it is.
			return new T3DVector(_Coords);
		}

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			yield return _Coords;
		}

		public override int GripCount()
		{
			return 1;
		}

		/// <summary>
		/// There is a single location, so any grip index gives it.
		/// </summary>
		public override T3DVector GetGrip(int grip)
		{
			return _Coords;
		}

		public override void Move(T3DVector offset, int grip)
		{
			base.Move(offset, grip);
			// The grip is ignored and the offset is added to the stored vector in place.
			_Coords.AddVector(offset);
		}

		public override void TransformMove(T3DTransform aMoveTrans, double scale, double angle, T3DTransform rotation, bool provUndo)
		{
			base.TransformMove(aMoveTrans, scale, angle, rotation, provUndo);
			// The transform changes _Coords in place, after the base class has handled its part.
			aMoveTrans.ApplyTransform(_Coords);
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			// anObj must be a BasePoint. The vector is copied so the two entities do not share
			// coordinates afterwards.
			_Coords = new T3DVector((anObj as BasePoint)._Coords);
		}

		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			// reader must be an XmlExtendedReader. The base fields come first, then X, Y and Z,
			// the same order WriteXml uses.
			_Coords = new T3DVector(rdr.ReadDouble("X"), rdr.ReadDouble("Y"), rdr.ReadDouble("Z"));
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("X", _Coords.X);
			wrt.WriteValue("Y", _Coords.Y);
			wrt.WriteValue("Z", _Coords.Z);
		}
	}

	/// <summary>
	/// A surveyed or computed point, with an optional label.
	/// </summary>
	[XSerializable()]
	public class PointClass : BasePoint
	{
		string _DisplayText = "";

		public PointClass() { }

		public PointClass(T3DVector coords, ILayer layer) : base(coords, layer) { }

		public string DisplayText
		{
			get { return _DisplayText; }
			// A null value is stored as "", so the Length checks when drawing never see null.
			set { _DisplayText = value ?? ""; }
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			return new EVEntityViewObject(this, viewer);
		}

		public override object Clone()
		{
			PointClass p = new PointClass();
			// The copy is made through AssignData, so it carries every field that the AssignData
			// chain copies.
			p.AssignData(this);
			return p;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			_DisplayText = (anObj as PointClass)._DisplayText;
		}

		public override string GetStatusString()
		{
			return string.Format("Point {0:f3}, {1:f3}, {2:f3}", _Coords.X, _Coords.Y, _Coords.Z);
		}

		public override void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
			Color c = PrintStyles.PrintColor(this, viewport);
			Point p = viewport.WorldToRect(_Coords, rect);
			using (Brush b = new SolidBrush(c))
			{
				// This fills a 5-pixel dot centred on the point, from p−2 to p+2.
				gr.FillEllipse(b, p.X - 2, p.Y - 2, 5, 5);
				// The label is drawn 4 pixels right of and 4 pixels above the dot, and only when
				// there is no layer or the layer shows labels.
				if (_DisplayText.Length > 0 && (Layer == null || Layer.ShowLabels))
					gr.DrawString(_DisplayText, viewport.TextPrintFont, b, p.X + 4, p.Y - 4);
			}
		}

		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			// Files without a DisplayText value load with an empty label.
			_DisplayText = (reader as XmlExtendedReader).ReadString("DisplayText", "");
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			(writer as XmlExtendedWriter).WriteValue("DisplayText", _DisplayText);
		}
	}

	/// <summary>
	/// An open or closed line through a list of vertices.
	/// </summary>
	[XSerializable()]
	public class PolylineClass : BaseEntity, ICoordinateList
	{
		/// <summary>
		/// CoordsList returns this live list, so callers can add or remove vertices directly.
		/// GetExtentPoints returns it as well.
		/// </summary>
		protected List<T3DVector> _CoordsList = new List<T3DVector>();
		protected PolylineClassType _PolylineType;

		public PolylineClass() { }

		public PolylineClass(PolylineClassType atype)
		{
			_PolylineType = atype;
		}

		public PolylineClass(PolylineClassType atype, ILayer layer) : base(layer)
		{
			_PolylineType = atype;
		}

		public List<T3DVector> CoordsList
		{
			get { return _CoordsList; }
		}

		public PolylineClassType PolylineType
		{
			get { return _PolylineType; }
			set { _PolylineType = value; }
		}

		/// <summary>The number of vertices.</summary>
		public int Count
		{
			get { return _CoordsList.Count; }
		}

		/// <summary>True for polygons: the last vertex joins back to the first.</summary>
		public bool IsClosed
		{
			// Closed (and its aliases) and BlastBoundaryCloseLoop count as closed, while
			// BlastBoundaryOpenLoop counts as open.
			get { return _PolylineType == PolylineClassType.Closed || _PolylineType == PolylineClassType.BlastBoundaryCloseLoop; }
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			return new EVEntityViewObject(this, viewer);
		}

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			return _CoordsList;
		}

		public override int GripCount()
		{
			return _CoordsList.Count;
		}

		public override T3DVector GetGrip(int grip)
		{
			// The index is not checked: a grip outside 0..Count−1 makes List throw
			// ArgumentOutOfRangeException.
			return _CoordsList[grip];
		}

		/// <summary>Grip -1 moves the whole line; any other grip moves that vertex.</summary>
		public override void Move(T3DVector offset, int grip)
		{
			base.Move(offset, grip);
			// Any negative grip moves every vertex. A grip at or beyond Count moves nothing, but
			// the calculations are still invalidated.
			if (grip < 0)
				foreach (T3DVector v in _CoordsList)
					v.AddVector(offset);
			else if (grip < _CoordsList.Count)
				_CoordsList[grip].AddVector(offset);
			// Dependent calculations are invalidated after every Move. TransformMove does not do
			// this here.
			InvalidateCalculations();
		}

		public override void TransformMove(T3DTransform aMoveTrans, double scale, double angle, T3DTransform rotation, bool provUndo)
		{
			base.TransformMove(aMoveTrans, scale, angle, rotation, provUndo);
			foreach (T3DVector v in _CoordsList)
				aMoveTrans.ApplyTransform(v);
		}

		/// <summary>The length along the vertices (closing edge included for polygons).</summary>
		public double Length()
		{
			double len = 0;
			// Worked example: for (0,0,0), (3,4,0), (3,4,12) the segments are 5 + 12 = 17. Closed,
			// the line adds 13 back to the start, giving 30.
			for (int i = 1; i < _CoordsList.Count; i++)
				len += T3DVector.Distance3D(_CoordsList[i - 1], _CoordsList[i]);
			// The closing edge needs more than two vertices, so a closed two-vertex line does not
			// count its one segment twice.
			if (IsClosed && _CoordsList.Count > 2)
				len += T3DVector.Distance3D(_CoordsList[_CoordsList.Count - 1], _CoordsList[0]);
			return len;
		}

		public override object Clone()
		{
			PolylineClass p = new PolylineClass();
			p.AssignData(this);
			return p;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			PolylineClass src = anObj as PolylineClass;
			_PolylineType = src._PolylineType;
			// Each vertex is copied, so the copy and the source never share T3DVector objects and
			// editing one leaves the other alone.
			_CoordsList = src._CoordsList.Select(v => new T3DVector(v)).ToList();
		}

		public override void AddInformation(List<string> info, int grip)
		{
			base.AddInformation(info, grip);
			// This adds, for example, "4 vertices, length 12.50".
			info.Add(string.Format("{0} vertices, length {1:f2}", _CoordsList.Count, Length()));
		}

		public override string GetStatusString()
		{
			return string.Format("{0} ({1} vertices)", IsClosed ? "Polygon" : "Polyline", _CoordsList.Count);
		}

		public override string CopyText()
		{
			// Each vertex becomes one line of X, Y and Z separated by tabs, with three decimals.
			return string.Join(Environment.NewLine, _CoordsList.Select(v => string.Format("{0:f3}\t{1:f3}\t{2:f3}", v.X, v.Y, v.Z)));
		}

		public override bool Verify(List<string> messages)
		{
			// Only the vertex count is checked.
			if (_CoordsList.Count >= 2)
				return true;
			messages.Add("A polyline has fewer than two vertices");
			return false;
		}

		public override void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
			// Nothing is drawn with fewer than two vertices, which also keeps DrawLines from
			// getting too few points.
			if (_CoordsList.Count < 2)
				return;
			Point[] pts = _CoordsList.Select(v => viewport.WorldToRect(v, rect)).ToArray();
			using (Pen pen = PrintStyles.MakePen(PrintStyles.PrintColor(this, viewport), Layer, screenPrint))
			{
				// DrawPolygon adds the closing edge itself, so the first vertex is not repeated in
				// pts.
				if (IsClosed)
					gr.DrawPolygon(pen, pts);
				else
					gr.DrawLines(pen, pts);
			}
		}

		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			// The stored int is cast without a range check.
			_PolylineType = (PolylineClassType)rdr.ReadInt("Type");
			double[] xyz = new double[0];
			// ReadArray fills xyz by reference, and the array starts empty.
			rdr.ReadArray("Coords", ref xyz);
			_CoordsList = new List<T3DVector>();
			// The coordinates are flat X, Y, Z triples. A trailing incomplete triple is dropped,
			// so 7 values give 2 vertices.
			for (int i = 0; i + 2 < xyz.Length; i += 3)
				_CoordsList.Add(new T3DVector(xyz[i], xyz[i + 1], xyz[i + 2]));
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("Type", (int)_PolylineType);
			// The vertices are written as the same flat X, Y, Z sequence that ReadXml splits into
			// triples.
			wrt.WriteArray("Coords", _CoordsList.SelectMany(v => new[] { v.X, v.Y, v.Z }).ToArray());
		}
	}

	/// <summary>
	/// A horizontal circle about a centre.
	/// </summary>
	[XSerializable()]
	public class CircleClass : BasePoint
	{
		double _Radius;

		public CircleClass() { }

		public CircleClass(T3DVector centre, double radius, ILayer layer) : base(centre, layer)
		{
			_Radius = radius;
		}

		public double Radius
		{
			get { return _Radius; }
			set { _Radius = value; }
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			return new EVEntityViewObject(this, viewer);
		}

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			// The two corners bound the circle in XY at the centre's Z. A centre of (10,5) with
			// radius 2 gives (8,3) and (12,7).
			yield return new T3DVector(_Coords.X - _Radius, _Coords.Y - _Radius, _Coords.Z);
			yield return new T3DVector(_Coords.X + _Radius, _Coords.Y + _Radius, _Coords.Z);
		}

		public override object Clone()
		{
			CircleClass c = new CircleClass();
			c.AssignData(this);
			return c;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			_Radius = (anObj as CircleClass)._Radius;
		}

		public override void TransformMove(T3DTransform aMoveTrans, double scale, double angle, T3DTransform rotation, bool provUndo)
		{
			base.TransformMove(aMoveTrans, scale, angle, rotation, provUndo);
			// The base call moves the centre. The radius changes only for a positive scale, so 0
			// or a negative scale leaves it as it was.
			if (scale > 0)
				_Radius *= scale;
		}

		public override string GetStatusString()
		{
			return string.Format("Circle radius {0:f2}", _Radius);
		}

		public override void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
			Point c = viewport.WorldToRect(_Coords, rect);
			// The radius in pixels is measured to a world point one radius along X, so it follows
			// the viewport's scale. For example, c(100,100) and e(130,140) give r = 50.
			Point e = viewport.WorldToRect(new T3DVector(_Coords.X + _Radius, _Coords.Y, _Coords.Z), rect);
			int r = (int)Math.Round(Math.Sqrt((e.X - c.X) * (e.X - c.X) + (e.Y - c.Y) * (e.Y - c.Y)));
			using (Pen pen = PrintStyles.MakePen(PrintStyles.PrintColor(this, viewport), Layer, screenPrint))
				gr.DrawEllipse(pen, c.X - r, c.Y - r, 2 * r, 2 * r);
		}

		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			_Radius = (reader as XmlExtendedReader).ReadDouble("Radius");
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			(writer as XmlExtendedWriter).WriteValue("Radius", _Radius);
		}
	}

	/// <summary>
	/// A text label placed in the world, with a size in points and a rotation.
	/// </summary>
	[XSerializable()]
	public class TextClass : BasePoint
	{
		protected string _Text = "";
		/// <summary>
		/// The default size used by new text and by files that lack a TextSize value.
		/// </summary>
		protected double _TextSize = 10;
		protected double _Angle;

		public TextClass() { }

		public TextClass(T3DVector coords, ILayer layer, string text) : base(coords, layer)
		{
			_Text = text ?? "";
		}

		public string Text
		{
			get { return _Text; }
			set { _Text = value ?? ""; }
		}

		public double TextSize
		{
			get { return _TextSize; }
			set { _TextSize = value; }
		}

		/// <summary>Rotation of the text, anticlockwise from the X axis, in radians.</summary>
		public double Angle
		{
			get { return _Angle; }
			set { _Angle = value; }
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			return new EVEntityViewObject(this, viewer);
		}

		public override object Clone()
		{
			TextClass t = new TextClass();
			t.AssignData(this);
			return t;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			TextClass src = anObj as TextClass;
			_Text = src._Text;
			_TextSize = src._TextSize;
			_Angle = src._Angle;
		}

		/// <summary>The text turns with the rest of a rotated selection.</summary>
		public override void TransformMove(T3DTransform aMoveTrans, double scale, double angle, T3DTransform rotation, bool provUndo)
		{
			base.TransformMove(aMoveTrans, scale, angle, rotation, provUndo);
			// Rotation adds to the text angle. The scale is not applied, so the text size does not
			// change.
			_Angle += angle;
		}

		public override string GetStatusString()
		{
			return _Text;
		}

		public override string CopyText()
		{
			return _Text;
		}

		public override void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
			if (_Text.Length == 0)
				return;
			Point p = viewport.WorldToRect(_Coords, rect);
			Font baseFont = viewport.TextPrintFont;
			// TextSize becomes the Font size, in points by the Font default. Zero or a negative
			// size falls back to the viewport font's size.
			using (Font font = new Font(baseFont.FontFamily, _TextSize > 0 ? (float)_TextSize : baseFont.Size, baseFont.Style))
			using (Brush b = new SolidBrush(PrintStyles.PrintColor(this, viewport)))
			{
				// The graphics state is saved so the translate and rotate below do not affect
				// anything drawn later.
				GraphicsState state = gr.Save();
				gr.TranslateTransform(p.X, p.Y);
				// GDI+ turns clockwise in degrees with Y pointing down, so the anticlockwise
				// radians are negated and converted: π/2 becomes −90°.
				gr.RotateTransform((float)(-_Angle * 180.0 / Math.PI));
				// Drawing one line height above the anchor puts the bottom of the text on the
				// point.
				gr.DrawString(_Text, font, b, 0, -font.GetHeight(gr));
				gr.Restore(state);
			}
		}

		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			_Text = rdr.ReadString("Text", "");
			// Files without a TextSize value load with size 10, the same as the field's default.
			_TextSize = rdr.ReadDouble("TextSize", 10);
			_Angle = rdr.ReadDouble("Angle");
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("Text", _Text);
			wrt.WriteValue("TextSize", _TextSize);
			wrt.WriteValue("Angle", _Angle);
		}
	}

	/// <summary>
	/// A text label made in code (grid labels and the like); it cannot be edited.
	/// </summary>
	[XSerializable()]
	public class SimpleText : TextClass
	{
		public SimpleText() { }

		public SimpleText(T3DVector coords, ILayer layer, string text) : base(coords, layer, text) { }

		/// <summary>
		/// Clone is overridden so that a copy stays a SimpleText rather than becoming a plain
		/// TextClass.
		/// </summary>
		public override object Clone()
		{
			SimpleText t = new SimpleText();
			t.AssignData(this);
			return t;
		}
	}

	/// <summary>
	/// A line between two points with a label at its middle and a colour of its own.
	/// </summary>
	[XSerializable()]
	public class TaggedLineClass : PolylineClass
	{
		string _DisplayText = "";
		Color _DrawColor = Color.Empty;

		/// <summary>
		/// The default constructor gives an open line with no vertices, ready for AssignData or
		/// ReadXml to fill.
		/// </summary>
		public TaggedLineClass() : base(PolylineClassType.Open) { }

		public TaggedLineClass(T3DVector from, T3DVector to, ILayer layer) : base(PolylineClassType.Open, layer)
		{
			// The end points are copied, so the caller's vectors are not shared.
			_CoordsList.Add(new T3DVector(from));
			_CoordsList.Add(new T3DVector(to));
		}

		public string DisplayText
		{
			get { return _DisplayText; }
			set { _DisplayText = value ?? ""; }
		}

		/// <summary>The line's own colour; empty means the layer colour.</summary>
		public Color DrawColor
		{
			get { return _DrawColor; }
			set { _DrawColor = value; }
		}

		public override Color GetColor(bool blackAndWhite, bool useLayerColor)
		{
			// In black-and-white, or with no colour of its own, the line takes the base colour.
			if (blackAndWhite || _DrawColor.IsEmpty)
				return base.GetColor(blackAndWhite, useLayerColor);
			return _DrawColor;
		}

		public override object Clone()
		{
			TaggedLineClass t = new TaggedLineClass();
			t.AssignData(this);
			return t;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			TaggedLineClass src = anObj as TaggedLineClass;
			// When the source is a plain PolylineClass, only its type and vertices are copied, and
			// the label and colour stay as they were.
			if (src != null)
			{
				_DisplayText = src._DisplayText;
				_DrawColor = src._DrawColor;
			}
		}

		public override void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
			base.PrintRender(gr, rect, viewport, screenPrint);
			if (_CoordsList.Count < 2 || _DisplayText.Length == 0)
				return;
			// The label sits halfway between the first and last vertices, which is not the middle
			// of the path when there are more than two vertices.
			T3DVector mid = T3DVector.FindIntermediate(_CoordsList[0], _CoordsList[_CoordsList.Count - 1], 0.5);
			Point p = viewport.WorldToRect(mid, rect);
			using (Brush b = new SolidBrush(PrintStyles.PrintColor(this, viewport)))
			{
				SizeF size = gr.MeasureString(_DisplayText, viewport.TextPrintFont);
				// The text is centred horizontally, with its bottom edge at the midpoint.
				gr.DrawString(_DisplayText, viewport.TextPrintFont, b, p.X - size.Width / 2, p.Y - size.Height);
			}
		}

		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			_DisplayText = rdr.ReadString("DisplayText", "");
			int argb = rdr.ReadInt("DrawColor");
			// A stored 0 means no colour, so an actual ARGB of 0 (transparent black) also reads
			// back as empty.
			_DrawColor = argb == 0 ? Color.Empty : Color.FromArgb(argb);
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("DisplayText", _DisplayText);
			// An empty colour is written as 0, the value ReadXml turns back into Color.Empty.
			wrt.WriteValue("DrawColor", _DrawColor.IsEmpty ? 0 : _DrawColor.ToArgb());
		}
	}
}

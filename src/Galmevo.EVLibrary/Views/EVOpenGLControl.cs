// Galmevo.EVLibrary: the GL view control: an offscreen OpenTK context whose frames are read back and painted.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Adapa.Utils;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// The camera of a view: the world point looked at, the world size shown across the smaller
	/// side of the view, and the look direction as a bearing of the screen's up direction and a
	/// dip from looking straight down.
	/// </summary>
	public class EVViewport
	{
		public T3DVector WorldCentre = new T3DVector();
		public double OrthoScale = 100;
		public double Bearing;
		public double Dip;
		/// <summary>Distance of the eye from the centre; set by the control from the data size.</summary>
		public double EyeDistance = 1000;
		/// <summary>The centre relative to the control origin, which GL draws around.</summary>
		internal T3DVector Origin = new T3DVector();

		public EVViewport Clone()
		{
			var v = (EVViewport)MemberwiseClone();
			v.WorldCentre = new T3DVector(WorldCentre);
			v.Origin = new T3DVector(Origin);
			return v;
		}

		/// <summary>Look direction, from the eye to the centre.</summary>
		public Vector3 EyeLine => new Vector3((float)(Math.Sin(Bearing) * Math.Sin(Dip)), (float)(Math.Cos(Bearing) * Math.Sin(Dip)), (float)-Math.Cos(Dip));

		/// <summary>The world direction that shows as up on the screen.</summary>
		public Vector3 EyeUpVector => new Vector3((float)(Math.Sin(Bearing) * Math.Cos(Dip)), (float)(Math.Cos(Bearing) * Math.Cos(Dip)), (float)Math.Sin(Dip));

		/// <summary>The eye position relative to the control origin.</summary>
		public Vector3 EyePoint => new Vector3((float)(WorldCentre.X - Origin.X), (float)(WorldCentre.Y - Origin.Y), (float)(WorldCentre.Z - Origin.Z)) - EyeLine * (float)EyeDistance;
	}

	/// <summary>
	/// A Windows Forms view over a real OpenGL context. The context belongs to an invisible OpenTK
	/// window shared by every control; each control renders its view objects into its own frame
	/// buffer, reads the pixels back into a bitmap and paints that bitmap.
	/// </summary>
	public partial class EVOpenGLControl : UserControl, IDataView
	{
		private static OpenTK.NativeWindow _Window;
		private static GraphicsContext _Context;

		private int _Fbo, _ColorRb, _DepthRb, _FboWidth, _FboHeight;
		private Bitmap _Frame;
		private bool _FrameValid;
		private Matrix4d _ModelView = Matrix4d.Identity, _Projection = Matrix4d.Identity;
		private readonly Stack<EVViewport> _Transformers = new Stack<EVViewport>();
		private IEntityOwner _DataOwner;
		private List<IViewObject> _Objects;
		private ITextureProvider _TextureProvider;
		private bool _BlackBackground;

		// Picking: the names given out during a pick pass and the pick region in GL coordinates.
		private readonly List<Tuple<object, BaseGrip>> _SelectNames = new List<Tuple<object, BaseGrip>>();
		private bool _Picking;
		private Rectangle _PickRegion;

		public readonly Color GRIP_COLOR = Color.Blue;
		public readonly Color GRIP_LOCKED_COLOR = Color.Red;
		public const int GRIP_SIZE = 7;
		public const int PICK_SIZE = 5;

		public event AfterRenderDelegate BeforeRender;
		public event AfterRenderDelegate AfterRender;
		public event AfterRenderDelegate _ViewportChanged;
		public GetViewObjectsDelegate GetViewObjectsDelegate;

		public EVOpenGLControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			BackColor = Color.White;
			Viewport = new EVViewport();
		}

		#region Properties

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public EVViewport Viewport { get; private set; }

		/// <summary>World point GL coordinates are measured from, so floats keep their precision.</summary>
		[Browsable(false)]
		public T3DVector Origin => Viewport.Origin;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEntityOwner DataOwner
		{
			get => _DataOwner;
			set { _DataOwner = value; InvalidateView(); }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ToolManager ToolManager { get; set; }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ITextureProvider TextureProvider
		{
			get => _TextureProvider;
			set { _TextureProvider = value; InvalidateView(); }
		}

		public bool Perspective { get; set; }
		public ZoomMode Zoomable { get; set; } = ZoomMode.Yes;
		/// <summary>The grid drawn behind the view objects.</summary>
		public EVGridMode GridMode { get; set; }
		/// <summary>Whether the axes triad is drawn in the corner.</summary>
		public bool ShowAxes { get; set; }
		public bool VSync { get; set; }
		public bool AllowTabSelected { get; set; } = true;
		public string UniqueID { get; set; }
		public bool BlackAndWhite { get; set; }
		public bool UseLayerColor { get; set; } = true;
		public Cursor ViewCursor { get => Cursor; set => Cursor = value; }

		/// <summary>The reference point of relative mouse input, normally the last point marked.</summary>
		[Browsable(false)]
		public T3DVector MouseRefPoint { get; private set; } = new T3DVector();

		public bool BlackBackground
		{
			get => _BlackBackground;
			set { _BlackBackground = value; BackColor = value ? Color.Black : Color.White; InvalidateView(); }
		}

		/// <summary>Look direction as a world vector.</summary>
		[Browsable(false)]
		public T3DVector EyeVector { get { var v = Viewport.EyeLine; return new T3DVector(v.X, v.Y, v.Z); } }

		/// <summary>The world direction shown as up.</summary>
		[Browsable(false)]
		public T3DVector UpVector { get { var v = Viewport.EyeUpVector; return new T3DVector(v.X, v.Y, v.Z); } }

		[Browsable(false)]
		public int MaxTextureSize { get { MakeCurrent(); return GL.GetInteger(GetPName.MaxTextureSize); } }

		[Browsable(false)]
		public bool SupportsNonPowerOfTwo => GetGLVersion() >= new Version(2, 0);

		#endregion

		#region Context

		/// <summary>
		/// Makes the shared offscreen context current, creating it on first use.
		/// </summary>
		public static void MakeCurrent()
		{
			if (_Context == null)
			{
				_Window = new OpenTK.NativeWindow(16, 16, "EVOpenGLControl", GameWindowFlags.Default, GraphicsMode.Default, DisplayDevice.Default);
				_Window.Visible = false;
				_Context = new GraphicsContext(new GraphicsMode(new ColorFormat(32), 24, 8), _Window.WindowInfo, 2, 1, GraphicsContextFlags.Default);
				_Context.MakeCurrent(_Window.WindowInfo);
				_Context.LoadAll();
			}
			else if (!_Context.IsCurrent)
				_Context.MakeCurrent(_Window.WindowInfo);
		}

		public static Version GetGLVersion()
		{
			MakeCurrent();
			string s = GL.GetString(StringName.Version) ?? "1.0";
			string num = new string(s.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
			return Version.TryParse(num.Count(c => c == '.') == 0 ? num + ".0" : num, out Version v) ? v : new Version(1, 0);
		}

		/// <summary>
		/// Writes any pending GL error to the trace, naming where it was found.
		/// </summary>
		public static void CheckError(string where)
		{
			if (_Context == null)
				return;
			ErrorCode err;
			while ((err = GL.GetError()) != ErrorCode.NoError)
				Trace.WriteLine($"GL error {err} {where}");
		}

		/// <summary>
		/// Binds a frame buffer of the client size, remaking it when the size changed.
		/// </summary>
		private void BindFrameBuffer(int width, int height)
		{
			MakeCurrent();
			if (_Fbo == 0 || width != _FboWidth || height != _FboHeight)
			{
				FreeFrameBuffer();
				_Fbo = GL.GenFramebuffer();
				GL.BindFramebuffer(FramebufferTarget.Framebuffer, _Fbo);
				_ColorRb = GL.GenRenderbuffer();
				GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, _ColorRb);
				GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.Rgba8, width, height);
				GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, RenderbufferTarget.Renderbuffer, _ColorRb);
				_DepthRb = GL.GenRenderbuffer();
				GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, _DepthRb);
				GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.Depth24Stencil8, width, height);
				GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthStencilAttachment, RenderbufferTarget.Renderbuffer, _DepthRb);
				_FboWidth = width;
				_FboHeight = height;
			}
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, _Fbo);
		}

		private void FreeFrameBuffer()
		{
			if (_Fbo == 0)
				return;
			MakeCurrent();
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
			GL.DeleteFramebuffer(_Fbo);
			GL.DeleteRenderbuffer(_ColorRb);
			GL.DeleteRenderbuffer(_DepthRb);
			_Fbo = _ColorRb = _DepthRb = 0;
		}

		/// <summary>
		/// Frees the frame buffer, the text textures and the GL objects of the view objects.
		/// </summary>
		public void FreeGlResources()
		{
			if (_Context == null)
				return;
			MakeCurrent();
			foreach (IViewObject vo in _Objects ?? new List<IViewObject>())
				vo.FreeGlResources();
			_Objects = null;
			_TextPrinter?.Dispose();
			_TextPrinter = null;
			FreeFrameBuffer();
			_FrameValid = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				FreeGlResources();
				_Frame?.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Camera

		private int ViewWidth => Math.Max(1, ClientSize.Width);
		private int ViewHeight => Math.Max(1, ClientSize.Height);

		/// <summary>Screen pixels per world metre at the view centre.</summary>
		public double PixelsPerMetre()
		{
			return Math.Min(ViewWidth, ViewHeight) / Math.Max(Viewport.OrthoScale, 1e-9);
		}

		public float Dpi()
		{
			using (Graphics g = CreateGraphics())
				return g.DpiX;
		}

		/// <summary>
		/// Works out the eye distance from the data size and remakes the projection and
		/// model-view matrices from the viewport.
		/// </summary>
		public void SetupViewport()
		{
			double w = ViewWidth, h = ViewHeight, m = Math.Min(w, h);
			double halfW = Viewport.OrthoScale / 2 * w / m, halfH = Viewport.OrthoScale / 2 * h / m;
			double depth = Math.Max(1000.0, Viewport.OrthoScale * 4);
			var ext = new T3DRectPrism();
			foreach (IViewObject vo in _Objects ?? new List<IViewObject>())
				vo.GetExtents(ext);
			if (!ext.IsEmpty)
				depth = Math.Max(depth, 4 * Math.Sqrt(ext.XExtent * ext.XExtent + ext.YExtent * ext.YExtent + ext.ZExtent * ext.ZExtent)
					+ 2 * T3DVector.Distance3D(ext.Centre(), Viewport.WorldCentre));
			if (Perspective)
			{
				double fov = Math.PI / 6;
				Viewport.EyeDistance = Viewport.OrthoScale / (2 * Math.Tan(fov / 2));
				_Projection = Matrix4d.CreatePerspectiveFieldOfView(fov * Math.Max(1, h / w), w / h, Viewport.EyeDistance / 100, Viewport.EyeDistance + depth);
			}
			else
			{
				Viewport.EyeDistance = depth;
				_Projection = Matrix4d.CreateOrthographicOffCenter(-halfW, halfW, -halfH, halfH, 0, 2 * depth);
			}
			Vector3d centre = new Vector3d(Viewport.WorldCentre.X - Origin.X, Viewport.WorldCentre.Y - Origin.Y, Viewport.WorldCentre.Z - Origin.Z);
			Vector3d eye = centre - ToDouble(Viewport.EyeLine) * Viewport.EyeDistance;
			_ModelView = Matrix4d.LookAt(eye, centre, ToDouble(Viewport.EyeUpVector));
		}

		/// <summary>
		/// Takes in a new viewport: remakes the matrices, tells listeners and redraws.
		/// </summary>
		public void ProjectionChanged()
		{
			SetupViewport();
			_ViewportChanged?.Invoke(this);
			Adapa.WinForms.NotificationMgr.PostNotification(new NotificationOpenGLChangeProjection(this));
			InvalidateView();
		}

		/// <summary>
		/// Puts the mouse reference point back at the view centre.
		/// </summary>
		public void InitialiseMouseReference()
		{
			MouseRefPoint = new T3DVector(Viewport.WorldCentre);
		}

		public void SetMouseRefPoint(T3DVector coords)
		{
			MouseRefPoint = new T3DVector(coords);
		}

		/// <summary>
		/// Saves the current viewport, so that an undo zoom can return to it.
		/// </summary>
		public void PushTransformer()
		{
			_Transformers.Push(Viewport.Clone());
		}

		/// <summary>
		/// Goes back to the last saved viewport; false when none is saved.
		/// </summary>
		public bool PopTransformer()
		{
			if (_Transformers.Count == 0)
				return false;
			Viewport = _Transformers.Pop();
			ProjectionChanged();
			return true;
		}

		public void SetViewportFromOther(EVOpenGLControl other)
		{
			Viewport = other.Viewport.Clone();
			Perspective = other.Perspective;
			SetupViewport();
			InvalidateView();
		}

		public void SetViewPlanDown()
		{
			SetViewPlanSliceDir(0);
		}

		/// <summary>
		/// Looks straight down with the given bearing (radians clockwise from north) shown as up.
		/// </summary>
		public void SetViewPlanSliceDir(double bearing)
		{
			Viewport.Bearing = bearing;
			Viewport.Dip = 0;
			ProjectionChanged();
		}

		/// <summary>
		/// Turns the view: bearing about the vertical, dip from looking down (kept within 0 to pi).
		/// </summary>
		public void RotateView(double dBearing, double dDip)
		{
			Viewport.Bearing += dBearing;
			Viewport.Dip = Math.Max(0, Math.Min(Math.PI, Viewport.Dip + dDip));
			ProjectionChanged();
		}

		public ViewAlignmentType AxisAlignment()
		{
			const double tol = 1e-6;
			double b = NormaliseAngle(Viewport.Bearing);
			if (Math.Abs(Viewport.Dip) < tol)
				return ViewAlignmentType.ViewPlanDown;
			if (Math.Abs(Viewport.Dip - Math.PI) < tol)
				return ViewAlignmentType.ViewPlanUp;
			if (Math.Abs(Viewport.Dip - Math.PI / 2) < tol)
			{
				if (Math.Abs(b) < tol) return ViewAlignmentType.ViewNorth;
				if (Math.Abs(b - Math.PI / 2) < tol) return ViewAlignmentType.ViewEast;
				if (Math.Abs(b - Math.PI) < tol) return ViewAlignmentType.ViewSouth;
				if (Math.Abs(b - 3 * Math.PI / 2) < tol) return ViewAlignmentType.ViewWest;
			}
			return ViewAlignmentType.ViewNotAligned;
		}

		private static Vector3d ToDouble(Vector3 v)
		{
			return new Vector3d(v.X, v.Y, v.Z);
		}

		private static double NormaliseAngle(double a)
		{
			a %= 2 * Math.PI;
			return a < 0 ? a + 2 * Math.PI : a;
		}

		/// <summary>
		/// Fits the extents of every view object into the view, with a tenth spare.
		/// </summary>
		public void ZoomAll()
		{
			var ext = new T3DRectPrism();
			foreach (IViewObject vo in FetchViewObjects().Where(Visible))
				vo.GetExtents(ext);
			if (ext.IsEmpty)
				return;
			T3DVector centre = ext.Centre();
			if (T3DVector.Distance3D(centre, Origin) > 1e5 || (Origin.X == 0 && Origin.Y == 0 && Origin.Z == 0))
				Viewport.Origin = new T3DVector(Math.Round(centre.X), Math.Round(centre.Y), Math.Round(centre.Z));
			Viewport.WorldCentre = centre;
			Vector3 right = Vector3.Cross(Viewport.EyeLine, Viewport.EyeUpVector), up = Viewport.EyeUpVector;
			double w = 0, h = 0;
			foreach (double x in new[] { ext.MinX, ext.MaxX })
				foreach (double y in new[] { ext.MinY, ext.MaxY })
					foreach (double z in new[] { ext.MinZ, ext.MaxZ })
					{
						var d = new Vector3((float)(x - centre.X), (float)(y - centre.Y), (float)(z - centre.Z));
						w = Math.Max(w, 2 * Math.Abs(Vector3.Dot(d, right)));
						h = Math.Max(h, 2 * Math.Abs(Vector3.Dot(d, up)));
					}
			double m = Math.Min(ViewWidth, ViewHeight);
			Viewport.OrthoScale = Math.Max(1.0, 1.1 * Math.Max(w * m / ViewWidth, h * m / ViewHeight));
			ProjectionChanged();
		}

		/// <summary>
		/// Scales the view about a GL screen point, keeping the world point under it in place.
		/// </summary>
		public void ZoomAbout(Point glPoint, double factor)
		{
			GLScreenToWorld(glPoint.X, glPoint.Y, out T3DVector before);
			Viewport.OrthoScale /= factor;
			SetupViewport();
			GLScreenToWorld(glPoint.X, glPoint.Y, out T3DVector after);
			Viewport.WorldCentre = Viewport.WorldCentre + (before - after);
			ProjectionChanged();
		}

		/// <summary>
		/// Moves the view so the world point under one screen point moves under another.
		/// </summary>
		public void Pan(Point fromClient, Point toClient)
		{
			Viewport.WorldCentre = Viewport.WorldCentre + (ScreenToWorld(fromClient) - ScreenToWorld(toClient));
			ProjectionChanged();
		}

		#endregion

		#region Transforms

		/// <summary>A world point relative to the origin, as GL draws it.</summary>
		public Vector3 WorldToVector3(T3DVector p)
		{
			return new Vector3((float)(p.X - Origin.X), (float)(p.Y - Origin.Y), (float)(p.Z - Origin.Z));
		}

		public Vector3 WorldToVector3(double x, double y, double z)
		{
			return new Vector3((float)(x - Origin.X), (float)(y - Origin.Y), (float)(z - Origin.Z));
		}

		/// <summary>
		/// Projects a world point to GL window coordinates (origin bottom left); false when it
		/// falls outside the depth range.
		/// </summary>
		public bool WorldToGLScreen(double x, double y, double z, out float sx, out float sy)
		{
			Vector4d v = Vector4d.Transform(new Vector4d(x - Origin.X, y - Origin.Y, z - Origin.Z, 1), _ModelView * _Projection);
			sx = sy = 0;
			if (v.W <= 0)
				return false;
			sx = (float)((v.X / v.W + 1) / 2 * ViewWidth);
			sy = (float)((v.Y / v.W + 1) / 2 * ViewHeight);
			double zn = v.Z / v.W;
			return zn >= -1 && zn <= 1;
		}

		public bool WorldToGLScreen(T3DVector p, out float sx, out float sy)
		{
			return WorldToGLScreen(p.X, p.Y, p.Z, out sx, out sy);
		}

		public bool WorldToGLScreen(double x, double y, double z, out Point pt)
		{
			bool ok = WorldToGLScreen(x, y, z, out float sx, out float sy);
			pt = new Point((int)Math.Round(sx), (int)Math.Round(sy));
			return ok;
		}

		public bool WorldToGLScreen(T3DVector p, out Point pt)
		{
			return WorldToGLScreen(p.X, p.Y, p.Z, out pt);
		}

		/// <summary>Projects a world point to client coordinates (origin top left).</summary>
		public bool WorldToScreen(double x, double y, double z, out Point pt)
		{
			bool ok = WorldToGLScreen(x, y, z, out Point gl);
			pt = new Point(gl.X, ViewHeight - gl.Y);
			return ok;
		}

		public Point WorldToScreen(T3DVector p)
		{
			WorldToScreen(p.X, p.Y, p.Z, out Point pt);
			return pt;
		}

		/// <summary>
		/// The world point under a GL window point, on the plane through the view centre facing
		/// the eye.
		/// </summary>
		private bool GLScreenToWorld(int x, int y, out T3DVector world)
		{
			Matrix4d inv = Matrix4d.Invert(_ModelView * _Projection);
			double nx = 2.0 * x / ViewWidth - 1, ny = 2.0 * y / ViewHeight - 1;
			Vector4d a = Vector4d.Transform(new Vector4d(nx, ny, -1, 1), inv), b = Vector4d.Transform(new Vector4d(nx, ny, 1, 1), inv);
			Vector3d p0 = a.Xyz / a.W, p1 = b.Xyz / b.W, dir = p1 - p0;
			Vector3d n = ToDouble(Viewport.EyeLine);
			Vector3d c = new Vector3d(Viewport.WorldCentre.X - Origin.X, Viewport.WorldCentre.Y - Origin.Y, Viewport.WorldCentre.Z - Origin.Z);
			double den = Vector3d.Dot(dir, n);
			world = new T3DVector(Viewport.WorldCentre);
			if (Math.Abs(den) < 1e-12)
				return false;
			Vector3d hit = p0 + dir * (Vector3d.Dot(c - p0, n) / den);
			world = new T3DVector(hit.X + Origin.X, hit.Y + Origin.Y, hit.Z + Origin.Z);
			return true;
		}

		/// <summary>
		/// The GL point (relative to the origin) just inside the near clip plane under a GL window
		/// point, so that lines through such points draw over everything else.
		/// </summary>
		public bool GLScreenToClipPlane(int x, int y, out Vector3 pt)
		{
			Matrix4d inv = Matrix4d.Invert(_ModelView * _Projection);
			Vector4d a = Vector4d.Transform(new Vector4d(2.0 * x / ViewWidth - 1, 2.0 * y / ViewHeight - 1, -0.999, 1), inv);
			pt = Vector3.Zero;
			if (Math.Abs(a.W) < 1e-15)
				return false;
			pt = new Vector3((float)(a.X / a.W), (float)(a.Y / a.W), (float)(a.Z / a.W));
			return true;
		}

		/// <summary>The world point under a client point (origin top left).</summary>
		public T3DVector ScreenToWorld(Point client)
		{
			GLScreenToWorld(client.X, ViewHeight - client.Y, out T3DVector world);
			return world;
		}

		/// <summary>The world point under a GL window point (origin bottom left), into result.</summary>
		public bool ScreenToWorld(int x, int y, T3DVector result)
		{
			bool ok = GLScreenToWorld(x, y, out T3DVector world);
			result.AssignData(world);
			return ok;
		}

		/// <summary>Whether a GL window point is inside the view.</summary>
		public bool PtInScreen(Point glPoint)
		{
			return glPoint.X >= 0 && glPoint.Y >= 0 && glPoint.X < ViewWidth && glPoint.Y < ViewHeight;
		}

		#endregion

		#region Rendering

		/// <summary>
		/// The view objects to draw: from the delegate when one is set, else the data owner's.
		/// </summary>
		private List<IViewObject> FetchViewObjects()
		{
			// View objects may make GL objects as they are built, so the context must be current.
			MakeCurrent();
			List<IViewObject> list;
			if (GetViewObjectsDelegate != null)
				list = (GetViewObjectsDelegate(this) ?? Enumerable.Empty<IViewObject>()).Where(v => v != null).ToList();
			else if (_DataOwner == null)
				list = new List<IViewObject>();
			else
				list = _DataOwner.ViewObjects(this).Where(v => v != null).Cast<IViewObject>().ToList();
			// View objects made afresh for this pass replace the last ones, whose GL objects go.
			if (_Context != null && _Objects != null)
			{
				var kept = new HashSet<IViewObject>(list);
				foreach (IViewObject old in _Objects.Where(o => !kept.Contains(o)))
					old.FreeGlResources();
			}
			_Objects = list;
			return list;
		}

		private static bool Visible(IViewObject vo)
		{
			return vo.Entity == null || vo.Entity.Layer == null || vo.Entity.Layer.Visible;
		}

		/// <summary>Loads the projection, multiplied by the pick region during a pick pass.</summary>
		private void LoadProjection(Matrix4d projection)
		{
			GL.MatrixMode(MatrixMode.Projection);
			if (_Picking)
			{
				double w = ViewWidth, h = ViewHeight;
				Matrix4d pick = Matrix4d.Scale(w / _PickRegion.Width, h / _PickRegion.Height, 1) *
					Matrix4d.CreateTranslation((w - 2 * (_PickRegion.X + _PickRegion.Width / 2.0)) / _PickRegion.Width,
						(h - 2 * (_PickRegion.Y + _PickRegion.Height / 2.0)) / _PickRegion.Height, 0);
				projection = projection * pick;
			}
			GL.LoadMatrix(ref projection);
		}

		private void BeginFrame()
		{
			BindFrameBuffer(ViewWidth, ViewHeight);
			SetupViewport();
			GL.Viewport(0, 0, ViewWidth, ViewHeight);
			GL.ClearColor(BackColor);
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
			GL.Enable(EnableCap.DepthTest);
			GL.DepthFunc(DepthFunction.Lequal);
			GL.Disable(EnableCap.Lighting);
			GL.Disable(EnableCap.Texture2D);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			GL.LineWidth(1);
			GL.PointSize(1);
			_2DDepth = 0;
			LoadProjection(_Projection);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadMatrix(ref _ModelView);
		}

		/// <summary>True while a frame is drawn: the drawing code's own changes (fonts...) must not ask for another frame.</summary>
		private bool _Rendering;

		/// <summary>
		/// Draws the whole view into the frame buffer and reads it back into the frame bitmap.
		/// </summary>
		private void Render()
		{
			_Rendering = true;
			try { RenderFrame(); }
			finally { _Rendering = false; }
		}

		private void RenderFrame()
		{
			var objects = FetchViewObjects().Where(Visible).ToList();
			BeginFrame();
			DrawGrid();
			BeforeRender?.Invoke(this);
			var normal = new Set<ViewObjectMode> { ViewObjectMode.Normal };
			foreach (IViewObject vo in objects.Where(v => (v as EVBaseViewObject)?.BackgroundDraw == true)
				.Concat(objects.Where(v => (v as EVBaseViewObject)?.BackgroundDraw != true)))
			{
				ResetLineStyle();
				vo.Draw(normal);
				if (vo.Entity != null && vo.Entity.Selected)
					vo.ShowSelection();
				while (_2DDepth > 0)
					End2DGraphics();
			}
			ResetLineStyle();
			ToolManager?.CurrentTool?.DrawFeedback(this);
			AfterRender?.Invoke(this);
			DrawAxes();
			while (_2DDepth > 0)
				End2DGraphics();
			GL.Finish();
			if (_Frame == null || _Frame.Width != ViewWidth || _Frame.Height != ViewHeight)
			{
				_Frame?.Dispose();
				_Frame = new Bitmap(ViewWidth, ViewHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			}
			ReadPixels(_Frame);
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
			CheckError("after render");
			_FrameValid = true;
		}

		private void ReadPixels(Bitmap bmp)
		{
			// GL rows run bottom to top and bitmap rows top to bottom, so the rows are swapped.
			int stride = bmp.Width * 4;
			var pixels = new byte[stride * bmp.Height];
			GL.PixelStore(PixelStoreParameter.PackAlignment, 4);
			GL.ReadPixels(0, 0, bmp.Width, bmp.Height, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, pixels);
			BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			for (int row = 0; row < bmp.Height; row++)
				System.Runtime.InteropServices.Marshal.Copy(pixels, (bmp.Height - 1 - row) * stride, data.Scan0 + row * data.Stride, stride);
			bmp.UnlockBits(data);
		}

		/// <summary>
		/// Renders the view now and returns a copy of the picture.
		/// </summary>
		public Bitmap RenderToBitmap()
		{
			Render();
			return new Bitmap(_Frame);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (DesignMode)
			{
				e.Graphics.Clear(BackColor);
				return;
			}
			if (!_FrameValid || _Frame == null || _Frame.Width != ViewWidth || _Frame.Height != ViewHeight)
				Render();
			e.Graphics.DrawImageUnscaled(_Frame, 0, 0);
			base.OnPaint(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			ResizeWindow();
		}

		/// <summary>Takes in a new client size: the matrices follow and the view redraws.</summary>
		public void ResizeWindow()
		{
			SetupViewport();
			InvalidateView();
		}

		/// <summary>Marks the picture stale and asks for a repaint.</summary>
		public void InvalidateView()
		{
			if (_Rendering)
				return;
			_FrameValid = false;
			Invalidate();
		}

		/// <summary>Redraws the view at once (the whole view; a region only limits the repaint).</summary>
		public void RefreshViewImmediate(Rectangle? region)
		{
			_FrameValid = false;
			if (region.HasValue)
				Invalidate(region.Value);
			else
				Invalidate();
			Update();
		}

		/// <summary>Renders and paints now, straight onto the control (callers' Paint handlers call it, so it must not raise another paint).</summary>
		public void DoPaint()
		{
			Render();
			using (Graphics g = CreateGraphics())
				g.DrawImageUnscaled(_Frame, 0, 0);
		}

		public void InitialiseView()
		{
			SetupViewport();
			InvalidateView();
		}

		public void CopyToClipboard()
		{
			using (Bitmap bmp = RenderToBitmap())
				Clipboard.SetImage(bmp);
		}

		#endregion

		#region Picking

		/// <summary>
		/// Gives the following pick geometry a name that leads back to the object and grip.
		/// </summary>
		public void AddSelectName(object viewObject, BaseGrip grip = null)
		{
			if (!_Picking)
				return;
			_SelectNames.Add(Tuple.Create(viewObject, grip));
			GL.LoadName(_SelectNames.Count);
		}

		/// <summary>
		/// Finds the view object drawn nearest the eye around a client point. With selectedOnly,
		/// objects whose entity is not selected are passed over.
		/// </summary>
		public bool TestPickObject(int x, int y, out object selectedData, out BaseGrip grip, bool selectedOnly)
		{
			selectedData = null;
			grip = null;
			var hits = Pick(new Rectangle(x - PICK_SIZE / 2, ViewHeight - y - PICK_SIZE / 2, PICK_SIZE, PICK_SIZE), selectedOnly);
			if (hits.Count == 0)
				return false;
			selectedData = hits[0].Item1;
			grip = hits[0].Item2;
			return true;
		}

		/// <summary>
		/// Every view object with pick geometry inside a GL window rectangle, nearest first.
		/// </summary>
		public List<Tuple<object, BaseGrip>> Pick(Rectangle glRegion, bool selectedOnly)
		{
			var result = new List<Tuple<object, BaseGrip>>();
			if (glRegion.Width <= 0 || glRegion.Height <= 0)
				return result;
			var objects = FetchViewObjects().Where(Visible).ToList();
			BeginFrame();
			var buffer = new int[1 << 18];
			GL.SelectBuffer(buffer.Length, buffer);
			GL.RenderMode(RenderingMode.Select);
			GL.InitNames();
			GL.PushName(0);
			_SelectNames.Clear();
			_Picking = true;
			_PickRegion = glRegion;
			try
			{
				LoadProjection(_Projection);
				GL.MatrixMode(MatrixMode.Modelview);
				GL.LoadMatrix(ref _ModelView);
				foreach (IViewObject vo in objects)
				{
					if (selectedOnly && (vo.Entity == null || !vo.Entity.Selected))
						continue;
					GL.LoadName(0);
					vo.DrawForPicking();
					while (_2DDepth > 0)
						End2DGraphics();
				}
			}
			finally
			{
				_Picking = false;
			}
			int count = GL.RenderMode(RenderingMode.Render);
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
			var found = new List<Tuple<uint, int>>();
			for (int i = 0, pos = 0; i < count && pos < buffer.Length; i++)
			{
				int names = buffer[pos];
				uint zmin = (uint)buffer[pos + 1];
				for (int n = 0; n < names; n++)
				{
					int name = buffer[pos + 3 + n];
					if (name > 0 && name <= _SelectNames.Count)
						found.Add(Tuple.Create(zmin, name));
				}
				pos += 3 + names;
			}
			foreach (var hit in found.OrderBy(f => f.Item1))
			{
				var item = _SelectNames[hit.Item2 - 1];
				if (!result.Any(r => r.Item1 == item.Item1 && r.Item2 == item.Item2))
					result.Add(item);
			}
			return result;
		}

		#endregion

		#region Mouse

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			ToolManager?.CurrentTool?.MouseDown(this, e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			ToolManager?.CurrentTool?.MouseMove(this, e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			ToolManager?.CurrentTool?.MouseUp(this, e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (Zoomable == ZoomMode.NoZoom || e.Delta == 0)
				return;
			PushTransformer();
			ZoomAbout(new Point(e.X, ViewHeight - e.Y), e.Delta > 0 ? 1.25 : 0.8);
		}

		#endregion
	}
}

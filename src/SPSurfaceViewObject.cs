/*
 * Draws a triangulated surface in an OpenGL view and supplies its picking geometry and extents, in
 * one of several display modes: boundary, contours, wireframe, lit, photo-textured, elevation
 * heatmap or per-vertex burden colouring. The constructor uploads the triangulation into GPU
 * vertex and index buffers when the GL version is at least 1.2. For textured surfaces it also
 * uploads the mesh buffers and textures, and in elevation mode it creates a heatmap helper. Draw
 * chooses a drawing routine from the display mode and hole data. Most triangle routines first try
 * the buffer path in DrawTrianglesNew and fall back to display lists compiled on first use.
 * FreeGlResources releases all of these GL objects and the heatmap.
 */
using Adapa.Utils;
using Adapa.WinForms;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.EVLibrary.Classes;
using Galmevo.SPCommon.Classes;
using Galmevo.Utils;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static Galmevo.EVLibrary.BaseLayer;

namespace Galmevo.SPCommon {
 //-------------------------------------------------
 #region SPSurfaceViewObject -----------------------
 /// <summary>
 /// View Object class for SPSurfaceType
 ///     Implement your own Draw method
 /// </summary>

 public class SPSurfaceViewObject : EVBaseViewObject, IViewObject {

  //Global Declarations
  #region private fields ---------------------------

  //Key Entities
  private SPSurfaceClass _Surface => (SPSurfaceClass)this.Entity;

  /// <summary>
  /// Null unless the entity is a textured surface, so every texture path checks _SupportsTextures
  /// and the surface type before reading it.
  /// </summary>
  private EVObjectMesh _Mesh => (Entity as SPTexturedSurfaceClass)?.ObjectMesh;

  private readonly bool USE_BLENDING = false;

  //Boundary Colors
  private readonly Color _MinBurdenColor = Color.Red;
  private readonly Color _MidBurdenColor = Color.Yellow;
  private readonly Color _MaxBurdenColor = Color.Blue;

  //Display Optimisations
  private ObjSimpleVertex[] _Vertices;
  private ObjTriangle[] _Triangles;
  /// <summary>
  /// A buffer id of 0 means no GL buffer exists; DrawTrianglesNew and FreeGlResources both rely on
  /// that.
  /// </summary>
  private int _VerticesBufferId;
  private int _TrianglesBufferId;
  private int _MeshVerticesBufferId;
  private int _MeshTrianglesBufferId;
  private int _MeshQuadsBufferId;

  /// <summary>
  /// -1 marks a list that has not been compiled yet; MakeDisplayList and MakeSelectDisplayList
  /// replace it on first use.
  /// </summary>
  private int _DisplayList = -1;
  private int _SelectDisplayList = -1;
  /// <summary>
  /// One GL texture name per mesh texture image, in the same order as _Mesh.TextureImages and
  /// _Mesh.TextureOffsets.
  /// </summary>
  private int[] _ImageTextureId;

  private readonly bool _SupportsTextures;
  /// <summary>
  /// Set by InitialiseTexture and cleared if any image upload fails; DrawImage then falls back to
  /// lit triangles.
  /// </summary>
  private bool _MeshImageOk;

  private readonly SPSurfaceHeatmap _Heatmap;

  /// <summary>
  /// Per-vertex nearest-hole distances keyed by triangulation vertex index; null until the first
  /// coloured draw builds it.
  /// </summary>
  private Dictionary<int, DistanceLineToVertexResultVal> _BurdenDistance;

  #endregion

  //Class Methods
  #region constructor/destructor -------------------

  public SPSurfaceViewObject(SPSurfaceClass surface, IDataView viewer) {

   _BackgroundDraw = false;

   this.Entity = surface;
   this.Viewer = viewer;
   _Heatmap = null;

   // Every GL setup below needs the view to be an OpenGL control; other viewers leave
   // _SupportsTextures false and no buffers are built.
   if (viewer is EVOpenGLControl glview) {

    Version glVersion = EVOpenGLControl.GetGLVersion();
    // Only GL 1.2 or later gets buffers and textures; older contexts draw through display lists.
    _SupportsTextures = glVersion >= new Version(1, 2);
    if (_SupportsTextures) {
     PrepareArrays();
    }

    // The heatmap exists only if the surface was in elevation heatmap mode when this object was
    // built; otherwise DrawElevationHeatmap shows stippled triangles.
    if (surface.DisplayMode == SPSurfaceDisplayMode.ElevationHeatmap) {
     _Heatmap = new SPSurfaceHeatmap(glview, surface,
      (surface.Layer as BaseLayer).DisplayAlpha);
     _BackgroundDraw = false;
    }
   }
   //How stable is this...
   if (_SupportsTextures && _Mesh != null) {
    // PrepareImage must run first because it creates the texture names that InitialiseTexture
    // binds and fills.
    PrepareImage();
    InitialiseTexture();
   }

   // When burden heatmap is off, the defaults red, yellow and blue stay in place for the low,
   // nominal and high ends of the scale.
   if (surface.BurdenHeatmap) {
    _MinBurdenColor = surface.BurdenHeatmapMinColor;
    _MidBurdenColor = surface.BurdenHeatmapTypicalColor;
    _MaxBurdenColor = surface.BurdenHeatmapMaxColor;
   }
  }
  #endregion

  //Class Properties
  #region public properties ------------------------

  #endregion

  //Class Methods
  #region public methods ---------------------------

  /// <summary>
  /// Called at the very beginning of the drawing. So... Used to check
  /// changed color or size and then creates drawing list
  /// </summary>

  public override void DrawForPicking() {
   // A frozen layer emits no picking geometry, so its surface cannot be selected.
   if (!_Surface.Layer.Frozen) {
    // The null grip registers the whole surface as the pick target rather than one grip.
    glControl.AddSelectName(this, (BaseGrip)null);
    // Picking needs only shape, so the normal-free select list is used when the buffer path is
    // unavailable.
    if (!DrawTrianglesNew()) {
     if (_SelectDisplayList == -1) {
      MakeSelectDisplayList();
     }
     GL.CallList(_SelectDisplayList);
    }
   }
  }

  /// <summary>
  /// Called when you have to draw the object
  /// If Draw and DrawForPicking need different things, there
  /// are another things called
  /// </summary>
  /// 
  public override void Draw(Set<ViewObjectMode> mode) {

   // Sets the default colour, width and line style; the mode routines below may override the
   // colour.
   GL.Color3(glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite, glControl.UseLayerColor)));
   GL.LineWidth(1f);
   glControl.SetLineStyle(LayerLineStyle.LineStyleContinuous);

   //This is the derailed logic for each display mode,
   //for holes/collars
   if (_Surface.Holes == null) {
    if (_Surface.BurdenHeatmap) {
     // The blast-wide burden colouring applies only when this surface is the blast's drill
     // platform and shown in Rendered mode; any other combination falls through to the plain mode
     // switch.
     SPBlast blast = Entity.Owner as SPBlast;
     if (blast != null && blast.SurfaceMgr.SurfaceByID(SPSurfaceType.DrillPlatform) == _Surface &&
             _Surface.DisplayMode == SPSurfaceDisplayMode.Rendered) {
      // Colours by distance to every SPHole in the owning blast, not only holes attached to this
      // surface.
      DrawFilledColouredTriangles(blast.Holes().OfType<SPHole>());
     } else {
      switch (_Surface.DisplayMode) {
       case SPSurfaceDisplayMode.Boundary:
        DrawBoundary();
        break;

       case SPSurfaceDisplayMode.Contours:
        DrawContours();
        break;

       case SPSurfaceDisplayMode.Rendered:
        DrawLightedTriangles();
        break;

       case SPSurfaceDisplayMode.Triangles:
        DrawTriangles();
        break;

       case SPSurfaceDisplayMode.PhotoRealistic:
        DrawImage();
        break;

       case SPSurfaceDisplayMode.ElevationHeatmap:
        DrawElevationHeatmap();
        break;
      }
     }
    } else {
     switch (_Surface.DisplayMode) {
      case SPSurfaceDisplayMode.Boundary:
       DrawBoundary();
       break;

      case SPSurfaceDisplayMode.Contours:
       DrawContours();
       break;

      case SPSurfaceDisplayMode.Rendered:
       DrawLightedTriangles();
       break;

      case SPSurfaceDisplayMode.Triangles:
       DrawTriangles();
       break;

      case SPSurfaceDisplayMode.PhotoRealistic:
       DrawImage();
       break;

      case SPSurfaceDisplayMode.ElevationHeatmap:
       DrawElevationHeatmap();
       break;
     }
    }
   } else {
    //draw colored filled triangles for surface
    if (_Surface.ColouredBurden) {
     // With its own holes, the surface shows either burden colours or wireframe; the display mode
     // is ignored here.
     DrawFilledColouredTriangles(_Surface.Holes);
    } else {
     DrawTriangles();
    }
   }

   // The selection overlay is drawn on top after the normal rendering, in dashed style.
   if (_Surface.Selected) {
    ShowSelection3D();
   }

   EVOpenGLControl.CheckError("after SPSurfaceViewObject.Draw");
  }

  private void MakeDisplayList() {

   // Compiles each valid, visible triangle once with its face normal so later draws can replay it
   // cheaply.
   _DisplayList = GL.GenLists(1);
   GL.NewList(_DisplayList, ListMode.Compile);

   GL.Begin(PrimitiveType.Triangles);

   IEnumerable<BaseTriangle> tris = _Surface.Delaunay.Triangles.Where
       (x => x.IsValid() && x.IsVisible());

   foreach (DelTriangle t in tris) {
    double A, B, C, D;
    // The first three plane coefficients serve as the face normal, which gives flat shading per
    // triangle.
    t.GetWorldPlaneEq(out A, out B, out C, out D);
    GL.Normal3(A, B, C);

    for (int j = 1; j < 4; j++) {
     int n = t.GetV(j);
     // Vertex indices are read as 1 to 3, and negative indices are skipped.
     if (n >= 0) {
      GL.Vertex3(glControl.WorldToVector3
      (_Surface.Delaunay.GetWorldPoint(n)));
     }
    }
   }
   GL.End();
   GL.EndList();
  }

  private void MakeSelectDisplayList() {

   // Same geometry as MakeDisplayList but without normals, because picking needs only shape.
   _SelectDisplayList = GL.GenLists(1);
   GL.NewList(_SelectDisplayList, ListMode.Compile);

   GL.Begin(PrimitiveType.Triangles);

   IEnumerable<BaseTriangle> tris = _Surface.Delaunay.Triangles.Where
       (x => x.IsValid() && x.IsVisible());
   foreach (DelTriangle t in tris) {
    for (int j = 1; j < 4; j++) {
     int n = t.GetV(j);
     if (n >= 0)
      GL.Vertex3(glControl.WorldToVector3
      (_Surface.Delaunay.GetWorldPoint(n)));
    }
   }

   GL.End();
   GL.EndList();
  }

  private void SimpleSelectDraw() {
   GL.Begin(PrimitiveType.Triangles);

   IEnumerable<BaseTriangle> tris = _Surface.Delaunay.Triangles.Where
      (x => x.IsValid() && x.IsVisible());
   foreach (DelTriangle t in tris) {
    for (int j = 1; j < 4; j++) {
     int n = t.GetV(j);
     if (n >= 0)
      GL.Vertex3(glControl.WorldToVector3
      (_Surface.Delaunay.GetWorldPoint(n)));
    }
   }
   GL.End();
  }

  private Color GetColorInRange(double val, double minVal, double maxVal,
   Color minColor, Color maxColor) {
   // simple case, <= min
   if (val <= minVal) {
    return (minColor);
   }
   // simple case, >= max
   if (val >= maxVal) {
    return (maxColor);
   }

   int r, g, b;
   r = minColor.R + Convert.ToInt16(Math.Round((val - minVal) * (maxColor.R - minColor.R) / (maxVal - minVal)));
   g = minColor.G + Convert.ToInt16(Math.Round((val - minVal) * (maxColor.G - minColor.G) / (maxVal - minVal)));
   b = minColor.B + Convert.ToInt16(Math.Round((val - minVal) * (maxColor.B - minColor.B) / (maxVal - minVal)));

   return (Color.FromArgb(r, g, b));
  }

  private double ConvertAngle(double angle) {
   if (Math.Abs(angle) <= Math.PI / 2) {
    return -angle;
   }
   return (angle > 0) ? (Math.PI - angle) : -(Math.PI + angle);
  }

  private void DrawContours() {

   // Contours are recomputed on each draw, so a changed triangulation shows at once.
   _Surface.Delaunay.CalcDefaultContours();
   List<ContourLevel> levels = _Surface.Delaunay.GetDefaultContours();
   foreach (var level in levels) {
    foreach (var line in level._Lines) {
     GL.Color3(glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite,
      glControl.UseLayerColor)));
     GL.Begin(PrimitiveType.LineStrip);
     foreach (T3DVector pt in line.Line) {
      GL.Vertex3(glControl.WorldToVector3(pt));
     }
     GL.End();
     if (Entity.Layer.ShowLabels) {
      var pl = new EVPolyline(false, line.Line);
      // Labels depend on the on-screen length: length in metres times pixels per metre. A 20 m
      // line at 50 px/m is 1000 px long.
      double pixelsPerMetre = glControl.PixelsPerMetre();
      double len = pl.LineLength();
      double pixLen = len * pixelsPerMetre;
      T3DVector pt;
      double angle;
      Color cc = glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite,
       glControl.UseLayerColor));
      // Lines shorter than 100 px get no label; 100 to 400 px get one label at the midpoint with
      // no decimals.
      if (pixLen >= 100.0) {
       if (pixLen < 400.0) {
        pt = pl.MidPoint(out angle);
        glControl.DrawStringCentred(
         UnitsMgr.Convert(level._Level, UnitType.Sp_HoleDepth).ToString("f0"),
         pt.X, pt.Y, pt.Z, glControl.GetColor(cc), glControl.BackColor);
       } else {
        // Longer lines get a label 100 px from the start and then one every 400 px while
        // FindPointAlong still returns a point. The 1000 px example gets labels at 2 m, 10 m and
        // 18 m.
        double sep = 100.0;
        do {
         pt = pl.FindPointAlong(sep / pixelsPerMetre, out angle);
         if (pt != null) {
          glControl.DrawStringCentred(
           UnitsMgr.Convert(level._Level, UnitType.Sp_HoleDepth).ToString("f1"),
           pt.X, pt.Y, pt.Z, glControl.GetColor(cc), glControl.BackColor);
         }
         sep += 400.0;
        } while (pt != null);
       }
      }
     }
    }
   }
  }

  private void DrawBoundary() {

   List<T3DVector> points;

   if (USE_BLENDING) {
    Color selColor = glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite,
                 glControl.UseLayerColor));
    Color lightSelColor = Color.FromArgb(32, selColor);
    GL.Color4(lightSelColor);
    GL.Enable(EnableCap.Blend);
    GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
   } else {
    // The fill is drawn through a stipple pattern so objects behind the surface stay visible.
    GL.Enable(EnableCap.PolygonStipple);
    GL.PolygonStipple(OpenGLPolygonStipple.Stipple25);
   }

   GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
   // A positive offset pushes the fill slightly back in depth, so coincident lines drawn later are
   // not hidden by it.
   GL.Enable(EnableCap.PolygonOffsetFill);
   GL.PolygonOffset(1.0f, 1.0f);
   GL.Begin(PrimitiveType.Polygon);
   points = _Surface.Delaunay.GetBoundaryPoints();
   foreach (T3DVector pt in points) {
    // Coordinates are given relative to the control's origin, subtracted explicitly instead of
    // through WorldToVector3.
    GL.Vertex3(pt.X - glControl.Origin.X,
     pt.Y - glControl.Origin.Y,
     pt.Z - glControl.Origin.Z);
   }
   GL.End();
   GL.Disable(EnableCap.PolygonOffsetFill);

   if (USE_BLENDING) {
    GL.Disable(EnableCap.Blend);
   } else {
    GL.Disable(EnableCap.PolygonStipple);
   }

   // The second pass draws the same polygon as an outline, pulled forward by a negative offset so
   // it stays visible over the fill.
   GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
   GL.Enable(EnableCap.PolygonOffsetLine);
   GL.PolygonOffset(-1.0f, -1.0f);
   GL.Begin(PrimitiveType.Polygon);
   foreach (T3DVector pt in points) {
    GL.Vertex3(pt.X - glControl.Origin.X,
     pt.Y - glControl.Origin.Y,
     pt.Z - glControl.Origin.Z);
   }
   GL.End();
   GL.Disable(EnableCap.PolygonOffsetLine);
   // Fill mode is restored so later primitives are not drawn as outlines.
   GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
  }

  private void DrawElevationHeatmap() {
   // Falls back to stippled triangles when the heatmap was not created in the constructor.
   if (_Heatmap == null) {
    DrawFilledTriangles();
   } else {
    _Heatmap.Draw();
   }
  }

  private void DrawColouredTriangles() {
   //---------------
   Dictionary<int, DistanceLineToVertexResultVal> burdenDistance =
    new Dictionary<int, DistanceLineToVertexResultVal>();

   foreach (SPHole hole in _Surface.Holes) {
    double minBurden = hole.GetDesignData().MinBurden;
    double maxBurden = hole.GetDesignData().MaxBurden;
    double burden = hole.GetDesignData().Burden;
    List<DistanceLineToVertexResultVal> points = null;
    bool fromBlast = false;
    if (_Surface.SurfaceID == SPSurfaceType.DrillPlatform && hole.DistToFaceIsCalced) {
     SPBlast blast = _Surface.Owner as SPBlast;
     if (blast != null && blast.BurdenDistanceCalc.DistLineToVertex.ContainsKey(hole.Guid)) {
      points = (blast as SPBlast).BurdenDistanceCalc.DistLineToVertex[hole.Guid];
      fromBlast = true;
     }
    }
    if (!fromBlast) {
     _Surface.Delaunay.DistanceFromLineToVertex(hole.Coords, hole.ToePt, maxBurden * 2, out points);
    }
    if (points != null) {
     foreach (DistanceLineToVertexResultVal res in points) {
      res.MinBurden = minBurden;
      res.MaxBurden = maxBurden;
      res.NomBurden = burden;
      if (burdenDistance.ContainsKey(res.VertexIndex)) {
       DistanceLineToVertexResultVal cur = burdenDistance[res.VertexIndex];
       double newScale = res.PerpDist / res.MaxBurden;
       double curScale = cur.PerpDist / cur.MaxBurden;
       if (newScale < curScale) {
        burdenDistance[res.VertexIndex] = res;
       }
      } else {
       burdenDistance.Add(res.VertexIndex, res);
      }
     }
    }
   }
   //---------------

   GL.Begin(PrimitiveType.Lines);

   for (int i = 0; i < _Surface.Delaunay.Triangles.Count; i++) {
    DelTriangle d = (DelTriangle)_Surface.Delaunay.Triangles[i];

    for (int j = 1; j < 4; j++) {
     if (d.GetE(j) > i &&
      d.GetV(j) >= 0 &&
      d.GetV(j % 3 + 1) >= 0) {

      DistanceLineToVertexResultVal val;

      int n = d.GetV(j);
      T3DVector p = _Surface.Delaunay.GetWorldPoint(n);
      if (burdenDistance.ContainsKey(n)) {
       val = burdenDistance[n];
       GL.Color3(GetColorInRange(val.PerpDist, val.MinBurden, val.MaxBurden, Color.Red, Color.Blue));
      } else {
       GL.Color3(Color.Blue);
      }
      GL.Vertex3(p.X - glControl.Origin.X, p.Y - glControl.Origin.Y, p.Z - glControl.Origin.Z);

      n = d.GetV(j % 3 + 1);
      p = _Surface.Delaunay.GetWorldPoint(n);
      if (burdenDistance.ContainsKey(n)) {
       val = burdenDistance[d.GetV(j % 3 + 1)];
       GL.Color3(GetColorInRange(val.PerpDist, val.MinBurden, val.MaxBurden, Color.Red, Color.Blue));
      } else {
       GL.Color3(Color.Blue);
      }
      GL.Vertex3(p.X - glControl.Origin.X, p.Y - glControl.Origin.Y, p.Z - glControl.Origin.Z);
     }
    }
   }

   GL.End();
  }

  private void FillDictionary(IEnumerable<SPHole> holes) {
   // Each hole adds distance results for nearby vertices. A vertex reached by several holes keeps
   // the result that is closest relative to that hole's maximum burden.
   _BurdenDistance = new Dictionary<int, DistanceLineToVertexResultVal>();
   foreach (SPHole hole in holes) {
    double minBurden = hole.GetDesignData().MinBurden;
    double maxBurden = hole.GetDesignData().MaxBurden;
    double burden = hole.GetDesignData().Burden;
    List<DistanceLineToVertexResultVal> points = null;
    bool fromBlast = false;
    // On a drill platform owned by a blast, the blast's stored distances are used; otherwise they
    // are computed from the triangulation.
    if (_Surface.SurfaceID == SPSurfaceType.DrillPlatform) {
     SPBlast blast = _Surface.Owner as SPBlast;
     if (blast != null) {
      points = blast.BurdenDistanceCalc.GetDistanceFromLineToVertex(hole);
      fromBlast = true;
     }
    }
    if (!fromBlast) {
     // The search is limited to twice the hole's maximum burden, measured from the line between
     // collar and toe.
     _Surface.Delaunay.DistanceFromLineToVertex(hole.Coords, hole.ToePt, maxBurden * 2, out points);
    }
    if (points != null) {
     foreach (DistanceLineToVertexResultVal res in points) {
      // Each result is given the burden limits of the hole it came from, so later colouring needs
      // no link back to the hole.
      res.MinBurden = minBurden;
      res.MaxBurden = maxBurden;
      res.NomBurden = burden;
      if (_BurdenDistance.ContainsKey(res.VertexIndex)) {
       DistanceLineToVertexResultVal cur = _BurdenDistance[res.VertexIndex];
       // Example: a PerpDist of 3 with MaxBurden 6 scores 0.5, and 4 with MaxBurden 10 scores 0.4.
       // The second result replaces the first.
       double newScale = res.PerpDist / res.MaxBurden;
       double curScale = cur.PerpDist / cur.MaxBurden;
       if (newScale < curScale) {
        _BurdenDistance[res.VertexIndex] = res;
       }
      } else {
       _BurdenDistance.Add(res.VertexIndex, res);
      }
     }
    }
   }
  }

  private void DrawFilledColouredTriangles(IEnumerable<SPHole> holes) {

   // Maps layer opacity to alpha in steps: below 40 gives 64, below 60 gives 128, below 80 gives
   // 192, and otherwise 255. An opacity of 50 draws at alpha 128.
   byte alpha = (byte)255;
   if ((Entity.Layer as BaseLayer).Opacity < 40) {
    alpha = (byte)64;
   } else if ((Entity.Layer as BaseLayer).Opacity < 60) {
    alpha = (byte)128;
   } else if ((Entity.Layer as BaseLayer).Opacity < 80) {
    alpha = (byte)192;
   }

   //---------------
   Color selColor = glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite,
         glControl.UseLayerColor));
   Color lightSelColor = Color.FromArgb(32, selColor);
   GL.Color4(lightSelColor);
   GL.Enable(EnableCap.Blend);
   GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
   GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

   // The dictionary is built only on the first call; later calls reuse it whatever holes are
   // passed in.
   if (_BurdenDistance == null) {
    FillDictionary(holes);
   }

   // Three-stop scale: the minimum burden colour at the low end, the typical colour at nominal
   // burden and the maximum colour at the high end.
   ColorScale scale = new ColorScale(_MinBurdenColor, _MidBurdenColor, _MaxBurdenColor);
   Color lastColor = Color.FromArgb(alpha, _MaxBurdenColor);
   // Starts with the maximum-burden colour, which is also the colour for vertices outside every
   // hole's search range.
   GL.Color4(lastColor);

   GL.Begin(PrimitiveType.Triangles);

   IEnumerable<DelTriangle> tris = _Surface.Delaunay.Triangles.OfType<DelTriangle>().Where
        (x => x.IsValid() && x.IsVisible());
   foreach (DelTriangle t in tris) {
    for (int j = 1; j < 4; j++) {
     int n = t.GetV(j);
     T3DVector p = _Surface.Delaunay.GetWorldPoint(n);

     if (_BurdenDistance.ContainsKey(n)) {
      DistanceLineToVertexResultVal val = _BurdenDistance[n];
      // Clipped so distances outside the hole's min to max range take the end colours.
      Color newColor = scale.ClippedColorInRange(val.PerpDist, val.MinBurden, val.NomBurden, val.MaxBurden);
      // GL.Color4 is issued only when the colour changes, so runs of vertices with the same colour
      // share one call.
      if (lastColor.ToArgb() != newColor.ToArgb()) {
       GL.Color4(Color.FromArgb(alpha, newColor));
       lastColor = newColor;
      }
     } else {
      // Vertices no hole reached get the maximum-burden colour.
      Color newColor = _MaxBurdenColor;
      if (lastColor.ToArgb() != newColor.ToArgb()) {
       GL.Color4(Color.FromArgb(alpha, newColor));
       lastColor = newColor;
      }
     }
     GL.Vertex3(glControl.WorldToVector3(p));
    }
   }

   GL.End();
   // Blending is turned off again so later drawing is opaque.
   GL.Disable(EnableCap.Blend);
  }

  public override void ShowSelection() {
  }

  private void ShowSelection3D() {
   GL.Color3(glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite,
    glControl.UseLayerColor)));
   GL.LineWidth(1f);
   // Dashed lines mark the selection and are reset to continuous at the end.
   glControl.SetLineStyle(LayerLineStyle.LineStyleDash);
   switch (_Surface.DisplayMode) {
    case SPSurfaceDisplayMode.Boundary:
     DrawBoundary();
     break;

    case SPSurfaceDisplayMode.Contours:
     DrawBoundary();
     break;

    case SPSurfaceDisplayMode.Rendered:
     DrawBoundary();
     break;

    // Triangle-based modes show the selection as a stippled fill of the whole surface; the other
    // modes outline the boundary.
    case SPSurfaceDisplayMode.Triangles:
    case SPSurfaceDisplayMode.ElevationHeatmap:
     DrawFilledTriangles();
     break;

    case SPSurfaceDisplayMode.PhotoRealistic:
     DrawBoundary();
     break;
   }
   glControl.SetLineStyle(LayerLineStyle.LineStyleContinuous);
  }

  /// <summary>
  /// Called when grips must be draw
  /// NOT NOW
  /// </summary>
  ///
  public override void DrawStretchOutline(int gripIndex, T3DVector offset) {
  }

  /// <summary>
  /// Called when you have to Drag the object
  /// NOT NOW
  /// </summary>
  public override void DrawDragOutline(T3DVector offset) {
  }

  /// <summary>
  /// Called when the program needs the extents of the object
  /// </summary>
  public override void GetExtents(T3DRectPrism rect) {
   // Extents come straight from the triangulation.
   _Surface.Delaunay.GetExtents(rect);
  }

  /// <summary>
  /// Called when I try to join something
  /// NOT YET
  /// </summary>
  /// <param name="targetGrip">Grip to wich join with
  /// is BaseGrip, but the target is THIS viewobject
  /// Grip is only set to null when the target is
  /// the whole viewObject</param>
  public override bool Join(int mouseX, int mouseY, int targetGrip, ref T3DVector coords) {
   // Surfaces never accept joins, so no grip or point is produced.
   return false;
  }

  public override bool CanJoin(int grip) {
   return false;
  }

  private void DrawTriangles() {
   GL.Color3(glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite,
    glControl.UseLayerColor)));
   // Line polygon mode turns the filled triangle paths into a wireframe; fill mode is restored
   // afterwards.
   GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);

   if (!DrawTrianglesNew()) {
    if (_DisplayList == -1)
     MakeDisplayList();
    GL.CallList(_DisplayList);
   }

   GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
  }

  private void DrawFilledTriangles() {
   GL.Color3(glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite,
    glControl.UseLayerColor)));

   if (USE_BLENDING) {
    Color selColor = glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite,
                 glControl.UseLayerColor));
    Color lightSelColor = Color.FromArgb(32, selColor);
    GL.Color4(lightSelColor);
    GL.Enable(EnableCap.Blend);
    GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
   } else {
    // The triangles are filled through a stipple pattern in the layer colour.
    GL.Enable(EnableCap.PolygonStipple);
    GL.PolygonStipple(OpenGLPolygonStipple.Stipple25);
   }

   GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

   if (!DrawTrianglesNew()) {
    if (_DisplayList == -1)
     MakeDisplayList();
    GL.CallList(_DisplayList);
   }

   if (USE_BLENDING) {
    GL.Disable(EnableCap.Blend);
   } else {
    GL.Disable(EnableCap.PolygonStipple);
   }
  }

  private void DrawImage() {
   GL.Color3(glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite,
    glControl.UseLayerColor)));

   // Textures are drawn only when GL supports them, the surface is textured, it has a valid image
   // and every upload succeeded; otherwise the surface is shown lit.
   if (_SupportsTextures && _Surface is SPTexturedSurfaceClass && _Mesh.ValidImageCount > 0 && _MeshImageOk) {
    DrawTexture();
   } else {
    DrawLightedTriangles();
   }
  }

  private bool DrawTrianglesNew() {
   // Returns false when the buffers were never built or the surface has no triangles, and callers
   // then use display lists. The id checks come first, so _Triangles is read only when
   // PrepareArrays filled it.
   if (_VerticesBufferId == 0 || _TrianglesBufferId == 0 || _Triangles.Length == 0) {
    return false;
   }

   // Saving the client array state lets the vertex array setup below be undone by PopClientAttrib.
   GL.PushClientAttrib(ClientAttribMask.ClientVertexArrayBit);

   GL.EnableClientState(ArrayCap.VertexArray);
   GL.BindBuffer(BufferTarget.ArrayBuffer, _VerticesBufferId);
   // The stride is the size of ObjSimpleVertex, whose layout must be a normal followed by a
   // position to match N3fV3f.
   GL.InterleavedArrays(InterleavedArrayFormat.N3fV3f, System.Runtime.InteropServices.Marshal.SizeOf(typeof(ObjSimpleVertex)), IntPtr.Zero);

   GL.BindBuffer(BufferTarget.ElementArrayBuffer, _TrianglesBufferId);
   // Three unsigned int indices per triangle.
   GL.DrawElements(PrimitiveType.Triangles, _Triangles.Length * 3, DrawElementsType.UnsignedInt, IntPtr.Zero);

   GL.PopClientAttrib();

   return true;
  }

  private void DrawLightedTriangles() {
   Vector3 up = new Vector3(glControl.Viewport.EyeUpVector);
   up.Normalize();
   Vector3 lookat = Vector3.Cross(glControl.Viewport.EyeLine, glControl.Viewport.EyeUpVector);
   lookat.Normalize();

   // Places the light one eye distance above the eye and one eye distance to the side, along the
   // cross product of eye line and up vector, so it moves with the view.
   Vector3 light = Vector3.Add(Vector3.Add(new Vector3(glControl.Viewport.EyePoint), Vector3.Multiply(up, (float)(glControl.Viewport.EyeDistance))), Vector3.Multiply(lookat, (float)(glControl.Viewport.EyeDistance)));

   GL.Enable(EnableCap.Lighting);
   float[] lmodel_ambient = new float[] { 0.2f, 0.2f, 0.2f, 1.0f };
   GL.LightModel(LightModelParameter.LightModelAmbient, lmodel_ambient);
   GL.LightModel(LightModelParameter.LightModelLocalViewer, 0);
   // Two-sided lighting lights back faces too, so the underside of the surface is shaded as well.
   GL.LightModel(LightModelParameter.LightModelTwoSide, 1);

   Color light0_color = glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite,
    glControl.UseLayerColor));
   GL.Enable(EnableCap.Light0);
   GL.Light(LightName.Light0, LightParameter.Position, new Vector4(light));
   GL.Light(LightName.Light0, LightParameter.Diffuse, light0_color);
   GL.Light(LightName.Light0, LightParameter.Ambient, light0_color);

   // Opacity below 20 draws a lit wireframe. From 20 to 79 it fills with a 25, 50 or 75 percent
   // stipple, and 80 or more fills solid. Opacity 50 gives a 50 percent stipple.
   bool useStipple = ((Entity.Layer as BaseLayer).Opacity >= 20 && (Entity.Layer as BaseLayer).Opacity < 80);
   bool useBlend = ((Entity.Layer as BaseLayer).Opacity >= 20);
   if (useBlend) {
    GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
   } else {
    GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
   }
   if (useStipple) {
    GL.Enable(EnableCap.PolygonStipple);
    if ((Entity.Layer as BaseLayer).Opacity < 40) {
     GL.PolygonStipple(OpenGLPolygonStipple.Stipple25);
    } else if ((Entity.Layer as BaseLayer).Opacity < 60) {
     GL.PolygonStipple(OpenGLPolygonStipple.Stipple50);
    } else if ((Entity.Layer as BaseLayer).Opacity < 80) {
     GL.PolygonStipple(OpenGLPolygonStipple.Stipple75);
    }
   }
   GL.Color3(glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite,
    glControl.UseLayerColor)));

   // Normals in both geometry paths come from the triangle plane equations, which lighting needs.
   if (!DrawTrianglesNew()) {
    if (_DisplayList == -1)
     MakeDisplayList();
    GL.CallList(_DisplayList);
   }

   GL.Disable(EnableCap.Lighting);
   GL.Disable(EnableCap.Light0);
   if (useStipple) {
    GL.Disable(EnableCap.PolygonStipple);
   }
  }

  public void DrawTexture() {
   if (_Mesh.TextureImages.Count == 0) {
    GL.Color3(glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite,
     glControl.UseLayerColor)));
   } else {
    // White leaves texture colours untinted; without images the layer colour is used.
    GL.Color3(Color.White);
   }
   GL.Enable(EnableCap.Texture2D);

   GL.PushClientAttrib(ClientAttribMask.ClientVertexArrayBit);

   GL.EnableClientState(ArrayCap.VertexArray);
   GL.BindBuffer(BufferTarget.ArrayBuffer, _MeshVerticesBufferId);
   GL.InterleavedArrays(InterleavedArrayFormat.T2fN3fV3f, System.Runtime.InteropServices.Marshal.SizeOf(typeof(ObjVertex)), IntPtr.Zero);

   GL.BindBuffer(BufferTarget.ElementArrayBuffer, _MeshTrianglesBufferId);

   GL.MatrixMode(MatrixMode.Modelview);
   // The manual translation and rotation apply only to the textured mesh and are undone by
   // PopMatrix after drawing.
   GL.PushMatrix();
   GL.Translate(glControl.WorldToVector3(((SPTexturedSurfaceClass)_Surface).ManualTranslate));
   // ManualAngle is in radians and is converted to degrees for GL.Rotate, negated, about the Z
   // axis.
   GL.Rotate(-(((SPTexturedSurfaceClass)_Surface).ManualAngle * 180.0 / Math.PI), OpenTK.Vector3d.UnitZ);

   for (int i = 0; i < _Mesh.TextureOffsets.Count; i++) {
    GL.BindTexture(TextureTarget.Texture2D, _ImageTextureId[i]);
    // TextureOffsets holds the first triangle index for each texture. Each texture draws up to the
    // next offset, and the last one draws Triangles.Length - offset. For example, offsets {0,
    // 10} with 25 triangles give 10 and 15.
    int triCount = (i == (_Mesh.TextureOffsets.Count - 1)) ? _Mesh.Triangles.Length - _Mesh.TextureOffsets[i] : _Mesh.TextureOffsets[i + 1] - _Mesh.TextureOffsets[i];
    // The last argument is a byte offset into the index buffer: the first triangle index times the
    // size of one triangle.
    GL.DrawElements(PrimitiveType.Triangles, triCount * 3, DrawElementsType.UnsignedInt, _Mesh.TextureOffsets[i] * System.Runtime.InteropServices.Marshal.SizeOf(typeof(ObjTriangle)));
   }

   GL.MatrixMode(MatrixMode.Modelview);
   GL.PopMatrix();

   GL.PopClientAttrib();

   GL.Disable(EnableCap.Texture2D);
  }

  private void PrepareArrays() {
   try {
    // Arrays are sized from NumValidTri and filled from triangles that are both valid and visible.
    int numTri = _Surface.Delaunay.NumValidTri;
    _Triangles = new ObjTriangle[numTri];
    _Vertices = new ObjSimpleVertex[numTri * 3];

    numTri = 0;
    int numVert = 0;
    foreach (BaseTriangle t in _Surface.Delaunay.Triangles) {
     if (t.IsValid() && t.IsVisible()) {

      double A, B, C, D;
      (t as DelTriangle).GetWorldPlaneEq(out A, out B, out C, out D);
      // Each triangle gets three vertices of its own instead of sharing them, so every vertex
      // carries its face's normal and the shading stays flat.
      for (int j = 0; j < 3; j++) {
       _Vertices[numVert] = new ObjSimpleVertex();
       _Vertices[numVert].Vertex = glControl.WorldToVector3(_Surface.Delaunay.GetWorldPoint(t.GetV(j + 1)));
       _Vertices[numVert].Normal = new Vector3((float)A, (float)B, (float)C);
       numVert++;
      }

      // Indices point to the three vertices just added, so triangle k uses 3k, 3k+1 and 3k+2.
      _Triangles[numTri] = new ObjTriangle(numVert - 3, numVert - 2, numVert - 1);
      numTri++;
     }
    }

    // Each buffer is created and uploaded only once; later calls keep the existing buffer.
    if (_VerticesBufferId == 0) {
     GL.GenBuffers(1, out _VerticesBufferId);
     GL.BindBuffer(BufferTarget.ArrayBuffer, _VerticesBufferId);
     GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(_Vertices.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(ObjSimpleVertex))), _Vertices, BufferUsageHint.StaticDraw);
    }
    if (_TrianglesBufferId == 0) {
     GL.GenBuffers(1, out _TrianglesBufferId);
     GL.BindBuffer(BufferTarget.ElementArrayBuffer, _TrianglesBufferId);
     GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr)(_Triangles.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(ObjTriangle))), _Triangles, BufferUsageHint.StaticDraw);
    }
   } catch {
    // On failure both buffers are deleted and their ids reset to 0, so DrawTrianglesNew reports
    // false and drawing falls back to display lists.
    if (_VerticesBufferId != 0) {
     GL.DeleteBuffers(1, ref _VerticesBufferId);
     _VerticesBufferId = 0;
    }
    if (_TrianglesBufferId != 0) {
     GL.DeleteBuffers(1, ref _TrianglesBufferId);
     _TrianglesBufferId = 0;
    }
    AppUtils.LogDebug("Failed to PrepareArrays");
   }
  }

  private void PrepareImage() {
   // Mesh vertices, triangles and quads each get a static buffer, created only when its id is
   // still 0.
   if (_MeshVerticesBufferId == 0) {
    GL.GenBuffers(1, out _MeshVerticesBufferId);
    GL.BindBuffer(BufferTarget.ArrayBuffer, _MeshVerticesBufferId);
    GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(_Mesh.Vertices.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(ObjVertex))), _Mesh.Vertices, BufferUsageHint.StaticDraw);
   }
   if (_MeshTrianglesBufferId == 0) {
    GL.GenBuffers(1, out _MeshTrianglesBufferId);
    GL.BindBuffer(BufferTarget.ElementArrayBuffer, _MeshTrianglesBufferId);
    GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr)(_Mesh.Triangles.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(ObjTriangle))), _Mesh.Triangles, BufferUsageHint.StaticDraw);
   }
   if (_MeshQuadsBufferId == 0) {
    GL.GenBuffers(1, out _MeshQuadsBufferId);
    GL.BindBuffer(BufferTarget.ElementArrayBuffer, _MeshQuadsBufferId);
    GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr)(_Mesh.Quads.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(ObjQuad))), _Mesh.Quads, BufferUsageHint.StaticDraw);
   }
   // Texture names are generated once, one per mesh image, and only if the mesh has images.
   if (_ImageTextureId == null && _Mesh.TextureImages.Count > 0) {
    _ImageTextureId = new int[_Mesh.TextureImages.Count];
    GL.GenTextures(_Mesh.TextureImages.Count, _ImageTextureId);
   }
  }

  private void InitialiseTexture() {
   // Starts as true; any failed upload below clears it, which disables the textured path in
   // DrawImage.
   _MeshImageOk = true;
   for (int i = 0; i < _Mesh.TextureImages.Count; i++) {
    Bitmap tempImage = null;
    Bitmap image = _Mesh.TextureImages[i];
    if (image == null) {
     // A missing image is replaced by a 32 by 32 bitmap filled with the layer colour, so its
     // triangles still draw.
     tempImage = new Bitmap(32, 32, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
     using (Graphics gr = Graphics.FromImage(tempImage))
     using (Brush b = new SolidBrush(glControl.GetColor((Entity as SPSurfaceClass).Layer))) {
      gr.FillRectangle(b, 0, 0, tempImage.Width, tempImage.Height);
     }
    } else {
     int newWidth, newHeight;
     // Sizes are capped at the GL maximum. Without non-power-of-two support they are first rounded
     // up, so a 1000 by 600 image becomes 1024 by 1024.
     if (this.glControl.SupportsNonPowerOfTwo) {
      newWidth = Math.Min(this.glControl.MaxTextureSize, image.Width);
      newHeight = Math.Min(this.glControl.MaxTextureSize, image.Height);
     } else {
      newWidth = Math.Min(this.glControl.MaxTextureSize, MathHelper.NextPowerOfTwo(image.Width));
      newHeight = Math.Min(this.glControl.MaxTextureSize, MathHelper.NextPowerOfTwo(image.Height));
     }
     tempImage = new Bitmap(newWidth, newHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
     using (Graphics gr = Graphics.FromImage(tempImage)) {
      gr.DrawImage(image, 0, 0, tempImage.Width, tempImage.Height);
     }
     // Rotating 180 degrees and flipping in X flips the image vertically, because GL texture rows
     // start at the bottom while bitmap rows start at the top.
     tempImage.RotateFlip(RotateFlipType.Rotate180FlipX);
    }
    GL.BindTexture(TextureTarget.Texture2D, _ImageTextureId[i]);
    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
    try {
     System.Drawing.Imaging.BitmapData data = tempImage.LockBits(new Rectangle(0, 0, tempImage.Width, tempImage.Height),
      System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
     // A 32bppArgb bitmap holds its pixels in memory as blue, green, red, alpha bytes, hence the
     // Bgra format.
     GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, tempImage.Width, tempImage.Height, 0, PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
     tempImage.UnlockBits(data);
    } catch (OutOfMemoryException) {
     // A failed image leaves its texture empty and marks the whole mesh as not drawable with
     // textures, then moves on to the next image.
     _MeshImageOk = false;
     AppUtils.LogDebug(String.Format("OutOfMemoryException: Failed to InitialiseTexture {0:d}", i));
    } catch (ArgumentException) {
     _MeshImageOk = false;
     AppUtils.LogDebug(String.Format("ArgumentException: Failed to InitialiseTexture {0:d}", i));
    }
    // The resized or placeholder copy is disposed once its pixels are uploaded.
    if (tempImage != _Mesh.TextureImages[i]) {
     tempImage.Dispose();
    }
   }
  }

  public override void FreeGlResources() {
   // Each release sits in its own try block, so one failed delete does not stop the rest.
   try {
    if (_VerticesBufferId != 0) {
     GL.DeleteBuffers(1, ref _VerticesBufferId);
    }
   } catch {
   }
   try {
    if (_TrianglesBufferId != 0) {
     GL.DeleteBuffers(1, ref _TrianglesBufferId);
    }
   } catch {
   }
   try {
    if (_MeshVerticesBufferId != 0) {
     GL.DeleteBuffers(1, ref _MeshVerticesBufferId);
    }
   } catch {
   }
   try {
    if (_MeshTrianglesBufferId != 0) {
     GL.DeleteBuffers(1, ref _MeshTrianglesBufferId);
    }
   } catch {
   }
   try {
    if (_MeshQuadsBufferId != 0) {
     GL.DeleteBuffers(1, ref _MeshQuadsBufferId);
    }
   } catch {
   }
   try {
    if (_ImageTextureId != null && _ImageTextureId.Length != 0) {
     GL.DeleteTextures(_ImageTextureId.Length, _ImageTextureId);
    }
   } catch {
   }

   try {
    // -1 means the list was never compiled, so only lists that exist are deleted.
    if (_DisplayList != -1) {
     GL.DeleteLists(_DisplayList, 1);
    }
   } catch {
   }

   try {
    if (_SelectDisplayList != -1) {
     GL.DeleteLists(_SelectDisplayList, 1);
    }
   } catch {
   }

   try {
    // The heatmap owns its own GL objects and releases them itself.
    _Heatmap?.FreeGlResources();
   } catch {
   }
  }

  #endregion

 }
 #endregion
}

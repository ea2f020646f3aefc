/*
 * Keeps a merge zone's survey entities in one list and sets up four layers for them in a single
 * group: polylines, which is the default layer, hole tracks, blast bounds and Delaunay. Entities
 * come in through AddEntity, which keeps a single closed blast boundary, and leave through
 * RemoveEntity or ClearEntities. Extents and printing walk that same list, while view objects come
 * from the layer manager's visible entities. AddHolesAlongSelectedLines steps along a copy of a
 * polyline and places holes inside one undo transaction, using IsDuplicateHole to skip points near
 * existing holes.
 */
namespace Galmevo.SPCommon.MergeZone
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Linq;
  using Galmevo.EVLibrary;
  using Galmevo.SPCommon;
  using Galmevo.SPCommon.Properties;
  using System.Xml.Linq;
  using Adapa.Utils;
  using Galmevo.Utils;
  using static Galmevo.EVLibrary.BaseLayer;
  using DevExpress.XtraEditors;

  public class MergeZoneEntityOwner : BaseEntityOwner, IScalePrint
  {
    /// <summary>
    /// The constructor fills this set with the collar and design track hole types.
    /// </summary>
    private Set<SPHoleVisibilityType> _HoleVisibility;

    public MergeZoneEntityOwner() : base()
    {
      _HoleVisibility = new Set<SPHoleVisibilityType>();
      _HoleVisibility.Add(SPHoleVisibilityType.HoleCollar);
      _HoleVisibility.Add(SPHoleVisibilityType.HoleDesignTrack);
    } // constructor

    /// <summary>
    /// Starts from a new prism and lets each entity widen it, so with no entities the result is
    /// whatever a fresh T3DRectPrism holds.
    /// </summary>
    public T3DRectPrism GetExtents() 
    {
      T3DRectPrism result = new T3DRectPrism();
      foreach(BaseEntity oneEntity in SurveyEntities) {
        oneEntity.GetExtents(result);
      }
      return result;
    } // GetExtents

    /// <summary>
    /// Clearing the groups first rebuilds the layer set from nothing on each call; all four layers
    /// share MAIN_LAYER_GROUP, start unfrozen and unlocked, and draw solid lines.
    /// </summary>
    protected override void MakeDefaultLayers()
    {
      LayerManager.Groups.Clear();
      LayerManager.EnsureGroupExists(MAIN_LAYER_GROUP, StrResources.stMergeZoneLayerGroup);

      LayerManager.DefaultLayer = CreateOneLayer(MAIN_LAYER_GROUP, LAYER_POLYLINE_DATA,
        StrResources.stMergeZoneLayerPolylines, Color.Green, false, false,
        LayerLineStyle.lsSolid);

      CreateOneLayer(MAIN_LAYER_GROUP, LAYER_HOLETRACK_DATA, StrResources.stMergeZoneLayerHoles, Color.Maroon, false, false,
        LayerLineStyle.lsSolid);

      CreateOneLayer(MAIN_LAYER_GROUP, LAYER_BLAST_BOUNDS, StrResources.stMergeZoneLayerBlastBounds, Color.Magenta, false, false,
        LayerLineStyle.lsSolid);

      CreateOneLayer(MAIN_LAYER_GROUP, LAYER_DELAUNAY, StrResources.stMergeZoneLayerDelaunay, Color.Cyan, false, false,
        LayerLineStyle.lsSolid);
    } // MakeDefaultLayers

    /// <summary>
    /// The frozen, locked and label settings are applied to whatever layer EnsureLayerExists
    /// returns, so labels end up shown on every layer made here.
    /// </summary>
    private ILayer CreateOneLayer(int groupID, int layerID, string layerName, Color color, bool frozen, bool locked,
      LayerLineStyle style)
    {
      ILayer result = LayerManager.EnsureLayerExists(groupID, layerID, layerName, color, style);
      result.Frozen = frozen;
      result.Locked = locked;
      result.ShowLabels = true;
      return result;
    } // CreateOneLayer

    public override int GetCount()
    {
      return SurveyEntities.Count;
    } // GetCount
   
    /// <summary>
    /// Returns the first closed-loop blast boundary that sits on the polyline layer, or null; a
    /// closed boundary on any other layer is not found, so AddEntity will not replace it.
    /// </summary>
    private PolylineClass GetPolygon()
    {
      foreach (BaseEntity oneEntity in SurveyEntities)
      {
        if (oneEntity.Layer == LayerManager.LayerByID(LAYER_POLYLINE_DATA) &&
          oneEntity is PolylineClass &&
          (oneEntity as PolylineClass).PolylineType == PolylineClassType.BlastBoundaryCloseLoop)
        {
          return oneEntity as PolylineClass;
        }
      }

      return null;
    } // GetPolygon

    public override void AddEntity(BaseEntity entity, bool silent = false)
    {
      base.AddEntity(entity, silent);

      // Only one closed blast boundary is kept. Adding a closed blast boundary deletes the first one found,
      // and this runs after base.AddEntity but before the new entity joins SurveyEntities, so the
      // new entity can never match itself.
      if (entity is PolylineClass &&
        (entity as PolylineClass).PolylineType == PolylineClassType.BlastBoundaryCloseLoop)
      {
        var oldPolyline = GetPolygon();
        if(oldPolyline != null)
          oldPolyline.Delete(true, false);
      }

      SurveyEntities.Add(entity);

      // new entities must arrive unselected
      entity.Selected = false;
    } // AddEntity

    /// <summary>
    /// Takes the entity out of the list only; unlike ClearEntities it does not call Unlink, and
    /// massive is not used.
    /// </summary>
    public override void RemoveEntity(BaseEntity entity, bool massive)
    {
      SurveyEntities.Remove(entity);
    } // RemoveEntity

    /// <summary>
    /// Each entity is unlinked before the list is emptied, and the selection is cleared afterwards.
    /// </summary>
    public void ClearEntities()
    {
      foreach(BaseEntity oneEntity in SurveyEntities) oneEntity.Unlink();
      SurveyEntities.Clear();
      SelectNone();
    } // ClearEntities

    /// <summary>
    /// Yields lazily from the layer manager's visible entities rather than SurveyEntities; the as
    /// cast yields null for any view object that is not an EVBaseViewObject.
    /// </summary>
    public override IEnumerable<EVBaseViewObject> ViewObjects(IDataView view)
    {
      foreach(BaseEntity oneEntity in ((LayerManager as BaseLayerManager).EnumerateVisibleEntities())) {
        yield return oneEntity.GetViewObject(view) as EVBaseViewObject;
      }
    } // ViewObjects

    /// <summary>
    /// Draws every entity in list order, whether or not its layer is visible.
    /// </summary>
    public void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
    {
      foreach(BaseEntity oneEntity in SurveyEntities) {
        oneEntity.PrintRender(gr, rect, viewport, screenPrint);
      }
    } // PrintRender

    public object GetAfterPrintRenderData()
    {
      return null;
    } // GetAfterPrintRenderData

    /// <summary>
    /// Only SPMergeZoneHole entities in the selection change; the full invalidation runs even when
    /// none were selected.
    /// </summary>
    public void SetLockSelected(bool locked)
    {
      foreach (BaseEntity entity in Selected())
      {
        if (entity is SPMergeZoneHole)
        {
          var sPMergeZoneHole = entity as SPMergeZoneHole;
          sPMergeZoneHole.SetLock(locked);
        }
      }

      Invalidate(SPInvalidationSet.INVLD_ALL);
    } // SetLockSelected

    /// <summary>
    /// Example: length 10, spacing 3, offset 1 gives holes at 1, 4, 7 and 10. With useEntire it
    /// gives 0, 3, 6 and 9, and because the end is 1 away from 9 on an open loop, a last hole is
    /// added at 10.
    /// </summary>
    public void AddHolesAlongSelectedLines(PolylineClass line, double spacing, double offset, bool useEntire, bool reverseLine)
    {
      int count = 0;
      // The coordinates are copied so that reversing does not change the source line.
      var polyline = new EVPolyline();

      foreach (var item in line.CoordsList)
      {
        polyline.CoordsList.Add(item);
      }

      if (reverseLine)
        polyline.CoordsList.Reverse();

      // Opened before any hole is made so that all holes from one call undo as a single step.
      UndoManager.BeginTransaction(StrResources.stAddAlongLine);
      var curPos = useEntire ? 0.0 : offset;
      double resultOffset;
      // If no hole is added in the loop, the end check below measures from this vector's initial
      // value.
      var lastAdded = new T3DVector();
      // The loop is inclusive, so a position exactly at the line length still gets a hole. A
      // spacing of zero or less places only the first position and then ends the loop.
      while (curPos <= polyline.LineLength())
      {
        var findPoint = polyline.FindPointAlong(curPos, out resultOffset);
        // Holes added earlier in this call are already in SurveyEntities through AddEntity, so
        // they also block new points within 0.2.
        if (findPoint != null && !IsDuplicateHole(findPoint))
        {
          var  hole = new SPMergeZoneHole(findPoint, LayerManager.LayerByID(LAYER_HOLETRACK_DATA));
          AddEntity(hole, false);
          UndoManager.MarkForAddUndo(hole);
          hole.Invalidate(UndoOperation.UndoOperationType.dotAdd);
          hole.Selected = true;
          count++;
          lastAdded.AssignData(hole.Coords);
        }

        if (spacing <= 0)
          break;
        curPos += spacing;
      }

      // add extra hole for uncompleted length
      if(useEntire && line.PolylineType == PolylineClassType.BlastBoundaryOpenLoop &&
        EVGeometricAlgor.Distance2D(lastAdded, polyline.CoordsList[polyline.CoordsList.Count -1 ]) > 0.1)
      {
        var findPoint = polyline.FindPointAlong(polyline.LineLength(), out resultOffset);
        if (findPoint != null && !IsDuplicateHole(findPoint))
        {
          var hole = new SPMergeZoneHole(findPoint, LayerManager.LayerByID(LAYER_HOLETRACK_DATA));
          AddEntity(hole, false);
          UndoManager.MarkForAddUndo(hole);
          hole.Invalidate(UndoOperation.UndoOperationType.dotAdd);
          hole.Selected = true;
          count++;
        }
      }

      // Commits only when at least one hole was added, then shows the hole layer and the count;
      // otherwise the empty transaction is aborted.
      if (count > 0)
      {
        UndoManager.CommitTransaction();
        LayerManager.LayerByID(LAYER_HOLETRACK_DATA).Visible = true;
        XtraMessageBox.Show(string.Format(StrResources.stHolesAddedAlongLines, count));
      }
      else
      {
        UndoManager.AbortTransaction();
      }

    } // AddHolesAlongSelectedLines

    /// <summary>
    /// Linear scan over all holes using 2D distance, so height is ignored; a point exactly 0.2 away
    /// is not a duplicate.
    /// </summary>
    private bool IsDuplicateHole(T3DVector p)
    {
      foreach (BaseEntity en in SurveyEntities)
      {
        if (en is SPMergeZoneHole)
        {
          var hole = en as SPMergeZoneHole;
          if (EVGeometricAlgor.Distance2D(hole.Coords, p) < 0.2)
            return true;
        }
      }
      return false;
    } // IsDuplicateHole

    #region Constants

    /// <summary>
    /// MAIN_LAYER_GROUP is a group ID and the others are layer IDs, so the shared value 1 does not
    /// clash.
    /// </summary>
    private static int MAIN_LAYER_GROUP = 1;
    public static int LAYER_HOLETRACK_DATA = 1;
    public static int LAYER_POLYLINE_DATA = 2;
    public static int LAYER_BLAST_BOUNDS = 3;
    public static int LAYER_DELAUNAY = 4;

    #endregion

  } // class MergeZoneEntityOwner
}

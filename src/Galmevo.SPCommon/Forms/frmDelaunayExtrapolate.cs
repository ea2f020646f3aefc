// Galmevo.SPCommon: the dialog that extrapolates surfaces outward by a distance past their edges.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Galmevo.EVLibrary;
using Galmevo.EVLibrary.Clipper;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Forms
{
	/// <summary>
	/// Grows each surface out to its outline offset by the distance entered: points along the
	/// offset outline are added at the height of the plane through their nearest surface points,
	/// and the surface is rebuilt, all in one undo step.
	/// </summary>
	public class frmDelaunayExtrapolate : SimpleDialog
	{
		private static double _LastDistance = 10.0;

		public static bool Execute(IWin32Window owner, SPBlast blast, IEnumerable<SPSurfaceClass> surfaces)
		{
			double distance;
			using (frmDelaunayExtrapolate dlg = new frmDelaunayExtrapolate { Text = "Extrapolate surface" })
			{
				SpinEdit edit = dlg.AddNumber("Distance past the edge", _LastDistance, UnitType.Distance, 2);
				if (!dlg.ShowOK(owner) || ValueOf(edit) <= 0)
					return false;
				distance = _LastDistance = ValueOf(edit);
			}
			List<SPSurfaceClass> list = surfaces.Where(s => s.Delaunay != null).ToList();
			if (list.Count == 0)
				return false;
			blast.UndoManager.BeginTransaction("Extrapolate surface");
			foreach (SPSurfaceClass surf in list)
			{
				List<T3DVector> outline = surf.Delaunay.GetBoundaryPoints();
				if (outline.Count < 3)
					continue;
				List<T3DVector> grown = ClipperInterface.Offset(outline, true, distance, false).OrderByDescending(p => p.Count).FirstOrDefault();
				if (grown == null || grown.Count < 3)
					continue;
				blast.UndoManager.MarkForEditUndo(surf);
				List<T3DVector> newPoints = surf.Delaunay.GrowToPolygon(new EVPolyline(true, grown));
				EVRotatedDelaunay rotated = surf.Delaunay as EVRotatedDelaunay;
				// Points come back in the triangulation's own frame; a rotated surface's are taken back to world.
				if (rotated != null)
					foreach (T3DVector p in newPoints)
						rotated.Transformer.ApplyInversion(p);
				newPoints.AddRange(surf.Delaunay.WorldPoints());
				surf.Delaunay = rotated != null ? new EVRotatedDelaunay(rotated.Transformer, newPoints) : new EVDelaunay(newPoints, true);
				surf.Invalidate();
			}
			blast.UndoManager.CommitTransaction();
			blast.IsDirty = true;
			return true;
		}
	}
}

/*
 * A mesh view object for SP objects that draws no drag or stretch outline, refuses joins, and
 * takes its extents straight from the surface.
 */
using Galmevo.EVLibrary;
using Galmevo.EVLibrary.Classes;

namespace Galmevo.SPCommon.ViewObjects
{
    public class SPObjectMeshViewObject : EVMeshViewObject
    {
        public SPObjectMeshViewObject(EVObjectMeshClass surface, IDataView viewer)
            : base(surface, viewer)
        {
        }

        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
            // don't draw the stretch outline
        }

        public override void DrawDragOutline(T3DVector offset)
        {
            // don't draw the drag outline
        }

        public override void GetExtents(T3DRectPrism rect)
        {
            // Extents come from the surface itself rather than from any base view logic.
            _Surface.GetExtents(rect);
        }

        /// <summary>
        /// Refuses every join and leaves coords unchanged.
        /// </summary>
        public override bool Join(int mouseX, int mouseY, int targetGrip, ref T3DVector coords)
        {
            return false;
        }

        public override bool CanJoin(int grip)
        {
            return false;
        }
    }
}

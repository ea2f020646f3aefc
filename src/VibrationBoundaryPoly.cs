/*
 * A polyline for vibration boundaries that only the PowerUser variant may edit. In other variants,
 * Edit shows a message and returns false. In those variants, GetViewObject also marks the polyline
 * Immobile before returning the base view object.
 */
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Properties;
using Galmevo.Utils;
using System.Collections.Generic;

namespace Galmevo.SPCommon
{
    public class VibrationBoundaryPoly : PolylineClass
    {
        public VibrationBoundaryPoly() : base() { }

        public VibrationBoundaryPoly(PolylineClassType atype) : base(atype) { }

        public VibrationBoundaryPoly(PolylineClassType atype, ILayer layer) : base(atype, layer) { }

        public override bool Edit(ToolManager manager, List<BaseEntity> group, IViewObject editViewObj, int grip)
        {
            if (!SPFeatures.Variant.Equals(SPFeatures.SPVariant.PowerUser))
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(StrResources.stCantEditVibPoly);
                // Returning false reports that the edit did not start.
                return false;
            }
            else
            {
                return base.Edit(manager, group, editViewObj, grip);
            }
        }
        public override IViewObject GetViewObject(IDataView viewer)
        {
            if (!SPFeatures.Variant.Equals(SPFeatures.SPVariant.PowerUser))
            {
                // Immobile is set on the polyline itself and is not cleared here, so it persists
                // after the view object is created.
                Immobile = true;
            }

            return base.GetViewObject(viewer);
        }

    }
}

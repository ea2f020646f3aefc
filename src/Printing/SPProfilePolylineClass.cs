/*
 * Profile polyline tied to an SPProfile. PropagateChangesToProfile writes the vertex list into the
 * profile and recalculates its burden data, passing IsDevProfile along. Move limits grip drags to
 * the slice direction, and InvalidateCalculations raises INVLD_PROFILE on the owner so
 * SPProfileCalculation picks the change up.
 */
using System;

using Galmevo.EVLibrary;

namespace Galmevo.SPCommon.Printing
{
    public class SPProfilePolylineClass : PolylineClass
    {
        private SPProfile _Profile;
        private bool _IsDevProfile;

        public SPProfile Profile
        {
            get { return _Profile; }
            set { _Profile = value; }
        }

        public bool IsDevProfile
        {
            get { return _IsDevProfile; }
            set { _IsDevProfile = value; }
        }

        public void PropagateChangesToProfile()
        {
            _Profile.AddEditVertProfile(CoordsList);
            _Profile.CalcEditVertBurdenData(_IsDevProfile);
        }

        /// <summary>
        /// Grip -1 is ignored. The horizontal part of the offset is projected onto the slice
        /// direction (sin, cos) and Z is kept: a slice angle of 0 gives (0, 1, 0), so offset (3, 4,
        /// 1) becomes (0, 4, 1).
        /// </summary>
        public override void Move(T3DVector offset, int grip)
        {
            if (grip == -1)
                return;

            double sliceDir = _Profile.Hole.SliceDir;
            var trim = new T3DVector(
                Math.Sin(sliceDir),
                Math.Cos(sliceDir),
                0);
            double offsetT = offset.DotProduct(trim);
            var trimmedOffset = new T3DVector(
                offsetT * trim.X,
                offsetT * trim.Y,
                offset.Z);
            base.Move(trimmedOffset, grip);
        }

        public override void InvalidateCalculations()
        {
            base.InvalidateCalculations();

            Owner.Invalidate(SPInvalidationSet.INVLD_PROFILE);
        }
    }
}

/*
 * Turns a hole's survey track into measured angle, bearing and length, and keeps dependent state
 * in step. AddBoreTrakData stores the track and derives the measured values from its end point,
 * then recomputes toe points, the development profile and hole averages. SetBoretrakAzimuth
 * re-derives the same values after the track's azimuth changes, and RemoveBoreTrakData clears
 * them. Once past their guards, all three call UpdateBestAvailableData, invalidate the display and
 * mark the owner dirty.
 */
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary.Classes;
using System;

namespace Galmevo.SPCommon
{
    public partial class SPHole : BaseHole, ILoadingRulesHoleData, IInitiationRulesHoleData, IBlastHoleData, IHoleLoading, IHoleSnapshotData, IHoleParameters, IVoronoiHole
    {

        #region private data

        // Create the development profile for this hole
        //    Note, it is assumed that the hole's baseline has
        // properly been set.
        private void CreateDevProfile(Galmevo.EVLibrary.EVDelaunay AFace)
        {
            // Any existing profile is replaced outright.
            _DevProfile = new SPProfile();            // New development profile
            _DevProfile.SetOwner(this, true);           // Owned by self

            _DevProfile.CalcProfile(AFace, true, true);   // Create dev profile (bursting, + centre)
            _DevProfile.ClearEditVertBurdenData();            // copy all line burdens across
            _DevProfile.ClearProfile(true);                   // Remove all bursting but retain center
            _DevProfile.ClearDelaunay();                      // Waste of resources keeping this
        }

        private void DeleteDevProfile()
        {
            _DevProfile = null;   // Delete development profile
        }


        public override void SetSliceDir(double sliceDir)
        {
            base.SetSliceDir(sliceDir);
            // Runs after the base call, so profiles are dropped once the new direction is stored.
            DeleteProfiles();
        }

        #endregion private data
        #region SPHole public

        public void SetBoretrakAzimuth(int azimuth)
        {
            // With no stored track there is nothing to re-orient, so the hole is left untouched
            // and not marked dirty.
            if (_Boretrack == null)
            {
                return;
            }

            EnterUpdatedMode(true);  // Measurements

            _Boretrack.Azimuth = azimuth;

            MeasuredLength = _Boretrack.Length;

            var End = _Boretrack.EndPoint();
            // With no end point, the design angle and bearing are used, but only when both are
            // set; otherwise the previous measured values stay.
            if (End == null)
            {
                if (DesignAngle != null && DesignBearing != null)
                {
                    MeasuredAngle = (double)DesignAngle;
                    MeasuredBearing = (double)DesignBearing;
                }
            }
            else
            {
                // Subtracts _Coords from End in place, leaving the offset from the hole's position
                // to the track end.
                End.SubVector(_Coords);
                // As in AddBoreTrakData, a zero length or a ratio above 1 gives an angle of 0.
                double ratio = Math.Sqrt(End.X * End.X + End.Y * End.Y) / (double)MeasuredLength;
                // The angle is measured from vertical. An offset of (3, 4) on a track of length 10
                // gives ratio 5/10 = 0.5 and an angle of asin(0.5) ≈ 0.524 rad.
                MeasuredAngle = Math.Abs(ratio) <= 1 ? Math.Asin(ratio) : 0;
                // Bearing runs clockwise from +Y: an offset along +Y gives 0 and one along +X
                // gives π/2. The result lies in [-π/2, 3π/2) and is not wrapped.
                MeasuredBearing = (Math.PI / 2) - Math.Atan2(End.Y, End.X);
            }

            if (MeasuredBearing != null)
            {
                // Slice direction follows any bearing, including a design bearing copied in above.
                SliceDir = (double)MeasuredBearing;
            }

            UpdateBestAvailableData(false, false);

            InvalidateDisplay();
            Owner.IsDirty = true;
        }

        
        public void AddBoreTrakData(SPBoreTrack rawData)
        {
            EnterUpdatedMode(true);  // Measurements

            _Boretrack = rawData;

            MeasuredLength = _Boretrack.Length;

            var End = _Boretrack.EndPoint();
            if (End == null)
            {
                if (DesignAngle != null && DesignBearing != null)
                {
                    MeasuredAngle = (double)DesignAngle;
                    MeasuredBearing = (double)DesignBearing;
                }
            }
            else
            {
                End.SubVector(_Coords);
                // A zero-length track gets angle 0 explicitly instead of dividing by zero.
                if (_Boretrack.Length == 0)
                {
                    MeasuredAngle = 0;
                }
                else
                {
                    double denominator = Math.Sqrt(End.X * End.X + End.Y * End.Y) / _Boretrack.Length;
                    MeasuredAngle = Math.Abs(denominator) <= 1 ? Math.Asin(denominator) : 0;
                }

                MeasuredBearing = (Math.PI / 2) - Math.Atan2(End.Y, End.X);
            }

            UpdateBestAvailableData(true, false);

            CalcToePoints();

            // The old profile goes first, so a hole that fails the test below ends up with none.
            DeleteDevProfile();
            // Only first-row holes with a baseline get a new profile, and only when a design
            // surface exists.
            if (Row != null && Row.Baseline != null && Row.GetRowNum() == 1)
            {
                var designSurface = BlastContext.Context.SurfaceMgr.SurfaceByID(
                Galmevo.EVLibrary.SPSurfaceType.stDesign) as SPSurfaceClass;
                if (designSurface != null)
                {
                    CreateDevProfile(designSurface.Delaunay);
                }
            }

            CalculateAverageHoleData(false);

            InvalidateDisplay();
            Owner.IsDirty = true;
        }
        public void RemoveBoreTrakData()
        {
            // Returns without marking the owner dirty when there is nothing to remove.
            if (!HasBoretrakData()) return;

            if (_DevProfile != null)
            {
                _DevProfile = null;
            }

            if (_Boretrack != null)
            {
                _Boretrack = null;
            }

            MeasuredAngle = null;
            MeasuredLength = null;
            MeasuredBearing = null;
            FirstLength = null;
            UpdateBestAvailableData(true, false);

            // Without a design bearing, the slice direction keeps its last value.
            if (DesignBearing != null) SliceDir = (double)DesignBearing;

            InvalidateDisplay();
            Owner.IsDirty = true;
        }
   
        #endregion SPHole public
    }
}

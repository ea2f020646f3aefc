using System;
using System.Drawing;
using Galmevo.EVLibrary;
using Galmevo.EVLibrary.Classes;

namespace Galmevo.SPCommon.Classes
{
    /// <summary>
    /// Colours a triangulated surface by elevation: the highest points are drawn red and the lowest
    /// blue.
    /// </summary>
    public class SPSurfaceHeatmap : DelaunayHeatmap
    {
        #region Data

        private double _MinZ = double.MaxValue;
        private double _MaxZ = double.MinValue;
        #endregion

        #region Constructors
        public SPSurfaceHeatmap(EVOpenGLControl glcontrol, byte alpha) :
          base(glcontrol, alpha) {}

        public SPSurfaceHeatmap(EVOpenGLControl glcontrol, SPSurfaceClass surface, byte alpha) :
          base(glcontrol, surface.Delaunay, alpha)
        {
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Get the minimum and maximum x, y and z values
        /// </summary>
        protected override void SetExtents()
        {
            base.SetExtents();

            // The Z range is reset before each scan so that it reflects only the current points.
            // With no points the range stays at its sentinel values until the check below.
            _MinZ = double.MaxValue;
            _MaxZ = double.MinValue;

            for (int i = 0; i < Delaunay.NumPoints; i++)
            {
                var pt = Delaunay.GetWorldPoint(i);

                _MinZ = Math.Min(pt.Z, _MinZ);
                _MaxZ = Math.Max(pt.Z, _MaxZ);
            }

            // Min and max need to be different or calculation below fails
            if (_MaxZ - _MinZ < 1)
                _MaxZ = _MinZ + 1;
        }

        /// <summary>
        /// Get a colour for a point using the surface
        /// </summary>
        protected override Color GetColor(T3DVector p)
        {
            // Get colour value from 0 (highest) to 1 (lowest)
            double val = Math.Min(Math.Max((_MaxZ - p.Z) / (_MaxZ - _MinZ), 0), 1);

            // Get a colour from val: 0 = hue 0, 1 = hue 240
            return ColorFromHSV(val * 240, 1, 1, (int)_Alpha);
        }
        #endregion


    }
}

/*
 * Exposes this form's hiding, closing and screen position through IFormTranslationCheck by
 * forwarding to the inherited form members, and defines MapResult, which pairs a hole with its
 * fragmentation value and display color and stippling.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using OpenTK;
using Galmevo.EVLibrary;
using Galmevo.SPReporting;
using Adapa.WinForms;
using Galmevo.SPCosmos;

namespace Galmevo.SPCommon.Fragmentation
{
    /// <summary>
    /// Form to show fragmentation map information
    /// </summary>
    public partial class frmFragmentationMap : XtraForm, IEntityOwner, IFormTranslationCheck, INotifyObserver, IDelaunayLookup
    {
        void IFormTranslationCheck.Hide()
        {
            // Binds to the inherited form method, not back to this explicit member, so no
            // recursion occurs.
            this.Hide();
        }

        void IFormTranslationCheck.Close()
        {
            this.Close();
        }

        System.Drawing.Point IFormTranslationCheck.Location
        {
            get => Location;
            set => Location = value;
        }

        /// <summary>
        /// Represents fragmentation value and related presentation data for a hole.
        /// </summary>
        public class MapResult
        {
            public System.Drawing.Color Color { get; set; }
            public SPHole Hole { get; set; }
            /// <summary>
            /// Nullable, so a result may carry no stipple type.
            /// </summary>
            public OpenGLPolygonStipple.StippleType? Stippling { get; set; }
            public double Value { get; set; }
        }
    }
}

using DevExpress.XtraEditors;
using System.Windows.Forms;

namespace Cosmos.XApi
{
    /// <summary>
    /// Form med ovanför export av borrplan.
    /// </summary>
    public partial class frmExportPlan : XtraForm, Adapa.WinForms.IFormTranslationCheck
    {
        /// <summary>
        /// Selects which validation area an export check depends on; All covers every area.
        /// </summary>
        public enum ValidationDependency {
            All,
            Rules,
            ActualLoading,
            SurfaceTieUp,
        }
    }
}

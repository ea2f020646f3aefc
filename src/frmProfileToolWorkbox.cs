/*
 * Forwards the IFormTranslationCheck Hide, Close and Location members to the underlying form, and
 * nests a three-value orientation enum.
 */
#region Using directives

using System.Drawing;
using System.Windows.Forms;
using Adapa.WinForms;
using DevExpress.XtraEditors;
using Galmevo.Utils;

#endregion

namespace Galmevo.SPCommon
{
	public partial class frmProfileToolWorkbox : XtraForm,IFormTranslationCheck, INotifyObserver
	{
		/// <summary>
		/// Explicit implementation, so callers reach these only through an IFormTranslationCheck
		/// reference.
		/// </summary>
		void IFormTranslationCheck.Hide()
		{
			base.Hide();
		}

		void IFormTranslationCheck.Close()
		{
			base.Close();
		}

		Point IFormTranslationCheck.Location
		{
			get { return base.Location; }
			set { base.Location = value; }
		}

		#region enums
		public enum ProfileViewOrientation
		{
			Profile,
			Face,
			Horizontal
		}
		#endregion
	}
}

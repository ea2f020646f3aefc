// Galmevo.SPCommon: usage telemetry; a plain stand-in that sends nothing (views are only written to the debug trace).
using System.Diagnostics;
using System.Windows.Forms;

namespace Galmevo.SPCommon
{
	public class AnalyticsService
	{
		public static AnalyticsService Instance { get; } = new AnalyticsService();

		/// <summary>Notes that a window was opened; nothing leaves the machine.</summary>
		public void TrackFormView(Form form)
		{
			Debug.WriteLine("Form view: " + (form?.Name ?? "(none)"));
		}
	}
}

// Galmevo.CommonDesign: the notification posted when the design of a blast is unlocked for editing.
using Adapa.WinForms;

namespace Galmevo.CommonDesign
{
	/// <summary>Posted when the design lock is lifted; the blast recomputes what depends on the drill surfaces.</summary>
	public class NotifyUnlockDesign : NotificationMessage
	{
	}
}

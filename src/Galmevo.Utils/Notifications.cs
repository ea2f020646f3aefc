// Galmevo.Utils: the application-wide notifications (status/progress text, project changed).
using Adapa.WinForms;

namespace Galmevo.Utils
{
	/// <summary>Status text with a progress value (negative: no progress shown).</summary>
	public class NotificationStatusProgress : NotificationMessage
	{
		public int Progress { get; }
		public string Message { get; }

		public NotificationStatusProgress(int progress, string message)
		{
			Progress = progress;
			Message = message;
		}
	}

	/// <summary>The project data changed; Modified tells whether it now needs saving.</summary>
	public class NotificationProjectChanged : NotificationMessage
	{
		public bool Modified { get; }

		public NotificationProjectChanged(bool modified)
		{
			Modified = modified;
		}
	}
}

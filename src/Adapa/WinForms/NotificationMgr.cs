// Adapa.WinForms: notification messages and their delivery to the registered observers.
using System.Collections.Generic;

namespace Adapa.WinForms
{
	/// <summary>Base of every notification; the kind of message is its class.</summary>
	public class NotificationMessage
	{
	}

	/// <summary>Receives the notifications posted after it registers.</summary>
	public interface INotifyObserver
	{
		void Notification(NotificationMessage anObject);
	}

	/// <summary>
	/// Delivers each posted message to every registered observer, in registration order, at once on
	/// the posting thread.
	/// </summary>
	public static class NotificationMgr
	{
		private static readonly List<INotifyObserver> _Observers = new List<INotifyObserver>();

		public static void RegisterObserver(INotifyObserver observer)
		{
			if (observer != null && !_Observers.Contains(observer))
				_Observers.Add(observer);
		}

		public static void UnRegisterObserver(INotifyObserver observer)
		{
			_Observers.Remove(observer);
		}

		public static void PostNotification(NotificationMessage message)
		{
			// A copy, so observers may register or unregister while the message is delivered.
			foreach (INotifyObserver observer in _Observers.ToArray())
				observer.Notification(message);
		}
	}
}

// Galmevo.SPCommon: the notifications the blast posts and answers through Adapa.WinForms.NotificationMgr.
using System;
using System.Collections.Generic;
using Adapa.WinForms;

namespace Galmevo.SPCommon
{
	/// <summary>A baseline or a monitor point was added, removed or changed.</summary>
	public class NotifyBaselineOrMonitorChanged : NotificationMessage
	{
	}

	/// <summary>A reference point was added, removed or changed.</summary>
	public class NotifyReferencePointChanged : NotificationMessage
	{
	}

	/// <summary>
	/// The hole visibility settings changed. With TurnOnCollars and Visible the blast also shows
	/// its hole collar layer.
	/// </summary>
	public class NotifyHoleVisibilityChanged : NotificationMessage
	{
		public bool Visible { get; }
		public bool TurnOnCollars { get; }

		public NotifyHoleVisibilityChanged(bool visible = true, bool turnOnCollars = false)
		{
			Visible = visible;
			TurnOnCollars = turnOnCollars;
		}
	}

	/// <summary>Holes were imported from the cloud service; the lists hold the service GUIDs of the holes concerned.</summary>
	public class NotifyHolesImported : NotificationMessage
	{
		/// <summary>Holes imported with their rules disabled by the service.</summary>
		public List<Guid> HolesWithDisableRulesTrueIds { get; } = new List<Guid>();

		/// <summary>Holes that received new measurements.</summary>
		public List<Guid> HolesReceiveMeasurement { get; } = new List<Guid>();
	}

	/// <summary>Product lengths changed, so the nodes must refresh the lengths of their products.</summary>
	public class NotifyProductLengthsUpdate : NotificationMessage
	{
	}

	/// <summary>The user's preferences (units, colours, options) changed.</summary>
	public class NotifyPreferencesUpdated : NotificationMessage
	{
	}

	/// <summary>A hole's gamma log data changed, so the blast's gamma range is recomputed.</summary>
	public class NotifyGammaLogDataChanged : NotificationMessage
	{
	}
}

// Galmevo.EVLibrary: notifications about tools and entities that the views and tool managers pass around.
using System;
using Adapa.WinForms;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// Posted to choose a tool by its class: every registered ToolManager holding a tool of
	/// class _Tool makes it the current tool.
	/// </summary>
	public class NotificationSelectTool : NotificationMessage
	{
		public Type _Tool;
	}

	/// <summary>Posted after entities were added to or deleted from a data owner.</summary>
	public class NotificationAddDeleteEntity : NotificationMessage
	{
	}
}

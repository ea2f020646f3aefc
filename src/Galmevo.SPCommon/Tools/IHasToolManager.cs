// Galmevo.SPCommon: a window (the main form) whose view is driven by a tool manager.
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon.Classes
{
	public interface IHasToolManager
	{
		ToolManager GetToolManager();
	}
}

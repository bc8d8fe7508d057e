/*
 * Declares a debug menu subsystem keyed by strings, where callers register string or bool entries
 * with defaults and optional change callbacks, then read them back by key with a fallback.
 */
using leash.core.subsystems;

namespace leash.core.debugmenu
{
	public interface IDebugMenuManager : ISubsystem
	{
		void AddString(string sKey, string sDefaultValue, DebugMenuDelegate<string> valueUpdatedCallback = null, bool bKeepExistingValue = false);
		void AddBool(string sKey, bool bDefaultValue, DebugMenuDelegate<bool> valueUpdatedCallback = null, bool bKeepExistingValue = false);

		string GetString(string sKey, string sDefault = "");
		bool GetBool(string sKey, bool bDefault = true);
	}
}

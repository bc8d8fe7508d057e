/*
 * Subsystem wrapper that exposes the static DebugMenu through IDebugMenuManager, forwarding each
 * add and get call unchanged. It declares no dependencies, reports success at once when
 * initialized and does nothing on shutdown.
 */
namespace leash.core.debugmenu
{
    using System;
    using System.Collections;
    using subsystems;

    public class DebugMenuManager : IDebugMenuManager, ISubsystem
    {
        public DebugMenuManager ()
        {
        }

        public Type[] GetDependencies ()
        {
            return new Type[0];
        }

        public IEnumerator Initialize (SubsystemContainer container)
        {
            yield return InitializeResult.Success;
        }

        public void Shutdown ()
        {
        }

        public void AddString (string sKey, string sDefaultValue, DebugMenuDelegate<string> valueUpdatedCallback = null, bool bKeepExistingValue = false)
        {
            DebugMenu.AddString(sKey, sDefaultValue, valueUpdatedCallback, bKeepExistingValue);
        }

        public void AddBool (string sKey, bool bDefaultValue, DebugMenuDelegate<bool> valueUpdatedCallback = null, bool bKeepExistingValue = false)
        {
            DebugMenu.AddBool(sKey, bDefaultValue, valueUpdatedCallback, bKeepExistingValue);
        }
        
        public string GetString(string sKey, string sDefault = "")
        {
            return DebugMenu.GetString(sKey, sDefault);
        }
        
        /// <summary>
        /// Without an explicit default, the fallback passed is true, whereas GetString's fallback
        /// is an empty string.
        /// </summary>
        public bool GetBool(string sKey, bool bDefault = true)
        {
            return DebugMenu.GetBool(sKey, bDefault);
        }
    }
}

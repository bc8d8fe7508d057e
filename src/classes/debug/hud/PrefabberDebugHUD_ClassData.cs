/*
 * Singleton debug HUD page that counts instantiations per name, as reported through
 * RegisterInstantiation, and once per second lists the 20 most frequent in the top-left area.
 * Counting only happens between OnHUDEnabled, which creates a fresh dictionary, and OnHUDDisabled,
 * which drops it, so the counts restart each time the page is enabled.
 */
namespace leash.game.debug
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using leash.core;
    using leash.core.debug;

    /// <summary>
    /// Shows info relevant to Prefabber on the debug hud
    /// </summary>
    class PrefabberDebugHUD : Singleton<PrefabberDebugHUD>, IDebugHUD
    {
        /// <summary>
        /// Null while the page is disabled; the null checks in RegisterInstantiation and UpdateHUD
        /// use this as the on/off flag.
        /// </summary>
        Dictionary<string, int> m_Instances;

        public string Name
        {
            get { return "Prefabber HUD"; }
        }

        public int TicksBetweenUpdates
        {
            get { return DebugHUD.TicksPerSecond; }
        }

        public void RegisterInstantiation(string name, bool isPooled)
        {
            if (m_Instances == null)
            {
                return;
            }

            if (isPooled) {
                // Pooled and non-pooled instantiations of one name are counted under separate
                // keys, such as "Coin" and "Coin*".
                name += '*';
            }

            int count = 0;
            // TryGetValue leaves count at zero for a new name, so the first registration stores 1.
            m_Instances.TryGetValue(name, out count);
            m_Instances[name] = count + 1;
        }

        public void OnHUDDisabled()
        {
            m_Instances = null;
        }

        public void OnHUDEnabled()
        {
            m_Instances = new Dictionary<string, int>();
        }

        public void UpdateHUD(DebugHUDData data)
        {
            if (m_Instances == null)
            {
                return;
            }

            // sort the objects
            var sorted = m_Instances.ToArray();
            // Sorts by count, highest first; Array.Sort is unstable, so entries with equal counts
            // come out in no guaranteed order.
            Array.Sort(sorted, (a, b) => b.Value - a.Value);

            int count = Math.Min(20, sorted.Length);
            for (int i = 0; i < count; ++i)
            {
                // A newline goes before every entry except the first.
                data.TopLeft.AppendFormat("{0}{1}: {2}", i > 0 ? "\n" : string.Empty, sorted[i].Key, sorted[i].Value);
            }

            data.BottomLeft.Append("*: pooled");
        }
    }
}

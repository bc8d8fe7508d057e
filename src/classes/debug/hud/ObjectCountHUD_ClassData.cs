/*
 * Debug HUD page that lists, in the top-left area, how many loaded Unity objects of one type
 * exist. The type is fixed at construction. Every five seconds' worth of ticks it groups those
 * objects by name and prints the most common names first.
 */
namespace leash.core.debug
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Displays the number of objects of a specific type.
    /// </summary>
    internal class ObjectCountHUD : IDebugHUD
    {
        public ObjectCountHUD(Type objectType)
        {
            m_ObjectType = objectType;
        }

        public string Name { get { return m_ObjectType.Name + " Count HUD"; } }
        /// <summary>
        /// Five seconds times DebugHUD.TicksPerSecond; if that constant were 30, updates would come
        /// every 150 ticks.
        /// </summary>
        public int TicksBetweenUpdates { get { return kSecondsBetweenUpdates * DebugHUD.TicksPerSecond; } }


        #region IDebugHUD methods

        public void OnHUDDisabled()
        {
        }

        public void OnHUDEnabled()
        {
        }

        public void UpdateHUD(DebugHUDData data)
        {
            CountObjectsOfType(m_ObjectType, data.TopLeft);
        }

        #endregion

        #region Private Data/Methods

        private const int kSecondsBetweenUpdates = 5;

        private static void CountObjectsOfType(Type objectType, StringBuilder sb)
        {
            // FindObjectsOfTypeAll also returns inactive objects and loaded assets, so counts can
            // exceed the instances in the scene.
            UnityEngine.Object[] arrayOfT = UnityEngine.Resources.FindObjectsOfTypeAll(objectType);

            // Objects sharing a name make one line. For example, three objects named "Tree" and
            // one named "Rock" print "Tree: 3" and then "Rock: 1".
            var groupedByName = from o in arrayOfT
                                group o by o.name into g
                                orderby g.Count() descending
                                select new { Name = g.Key, Count = g.Count() };

            foreach (var i in groupedByName)
            {
                sb.AppendFormat("{0}: {1}\n", i.Name, i.Count);
            }
        }

        private readonly Type m_ObjectType;
            
        #endregion
    }
}

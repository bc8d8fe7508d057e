/*
 * Fills the parameters of a TMPro_LocalizedLabel on the same object once, in Start. Entries
 * beginning with # are treated as keys and looked up in the strings table, and other entries are
 * passed as literal text, with null becoming empty. Start runs after the label's Awake has built
 * its LocString, so the parameters apply to that string.
 */
using UnityEngine;

using leash.core.behaviour;
using leash.core.logging;
using leash.game.localization;

namespace leash.core.localization.ui
{
    public class LocalizedLabelParameters : BaseBehaviour
    {
        #region Accessors And Mutators

        [SerializeField]
        private string[] m_Parameters;

        #endregion Accessors And Mutators

        #region Constructors

        public LocalizedLabelParameters()
            : base(LogGroups.UI, "LocalizedLabelParameters")
        {}

        #endregion Constructors

        #region Unity API Functions

        private void Start()
        {
            TMPro_LocalizedLabel localizedLabel = GetComponent<TMPro_LocalizedLabel>();
            if (localizedLabel != null)
            {
                string[] localizedStrings = new string[m_Parameters.Length]; 
                for (int i = 0; i < m_Parameters.Length; ++i)
                {
                    // For example, {"#Title", "3"} becomes the looked-up text of #Title followed
                    // by "3".
                    if ((m_Parameters[i] != null) && (m_Parameters[i].Length > 0) && (m_Parameters[i][0] == '#'))
                    {
                        localizedStrings[i] = PetsLocalization.Get("strings", m_Parameters[i]);
                    }
                    else
                    {
                        localizedStrings[i] = m_Parameters[i] ?? string.Empty;
                    }
                }
                localizedLabel.SetParameters(localizedStrings);
            }
        }

        #endregion Unity API Functions
    }
}

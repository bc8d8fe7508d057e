/*
 * Stores one named debug setting in ZUserKeys under a "DebugMenu/" prefixed key. A constructor
 * registers the key and may seed a typed default. The Update and Set methods convert the input,
 * store it, then pass the stored value to the optional callback. The Get methods read the value
 * back.
 */
using UnityEngine;
using System;
using System.Text;
using UnityEngine.UI;

namespace leash.core.debug
{
    public class DebugMenuItem
    {
        /// <summary>
        /// Only registers the key. Nothing is written, so the getters return their fallbacks until
        /// a value is stored.
        /// </summary>
        public DebugMenuItem( string sKey)
        {
            SetKey(sKey);
        }
        
        /// <summary>
        /// Writes the default unless bKeepExistingValue is true and the key already exists.
        /// Example: with 5 stored and a default of 3, keeping leaves 5 and not keeping writes 3.
        /// The int, bool and string constructors follow the same rule.
        /// </summary>
        public DebugMenuItem(string sKey, float fDefaultValue, bool bKeepExistingValue)
        {
            SetKey(sKey);
            if (!ZUserKeys.HasKey(m_sPlayerPrefsKey) || bKeepExistingValue == false)
            {
                ZUserKeys.SetFloat(m_sPlayerPrefsKey, fDefaultValue);
            }
        }

        public DebugMenuItem(string sKey, int nValue, bool bKeepExistingValue)
        {
            SetKey(sKey);
            if (!ZUserKeys.HasKey(m_sPlayerPrefsKey) || bKeepExistingValue == false)
            {
                ZUserKeys.SetInt(m_sPlayerPrefsKey, nValue);
            }
        }

        public DebugMenuItem(string sKey, bool bValue, bool bKeepExistingValue)
        {
            SetKey(sKey);
            if (!ZUserKeys.HasKey(m_sPlayerPrefsKey) || bKeepExistingValue == false)
            {
                ZUserKeys.SetBool(m_sPlayerPrefsKey, bValue);
            }
        }
        
        public DebugMenuItem(string sKey, string sValue, bool bKeepExistingValue)
        {
            SetKey(sKey);
            if (!ZUserKeys.HasKey(m_sPlayerPrefsKey) || bKeepExistingValue == false)
            {
                ZUserKeys.SetString(m_sPlayerPrefsKey, sValue);
            }
        }

        //Member varaibles
        public int MinIntValue;
        public int MaxIntValue;

        /// <summary>
        /// The float pair gives the ends that UpdateFloatValue interpolates between. The int pair
        /// above bounds UpdateIntValue and SetIntValue.
        /// </summary>
        public float MinFloatValue;
        public float MaxFloatValue;

        public enum Type
        {
            Int,
            Float,
            Bool,
            Action,
            String
        }

        public Type ValueType { get; set; }

        public string Key { get; private set; }

        ScrollRect m_ScrollRect;
        /// <summary>
        /// Called through DynamicInvoke with the stored value, so its single parameter must accept
        /// the boxed type passed: float, int, bool, string, or int 0 for actions. Otherwise the
        /// call throws.
        /// </summary>
        public Delegate m_UpdateCallback = null;


        /// <summary>
        /// Always "DebugMenu/" plus Key. For example, Key "Speed" gives "DebugMenu/Speed".
        /// </summary>
        private string m_sPlayerPrefsKey;
        public int m_RadioButtonID;

        /// <summary>
        /// Returns the result of ZUserKeys.AddDebugKey. The constructors ignore it.
        /// </summary>
        bool SetKey(string sKey)
        {
            Key = sKey;
            m_sPlayerPrefsKey = "DebugMenu/" + sKey;
            return ZUserKeys.AddDebugKey(m_sPlayerPrefsKey);
        }

        public float UpdateFloatValue(float fPct)
        {
            // Mathf.Lerp clamps fPct to 0..1. With a range of 0..10, an input of 0.25 stores 2.5
            // and an input of 1.4 stores 10.
            float fValue = Mathf.Lerp(MinFloatValue, MaxFloatValue, fPct);
            ZUserKeys.SetFloat(m_sPlayerPrefsKey, fValue);

            if (m_UpdateCallback != null)
            {
                m_UpdateCallback.DynamicInvoke(fValue);
            }

            return fValue;
        }

        public int UpdateIntValue(float fPct)
        {
            // The argument is rounded as a value and is not scaled by the range. For example, 2.6
            // becomes 3 and is then clamped into MinIntValue..MaxIntValue.
            int nValue = Mathf.Clamp(Mathf.RoundToInt(fPct), MinIntValue, MaxIntValue);
            ZUserKeys.SetInt(m_sPlayerPrefsKey, nValue);

            if (m_UpdateCallback != null)
            {
                m_UpdateCallback.DynamicInvoke(nValue);
            }

            return nValue;
        }

        public int SetIntValue(int newValue)
        {
            int nValue = Mathf.Clamp(newValue, MinIntValue, MaxIntValue);
            ZUserKeys.SetInt(m_sPlayerPrefsKey, nValue);

            if (m_UpdateCallback != null)
            {
                m_UpdateCallback.DynamicInvoke(nValue);
            }
            return nValue;
        }

        public bool UpdateBoolValue(bool bValue, bool bForceUpdateCallback=false)
        {
            string sKey = m_sPlayerPrefsKey;
            // Writes and notifies only when the key is missing or the stored bool differs. An
            // unchanged value fires the callback only when forced.
            if (!ZUserKeys.HasKey(sKey) || ZUserKeys.GetBool(sKey, false) != bValue)
            {
                ZUserKeys.SetBool(sKey, bValue);   
                if (m_UpdateCallback != null)
                {
                    m_UpdateCallback.DynamicInvoke(bValue);
                }
            }
            else if (bForceUpdateCallback && m_UpdateCallback != null)
            {
                m_UpdateCallback.DynamicInvoke(bValue);
            }
            return bValue; 
        }
        
        public void UpdateActionValue()
        {
            if (m_UpdateCallback != null)
            {
                // Actions store nothing and only invoke the callback with the boxed int 0.
                m_UpdateCallback.DynamicInvoke(0);
            }
        }

        public string UpdateStringValue(string sValue)
        {
            ZUserKeys.SetString(m_sPlayerPrefsKey, sValue);

            if (m_UpdateCallback != null)
            {
                m_UpdateCallback.DynamicInvoke(sValue);
            }

            return sValue;
        }

        public void RemoveKey(string key)
        {
            // Deletes the prefixed entry for the given key, which need not be this item's Key.
            ZUserKeys.DeleteKey("DebugMenu/" + key);
        }

        public int GetInt()
        {
            // Each getter passes its own fallback for a missing key: 0, 0, false or string.Empty.
            return ZUserKeys.GetInt(m_sPlayerPrefsKey, 0);
        }

        public float GetFloat()
        {
            return ZUserKeys.GetFloat(m_sPlayerPrefsKey, 0);
        }

        public bool GetBool()
        {
            return ZUserKeys.GetBool(m_sPlayerPrefsKey, false);
        }
        public string GetString()
        {
            return ZUserKeys.GetString(m_sPlayerPrefsKey, string.Empty);
        }

    }
}

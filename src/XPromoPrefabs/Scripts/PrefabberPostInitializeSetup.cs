/*
 * Applies per-prefab settings to a spawned object whose name, minus any trailing "(Clone)",
 * matches m_PrefabName. TrySetup deactivates the object and may assign an animator controller and
 * culling mode. It may also find or add an AnimatorRegisterWithManager and set its identifier,
 * then reactivates the object. Each settings group is skipped unless its apply flag is set in the
 * serialized data.
 */
using UnityEngine;

#pragma warning disable 0618 

[RequireComponent(typeof(Prefabber))]
public class PrefabberPostInitializeSetup : MonoBehaviour 
{
    #region Internal Classes

    [System.Serializable]
    public class AnimatorScriptSetup
    {
        [SerializeField]
        public bool m_ApplyTheseSettings = false;

        [SerializeField]
        public RuntimeAnimatorController m_Controller = null;

        [SerializeField]
        public AnimatorCullingMode m_CullingMode = AnimatorCullingMode.CullUpdateTransforms;
    }

    [System.Serializable]
    public class AnimatorRegisterWithManagerSetup
    {
        [SerializeField]
        public bool m_ApplyTheseSettings = false;

        [SerializeField]
        public string m_Identifier;

        [SerializeField]
        public bool m_CreateIfMissing = true;
    }

    #endregion

    [SerializeField]
    public string m_PrefabName;

    [SerializeField]
    public AnimatorScriptSetup m_Animator;

    [SerializeField]
    public AnimatorRegisterWithManagerSetup m_AnimatorRegisterWithManager;

    public void TrySetup(GameObject pGameObject)
    {
        // Verify that this was an object that we're supposed to manage.  Object name may contain the
        // "(Clone)" postfix, remove it.
        int index = pGameObject.name.LastIndexOf("(Clone)");
        // When index is -1 (no suffix) or 0, the full name is kept and compared whole. For
        // example, "Gem(Clone)" gives index 3 and the name "Gem".
        int nameLength = (index <= 0 ? pGameObject.name.Length : index);
        string name = pGameObject.name.Substring(0, nameLength);

        // Objects with other names are left untouched and keep their active state.
        if (!name.Equals(m_PrefabName))
        {
            return;
        }

        // Toggling the object inactive while changing its components helps work through name conflicts
		// where scripts on these objects will attempt to grab the TemplateGame's version.
		pGameObject.SetActive(false);

        if (m_Animator.m_ApplyTheseSettings)
        {
            Animator animator = pGameObject.GetComponent<Animator>();
            if (animator != null)
            {
                // A null controller leaves the existing controller in place, while the culling
                // mode is still applied.
                if (m_Animator.m_Controller != null)
                {
                    animator.runtimeAnimatorController = m_Animator.m_Controller;
                }

                animator.cullingMode = m_Animator.m_CullingMode;
            }
        }

        if (m_AnimatorRegisterWithManager.m_ApplyTheseSettings)
        {
            AnimatorRegisterWithManager template = pGameObject.GetComponent<AnimatorRegisterWithManager>();
            // If m_CreateIfMissing is false and no component exists, template stays null and the
            // identifier step below is skipped.
            if (template == null && m_AnimatorRegisterWithManager.m_CreateIfMissing)
            {
                template = pGameObject.AddComponent<AnimatorRegisterWithManager>();
            }
            
            // An empty identifier leaves whatever identifier the component already holds.
            if (template != null && m_AnimatorRegisterWithManager.m_Identifier.Length > 0)
            {
                template.m_Identifier = m_AnimatorRegisterWithManager.m_Identifier;
            }
        }

        pGameObject.SetActive(true);
    }
}

#pragma warning restore 0618 

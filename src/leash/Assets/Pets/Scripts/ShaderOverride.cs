/*
 * Swaps a renderer's shader for an override on Start and restores the original on disable, after
 * which the component destroys itself.
 */
using UnityEngine;

public class ShaderOverride : MonoBehaviour
{
    public Shader m_OverrideShader;
    private Shader m_OriginalShader;
    private Renderer m_Renderer;
    private bool bShaderOverridden = false;

	// Use this for initialization
	void Start () {
	
        m_Renderer = this.GetComponent<Renderer>();

        if (m_Renderer != null && m_Renderer.sharedMaterial != null && m_OverrideShader != null)
        {
            m_OriginalShader = m_Renderer.sharedMaterial.shader;
            // Renderer.material gives this renderer its own material instance, so the shared
            // material keeps the original shader read from it.
            m_Renderer.material.shader = m_OverrideShader;
            bShaderOverridden = true;
        }

	}

    void OnDisable() {
        if (bShaderOverridden == true && m_Renderer != null && m_Renderer.material != null)
        {
            m_Renderer.material.shader = m_OriginalShader;
        }

        // reset references in case we get reallocated via pooling
        m_OriginalShader = null;
        m_Renderer = null;
        bShaderOverridden = false;
        m_OverrideShader = null;

        // Because the component is destroyed, re-enabling the GameObject later does not reapply
        // the override.
        Destroy(this);
    }
	
}

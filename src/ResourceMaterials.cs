/*
 * Swaps renderer materials at start, loading each named material from a Resources "Materials"
 * folder. It also runs in the editor because of ExecuteInEditMode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ResourceMaterials : MonoBehaviour {

	[System.Serializable]
	public class ResourceMaterial
	{
		public string materialName;
		public Renderer targetRenderer;		
	}

	public ResourceMaterial[] m_ResourceMaterials;

	void Start () 
	{
		ApplyResourceMaterials();
	}

	private void ApplyResourceMaterials()
	{
		foreach(ResourceMaterial rMat in m_ResourceMaterials)
		{
			// Entries with no name or no renderer are skipped. A name that fails to load still
			// assigns the null result to the renderer.
			if(!string.IsNullOrEmpty(rMat.materialName) && rMat.targetRenderer != null)
			{
				Material newMat = Resources.Load<Material>("Materials/" + rMat.materialName);

				rMat.targetRenderer.material = newMat;
			}
		}
	}
}

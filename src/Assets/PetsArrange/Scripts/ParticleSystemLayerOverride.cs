/*
 * On Start, puts every particle renderer under this object on the nearest parent Canvas's sorting
 * layer, one order above the canvas, so the particles draw over its UI.
 */
using UnityEngine;

public class ParticleSystemLayerOverride : MonoBehaviour
{

    void Start()
    {
        Canvas parentCanvas = GetComponentInParent<Canvas>();
        ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();

        foreach (var particle in particles)
        {
            Renderer parentRenderer = particle.GetComponent<Renderer>();
            if (parentRenderer != null)
            {
                parentRenderer.sortingLayerID = parentCanvas.sortingLayerID;
                parentRenderer.sortingOrder = parentCanvas.sortingOrder + 1;
            }
        }
    }

}

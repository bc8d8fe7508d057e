/*
 * Scales this object so it fills the perspective camera's view at its distance, recomputing at
 * Start and after each screen orientation change; the height can be capped.
 */
using UnityEngine;
using System.Collections;
using leash.game;

public class ScaleToFitCamera : MonoBehaviour 
{
    public Camera m_Camera;

    public bool m_LimitHeightScale;
    public float m_MaxHeightScale;

    void Start()
    {
        ScaleToFit();
    }

    void OnEnable()
    {
        ZEventSystem.AddListener<ScreenOrientationChangeEvent>(OnOrientationChanged);
    }

    void OnDisable()
    {
        ZEventSystem.RemoveListener<ScreenOrientationChangeEvent>(OnOrientationChanged);
    }

    void OnOrientationChanged(ScreenOrientationChangeEvent e)
    {
        StartCoroutine(DelayedScaleToFit());
    }

    IEnumerator DelayedScaleToFit()
    {
        // Defers the resize to the end of the frame in which the orientation event arrived.
        yield return new WaitForEndOfFrame();

        ScaleToFit();
    }

    private void ScaleToFit()
    {

        float distance = Vector3.Distance(transform.position, m_Camera.transform.position);
        // Frustum height at that distance: a 60° field of view at distance 10 gives 2 × tan 30° ×
        // 10 ≈ 11.55, and a 16:9 aspect makes the width about 20.5.
        float height = 2.0f * Mathf.Tan(0.5f * m_Camera.fieldOfView * Mathf.Deg2Rad) * distance;
        float width = height * m_Camera.aspect;

        // The cap applies after the width is computed, so the width still spans the full view.
        height = m_LimitHeightScale ? Mathf.Min(height, m_MaxHeightScale) : height;

        transform.localScale = new Vector3(width,  height, 1.0f);
    }
}

/*
 * Moves or scales a GameObject along a path of points over a set time. A ZTweenerEvent holds the
 * target, the duration, the path, an easing function and an action that applies each computed
 * point. The zTweener component listens for these events while it is enabled and starts one
 * coroutine per valid event. Each coroutine calls Update once per frame until the event reports
 * done.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ZTweenerEvent : ZGameEvent
{
    public GameObject m_go;
    public float m_fTime;
    public bool m_bLoop;
    public Vector3[] m_Path;
    public Action<GameObject , Vector3> m_ModeAction;
    public Func<float , float> m_EaseFunc;

    /// <summary>
    /// These are the two mode actions: each computed path point becomes either the world position
    /// or the local scale.
    /// </summary>
    public static Action<GameObject , Vector3> TransformPosition = (go, v) => go.transform.position = v;
    public static Action<GameObject, Vector3> TransformLocalScale = (go, v) => go.transform.localScale = v;

    public static Func<float , float> EaseQuadOut = f => -f * (f - 2);
    /// <summary>
    /// Worked values: an input of 0.25 gives 0.125 and 0.75 gives 0.875, and 0 and 1 map to 0 and
    /// 1.
    /// </summary>
    public static Func<float , float> EaseQuadInQuadOut = f =>
    {
        f *= 2;
        if (f < 1)
            return 0.5f * f * f;

        f--;
        return -0.5f * (f * (f - 2) - 1);
    };
    public static Func<float , float> EaseInCubic = f => f * f * f;
	/// <summary>
	/// Unlike the other curves, this one can leave the 0..1 range; an input of 0.25 gives about
	/// -0.0997.
	/// </summary>
	public static Func<float, float> EaseBackInBackOut = f =>
	{
		f *= 2.0f;
		if (f < 1)
		{
			return (0.5f * (f * f * (3.5949094f * f - 2.5949094f)));
		}
		f -= 2;
		return (0.5f * (f * f * (3.5949094f * f + 2.5949094f) + 2));
	};

    /// <summary>
    /// Without explicit arguments, the tween uses the quad in/out curve and sets the position.
    /// </summary>
    public ZTweenerEvent(GameObject go, float fTime, params Vector3[] v3Points):this(go, fTime, EaseQuadInQuadOut, TransformPosition, v3Points){}
    public ZTweenerEvent(GameObject go, float fTime, Func<float, float> easeFunc, params Vector3[] v3Points):this(go, fTime, easeFunc, TransformPosition, v3Points){}
    public ZTweenerEvent(GameObject go, float fTime, Func<float, float> easeFunc, Action<GameObject, Vector3> modeAction, params Vector3[] v3Points)
    {
        m_go = go;
        m_fTime = fTime;
        m_Path = AIUtils.SplineEnds(v3Points);
        m_ModeAction = modeAction;
        m_EaseFunc = easeFunc;
        Reset();
    }

    public void Reset()
    {
        startTime = Time.time;
        done = false;
    }

    public bool done { get; private set; }
    /// <summary>
    /// The zTweener handler ignores an event whose processed path has fewer than four points.
    /// </summary>
    public bool invalid { get { return (m_Path.Length < 4); } }

    public float startTime { get; private set; }
    public float endTime { get { return (startTime + m_fTime); } }
    /// <summary>
    /// Unity's InverseLerp clamps the ratio to 0..1, so the last frame of a cycle samples the end
    /// of the curve.
    /// </summary>
    public float ratioLinear { get { return Mathf.InverseLerp(startTime, endTime, Time.time); } }
    public float ratioEased { get { return m_EaseFunc(ratioLinear); } }

    public void Update()
    {
        if (done)
            return;

        // A destroyed or inactive target ends the tween, which also stops its coroutine.
        if (m_go == null || !m_go.activeInHierarchy)
        {
            done = true;
            return;
        }

        m_ModeAction(m_go, AIUtils.SplineCR(ratioEased, m_Path));

        if (Time.time >= endTime)
        {
            if (!m_bLoop)
            {
                done = true;
            }
            else
            {
                // The next cycle starts at the previous end time rather than the current time, so
                // the late part of a frame is not added to every loop.
                startTime = endTime;
            }
        }
    }
}


public class zTweener : MonoBehaviour
{
    private ZEventBank m_EventBank;

    private void OnEnable()
    {
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<ZTweenerEvent>(this.OnZTweenerEvent));
    }

    private void OnDisable()
    {
        m_EventBank.RemoveAll();
    }

    /// <summary>
    /// A done event is skipped, so Reset must be called before an event can be raised again.
    /// </summary>
    private void OnZTweenerEvent(ZTweenerEvent e)
    {
        if (e.invalid || e.done)
            return;
        StartCoroutine(crTween(e));
    }

    private IEnumerator crTween(ZTweenerEvent e)
    {
        while (!e.done)
        {
            e.Update();
            yield return null;
        }
    }
}

using System.Collections.Generic;
using leash.core.logging;
using UnityEngine;

/// <summary>
/// An animation that carries an object along a path of named transforms (the path points the clip animates
/// between, such as "a" and "b"). The object to carry goes under m_Object; PlayClip plays one of its clips.
/// At Start it raises AnimationConnectorEvent "Startup" so that listeners can pin path points to targets
/// (SetTarget): a pinned path point follows its target's position every frame. While the clip plays, m_Object
/// sits on the spline through the path points at the clip's normalized time, so what it carries goes from the
/// first point to the last.
/// </summary>
public class AnimationConnector : MonoBehaviour
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Animation, "AnimationConnector");

	public const string kStartupEvent = "Startup";

	public Transform[] m_Path = new Transform[0];
	public Transform m_Object;
	public Animation m_Animation;

	private readonly Dictionary<Transform, Transform> m_Targets = new Dictionary<Transform, Transform>();
	private string m_Clip;

	/// <summary>
	/// The path point of that name, or null.
	/// </summary>
	public Transform GetPathTransform(string sName)
	{
		foreach (Transform t in m_Path)
		{
			if (t != null && t.name == sName)
			{
				return t;
			}
		}
		s_Log.Warning("GetPathTransform", "{0} has no path point {1}", name, sName);
		return null;
	}

	/// <summary>
	/// Pins a path point to a target: from now on it sits where the target is.
	/// </summary>
	public void SetTarget(Transform tPathPoint, Transform tTarget)
	{
		if (tPathPoint == null)
		{
			return;
		}
		if (tTarget == null)
		{
			m_Targets.Remove(tPathPoint);
			return;
		}
		m_Targets[tPathPoint] = tTarget;
		tPathPoint.position = tTarget.position;
	}

	public void PlayClip(string sClip)
	{
		m_Clip = sClip;
		if (m_Animation == null || !m_Animation.Play(sClip))
		{
			s_Log.Warning("PlayClip", "{0} cannot play clip {1}", name, sClip);
		}
		UpdateObject();
	}

	void Start()
	{
		ZEventSystem.Raise(new AnimationConnectorEvent(this, kStartupEvent));
	}

	void LateUpdate()
	{
		foreach (KeyValuePair<Transform, Transform> pin in m_Targets)
		{
			if (pin.Key != null && pin.Value != null)
			{
				pin.Key.position = pin.Value.position;
			}
		}

		UpdateObject();
	}

	private void UpdateObject()
	{
		if (m_Object == null || m_Animation == null || string.IsNullOrEmpty(m_Clip) || !m_Animation.IsPlaying(m_Clip))
		{
			return;
		}

		List<Vector3> points = new List<Vector3>();
		foreach (Transform t in m_Path)
		{
			if (t != null)
			{
				points.Add(t.position);
			}
		}

		if (points.Count == 1)
		{
			m_Object.position = points[0];
		}
		else if (points.Count > 1)
		{
			float fTime = Mathf.Clamp01(m_Animation[m_Clip].normalizedTime);
			m_Object.position = AIUtils.SplineCR(fTime, AIUtils.SplineEnds(points.ToArray()));
		}
	}
}

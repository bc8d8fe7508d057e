using System.Collections.Generic;
using leash.core.logging;
using UnityEngine;

/// <summary>
/// Carries an object along a path of transforms while one of its animation clips plays: m_Object is
/// placed on the spline through m_Path at the clip's normalized time. A path point may be tied to a
/// target (SetTarget) and then follows it. On Start it raises AnimationConnectorEvent "Startup", so that
/// the scene can tie its path points (BoardGenerator ties "PuzzleCenter" and "TopCenter").
/// </summary>
public class AnimationConnector : MonoBehaviour
{
	public const string kStartupEvent = "Startup";

	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.UI, "AnimationConnector");

	public Transform[] m_Path = new Transform[0];
	public Transform m_Object;
	public Animation m_Animation;

	private Dictionary<Transform, Transform> m_Targets = new Dictionary<Transform, Transform>();
	private string m_Clip;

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

	public void SetTarget(Transform tPathPoint, Transform tTarget)
	{
		if (tPathPoint == null)
		{
			return;
		}

		if (tTarget == null)
		{
			m_Targets.Remove(tPathPoint);
		}
		else
		{
			m_Targets[tPathPoint] = tTarget;
			tPathPoint.position = tTarget.position;
		}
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

	private void Start()
	{
		ZEventSystem.Raise(new AnimationConnectorEvent(this, kStartupEvent));
	}

	private void LateUpdate()
	{
		foreach (KeyValuePair<Transform, Transform> pair in m_Targets)
		{
			if (pair.Key != null && pair.Value != null)
			{
				pair.Key.position = pair.Value.position;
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

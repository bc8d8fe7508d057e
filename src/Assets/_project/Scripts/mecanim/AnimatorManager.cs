using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Animators registered under an identifier (by AnimatorRegisterWithManager while they are enabled), so that
/// another animator's state can set a trigger on them by that identifier (TriggerAnimatorOnStateEnter).
/// </summary>
public class AnimatorManager
{
	private static AnimatorManager s_Instance;

	private Dictionary<string, List<Animator>> m_Animators = new Dictionary<string, List<Animator>>();

	public static AnimatorManager get
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = new AnimatorManager();
			}
			return s_Instance;
		}
	}

	public void RegisterAnimator(string identifier, Animator animator)
	{
		if (string.IsNullOrEmpty(identifier) || animator == null)
		{
			return;
		}

		List<Animator> animators;
		if (!m_Animators.TryGetValue(identifier, out animators))
		{
			animators = new List<Animator>();
			m_Animators[identifier] = animators;
		}

		if (!animators.Contains(animator))
		{
			animators.Add(animator);
		}
	}

	public void UnregisterAnimator(string identifier, Animator animator)
	{
		if (string.IsNullOrEmpty(identifier))
		{
			return;
		}

		List<Animator> animators;
		if (m_Animators.TryGetValue(identifier, out animators))
		{
			animators.Remove(animator);
			if (animators.Count == 0)
			{
				m_Animators.Remove(identifier);
			}
		}
	}

	/// <summary>
	/// Sets the trigger on every animator registered under the identifier; with blockIfAnimatorIsDisabled, an animator
	/// that is disabled or on an inactive object is left alone.
	/// </summary>
	public void Trigger(string identifier, string trigger, bool blockIfAnimatorIsDisabled)
	{
		if (string.IsNullOrEmpty(identifier))
		{
			return;
		}

		List<Animator> animators;
		if (!m_Animators.TryGetValue(identifier, out animators))
		{
			return;
		}

		// Destroyed animators that never unregistered drop out.
		animators.RemoveAll(animator => animator == null);

		for (int i = 0; i < animators.Count; ++i)
		{
			Animator animator = animators[i];
			if (blockIfAnimatorIsDisabled && !animator.isActiveAndEnabled)
			{
				continue;
			}
			animator.SetTrigger(trigger);
		}
	}
}

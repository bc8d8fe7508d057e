// Stand-in for Unity's animator controller asset (UnityEditor.Animations: AnimatorController, AnimatorState, AnimatorStateTransition,
// AnimatorCondition), in the plain form that the host's prefab table declares: one layer of states by name, each with its clip (length
// and events), its StateMachineBehaviours and its transitions (on trigger, bool and int parameters, or at the clip's end).
// UnityEngine.Animator runs it. The first state added is the default one.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor.Animations
{
	public enum AnimatorConditionMode
	{
		If = 1,
		IfNot = 2,
		Greater = 3,
		Less = 4,
		Equals = 6,
		NotEqual = 7
	}

	public class AnimatorCondition
	{
		public AnimatorConditionMode mode;
		public string parameter;
		public float threshold;
	}

	public class AnimatorStateTransition
	{
		public AnimatorState destinationState;
		public bool hasExitTime;	// taken at the clip's end (its conditions, if any, met then)
		public bool canTransitionToSelf = true;
		public List<AnimatorCondition> conditions = new List<AnimatorCondition>();

		// Unity's returns nothing; this one returns the transition, so a table can add several in a line.
		public AnimatorStateTransition AddCondition(AnimatorConditionMode mode, float threshold, string parameter)
		{
			conditions.Add(new AnimatorCondition { mode = mode, threshold = threshold, parameter = parameter });
			return this;
		}
	}

	public class AnimatorState
	{
		public string name;
		public AnimationClip motion;
		public float speed = 1f;
		public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		public List<AnimatorStateTransition> transitions = new List<AnimatorStateTransition>();

		public T AddStateMachineBehaviour<T>() where T : StateMachineBehaviour
		{
			T behaviour = ScriptableObject.CreateInstance<T>();
			Cloner.FillNulls(behaviour);	// its serialized classes and lists are never null, as in a loaded asset
			behaviours.Add(behaviour);
			return behaviour;
		}

		public AnimatorStateTransition AddTransition(AnimatorState destinationState)
		{
			AnimatorStateTransition transition = new AnimatorStateTransition { destinationState = destinationState };
			transitions.Add(transition);
			return transition;
		}

		// Stand-in only: a transition taken when the clip ends.
		public AnimatorStateTransition AddExitTimeTransition(AnimatorState destinationState)
		{
			AnimatorStateTransition transition = AddTransition(destinationState);
			transition.hasExitTime = true;
			return transition;
		}

		// Stand-in only: an animation event of the state's clip, sent by name to the animator's GameObject at its time.
		public AnimatorState AddEvent(float time, string functionName, string stringParameter = "", float floatParameter = 0f, int intParameter = 0)
		{
			motion.AddEvent(new AnimationEvent { time = time, functionName = functionName, stringParameter = stringParameter, floatParameter = floatParameter, intParameter = intParameter });
			return this;
		}
	}

	public class AnimatorController : RuntimeAnimatorController
	{
		public List<AnimatorState> states = new List<AnimatorState>();
		public List<AnimatorStateTransition> anyStateTransitions = new List<AnimatorStateTransition>();

		public AnimatorState defaultState
		{
			get { return states.Count > 0 ? states[0] : null; }
		}

		// A state whose clip (named after it) lasts `length` seconds; a looping clip plays again at its end.
		public AnimatorState AddState(string name, float length = 1f, bool loop = false)
		{
			AnimationClip clip = new AnimationClip { name = name, length = length, wrapMode = loop ? WrapMode.Loop : WrapMode.Once };
			AnimatorState state = new AnimatorState { name = name, motion = clip };
			states.Add(state);
			return state;
		}

		public AnimatorStateTransition AddAnyStateTransition(AnimatorState destinationState)
		{
			AnimatorStateTransition transition = new AnimatorStateTransition { destinationState = destinationState };
			anyStateTransitions.Add(transition);
			return transition;
		}

		internal AnimatorState FindState(int nameHash)
		{
			foreach (AnimatorState state in states)
			{
				if (Animator.StringToHash(state.name) == nameHash || Animator.StringToHash("Base Layer." + state.name) == nameHash)
				{
					return state;
				}
			}
			return null;
		}
	}
}

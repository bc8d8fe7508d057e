using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	// What a prefab's serialized onClick / onValueChanged entry holds in Unity: a target component and a method name,
	// wired to the Button or Slider beside it when the instance wakes (Instantiate keeps the target within the copy).
	public class PersistentCall : MonoBehaviour
	{
		public Component m_Target;
		public string m_Method;
		public bool m_HasIntArgument;
		public int m_IntArgument;
		public bool m_HasBoolArgument;
		public bool m_BoolArgument;

		public static PersistentCall Wire(GameObject go, Component target, string method)
		{
			PersistentCall call = go.AddComponent<PersistentCall>();
			call.m_Target = target;
			call.m_Method = method;
			return call;
		}

		// A call with an int argument, as a serialized entry's int parameter.
		public static void Wire(GameObject go, Component target, string method, int argument)
		{
			PersistentCall call = Wire(go, target, method);
			call.m_HasIntArgument = true;
			call.m_IntArgument = argument;
		}

		// A call with a bool argument, as a serialized entry's bool parameter.
		public static void Wire(GameObject go, Component target, string method, bool argument)
		{
			PersistentCall call = Wire(go, target, method);
			call.m_HasBoolArgument = true;
			call.m_BoolArgument = argument;
		}

		private void Awake()
		{
			object argument = m_HasIntArgument ? m_IntArgument : m_HasBoolArgument ? m_BoolArgument : null;
			MethodInfo method = argument != null ? m_Target.GetType().GetMethod(m_Method, new[] { argument.GetType() }) : (m_Target.GetType().GetMethod(m_Method, Type.EmptyTypes) ?? m_Target.GetType().GetMethod(m_Method));
			Button button = GetComponent<Button>();
			if (button != null)
			{
				button.onClick.AddListener(() => method.Invoke(m_Target, argument != null ? new[] { argument } : null));
			}
			Slider slider = GetComponent<Slider>();
			if (slider != null)
			{
				slider.onValueChanged.AddListener(v => method.Invoke(m_Target, new object[] { v }));
			}
		}
	}
}

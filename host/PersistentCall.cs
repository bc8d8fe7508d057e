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

		public static void Wire(GameObject go, Component target, string method)
		{
			PersistentCall call = go.AddComponent<PersistentCall>();
			call.m_Target = target;
			call.m_Method = method;
		}

		private void Awake()
		{
			MethodInfo method = m_Target.GetType().GetMethod(m_Method, Type.EmptyTypes) ?? m_Target.GetType().GetMethod(m_Method);
			Button button = GetComponent<Button>();
			if (button != null)
			{
				button.onClick.AddListener(() => method.Invoke(m_Target, null));
			}
			Slider slider = GetComponent<Slider>();
			if (slider != null)
			{
				slider.onValueChanged.AddListener(v => method.Invoke(m_Target, new object[] { v }));
			}
		}
	}
}

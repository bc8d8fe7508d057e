using UnityEngine;

namespace leash.core.logging
{
	/// <summary>
	/// Because the LogManager requires Unity objects to function, we need to bind it to an object. We use the LogManager as a Unity singleton.
	/// </summary>
	internal class ActivateLogManager : MonoBehaviour
	{
		/// <summary>
		/// Unity log events stay enabled only while this component exists, because OnDestroy turns
		/// them off again.
		/// </summary>
		private void Awake()
		{
			LogManager.Instance.EnableUnityLogEvents(true);
		}

		private void OnDestroy()
		{
			LogManager.Instance.EnableUnityLogEvents(false);
		}
	}
}

// Stand-in for Unity's UnityEngine.ScriptableObject (plain data object; Awake and OnEnable run on creation).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(string className)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (Type t in PlayerLoop.SafeTypes(a))
				{
					if ((t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t))
					{
						return CreateInstance(t);
					}
				}
			}
			return null;
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			PlayerLoop.CallMessage(so, "Awake");
			PlayerLoop.CallMessage(so, "OnEnable");
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public void SetDirty()
		{
		}
	}
}

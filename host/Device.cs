using System;
using System.Reflection;
using leash.renrobexplugin;

namespace Host
{
	// The device's side of the game's Java plug-in (com.renrobexplugin.Bridge): the host plays the device, so the
	// plug-in answers the app's bundle version; every other call does nothing and answers the default.
	public class Device : DispatchProxy
	{
		public const string kBundleVersion = "1.0.0";

		public static void Install()
		{
			typeof(RenrobexPlugin).GetField("s_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Create<IRenrobexPlugin, Device>());
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			if (method.Name == "getBundleVersion")
			{
				return kBundleVersion;
			}
			return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
		}
	}
}

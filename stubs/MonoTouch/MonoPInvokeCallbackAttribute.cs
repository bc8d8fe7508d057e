// Stand-in for MonoTouch.ObjCRuntime (Xamarin.iOS); src/ only names the namespace: this holds its MonoPInvokeCallbackAttribute.
using System;

namespace MonoTouch.ObjCRuntime
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type delegateType)
		{
			DelegateType = delegateType;
		}

		public Type DelegateType { get; set; }
	}
}

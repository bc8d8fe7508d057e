using JsonFx.Json;

#if UNITY_IPHONE
using MonoTouch.ObjCRuntime;
#endif

public delegate void DebugMenuDelegate<T> (T newValue);

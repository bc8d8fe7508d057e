/*
 * Two interfaces: one reports a base class Type, the other receives a URL or a URL-fetch error.
 */
using System;

public interface IRegisteredComponent
{
	Type GetRegisteredComponentBaseClassType();
}

public interface ITeslaURLConsumer
{
	void OnErrorGettingURL();
	void OpenURL(string sURL);
}

/*
 * Wraps a request from a shared NimbleRequestFactory in a fluent builder: each With* call
 * configures the request and returns this, so calls chain before Send. When the request completes,
 * the reachable or unreachable event is raised on the main thread, and then every registered
 * callback gets an HTTPResponse, also dispatched to the main thread.
 */
using System;
using System.Text;

using leash.core.logging;
using leash.core.network;

public class HTTPRequest
{
	public delegate void HTTPRequestCallback(HTTPResponse response);

    private readonly LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Network, "HTTPRequest");

	private static readonly IRequestFactory s_ReqFactory = new NimbleRequestFactory();
	private readonly IRequest m_Request;
	private HTTPRequestCallback m_callbacks = null;

	public HTTPRequest(String url)
	{
        m_Request = s_ReqFactory.Resource(url);
	}

    private LogEmitter Log { get { return s_LogEmitter; } }

	public void Send()
	{
		m_Request.Execute(CompleteCallback);
	}

	public HTTPRequest WithTimeout(float timeout)
	{
		m_Request.WithTimeout(TimeSpan.FromSeconds(timeout));
		return this;
	}

	public HTTPRequest WithData(byte[] data, String type = "application/x-protobuf")
	{
		m_Request.WithBody(data);
        m_Request.WithContentType(type);
		return this;
	}

	public HTTPRequest WithData(String data, String type = "application/json")
	{
		// The string body is encoded with Encoding.Default, which is the platform default
		// encoding.
		m_Request.WithBody(Encoding.Default.GetBytes(data));
        m_Request.WithContentType(type);
		return this;
	}

	public HTTPRequest WithHeader(String headerKey, String headerValue)
	{
	    m_Request.WithHeaderParam(headerKey, headerValue);
		return this;
	}

	public HTTPRequest WithUser(String user)
	{
		return WithHeader("user_id", user);
	}

	public HTTPRequest WithSessionKey(String sessionKey)
	{
		return WithHeader("session_key", sessionKey);
	}

	public HTTPRequest WithContentType(String contentType)
	{
        m_Request.ContentType = contentType;
		return this;
	}

	public HTTPRequest WithMethod(String method)
	{
	    m_Request.WithMethod(method);
		return this;
	}

	public HTTPRequest WithGetMethod()
	{
		return WithMethod("GET");
	}

	public HTTPRequest WithPostMethod()
	{
		return WithMethod("POST");
	}

	public HTTPRequest WithCallback(HTTPRequestCallback callback)
	{
		// Callbacks are combined into one multicast delegate, so each WithCallback call adds a
		// receiver rather than replacing one.
		m_callbacks += callback;
		return this;
	}

	private void CompleteCallback(IResponse response)
	{
        if (response.Success)
        {
            Samite.DispatchToMainThread(() =>
            {
                ZEventSystem.Raise(new ServerIsReachableEvent());
            });
        }
        else
        {
            Log.Warning("CompleteCallback", "Network failure for url: {0}", m_Request.Uri);
            
            Samite.DispatchToMainThread(() =>
            {
                ZEventSystem.Raise(new ServerIsUnreachableEvent());
            });
        }

	    // The callbacks run even on failure, so receivers must check IsSuccess themselves.
	    if (m_callbacks != null)
	    {
	        Samite.DispatchToMainThread(() =>
	        {
	            m_callbacks(new HTTPResponse(response));
	        });
	    }
	}
}

/*
 * Exposes the fields of a completed IResponse read-only. Result decodes the body as UTF-8 and
 * returns null when the body is null.
 */
using System;
using System.Collections.Generic;
using System.Text;

using leash.core.network;

public class HTTPResponse
{
	private readonly IResponse m_Response;

    public HTTPResponse(IResponse response)
	{
		m_Response = response;
	}

	public Boolean IsSuccess
	{
        get { return m_Response.Success; }
	}

	public String Error
	{
        get { return m_Response.Error; }
	}

	public String Result
	{
		get { return m_Response.Body == null ? null : Encoding.UTF8.GetString(m_Response.Body);  }
	}

	public Byte[] Bytes
	{
        get { return m_Response.Body; }
	}

	public IDictionary<String, String> Headers
	{
        get { return m_Response.Headers; }
	}

	public int StatusCode
	{
        get { return m_Response.Code; }
	}
	
}

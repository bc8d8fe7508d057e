// Stand-in for EA Nimble's NimbleBridge_Error and NimbleBridge_ErrorUtils (plain: an error code and reason; IsNull() means "no error").
using System;

public class NimbleBridge_Error
{
	public enum Code
	{
		MTX_ALREADY_OWNED_ERROR,
		MTX_ITEM_NOT_OWNED_ERROR,
		MTX_USER_CANCELED,
		MTX_PURCHASE_VERIFICATION_FAILED,
		MTX_NONCRITICAL_INTERRUPTION,
		MTX_UNKNOWN_ERROR,
		MTX_PENDING_TRANSACTIONS,
		MTX_UNRESUMABLE_ERROR,
		MTX_UNRECOGNIZED_TRANSACTION,
		STORE_ERROR,
		STORE_MTX_SERVICE_UNAVAILABLE,
		STORE_MTX_VERIFY_FAILED,
		STORE_PURCHASE_CANCELLED,
		STORE_PURCHASE_DEFERRED,
		STORE_PURCHASE_SUPERSEDED,
	}

	private readonly bool m_IsNull;
	private readonly Code m_Code;
	private readonly string m_Reason;
	private readonly NimbleBridge_Error m_Cause;

	// The "no error" value the bridge hands back when an operation succeeded.
	internal static NimbleBridge_Error None
	{
		get { return new NimbleBridge_Error(); }
	}

	private NimbleBridge_Error()
	{
		m_IsNull = true;
		m_Reason = string.Empty;
	}

	public NimbleBridge_Error(Code code, string reason) : this(code, reason, null)
	{
	}

	public NimbleBridge_Error(Code code, string reason, NimbleBridge_Error cause)
	{
		m_IsNull = false;
		m_Code = code;
		m_Reason = reason ?? string.Empty;
		m_Cause = cause;
	}

	public bool IsNull()
	{
		return m_IsNull;
	}

	public Code GetCode()
	{
		return m_Code;
	}

	public string GetReason()
	{
		return m_Reason;
	}

	public NimbleBridge_Error GetCause()
	{
		return m_Cause ?? None;
	}

	public override string ToString()
	{
		return m_IsNull ? "NimbleBridge_Error(none)" : string.Format("NimbleBridge_Error({0}: {1})", m_Code, m_Reason);
	}
}

public static class NimbleBridge_ErrorUtils
{
	public static bool IsNull(NimbleBridge_Error error)
	{
		return error == null || error.IsNull();
	}
}

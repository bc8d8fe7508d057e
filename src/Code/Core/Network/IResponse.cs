using System.Collections.Generic;

namespace leash.core.network
{
	/// <summary>
	/// The answer to an IRequest: Success for a 2xx status; otherwise Error says why (the status, or the failure
	/// to reach the server, when Code is 0).
	/// </summary>
	public interface IResponse
	{
		bool Success { get; }

		string Error { get; }

		byte[] Body { get; }

		IDictionary<string, string> Headers { get; }

		int Code { get; }
	}
}

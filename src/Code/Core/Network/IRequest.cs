using System;

namespace leash.core.network
{
	/// <summary>
	/// An HTTP request to one address: its method, headers and body are set, then Execute sends it and calls back once
	/// with the response (on the thread the answer arrives on).
	/// </summary>
	public interface IRequest
	{
		string Uri { get; }

		string Method { get; }

		string ContentType { get; set; }

		IRequest WithMethod( string method );

		IRequest WithBody( byte[] body );

		IRequest WithContentType( string contentType );

		IRequest WithHeaderParam( string key, string value );

		IRequest WithTimeout( TimeSpan timeout );

		void Execute( Action<IResponse> callback );
	}
}

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using leash.core.logging;
using leash.core.time;

namespace leash.core.network
{
	/// <summary>
	/// Makes the game's HTTP requests: each one is sent on a worker thread through one shared HttpClient,
	/// and its callback runs there when the answer (or the failure) comes.
	/// </summary>
	public class NimbleRequestFactory : IRequestFactory
	{
		private static readonly TimeSpan kDefaultTimeout = TimeSpan.FromSeconds( 30 );

		private static readonly HttpClient s_Client = new HttpClient( new HttpClientHandler { UseCookies = false } ) { Timeout = Timeout.InfiniteTimeSpan };

		private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Network, "NimbleRequestFactory" );

		public IRequest Resource( string uri )
		{
			return new Request( uri );
		}

		private class Request : IRequest
		{
			private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
			private byte[] m_Body;
			private TimeSpan m_Timeout = kDefaultTimeout;

			public Request( string uri )
			{
				Uri = uri;
				Method = "GET";
			}

			public string Uri { get; private set; }

			public string Method { get; private set; }

			public string ContentType { get; set; }

			public IRequest WithMethod( string method )
			{
				Method = method;
				return this;
			}

			public IRequest WithBody( byte[] body )
			{
				m_Body = body;
				return this;
			}

			public IRequest WithContentType( string contentType )
			{
				ContentType = contentType;
				return this;
			}

			public IRequest WithHeaderParam( string key, string value )
			{
				m_Headers[key] = value;
				return this;
			}

			public IRequest WithTimeout( TimeSpan timeout )
			{
				m_Timeout = timeout;
				return this;
			}

			public void Execute( Action<IResponse> callback )
			{
				Task.Run( () => Send( callback ) );
			}

			private async Task Send( Action<IResponse> callback )
			{
				Response response;
				try
				{
					using ( CancellationTokenSource timeout = new CancellationTokenSource( m_Timeout ) )
					using ( HttpRequestMessage message = new HttpRequestMessage( new HttpMethod( Method ), Uri ) )
					{
						if ( m_Body != null )
						{
							message.Content = new ByteArrayContent( m_Body );
							if ( !string.IsNullOrEmpty( ContentType ) )
							{
								message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse( ContentType );
							}
						}
						foreach ( KeyValuePair<string, string> header in m_Headers )
						{
							message.Headers.TryAddWithoutValidation( header.Key, header.Value );
						}

						using ( HttpResponseMessage answer = await s_Client.SendAsync( message, timeout.Token ).ConfigureAwait( false ) )
						{
							byte[] body = await answer.Content.ReadAsByteArrayAsync( timeout.Token ).ConfigureAwait( false );
							Dictionary<string, string> headers = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
							foreach ( KeyValuePair<string, IEnumerable<string>> h in answer.Headers )
							{
								headers[h.Key] = string.Join( ", ", h.Value );
							}
							foreach ( KeyValuePair<string, IEnumerable<string>> h in answer.Content.Headers )
							{
								headers[h.Key] = string.Join( ", ", h.Value );
							}
							if ( answer.Headers.Date.HasValue )
							{
								TimeSpan offset = answer.Headers.Date.Value.UtcDateTime - DateTime.UtcNow;
								Samite.DispatchToMainThread( () => TimeManager.Instance.SetServerTime( offset ) );
							}
							int code = (int)answer.StatusCode;
							string error = answer.IsSuccessStatusCode ? null : code + " " + answer.ReasonPhrase;
							response = new Response( code, error, body, headers );
						}
					}
				}
				catch ( Exception e )
				{
					string error = e is OperationCanceledException ? "Request timed out" : e.Message;
					s_Log.Warning( "Send", "{0} {1} failed: {2}", Method, Uri, error );
					response = new Response( 0, error, null, new Dictionary<string, string>() );
				}

				if ( callback != null )
				{
					callback( response );
				}
			}
		}

		private class Response : IResponse
		{
			public Response( int code, string error, byte[] body, IDictionary<string, string> headers )
			{
				Code = code;
				Error = error;
				Body = body;
				Headers = headers;
			}

			public bool Success { get { return Error == null; } }

			public string Error { get; private set; }

			public byte[] Body { get; private set; }

			public IDictionary<string, string> Headers { get; private set; }

			public int Code { get; private set; }
		}
	}
}

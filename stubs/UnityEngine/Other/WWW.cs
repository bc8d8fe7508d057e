// Stand-in for Unity's UnityEngine.WWW and WWWForm: real HTTP through System.Net.Http (file:// and plain paths read the file; a jar:...!/assets/
// path reads Application.streamingAssetsPath). A coroutine that yields it waits until the request completes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly StringBuilder m_Body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (m_Body.Length > 0)
			{
				m_Body.Append('&');
			}
			m_Body.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(m_Body.ToString()); }
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient s_Client = new HttpClient();

		private readonly object m_Lock = new object();
		private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		private bool m_Done;
		private byte[] m_Bytes = new byte[0];
		private string m_Error;
		private Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		private AssetBundle m_Bundle;
		private bool m_BundleRead;

		public WWW(string url)
			: this(url, (byte[])null, null)
		{
		}

		public WWW(string url, WWWForm form)
			: this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData)
			: this(url, postData, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task.Run(() => Fetch(url, postData, headers));
		}

		public string url { get; private set; }

		public bool isDone
		{
			get { lock (m_Lock) { return m_Done; } }
		}

		public float progress
		{
			get { return isDone ? 1f : 0f; }
		}

		public float uploadProgress
		{
			get { return isDone ? 1f : 0f; }
		}

		public string error
		{
			get { lock (m_Lock) { return m_Error; } }
		}

		public byte[] bytes
		{
			get { lock (m_Lock) { return m_Bytes; } }
		}

		public int bytesDownloaded
		{
			get { return bytes.Length; }
		}

		public string text
		{
			get
			{
				byte[] b = bytes;
				string s = Encoding.UTF8.GetString(b);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get { lock (m_Lock) { return new Dictionary<string, string>(m_Headers); } }
		}

		// A new texture each time, as in Unity: the downloaded image's size; a blank 8x8 when the data is no image.
		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(2, 2);
				if (!tex.LoadImage(bytes))
				{
					tex = new Texture2D(8, 8);
				}
				return tex;
			}
		}

		public Texture2D textureNonReadable
		{
			get { return texture; }
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (!m_BundleRead && isDone)
				{
					m_BundleRead = true;
					m_Bundle = AssetBundle.LoadFromMemory(bytes);
				}
				return m_Bundle;
			}
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			tex.LoadImage(bytes);
		}

		public void Dispose()
		{
			m_Cancel.Cancel();
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public static string UnEscapeURL(string s)
		{
			return WebUtility.UrlDecode(s);
		}

		private async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			byte[] body = new byte[0];
			string error = null;
			Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
			try
			{
				string file = LocalPath(url);
				if (file != null)
				{
					body = File.ReadAllBytes(file);
				}
				else
				{
					using (HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url))
					{
						if (postData != null)
						{
							request.Content = new ByteArrayContent(postData);
						}
						if (headers != null)
						{
							foreach (KeyValuePair<string, string> h in headers)
							{
								if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
								{
									request.Content.Headers.Remove(h.Key);
									request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
								}
							}
						}
						using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token).ConfigureAwait(false))
						{
							body = await response.Content.ReadAsByteArrayAsync(m_Cancel.Token).ConfigureAwait(false);
							responseHeaders["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
							foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
							{
								responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
							}
							foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
							{
								responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
							}
							if (!response.IsSuccessStatusCode)
							{
								error = (int)response.StatusCode + " " + response.ReasonPhrase;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				error = e is OperationCanceledException ? "Request aborted" : e.Message;
			}
			lock (m_Lock)
			{
				m_Bytes = body ?? new byte[0];
				m_Error = error;
				m_Headers = responseHeaders;
				m_Done = true;
			}
		}

		// The file a non-HTTP url names, or null for HTTP.
		private static string LocalPath(string url)
		{
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			if (url.StartsWith("jar:", StringComparison.OrdinalIgnoreCase))
			{
				int at = url.IndexOf("!/assets/", StringComparison.Ordinal);
				if (at < 0)
				{
					throw new IOException("Couldn't open file " + url);
				}
				return Path.Combine(Application.streamingAssetsPath, url.Substring(at + "!/assets/".Length));
			}
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				return Uri.UnescapeDataString(url.Substring("file://".Length));
			}
			return url;
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using leash.core.logging;

/// <summary>
/// An implementation of IHTTPDownloader that handles web URLs.
/// Must be created on the main thread.
/// </summary>
public class WebClientHttpDownloader : IHttpDownloader
{
	private readonly List<Request> m_Requests = new List<Request>();
	/// <summary>
	/// IDs start at 1 so that 0 can mean "not found" in GetDownloadIDForURL.
	/// </summary>
	private int m_NextRequest = 1;

	#region Static Initializer

	/// <summary>
	/// Static constructor to ensure that main thread dispatching is available.
	/// </summary>
	static WebClientHttpDownloader()
	{
		// Runs before first use so that DispatchToMainThread is available when downloads complete.
		Samite.Initialize();
	}

	#endregion

	public long RequestDownload(string remoteUrl, string localFile, RequestFlags flags, DownloadCallback callback)
	{
		var downloadID = m_NextRequest++;
		var request = new Request(this, downloadID, remoteUrl, localFile, callback);
		lock (m_Requests)
		{
			m_Requests.Add(request);
		}

		return downloadID;
	}

	public bool Cancel(long downloadID)
	{
		var request = GetRequest(downloadID);
		// Returns false for unknown IDs and for finished downloads. Failed or cancelled requests
		// are still disposed and removed.
		if (request == null || request.Status.State == DownloadState.Success)
		{
			return false;
		}

		// Dispose detaches the handlers, so a completion raised after this point never reaches the
		// callback.
		request.WebClient.CancelAsync();
		request.Dispose();
		m_Requests.Remove(request);

		return true;
	}


	public void GetStatus(long downloadID, out DownloadStatus status)
	{
		Request request = GetRequest(downloadID);
		if (request != null)
		{
			status = request.Status;
		}
		else
		{
			// An unknown ID yields a default-constructed status.
			status = new DownloadStatus();
		}
	}

	public void Shutdown()
	{
		// Cancel removes entries from the list, so this loop walks backwards. The second loop
		// disposes the successful requests that Cancel left in place.
		for (int i = m_Requests.Count - 1; i >= 0; i--)
		{
			Cancel(m_Requests[i].DownloadID);
		}

		for (int i = 0; i < m_Requests.Count; i++)
		{
			m_Requests[i].Dispose();
		}

		m_Requests.Clear();
	}

	/// <summary>
	/// Checks if the url is being downloaded. If it is, returns the download ID; if not returns zero.
	/// </summary>
	/// <returns>The download ID. Zero if the URL is not being downloaded.</returns>
	///<param name="url">URL.</param>
	public long GetDownloadIDForURL(string url)
	{
		lock (m_Requests)
		{
			// Returns the first request with an exactly equal URL string.
			Request foundRequest = m_Requests.Find(r => r.Status.RemoteURL == url);
			return (foundRequest != null) ? foundRequest.DownloadID : 0;
		}
	}

	#region Private methods

	private Request GetRequest(long downloadID)
	{
		lock (m_Requests)
		{
			// IDs are stored as int, although the public API uses long.
			var request = m_Requests.Find(r => r.DownloadID == (int)downloadID);
			return request;
		}
	}

	private void OnDownloadFileCompleted(Request req)
	{
		lock (m_Requests)
		{
			req.Dispose();
			m_Requests.Remove(req);
		}
	}

	#endregion

	/// <summary>
	/// <see href="http://msdn.microsoft.com/en-us/library/system.net.webclient(v=vs.110).aspx"/>
	/// </summary>
	private class Request : IDisposable
	{
		public DownloadStatus Status;
		public readonly WebClient WebClient;
		public readonly int DownloadID;
		public readonly DownloadCallback Callback;

		private readonly WebClientHttpDownloader m_Owner;

		public Request(WebClientHttpDownloader owner, int id, string remoteUrl, string localFile, DownloadCallback callback)
		{
			if (String.IsNullOrEmpty(localFile))
			{
				// GetTempFileName creates an empty file, which the download then overwrites.
				localFile = Path.GetTempFileName();
			}

			m_Owner = owner;
			DownloadID = id;
			Callback = callback;

			WebClient = new WebClient();
			WebClient.DownloadProgressChanged += OnDownloadProgressChanged;
			WebClient.DownloadFileCompleted += OnDownloadFileCompleted;

			Status.RemoteURL = remoteUrl;
			Status.LocalURL = new Uri(localFile).AbsoluteUri;

			try
			{
				// A bad URI or a synchronous failure lands in the catch. No completion event
				// follows, so the request stays listed until it is cancelled.
				WebClient.DownloadFileAsync(new Uri(remoteUrl), localFile);
				Status.State = DownloadState.InProgress;
			}
			catch (Exception e)
			{
				LogException("Request", e);
				Status.State = DownloadState.Failed;
			}
		}

		public void Dispose()
		{
			WebClient.DownloadFileCompleted -= OnDownloadFileCompleted;
			WebClient.DownloadProgressChanged -= OnDownloadProgressChanged;

			WebClient.Dispose();
		}

		private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			DownloadCallback callback;
			DownloadStatus status;

			// The WebClient events arrive off the main thread. Status is updated and copied under
			// the lock, and the callback runs outside it.
			lock (this)
			{
				if (e.Error != null)
				{
					LogException("OnDownloadFileCompleted", e.Error);
					Status.State = DownloadState.Failed;

					var webException = e.Error as WebException;
					if (webException != null && webException.Response is HttpWebResponse)
					{
						Status.HttpErrorStatus = (int)((HttpWebResponse)webException.Response).StatusCode;
						Status.InternalErrorCode = (int)webException.Status;
					}
				}
				else
				{
					// Note that the above check doesn't account for this:
					// "If the user has suppplied an event handler for this event, you must check the Error
					// property to determine whether an error occurred before accessing the results of the operation."
					// There aren't any docs on if an error can occur in both cancelled and error statuses.
					Status.State = e.Cancelled ? DownloadState.Cancelled : DownloadState.Success;
				}

				// Marks progress as complete for every end state, including failure and
				// cancellation.
				Status.BytesReceived = Status.TotalBytes;

				callback = Callback;
				status = Status;
			}

			if (callback != null)
			{
				// The callback runs before removal, both on the main thread.
				Samite.DispatchToMainThread(() =>
				{
					callback(status);
					m_Owner.OnDownloadFileCompleted(this);
				});
			}
			else
			{
				// Without a callback, the request is removed on the event's thread under the list
				// lock.
				m_Owner.OnDownloadFileCompleted(this);
			}
		}

		private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			lock (this)
			{
				Status.TotalBytes = e.TotalBytesToReceive;
				Status.BytesReceived = e.BytesReceived;
			}
		}

		private static void LogException(string method, Exception e)
		{
			StaticLogEmitter.Error(LogGroups.Network, "WebClientHTTPDownloader", method, "Exception encountered: {0}", e);
		}
	}
}

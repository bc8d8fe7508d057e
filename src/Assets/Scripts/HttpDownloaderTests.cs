/*
 * An on-screen test harness for the downloader. Buttons switch the download location, start each
 * test download or shut down and recreate the downloader. Every frame it shows progress for the
 * tracked download IDs, and each completion appends a report line and stops tracking that ID.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

internal class HttpDownloaderTests : MonoBehaviour
{
    /// <summary>
    /// Size holds the expected byte count; it is only printed next to the received count in the
    /// completion report, and it is 0 for cases expected to fail.
    /// </summary>
    private struct TestURL
    {
        public string URL;

        public string Description;

        public int Size;

        public TestURL(string url, string desc, int size)
        {
            URL = url;
            Description = desc;
            Size = size;
        }
    }

    private static readonly TestURL[] s_TestUrls = new TestURL[]
    {
        new TestURL("http://files.example/docs/long-download.pdf", "long download", 3646988),

        new TestURL("http://www.google.com/images/branding/googlelogo/2x/googlelogo_color_272x92dp.png", "short download", 13504),

        // Just the normal stuff here.
        new TestURL("http://www.company.example/thisdoesnotexist.zip", "404", 0),
        new TestURL("http://fvw80f0hfwpkfjffg4j9.sdfsd/", "bad hostname", 0)
    };

    /// <summary>
    /// Count is a sentinel that holds the number of real locations, and the cycling button uses it
    /// as the modulus.
    /// </summary>
    private enum AndroidDownloadLocation
    {
        Internal,
        External,
        Count
    }

    private AndroidDownloadLocation m_DownloadLocation;
    private IHttpDownloader m_Downloader;
    private GUIStyle m_ButtonStyle;
    private readonly StringBuilder m_CompleteDownloads = new StringBuilder();
    /// <summary>
    /// Holds the IDs of started downloads; completed ones are removed in OnDownloadComplete.
    /// </summary>
    private readonly List<long> m_Downloads = new List<long>();

    public HttpDownloaderTests()
    { } // Just including these to make the Unity compiler shut up. :)

    private void Start()
    {
        m_Downloader = HttpDownloader.Get;
        Debug.LogFormat("Downloader instance: {0:X8}", m_Downloader.GetHashCode());
        Debug.LogFormat("internal files dir: {0}\nexternal files dir: {1}", AndroidHttpDownloader.InternalFilesDir, AndroidHttpDownloader.ExternalFilesDir);
    }

    private void OnGUI()
    {
        SetupGUIStyles();

        if (GUILayout.Button(string.Format("Change DL Location (now {0})", m_DownloadLocation), m_ButtonStyle))
        {
            // The location cycles by modulo Count: Internal (0) goes to External (1), and 2 % 2
            // brings it back to Internal.
            m_DownloadLocation = (AndroidDownloadLocation)(((int)m_DownloadLocation + 1) % (int)AndroidDownloadLocation.Count);
        }

        for (int i = 0; i < s_TestUrls.Length; ++i)
        {
            var tu = s_TestUrls[i];
            if (GUILayout.Button("Start " + tu.Description, m_ButtonStyle))
            {
                StartDownload(tu);
            }
        }

        if (GUILayout.Button("Shutdown", m_ButtonStyle))
        {
            // Tracked IDs belong to the old instance, so the list is cleared before shutdown, and
            // a new instance is fetched right away for the rest of the GUI.
            m_Downloader = null;
            m_Downloads.Clear();
            HttpDownloader.Shutdown();
            m_Downloader = HttpDownloader.Get;
        }

        for (int i = 0; i < m_Downloads.Count; ++i)
        {
            DownloadStatus status;
            m_Downloader.GetStatus(m_Downloads[i], out status);
            // Skipping a zero total avoids dividing by zero. The percentage uses integer math, so
            // 1823494 of 3646988 bytes shows 50%.
            if (status.TotalBytes > 0)
            {
                GUILayout.Label(string.Format("{0}: {1}/{2} ({3}%)", m_Downloads[i], status.BytesReceived, status.TotalBytes, ((status.BytesReceived * 100) / status.TotalBytes)));
            }
        }

        GUILayout.Label(m_CompleteDownloads.ToString());
    }

    private void StartDownload(TestURL tu)
    {
        if (m_Downloader == null)
        {
            Debug.LogError("Why is m_Downloader null?!");
            m_Downloader = HttpDownloader.Get;
        }

        // The completion lambda captures the TestURL so the report can show its expected size.
        var id = m_Downloader.RequestDownload(tu.URL, GetTempFilename(), RequestFlags.None,
            (DownloadStatus status) => this.OnDownloadComplete(tu, status));

        if (m_Downloads == null)
        {
            Debug.LogError("m_Downloads is null and that's impossible");
        }
        else
        {
            m_Downloads.Add(id);
        }
    }

    private void OnDownloadComplete(TestURL tu, DownloadStatus status)
    {
        string localPath = string.Empty;
        // Falls back to the raw URL text when it cannot be turned into a local path.
        if (status.LocalURL == null)
        {
            Debug.LogError("DownloadStatus.LocalURL is null!");
        }
        else
        {
            localPath = status.LocalURL.ToString();
            try
            {
                localPath = new System.Uri(status.LocalURL).LocalPath;
            }
            catch (System.Exception e)
            {
                Debug.LogWarningFormat("Couldn't convert '{0}' from URL to path:\n{1}", status.LocalURL, e);
            }
        }

        // The ID is looked up from the remote URL instead of being captured at request time, then
        // removed from the tracked list.
        var download = m_Downloader.GetDownloadIDForURL(status.RemoteURL);
        m_CompleteDownloads.AppendFormat("\nID={0} LocalPath={1} State={2} HTTPStatus={3} InternalErrorCode={4} Received/Expected={5}/{6}",
                download, localPath, status.State, status.HttpErrorStatus, status.InternalErrorCode, status.BytesReceived, tu.Size);
        m_Downloads.Remove(download);
    }

    private void SetupGUIStyles()
    {
        if (m_ButtonStyle == null)
        {
            m_ButtonStyle = new GUIStyle(GUI.skin.button);
            UpsizeStyle(m_ButtonStyle);
        }
    }

    private static void UpsizeStyle(GUIStyle style)
    {
        // Doubles each margin and sets a 24-point font so the buttons are usable on a phone
        // screen.
        const int kScale = 2;
        style.fontSize = 24;
        style.margin.bottom *= kScale;
        style.margin.top *= kScale;
        style.margin.left *= kScale;
        style.margin.right *= kScale;
    }

    private string GetTempFilename()
    {
        string basePath;
        switch (m_DownloadLocation)
        {
            case AndroidDownloadLocation.Internal:
                basePath = AndroidHttpDownloader.InternalFilesDir;
                break;
            case AndroidDownloadLocation.External:
                basePath = AndroidHttpDownloader.ExternalFilesDir;
                break;
            default:
                return null;
        }

        // Unity's integer Random.Range excludes its maximum, so names run from 0 to 99998 and two
        // downloads may get the same name. An unknown location returns null instead of a path.
        return basePath + "/" + Random.Range(0, 99999).ToString() + ".dltest";
    }
}

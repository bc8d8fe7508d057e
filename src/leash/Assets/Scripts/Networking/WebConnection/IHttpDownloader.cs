public interface IHttpDownloader
{
    /// <summary>
    /// The returned id is the handle for Cancel, GetStatus and GetDownloadIDForURL.
    /// </summary>
    long RequestDownload(string remoteUrl, string localFile, RequestFlags flags, DownloadCallback callback);
    bool Cancel(long downloadID);
    void GetStatus(long downloadID, out DownloadStatus status);

    /// <summary>
    /// Retrieves the download id for a given URL if it is being downloaded or pending.
    /// </summary>
    /// <param name="url"></param>
    /// <returns>given url</returns>
    long GetDownloadIDForURL(string url);
}

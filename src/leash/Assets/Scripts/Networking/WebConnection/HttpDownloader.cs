/// <summary>
/// Represents the current status of a file download
/// </summary>
public struct DownloadStatus
{
    public string RemoteURL;
    public string LocalURL;
    public DownloadState State;

    public int HttpErrorStatus;
    public int InternalErrorCode;
    /// <summary>
    /// 64-bit, so sizes over 2 GB do not overflow.
    /// </summary>
    public long BytesReceived;
    public long TotalBytes;
}

/// <summary>
/// Represents the state of a file download
/// </summary>
public enum DownloadState
{
    /// <summary>
    /// Value 0, so a default DownloadStatus reports Unknown.
    /// </summary>
    Unknown,
    Failed,
    Cancelled,
    Pending,
    InProgress,
    Success,
    OutOfSpace
}

public delegate void DownloadCallback(DownloadStatus status);

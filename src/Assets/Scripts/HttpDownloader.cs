/*
 * Lazily creates one shared downloader. Shutdown disposes it and clears the reference, so the next
 * Get creates a fresh instance.
 */
using UnityEngine;

public static class HttpDownloader
{
    private static AndroidHttpDownloader s_Instance;

    public static IHttpDownloader Get
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new AndroidHttpDownloader();
            }
            return s_Instance;
        }
    }

    public static void Shutdown()
    {
        if (s_Instance != null)
        {
            s_Instance.Shutdown();
            s_Instance = null;
        }
    }

}

/*
 * Shows a remotely configured image, using the Upsight managed string named by m_UXMVariable as
 * its URL, and caches it as a PNG under the persistent data path. Awake reuses the cached file
 * when it exists and the URL saved in user keys matches. Otherwise LoadImage downloads the image
 * within a one-second limit and displays it. SaveImage then writes the file and records the URL
 * for the next comparison. Without Upsight, or with an empty URL and no matching cache, nothing
 * changes.
 */
using System.Collections;
using System.IO;
using leash.core.behaviour;
using leash.core.logging;
using UnityEngine;
using UnityEngine.UI;

public class UIUXMImage : BaseBehaviour
{
    private const float kLoadingTimeout = 1.0f;
    private const string kUXMImagePath = "UXMImage/";

    public string m_UXMVariable;
    public Image m_UXMImage;
    public GameObject m_DefaultObject;

    private UIUXMImage()
        : base(LogGroups.UI, "UIUXMImage")
    { }

    private void Awake()
    {
        if (UpsightSystemManager.IsUpsightAvailable())
        {
            string fullUrl = Upsight.getManagedString(m_UXMVariable);
            // With m_UXMVariable set to banner, this is UXMImage/banner.png combined with the
            // persistent data path.
            string filePath = Path.Combine(Samite.PersistentDataPath, string.Format("{0}{1}.png", kUXMImagePath, m_UXMVariable));

            if (PhotoUtils.IsImageLocallyStored(filePath) && !this.ShouldUpdateImage(fullUrl))
            {
                Texture2D imageToLoad = PhotoUtils.loadTexture(filePath);

                // If the cached file can't be loaded, the default object stays active and no
                // download is started.
                if (imageToLoad != null)
                {
                    Log.Info("Awake", "Load local image with URL {0}", fullUrl);
                    m_UXMImage.sprite = Sprite.Create(imageToLoad, new Rect(0, 0, imageToLoad.width, imageToLoad.height), new Vector2(0.5f, 0.5f));
                    m_DefaultObject.SetActive(false);
                }
            }
            else if (!string.IsNullOrEmpty(fullUrl))
            {
                StartCoroutine(this.LoadImage(m_UXMVariable, fullUrl));
            }
        }
    }

    private IEnumerator LoadImage(string UXMVariable, string imageURL)
    {
        m_DefaultObject.SetActive(false);
         m_UXMImage.gameObject.SetActive(false);

        WWW www = new WWW(imageURL);

        // Polls once per frame until the download finishes or about one second of frame time has
        // passed; at 60 fps that is roughly 60 frames.
        for (float fRemaining = kLoadingTimeout;
        !www.isDone && fRemaining > 0;
        fRemaining -= Time.deltaTime)
        {
            yield return null;
        }

        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            Log.Info("LoadImage", "Downloaded image with URL {0}", imageURL);
            m_UXMImage.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
            this.SaveImage(www.texture, imageURL);
        }
        else
        {
            Log.Info("LoadImage", "Failed to download image with URL {0}", imageURL);
            // On a timeout or an error, the default object is shown again while the image object
            // is still re-enabled below.
            m_DefaultObject.SetActive(true);
        }

        m_UXMImage.gameObject.SetActive(true);
    }

    private void SaveImage(Texture2D texture, string url)
    {
        if (texture != null)
        {
            string filePath = Path.Combine(Samite.PersistentDataPath, string.Format("{0}{1}.png", kUXMImagePath, m_UXMVariable));
            PhotoUtils.saveTexture(texture, filePath, false);

            ZUserKeys.SetString("LocalUXMImageURL", url);
            ZUserKeys.Save();
        }
    }

    private bool ShouldUpdateImage(string url)
    {
        // The empty default means the first check always reports a non-empty URL as needing a
        // download.
        string localURL = ZUserKeys.GetString("LocalUXMImageURL", string.Empty);
        return url != localURL;
    }
}

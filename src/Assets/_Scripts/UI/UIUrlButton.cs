/*
 * Opens a configured URL when clicked, either in an inline Android web view or through
 * Application.OpenURL.
 */
using leash.core.localization;
using leash.core.subsystems;
using UnityEngine;

public class UIUrlButton : MonoBehaviour
{
    public string m_URL;
    public bool m_FormatWithLanguage = false;
    public bool m_UsePlatformURL;
    public string m_AndroidURL;
    public string m_IOSURL;

    public bool m_ShouldUseInlineWebview = true;
    protected virtual string getAdditionalURIParameters()
    {
        return string.Empty;
    }

    private void Awake()
    {
        // Platform mode overwrites m_URL with m_AndroidURL during Awake, before any click.
        if (m_UsePlatformURL)
        {
            m_URL = m_AndroidURL;
        }

        if (m_FormatWithLanguage)
        {
            var petsLocalization = SubsystemContainerSingleton<GameSystems>.Get<leash.game.localization.IPetsLocalization>();

            if (petsLocalization != null)
            {
                string languageCode = petsLocalization.CurrentLanguageCode;

                if (languageCode == "pt")
                {
                    //Brazillian portugese uses the suffix "br"
                    languageCode = "br";
                }
                // m_URL is used as a format string: help/{0}/faq with language code pt becomes
                // help/br/faq.
                m_URL = string.Format(m_URL, languageCode);
            }
        }
    }

    public void OnClick()
    {
        URLStartCR();
    }

    private void URLStartCR()
    {
        string url = m_URL;

        string uriParams = getAdditionalURIParameters();

        if (!string.IsNullOrEmpty(uriParams))
        {
            // Parameters from subclasses are appended with the matching separator: page?a=1 plus
            // b=2 gives page?a=1&b=2, and page plus b=2 gives page?b=2.
            if (url.Contains("?"))
            {
                url += "&";
            }
            else
            {
                url += "?";
            }
            url += uriParams;
        }

        if (m_ShouldUseInlineWebview)
        {
            EtceteraAndroid.showWebView(url);
        }
        else
        {           
            Application.OpenURL(url);
        }
    }
}

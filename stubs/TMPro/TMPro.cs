// Stand-in for TextMesh Pro (TMPro: TMP_Text, TextMeshProUGUI, TMP_FontAsset): texts hold what is set; nothing is drawn.
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = string.Empty;

        [SerializeField]
        protected TMP_FontAsset m_fontAsset;

        [SerializeField]
        protected float m_fontSize = 36f;

        protected Material m_fontBaseMaterial;
        protected bool m_hasFontAssetChanged;
        protected bool m_isOverlay;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set
            {
                if (m_fontAsset != value)
                {
                    m_fontAsset = value;
                    m_hasFontAssetChanged = true;
                }
            }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public Material fontBaseMaterial
        {
            get { return m_fontBaseMaterial; }
            set { m_fontBaseMaterial = value; }
        }

        public bool isOverlay
        {
            get { return m_isOverlay; }
            set { m_isOverlay = value; }
        }

        public void SetText(string text)
        {
            this.text = text;
        }

        // As TextMesh Pro: "{0}" is replaced by the number, "{0:N}" by the number with N decimals.
        public void SetText(string text, float arg0)
        {
            if (text == null)
            {
                this.text = string.Empty;
                return;
            }
            this.text = Regex.Replace(text, @"\{0(?::(\d+))?\}", match =>
            {
                int decimals = match.Groups[1].Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
                return arg0.ToString("F" + decimals, CultureInfo.InvariantCulture);
            });
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}

/*
 * Polls a progress callback at most once every quarter second and shows the result two ways: as an
 * image fill amount and as a percentage parameter on a localized label. Setup supplies the
 * callback and zeroes the last tick time, so the first Update after Setup refreshes at once. Until
 * Setup runs, Update does nothing.
 */
using leash.core.localization.ui;
using UnityEngine;
using UnityEngine.UI;

namespace leash.game.ui
{
    public class LoadingBar : MonoBehaviour
    {
        public delegate float LoadingScreenCallback();
        private const float kBarUpdateTickTime = 0.25f;

        public Image m_Fill;
        public TMPro_LocalizedLabel m_LocLabel;
        private LoadingScreenCallback m_LoadingBarCallback;
        private float m_LastUpdateTickTime;

        public void Setup(LoadingScreenCallback callback)
        {
            m_LoadingBarCallback = callback;
            m_LastUpdateTickTime = 0f;
        }

        public void Update()
        {
            // realtimeSinceStartup is used, so the bar keeps refreshing even while Time.timeScale
            // is zero.
            if (m_LoadingBarCallback != null && Time.realtimeSinceStartup - m_LastUpdateTickTime > kBarUpdateTickTime)
            {
                m_LastUpdateTickTime = Time.realtimeSinceStartup;
                float loadingProgress = m_LoadingBarCallback();
                SetLoadingBarProgress(loadingProgress);
                if (m_LocLabel != null)
                {
                    m_LocLabel.SetParameters(new object[] { (loadingProgress * 100f).ToString("##") });
                }
            }
        }

        void SetLoadingBarProgress(float progress)
        {
            // Clamping keeps the fill within 0..1 even if the callback overshoots; for example,
            // 1.2 fills the bar fully.
            m_Fill.fillAmount = Mathf.Clamp(progress, 0, 1f);
        }
    }
}

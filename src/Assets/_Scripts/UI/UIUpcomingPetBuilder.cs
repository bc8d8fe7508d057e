/*
 * Places a sign for the next character introduction under this transform, and each Build call
 * replaces any earlier sign. Build resolves the given overall level index through the player
 * progress subsystem. It then asks for the next introduction level, passing the containing
 * chapter's last level index. UIManager's upcoming sign prefab is instantiated only when such a
 * level is found.
 */
using leash.game.progress;
using leash.core.subsystems;
using UnityEngine;
using leash.game.ui;

public class UIUpcomingPetBuilder : MonoBehaviour {

    private GameObject m_UpcomingSign;

    public void Build(int level)
    {
        if (m_UpcomingSign != null)
        {
            ZDestroy.Destroy(m_UpcomingSign);
        }

        var playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();

        LevelRuntime currentLevel = playerProgress.GetLevelFromOverallIndex(level, true);

        if (currentLevel != null)
        {
            var nextCharacterLevel = playerProgress.GetNextCharacterIntroductionLevel(level, currentLevel.ContainingChapter.LastLevelIndex);

            if (nextCharacterLevel != null)
            {
                m_UpcomingSign = Prefabber.Build(UIManager.Get.m_UpcomingSign, transform, true);

                if (m_UpcomingSign == null)
                {
                    return;
                }

                m_UpcomingSign.transform.localPosition = Vector3.zero;

                NextUnlockableCharacter sign = m_UpcomingSign.GetComponentInChildren<NextUnlockableCharacter>();

                if (sign != null)
                {
                    sign.setup(nextCharacterLevel);
                }
            }
        }
    }
}

/*
 * On each enable, fills the label with the "#LevelParameter" string using the selected level's
 * one-based number, so index 0 shows 1.
 */
using leash.core.subsystems;
using leash.game.localization;

public class FormatWithLevelNumber : UnityEngine.MonoBehaviour {

    const string kStringKey = "#LevelParameter";
    public ZText text;

    void OnEnable()
    {
        text.text = PetsLocalization.Get(
              "strings"
            , kStringKey
            , (SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>().SelectedLevelRuntime.OverallLevelIndex + 1)
        );
    }
}

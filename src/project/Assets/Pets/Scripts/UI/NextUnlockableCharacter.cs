/*
 * A UI widget that shows the pet introduced in a given level: its localized name, the level number
 * where it unlocks, and its portrait. setup turns input on and calls Show, which fills the labels
 * and portrait and decides whether the widget can be tapped. It can be tapped only while the
 * player's furthest unlocked level does not come after that level. Input is also switched by
 * DisableInputEvent and EnableInputEvent, whose listeners are added in OnEnable and removed in
 * OnDisable. A tap queues an upcoming-pet popup built from the stored popup image and a per-pet
 * dialog key.
 */
using UnityEngine;

using leash.core.localization;
using leash.game.localization;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.progress;
using leash.game.ui;

public class NextUnlockableCharacter : MonoBehaviour
{
    public SpriteRenderer m_CharacterPortrait;
    public TMPro_LocalizedLabel m_NameText;
    public TMPro_LocalizedLabel m_LevelText;

    private string m_PetName = string.Empty;
    private Sprite m_CharacterPopupImage = null;
    private int m_PetUnlockLevel = 0;
    public GameObject m_ActiveRoot;

    private bool m_Clickable = false;
    private bool m_InputEnabled = false;

    ZEventBank m_EventBank = null;

    /// <summary>
    /// Sets input on before Show, so a DisableInputEvent received earlier no longer blocks taps
    /// after setup.
    /// </summary>
    public void setup(LevelRuntime levelRuntime)
    {
        m_InputEnabled = true;
        Show (levelRuntime);
    }

    public void OnEnable() 
    {
        m_EventBank = new ZEventBank( ZEventBank.Listener<DisableInputEvent>(OnInputDisabled),
                                      ZEventBank.Listener<EnableInputEvent>(OnInputEnabled) );
    }

    public void OnDisable()
    {
        if ( m_EventBank != null )
        {
            m_EventBank.RemoveAll();
            m_EventBank = null;
        }
    }

    public void OnInputDisabled(DisableInputEvent e)
    {
        m_InputEnabled = false;
    }
    
    public void OnInputEnabled(EnableInputEvent e)
    {
        m_InputEnabled = true;
    }

    public void OnClick()
    {
        // The UI subsystem is fetched before the checks; a null result passes the FTUE test, so
        // taps still open the popup without it.
        IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();

        if(m_InputEnabled && m_Clickable)
        {
            if(ui == null || !ui.isInFTUE())
            {
                // The key is built from the pet name, e.g. name Cat gives "#Pet_Tap_Text_Cat".
                string dialogString = "#Pet_Tap_Text_" + m_PetName;

                if(UIPopupManager.Instance != null)
                {
                    var popup = UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.UpcomingPetPopup);

                    if (popup != null)
                    {
                        UIUpcomingPetPopup customPopup = popup.GetComponent<UIUpcomingPetPopup>();

                        if (customPopup != null)
                        {
                            // m_CharacterPopupImage stays null if the level had no map node
                            // sprite, and Init receives that null.
                            customPopup.Init(m_CharacterPopupImage, dialogString);
                        }
                    }
                    UIGlobal.setActiveSafe(popup, true);
                }
            }
        }
    }

    private void Show(LevelRuntime levelRuntime)
    {
       
        // Reset first so a null levelRuntime leaves the widget unclickable, with m_ActiveRoot
        // hidden and the whole object deactivated.
        m_Clickable = false;

       if (levelRuntime != null)
        {
            m_PetName = levelRuntime.Tuning.CharacterIntroducedInLevel;
            // The index is shifted by one for display, e.g. overall index 9 is shown as level 10.
            m_PetUnlockLevel = levelRuntime.OverallLevelIndex + 1;

            // Setup Texts
            SetCharacterNameText();
            SetCharacterLevelText();
            SetCharacterPortrait(levelRuntime);

            var progress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
            LevelRuntime maxProgressLevel = progress.GetFurthestUnlockedLevel();

            // Example: furthest unlocked index 12 and this level 15 gives 12 <= 15, so clickable;
            // furthest 20 gives false and m_ActiveRoot is hidden.
            m_Clickable = maxProgressLevel.OverallLevelIndex <= levelRuntime.OverallLevelIndex;
        }

        UIGlobal.setActiveSafe(m_ActiveRoot,  m_Clickable);
        UIGlobal.setActiveSafe(gameObject, (levelRuntime != null));
        
    }

    private void SetCharacterLevelText()
    {
        if(m_LevelText != null)
        {
            m_LevelText.SetParameters(m_PetUnlockLevel);
        }
    }

    private void SetCharacterNameText()
    {
        if(m_NameText != null)
        {
            // Name key taken from the "strings" table, e.g. Cat gives "#Pet_Cat_Name".
            m_NameText.LocalizedString = PetsLocalization.CreateLocString("strings", "#Pet_" + m_PetName + "_Name");
        }
    }

    private void SetCharacterPortrait(LevelRuntime levelRuntime)
    {   
        // With no upcoming sprite, both the portrait and the popup image keep their earlier
        // values.
        if (levelRuntime == null || levelRuntime.SceneResources.m_UpcomingPetSprite == null)
		{
			return;
		}

        m_CharacterPortrait.sprite = levelRuntime.SceneResources.m_UpcomingPetSprite;

        // The popup image is set only when a map node sprite exists; otherwise it keeps its
        // previous value.
        if(levelRuntime.SceneResources.m_MapNodeSprite == null)
		{
			return;
		}
        m_CharacterPopupImage = levelRuntime.SceneResources.m_MapNodeSprite;
    }
}

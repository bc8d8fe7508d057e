using UnityEngine;
using UnityEngine.UI;

using leash.core.logging;
using leash.core.subsystems;
using leash.game.progress;

/// <summary>
/// A level's stop on the saga map (or on the Orange Throne map): shows whether the level is locked,
/// completed (with its stars) or the one to play, and opens the level when tapped.
/// </summary>
public class MapNode : MonoBehaviour
{
	public enum eState
	{
		locked,
		unlocked,
		active,
		orangeThroneComplete,
	}

	public enum eTransitionType
	{
		none,
		presentStars,
		unlockVFX,
		orangeThroneComplete,
		orangeThroneFail,
		orangeThroneUnlock,
		orangeThroneAppear,
	}

	public bool m_IsViralGate;
	public Button m_Button;
	public Animator m_Animator;
	public Image m_ColorAnimatedImage;
	public Transform m_PortraitLocator;
	public Text m_LevelLabel;
	public GameObject m_LockedObject;
	public GameObject m_UnlockedObject;
	public GameObject m_ActiveObject;
	public GameObject m_CompleteObject;
	public GameObject[] m_Stars;
	public GameObject m_FtueArrow;
	public GameObject m_AwardVFX;

	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Map, "MapNode");

	private LevelRuntime m_Level;
	private bool m_IsOrangeThrone;

	public eState CurrentState { get; private set; }
	public LevelRuntime Level { get { return m_Level; } }
	public bool isViralGate { get { return m_IsViralGate; } }
	public Transform PortraitLocator { get { return m_PortraitLocator != null ? m_PortraitLocator : transform; } }

	private void Awake()
	{
		if (m_Button != null)
		{
			m_Button.onClick.AddListener(OnPressed);
		}
	}

	// A press: the map under a popup takes none, as its chest, Max and the fetch ball refuse one.
	private void OnPressed()
	{
		if (!Singleton<leash.game.ui.UIPopupManager>.Instance.IsPopupShowing())
		{
			GoToLevel();
		}
	}

	// Sets the node up for a saga level.
	public void Set(int levelIndex)
	{
		IPlayerProgress progress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
		Set(levelIndex, progress.GetLevelFromOverallIndex(levelIndex, false), false);
	}

	// Sets the node up for a level; its state follows the player's progress (or the event's).
	public void Set(int levelIndex, LevelRuntime level, bool isOrangeThrone)
	{
		m_Level = level;
		m_IsOrangeThrone = isOrangeThrone;

		if (m_LevelLabel != null)
		{
			m_LevelLabel.text = (levelIndex + 1).ToString();
		}

		if (level == null)
		{
			s_Log.Warning("Set", "No level for node {0}.", levelIndex);
			SetState(eState.locked);
			return;
		}

		int reached;
		if (isOrangeThrone)
		{
			reached = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>().LevelsCompleted;
			SetState(levelIndex < reached ? eState.orangeThroneComplete : (levelIndex == reached ? eState.active : eState.locked));
			return;
		}

		reached = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetFurthestUnlockedLevel().OverallLevelIndex;
		if (m_IsViralGate)
		{
			ChapterRuntime chapter = level.ContainingChapter;
			bool gateOpen = chapter.GatePassed;
			SetState(gateOpen ? eState.unlocked : (level.HasProgress ? eState.active : eState.locked));
			return;
		}

		SetState(level.OverallLevelIndex < reached || (level.OverallLevelIndex == reached && level.HasProgress)
			? eState.unlocked
			: (level.OverallLevelIndex == reached ? eState.active : eState.locked));
	}

	public void SetState(eState state, eTransitionType transition = eTransitionType.none)
	{
		CurrentState = state;

		SetActive(m_LockedObject, state == eState.locked);
		SetActive(m_UnlockedObject, state == eState.unlocked);
		SetActive(m_ActiveObject, state == eState.active);
		SetActive(m_CompleteObject, state == eState.orangeThroneComplete);

		int stars = (m_Level != null && state == eState.unlocked) ? m_Level.Stars : 0;
		if (m_Stars != null)
		{
			for (int i = 0; i < m_Stars.Length; ++i)
			{
				SetActive(m_Stars[i], i < stars);
			}
		}

		if (transition != eTransitionType.none && m_Animator != null)
		{
			m_Animator.SetTrigger(transition.ToString());
		}
	}

	// Opens the level: the pre-round popup of a level the player has reached, the gate popup of a gate.
	public void GoToLevel()
	{
		if (m_Level == null || CurrentState == eState.locked || CurrentState == eState.orangeThroneComplete)
		{
			return;
		}

		if (SagaMap.Get != null && !SagaMap.Get.GetNodesClickable())
		{
			return;
		}

		if (m_IsOrangeThrone && OrangeThroneMap.Instance != null && !OrangeThroneMap.Instance.GetNodesClickable())
		{
			return;
		}

		if (UIManager.Get == null)
		{
			s_Log.Warning("GoToLevel", "No UIManager to open level {0}.", m_Level.OverallLevelIndex);
			return;
		}

		UIManager.Get.GoLevel(m_Level, m_IsViralGate, true);
	}

	public void SetAlpha(float alpha)
	{
		foreach (Image image in GetComponentsInChildren<Image>())
		{
			Color color = image.color;
			color.a = alpha;
			image.color = color;
		}
	}

	public void ShowFtueArrow(bool show)
	{
		SetActive(m_FtueArrow, show);
	}

	public void StartAwardVFX()
	{
		SetActive(m_AwardVFX, true);
	}

	public void StopAwardVFX()
	{
		SetActive(m_AwardVFX, false);
	}

	private static void SetActive(GameObject go, bool active)
	{
		if (go != null)
		{
			go.SetActive(active);
		}
	}
}

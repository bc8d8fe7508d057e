/*
 * Runs the fail screen after a lost puzzle round. Start fills in the character's loss art and a
 * random loss line, shows the lives state and, on orange-throne event levels, shows a chapter
 * progress strip in place of the usual layout. Closing goes through DoCloseBehavior, which rolls
 * back a quit, does nothing extra after Retry has set m_Retry, and otherwise finalizes the round
 * and returns to the map. A SendGiftEvent listener is added in Start and removed on close, and it
 * keeps isGifiting current so that closing and ordinary retry wait while gifting.
 */
using UnityEngine;
using leash.core.subsystems;
using leash.game.ui;
using leash.game.progress;
using leash.game;
using TMPro;
using leash.game.localization;
using UnityEngine.UI;
using core.dialog;

public class UIPostGameFail : UILeashDialogWithPause
{
	public GameObject m_LostLifeText;
	public GameObject m_InfiniteLives;
	public UnityEngine.UI.Image m_CharacterImage;
	public TextMeshProUGUI m_CharacterText;
	public GameObject m_Powerups;

	// Set this value
	public bool	m_Retry;
	public GameObject m_HardLevelObject;
	public GameObject m_OrangeThrone;
	public GameObject m_Stars;
	public GameObject m_Heart;
	public UIOrangeThronePregameProgress[] m_OrangeThroneProgressNodes;
	public GameObject m_RetryButton;
	public GameObject m_SnowballWonText;
	
	
	private bool m_HardLevel;
	
	public override void Start()
	{
		IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
		LevelRuntime runtime = gameManager.SelectedLevelRuntime;
		
		this.m_CharacterImage.sprite = runtime.SceneResources.m_CharacterSpriteLoss;
		// Random.Range with int arguments excludes the upper bound, so ran is an index from 0 to
		// Count-1.
		int ran = UnityEngine.Random.Range(0, runtime.SceneResources.m_CharacterSpriteLossText.Count);
		string key = runtime.SceneResources.m_CharacterSpriteLossText [ran];
		m_CharacterText.text = PetsLocalization.Get("strings", key);
		// Falls back to the normal character material when no loss-specific material is assigned.
		m_CharacterImage.material = (runtime.SceneResources.m_CharacterSpriteMaterialLoss != null) ? runtime.SceneResources.m_CharacterSpriteMaterialLoss : runtime.SceneResources.m_CharacterSpriteMaterial;
        PlayFailAnim();
		base.Start ();
		m_HardLevel = runtime.Tuning.IsHardLevel;
		if (m_HardLevel && m_HardLevelObject != null)
		{
			m_HardLevelObject.SetActive(true);
		}
		
		
		// On event levels the retry button is hidden, and the progress strip replaces the stars,
		// lives and powerup areas.
		if (runtime.IsOrangeThroneEventLevel)
		{
			m_OrangeThrone.SetActive(true);
			m_Powerups.SetActive(false);
			m_Stars.SetActive(false);
			m_LostLifeText.SetActive(false);
			m_Heart.SetActive(false);
			//is it our last level in the chapter?
			if (runtime.IsLastLevelInChapter)
			{
				m_CharacterText.gameObject.SetActive(false);
				m_SnowballWonText.SetActive(true);
			}
			else
			{
				m_SnowballWonText.SetActive(false);
			}
			
			
			m_RetryButton.SetActive(false);
			int levelNum = gameManager.SelectedLevelRuntime.OverallLevelIndex;
			// Nodes before the current level are marked PastLevel, the current one Failed, and
			// later ones keep their state; for example, levelNum 2 gives nodes 0-1 PastLevel and
			// node 2 Failed. SetLevel labels each node 1-based.
			for(int x=0; x < m_OrangeThroneProgressNodes.Length; x++)
			{
				//Light up the progress nodes that have already been completed
				if (levelNum == x)
				{
					m_OrangeThroneProgressNodes[x].SetState(UIOrangeThronePregameProgress.ProgressState.Failed);
				}
				else if (levelNum > x)
				{
					m_OrangeThroneProgressNodes[x].SetState(UIOrangeThronePregameProgress.ProgressState.PastLevel);
				}
				m_OrangeThroneProgressNodes[x].SetLevel(x+1);
			}
		}

		ZEventSystem.AddListener<SendGiftEvent>(OnSendGiftEvent);
	}


	public void SetPowerupButtonsEnabled( bool isEnabled )
	{
		if( m_Powerups != null )
		{
			m_Powerups.SetActive( isEnabled );
		}
	}

	/// <summary>
	/// Mirrors the last SendGiftEvent; while it is true, CloseDialog and the non-event Retry path
	/// do nothing.
	/// </summary>
	private bool isGifiting = false;

	public override void CloseDialog()
	{
		if(!isGifiting)
		{
			base.CloseDialog();
		}
	}

	public override bool DoCloseBehavior()
	{
		ZEventSystem.RemoveListener<SendGiftEvent>(OnSendGiftEvent);


		if(Puzzle.get.progressEvent.m_RoundResult == PuzzleProgressEvent.RoundResult.Quit)
		{
			Puzzle.get.RestoreRoundResultToPreRetry();
		}
		else if (!m_Retry)
		{
			Puzzle.get.FinalizeRound();
			Puzzle.get.PostGame(Puzzle.PostGameAction.ReturnToMap);
		}
		return base.DoCloseBehavior();
	}

	/// <summary>
	/// Resets the event progress, then calls the base CloseDialog directly, so the gifting guard in
	/// this class's override does not apply.
	/// </summary>
	public void OnOrangeThroneFailure()
	{
		IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
		
		orangeThroneSystem.ResetToBeginning();
		
		base.CloseDialog ();
	}

	public void Retry( )
	{
		IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
		// Event levels are not retried in place: progress resets to the start and the puzzle
		// quits, and this path skips the gifting check.
		if (gameManager.SelectedLevelRuntime.IsOrangeThroneEventLevel)
		{
			IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
		
			orangeThroneSystem.ResetToBeginning();
			//close puzzle map will start where we left off
			Puzzle.get.PuzzleQuit ();	
			return;
		}
		if(!isGifiting)
		{
			// Set before PuzzleRetry so that DoCloseBehavior skips finalizing and returning to the
			// map.
			m_Retry = true;
			Puzzle.get.PuzzleRetry();
		}
	}

	/// <summary>
	/// Shows exactly one of the infinite-lives and lost-life objects, depending on whether
	/// unlimited lives were purchased.
	/// </summary>
	void PlayFailAnim()
	{
        IPlayerLives playerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
		bool isInfiniteLivesEnabled = playerLives.HasPurchasedUnlimitedLives;
		UIGlobal.setActiveSafe(m_InfiniteLives, isInfiniteLivesEnabled);
		UIGlobal.setActiveSafe(m_LostLifeText, !isInfiniteLivesEnabled);	
	}

	void OnSendGiftEvent(SendGiftEvent e)
	{
		isGifiting = e.isGifting;
	}
}

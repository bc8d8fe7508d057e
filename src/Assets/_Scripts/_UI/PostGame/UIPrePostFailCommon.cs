/*
 * Base dialog shared by the pre-game, success and fail screens. Awake picks the mode from the
 * current puzzle and shows m_PreGame only in pregame mode, and OnDisable stops the point-tally
 * sound.
 */
using UnityEngine;
using leash.core.subsystems;
using Assets.Pets.Scripts;
using leash.game.ui;
using leash.game.localization;
using leash.core.localization;
using leash.core.localization.ui;

public class UIPrePostFailCommon: UILeashDialog
{
	public enum eMode{pregame=0, success=1, fail=2};
	public eMode mode{ get; private set; }
	public bool isRetry{ get; private set; }

	public GameObject m_PreGame;
	public TMPro_LocalizedLabel m_scoreText;
	public TMPro_LocalizedLabel m_scoreTitle;

	protected UIPrePostFailCommon()
		: base( "UIPrePostFailCommon" )
	{}

	protected virtual void Awake()
	{
		// No puzzle, or a retry, means pregame, and isRetry is true only when a puzzle exists;
		// otherwise goalAchieved selects success or fail.
		if( Puzzle.get == null || Puzzle.get.isRetry )
		{
			mode = eMode.pregame;
			isRetry = Puzzle.get != null;
		}
		else
		{
			mode = Puzzle.get.progressEvent.goalAchieved ? eMode.success : eMode.fail;
		}

		UIGlobal.setActiveSafe( m_PreGame, mode == eMode.pregame );
	}

	protected virtual void OnDisable()
	{
		IAudioManager audio = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager> ();
		audio.StopSFX ("ui_point_tally", 0.2f);
	}
}

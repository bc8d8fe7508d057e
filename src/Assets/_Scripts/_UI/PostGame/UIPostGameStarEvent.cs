/*
 * Event carrying a post-game stage (create, start or stop) and a star count.
 */
using UnityEngine;

public class UIPostGameStarEvent : ZGameEvent
{
	public enum state
	{
		PostGameCreate,
		PostGameStart,
		PostGameStop
	};

	public UIPostGameStarEvent( state s, int StarCount )
	{
		curState = s;
		nStarCount = StarCount;
	}

	public state curState;

	public int nStarCount;
}

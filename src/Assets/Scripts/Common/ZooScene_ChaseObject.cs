/*
 * Holds a chase object's state, rank, level index and deadline. A new instance starts Inactive,
 * and the copy constructor copies all four fields.
 */
using UnityEngine;

using Boomlagoon.JSON;
using System ;

public class ChaseObjectInfo
{
	public ChaseObjectState State;
	public int Rank;
	public int LevelIndex;
	public System.DateTime Deadline;
	
	public ChaseObjectInfo()
	{
		State = ChaseObjectState.Inactive;
	}
	
	public ChaseObjectInfo(ChaseObjectInfo copy)
	{
		this.State = copy.State;
		this.Rank = copy.Rank;
		this.LevelIndex = copy.LevelIndex;
		this.Deadline = copy.Deadline;
	}
}

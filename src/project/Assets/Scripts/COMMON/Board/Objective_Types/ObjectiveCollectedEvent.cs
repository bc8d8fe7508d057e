/// <summary>
/// Event that carries an objective type with its required count, total collected count and the
/// amount collected this round, each taken from the constructor.
/// </summary>
public class ObjectiveCollectedEvent : ZGameEvent
{
	public Objective.Types m_ObjectiveType;
	
	public int m_RequiredCount;

	public int m_CollectedCount;

	public int m_CollectedThisRound;

	public ObjectiveCollectedEvent( Objective.Types type, int required, int collected, int collectedThisRound )
	{
		m_ObjectiveType = type;
		m_RequiredCount = required;
		m_CollectedCount = collected;
		m_CollectedThisRound = collectedThisRound;
	}
}

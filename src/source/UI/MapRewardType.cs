/// <summary>
/// The map a reward chest sits on.
/// </summary>
public enum MapRewardType
{
	SagaMap,
	OrangeThroneMap,
	RoadsideReward
}

/// <summary>
/// The board's match prefabs under their first names: the clock pieces, clockwise 1 to 3 and counter-clockwise
/// 1 to 3, are the level set's P1 to P6 clocks, so a clock is any prefab type from ClockCW_1 to ClockCCW_3.
/// </summary>
public static class BoardMatchPrefab
{
	public static class PrefabType
	{
		public const CommonLevelSetRes.ePrefabTypes ClockCW_1 = CommonLevelSetRes.ePrefabTypes.P1_Clock;
		public const CommonLevelSetRes.ePrefabTypes ClockCCW_3 = CommonLevelSetRes.ePrefabTypes.P6_Clock;
	}
}

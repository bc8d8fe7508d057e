/// <summary>
/// Where a map zone is in its download and load: MapZoneRuntimeData moves it along.
/// </summary>
public enum LoadingState
{
	Unloaded,
	Downloading,
	Loading,
	Loaded,
}

/*
 * Defines the ad group options and the locations where ads can appear.
 */
using leash.core.av;
using leash.core.subsystems;

public enum AdGroup
{
    DisableAds,
    InternalAds,
    DisableBannerAds,
    EnableAds,
    ControlGroup
}

public enum AdLocation
{
    /// <summary>
    /// Explicitly zero, so a default-initialized AdLocation reads as Unknown.
    /// </summary>
    Unknown = 0,
    SagaMap,
    NoMoreLives,
    CoinStore,
    RoundStart,
    RoundEnd,
}

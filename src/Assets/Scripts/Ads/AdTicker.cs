using leash.core.av;
using leash.core.subsystems;

public enum AdGroup
{
    DisableAds,
    InternalAds,
    DisableBannerAds,
    EnableAds
}

public enum AdLocation
{
    Unknown = 0,
    SagaMap,
    NoMoreLives,
    CoinStore,
    RoundStart,
    RoundEnd,
}

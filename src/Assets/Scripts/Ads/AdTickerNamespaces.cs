// Namespaces that the using directives of AdTicker.cs and BannerAdTicker.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.av
{
}

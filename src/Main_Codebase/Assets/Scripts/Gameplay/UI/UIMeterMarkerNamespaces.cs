// Namespaces that the using directives of UIMeterMarker.cs and UINetworkLost.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.app
{
}

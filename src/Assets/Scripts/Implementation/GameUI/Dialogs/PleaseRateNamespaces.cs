// Namespaces that the using directives of PleaseRate.cs and UIPrefabber.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.platform.billing
{
}

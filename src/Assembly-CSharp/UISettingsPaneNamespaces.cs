// Namespaces that the using directives of UISettingsPane.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.audio
{
}
namespace leash.core.common
{
}
namespace leash.core.scripting
{
}

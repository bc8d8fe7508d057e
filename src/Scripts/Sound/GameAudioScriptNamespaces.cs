// Namespaces that the using directives of GameAudioScript.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.diagnostic
{
}

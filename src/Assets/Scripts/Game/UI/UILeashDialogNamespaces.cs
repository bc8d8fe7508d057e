// Namespaces that the using directives of UILeashDialog.cs name: nothing else declares them, and nothing in them is used.
namespace Assets.Scripts.Game.Debug
{
}

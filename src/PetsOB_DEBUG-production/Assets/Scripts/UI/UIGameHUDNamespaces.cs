// Namespaces that the using directives of UIGameHUD.cs name: nothing else declares them, and nothing in them is used.
namespace Assets.Pets.Scripts.Puzzle.AutoPlay
{
}
namespace zUnityExtension
{
}

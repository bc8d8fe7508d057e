// Namespaces that the using directives of UnityUIUtility.cs name: nothing else declares them, and nothing in them is used.
namespace leash.game.agenda
{
}
namespace MobileRecursion.UI.Tweens
{
}

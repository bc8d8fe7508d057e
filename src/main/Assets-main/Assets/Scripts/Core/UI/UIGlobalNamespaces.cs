// Namespaces that the using directives of UIGlobal.cs name: nothing else declares them, and nothing in them is used.
namespace Assets.Scripts.Core.Assetbundles
{
}
namespace Assets.Scripts.Core.Util
{
}
namespace Game.Movement
{
}
namespace leash.core.util.@string
{
}
namespace leash.core.util.exttensions.MonoBehaviour
{
}
namespace Provider.Gleam.Scripts
{
}

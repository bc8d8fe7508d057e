// Namespaces that the using directives of DooberSpawner.cs, PauseMenu.cs and UIOrangeThronePreround.cs name: nothing else declares them, and nothing in them is used.
namespace Assets.Scripts.Model
{
}
namespace Puzzler
{
}

// Namespaces that the using directives of PropListener.cs name: nothing else declares them, and nothing in them is used.
namespace Assets.Pets.Scripts.GameData
{
}

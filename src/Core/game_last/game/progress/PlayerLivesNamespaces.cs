// Namespaces that the using directives of PlayerLives.cs name: nothing else declares them, and nothing in them is used.
namespace com.ea.pets.model.Types
{
}

// Namespaces that the using directives of MapCharacter.cs name: nothing else declares them, and nothing in them is used.
namespace eInput
{
}

// Namespaces that the using directives of BoardGenerator.cs name: nothing else declares them, and nothing in them is used.
namespace AIs
{
}
namespace com.ea.pets.model.types.exception
{
}

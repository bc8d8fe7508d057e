// Namespaces that the using directives of PuzzleLevelGameRes.cs name: nothing else declares them, and nothing in them is used.
namespace gamelib.pets.types
{
}

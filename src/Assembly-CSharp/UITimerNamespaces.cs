// Namespaces that the using directives of PuzzlePiece.cs and UITimer.cs name: nothing else declares them, and nothing in them is used.
namespace leash.core.serialization
{
}

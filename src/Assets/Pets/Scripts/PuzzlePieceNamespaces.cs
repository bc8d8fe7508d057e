// Namespaces that the using directives of PuzzlePiece.cs name: nothing else declares them, and nothing in them is used.
namespace Pets
{
}

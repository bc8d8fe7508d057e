// Namespaces that the using directives of SPColorBomb.cs and SpecialPiece.cs name: nothing else declares them, and nothing in them is used.
namespace iAP
{
}

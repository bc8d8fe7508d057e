// Namespaces that the using directives of SpecialPiece.cs name: nothing else declares them, and nothing in them is used.
namespace com.ea.iphone
{
}
namespace PrefabberTools
{
}

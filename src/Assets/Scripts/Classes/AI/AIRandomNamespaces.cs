// Namespaces that the using directives of AIRandom.cs and AIWeights.cs name: nothing else declares them, and nothing in them is used.
namespace PuzzleFish
{
}

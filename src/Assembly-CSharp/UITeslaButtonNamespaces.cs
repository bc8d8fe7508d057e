// Namespaces that the using directives of DynamicDifficultySeeds.cs and UITeslaButton.cs name: nothing else declares them, and nothing in them is used.
namespace com.ea.pelberix.antelope.unity
{
}
namespace leash.core.path.movement
{
}

// Namespaces that the using directives of ZUserKeys.cs name: nothing else declares them, and nothing in them is used.
namespace com.ea.pets.addressables
{
}
namespace com.ea.pets.model.decoration
{
}
namespace com.ea.pets.model.modes
{
}
namespace com.ea.pets.model.nonreward
{
}
namespace com.ea.pets.model.reward
{
}
namespace com.ea.pets.model.serialization
{
}
namespace com.ea.pets.model.user
{
}
namespace com.ea.pets.util
{
}
namespace PetRescue.POJO.Serializer
{
}

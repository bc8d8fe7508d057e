// Namespaces that the using directives of UICharacterUnlockDialog.cs and UINoMoreLivesPopupNew.cs name: nothing else declares them, and nothing in them is used.
namespace equip
{
}

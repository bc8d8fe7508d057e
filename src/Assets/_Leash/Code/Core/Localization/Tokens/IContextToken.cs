/*
 * Token that adds a string key, TokenKey, on top of IToken.
 */
namespace leash.core.localization.tokens
{
	public interface IContextToken : IToken
	{
		string TokenKey { get; }
	}
}

namespace leash.core.localization.tokens
{
	/// <summary>
	/// Represents a token that can be evaluated with a static.
	/// IToken is intended as a flag that identifies an argument
	/// as representing process to re-format the argument
	/// into a readable output.
	/// Implementations should override ToString to specify static.
	/// </summary>
	public interface IToken
	{
		/// <summary>
		/// object.ToString already satisfies this member, so a class compiles without overriding
		/// it.
		/// </summary>
		string ToString();
	}
}

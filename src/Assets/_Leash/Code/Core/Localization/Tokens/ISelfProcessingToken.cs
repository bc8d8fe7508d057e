namespace leash.core.localization.tokens
{
	/// <summary>
	/// Represents a token that can be replaced by a string without the need to passed in a contexts object
	/// to the replace method.
	/// </summary>
	public interface ISelfProcessingToken : IToken
	{
		/// <summary>
		/// Receives both contexts and parameters and returns the replacement text.
		/// </summary>
		string Process(TokenContextCollection contexts, object[] parameters);
	}
}

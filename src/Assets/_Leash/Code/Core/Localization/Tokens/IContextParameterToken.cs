namespace leash.core.localization.tokens
{
	/// <summary>
	/// Token in a format string that is passed to the replacement method. It will be
	/// replaced by the corresponding indexed parameter; however, if there are not enough parameters provided,
	/// it will look for the corresponding token to process from a collection of tokensContexts.
	/// </summary>
	public interface IContextParameterToken : IToken, IContextToken
	{
		/// <summary>
		/// Index into the parameters array; with two parameters, index 2 falls back to TokenKey.
		/// </summary>
		int ParameterIndex { get; }
	}
}

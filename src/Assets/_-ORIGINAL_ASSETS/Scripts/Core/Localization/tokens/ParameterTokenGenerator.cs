using System.Globalization;

namespace leash.core.localization.tokens
{
	/// <summary>
	/// Makes a ParameterToken of a token that is a parameter index ("0" of "{0}").
	/// </summary>
	public class ParameterTokenGenerator : TokenGenerator
	{
		public override IToken GenerateToken(string token, string tableName)
		{
			int index;
			if (int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out index))
			{
				return new ParameterToken(index);
			}
			return null;
		}
	}
}

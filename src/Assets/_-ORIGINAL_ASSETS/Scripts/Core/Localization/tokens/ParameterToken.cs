namespace leash.core.localization.tokens
{
	/// <summary>
	/// A "{n}" token of a string: replaced by the n-th parameter that the string is processed with, through the
	/// handler that a token context registers for the key kTokenKey.
	/// </summary>
	public class ParameterToken : IContextParameterToken
	{
		public const string kTokenKey = "Parameter";

		private readonly int m_ParameterIndex;

		public ParameterToken(int parameterIndex)
		{
			m_ParameterIndex = parameterIndex;
		}

		public int ParameterIndex
		{
			get { return m_ParameterIndex; }
		}

		public string TokenKey
		{
			get { return kTokenKey; }
		}

		public override string ToString()
		{
			return LocUtils.kCurlyBraceOpen + m_ParameterIndex.ToString() + LocUtils.kCurlyBraceClose;
		}
	}
}

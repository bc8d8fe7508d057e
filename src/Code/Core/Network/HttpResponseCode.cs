namespace leash.core.network
{
	/// <summary>
	/// The HTTP status codes the game server's answers are checked against.
	/// </summary>
	public static class HttpResponseCode
	{
		public static class HttpStatusCode
		{
			public const int None = 0;
			public const int OK = 200;
			public const int BadRequest = 400;
			public const int NotAuthenticated = 401;
			public const int EntityNotFound = 404;
			public const int Conflict = 409;
			public const int ServerError = 500;
		}
	}
}

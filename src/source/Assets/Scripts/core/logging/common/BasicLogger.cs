namespace leash.core.logging
{
	/// <summary>
	/// This is a generic base class for forwarding log events to an external service.
	/// </summary>
	public abstract class BasicLogger
	{
        /// <summary>
        /// The constructor is protected, so only subclasses can be created.
        /// </summary>
        protected BasicLogger()
		{
        }

        public void SetUserID(string userID)
        {

        }

        public void SetEnv(string env)
		{

		}
  }
}

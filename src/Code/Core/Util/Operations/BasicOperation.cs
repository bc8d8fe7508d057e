namespace leash.core.util.operations
{
	/// <summary>
	/// An operation that a subclass starts and ends with HandleCompleted. Completed is raised once;
	/// a cancelled operation raises it no more.
	/// </summary>
	public abstract class BasicOperation : IOperation
	{
		public event CompletedCallback Completed;

		public virtual void Start()
		{
			m_Running = true;
			m_Cancelled = false;
		}

		public virtual void Cancel()
		{
			m_Running = false;
			m_Cancelled = true;
		}

		protected void HandleCompleted( bool success )
		{
			if ( m_Cancelled || !m_Running )
			{
				return;
			}

			m_Running = false;
			CompletedCallback completed = Completed;
			if ( completed != null )
			{
				completed( success );
			}
		}

		private bool m_Running;
		private bool m_Cancelled;
	}
}

using System.Collections.Generic;

namespace leash.core.util.operations
{
	/// <summary>
	/// Runs operations one after the other, in the order they were added, once started.
	/// </summary>
	public class OperationQueue
	{
		public void AddOperation( IOperation operation )
		{
			m_Queue.Enqueue( operation );
			RunNext();
		}

		public void Start()
		{
			m_Started = true;
			RunNext();
		}

		/// <summary>
		/// Cancels the running operation, drops the queued ones and stops.
		/// </summary>
		public void Cancel()
		{
			m_Started = false;
			m_Queue.Clear();

			IOperation current = m_Current;
			m_Current = null;
			if ( current != null )
			{
				current.Completed -= HandleCurrentCompleted;
				current.Cancel();
			}
		}

		private void RunNext()
		{
			if ( !m_Started || m_Current != null || m_Queue.Count == 0 )
			{
				return;
			}

			m_Current = m_Queue.Dequeue();
			m_Current.Completed += HandleCurrentCompleted;
			m_Current.Start();
		}

		private void HandleCurrentCompleted( bool success )
		{
			if ( m_Current != null )
			{
				m_Current.Completed -= HandleCurrentCompleted;
				m_Current = null;
			}
			RunNext();
		}

		private readonly Queue<IOperation> m_Queue = new Queue<IOperation>();
		private IOperation m_Current;
		private bool m_Started;
	}
}

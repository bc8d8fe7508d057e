using System.Collections.Generic;

namespace leash.core.util.operations
{
	/// <summary>
	/// Runs its operations side by side; completes when all have, successfully if all did.
	/// </summary>
	public class MultiOperation : BasicOperation
	{
		public void AddOperation( IOperation operation )
		{
			m_Operations.Add( operation );
		}

		public override void Start()
		{
			base.Start();

			m_Pending = m_Operations.Count;
			m_Success = true;
			if ( m_Pending == 0 )
			{
				HandleCompleted( true );
				return;
			}

			for ( int i = 0; i < m_Operations.Count; i++ )
			{
				m_Operations[i].Completed += HandleOperationCompleted;
			}
			// Copy: an operation may complete within Start.
			List<IOperation> operations = new List<IOperation>( m_Operations );
			for ( int i = 0; i < operations.Count; i++ )
			{
				operations[i].Start();
			}
		}

		public override void Cancel()
		{
			base.Cancel();
			for ( int i = 0; i < m_Operations.Count; i++ )
			{
				m_Operations[i].Completed -= HandleOperationCompleted;
				m_Operations[i].Cancel();
			}
		}

		private void HandleOperationCompleted( bool success )
		{
			m_Success &= success;
			m_Pending--;
			if ( m_Pending == 0 )
			{
				for ( int i = 0; i < m_Operations.Count; i++ )
				{
					m_Operations[i].Completed -= HandleOperationCompleted;
				}
				HandleCompleted( m_Success );
			}
		}

		private readonly List<IOperation> m_Operations = new List<IOperation>();
		private int m_Pending;
		private bool m_Success;
	}
}

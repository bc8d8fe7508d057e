using System.Collections;

/// <summary>
/// A Parse REST call under way: IsDone once its answer (or failure) came; then Error is null on success,
/// Result holds the answer's "result" (a cloud function's) and Results its "results" (a query's).
/// </summary>
public class ZParseOperation
{
	private readonly object m_Lock = new object();
	private bool m_IsDone;
	private string m_Error;
	private object m_Result;
	private ArrayList m_Results = new ArrayList();

	public bool IsDone
	{
		get { lock ( m_Lock ) { return m_IsDone; } }
	}

	public string Error
	{
		get { lock ( m_Lock ) { return m_Error; } }
	}

	public object Result
	{
		get { lock ( m_Lock ) { return m_Result; } }
	}

	public ArrayList Results
	{
		get { lock ( m_Lock ) { return m_Results; } }
	}

	internal void Complete( string error, Hashtable answer )
	{
		lock ( m_Lock )
		{
			m_Error = error;
			if ( answer != null )
			{
				m_Result = answer["result"];
				ArrayList results = answer["results"] as ArrayList;
				if ( results != null )
				{
					m_Results = results;
				}
			}
			m_IsDone = true;
		}
	}
}

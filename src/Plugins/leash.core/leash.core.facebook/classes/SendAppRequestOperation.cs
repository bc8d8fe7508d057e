/*
 * Runs one Facebook app request dialog as an operation. Start passes the message, optional
 * recipient ids, an optional non-user filter, the request data and the title to FB.AppRequest. The
 * SDK callback HandleResult then builds a SendAppRequestResult before marking the operation
 * complete, so Result is set only after that callback runs.
 */
namespace leash.core.facebook 
{
	using Facebook.Unity;
	
	using System.Collections.Generic;

	using leash.core.unity;
	using leash.core.util.operations;

	
	/// <summary>
	/// Sends an app request.
	/// </summary>
	internal class SendAppRequestOperation : BasicOperation
	{
		public SendAppRequestOperation(IAppRequestData data, string dialogTitle, IEnumerable<string> friendsToIds, SendAppRequestFilter filter, IFacebookManager manager)
		{
			m_Data    = data;
			m_DialogTitle   = dialogTitle;
			if (friendsToIds != null)
			{
				// The ids are copied, so later changes to the caller's sequence don't change who
				// is targeted; a null sequence leaves the field null.
				m_FriendsToIds  = new List<string>(friendsToIds);
			}
			m_Filter  = filter;
			m_Manager = manager;
		}
		
		/// <summary>
		/// The result from sending the app request.  Only valid when operation is completed.
		/// </summary>
		public SendAppRequestResult Result { get; private set; }

		public override void Start()
		{
			base.Start ();
			
			// Obtain the filter that was selected, which is simply a list of strings.
			IEnumerable<object> filters = null;
			// Only AppNonUsers maps to a filter; any other value passes null filters.
			if (m_Filter == SendAppRequestFilter.AppNonUsers)
			{
				filters = s_AppNonUsersFilters;
			}
			
			FB.AppRequest(m_Data.Message,
						  m_FriendsToIds,
			              filters,
			              null,
			              null,
			              m_Data.GetData(),
			              m_DialogTitle,
			              HandleResult);
		}

		void HandleResult (IAppRequestResult result)
		{
			Status status = Status.Success;
			if (result.Cancelled )
			{
				status = Status.Canceled;
			}
			// Error is checked after Cancelled, so a cancelled reply that also has an error ends
			// as Fail.
			if (result.Error != null)
			{
				status = Status.Fail;
			}

			IEnumerable<string> sentTo = result.To;
			Result = new SendAppRequestResult(status, sentTo, m_Manager);
			// The operation completes as successful only for Status.Success.
			HandleCompleted (status == Status.Success);
		}

		private readonly IAppRequestData          		m_Data;
		private readonly string                         m_DialogTitle;
		private readonly IEnumerable<string>            m_FriendsToIds;
		private readonly SendAppRequestFilter           m_Filter;
		private readonly IFacebookManager         		m_Manager;

		private static readonly IEnumerable<object>        s_AppNonUsersFilters;
		
		#region Static Constructor
		
		static SendAppRequestOperation ()
		{
			s_AppNonUsersFilters = new List<object>()
			{
				"app_non_users",
			};
		}
		
		#endregion
	}
}

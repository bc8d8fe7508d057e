/*
 * Deletes one app request with a Graph API DELETE on its id and completes with true when the
 * result has no error.
 */
using Facebook.Unity;
using leash.core.util.operations;
namespace leash.core.facebook
{
    internal class DeleteAppRequestOperation : BasicOperation
    {
        public DeleteAppRequestOperation(AppRequestInfo request)
        {
            m_Info = request;
        }

        public override void Start()
        {
            base.Start();
            
            // A request with no id has nothing to delete on the server, so it completes
            // successfully without any API call.
            if (m_Info.Id == null)
            {
                HandleCompleted(true);
                return;
            }
            
            FB.API(m_Info.Id, HttpMethod.DELETE, HandleResult);
        }
        
        private void HandleResult(IGraphResult result)
        {
            HandleCompleted(result.Error == null);
        }

        private readonly AppRequestInfo m_Info;
    }
}

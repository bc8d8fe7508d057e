/*
 * Runs the SDK login, asking only for the user_friends read permission, and stores the outcome in
 * Result.
 */
using System.Collections.Generic;
using Facebook.Unity;
using leash.core.util.operations;
namespace leash.core.facebook
{
    internal class LogInOperation : BasicOperation
    {
        static LogInOperation()
        {
            // Built once per process and reused for every login attempt.
            s_Permissions = new List<string>();
            s_Permissions.Add("user_friends");
        }
        public Status Result { get; private set; }
        
        public override void Start()
        {
            base.Start();
            FB.LogInWithReadPermissions(s_Permissions, HandleResult); 
        }
        
        private void HandleResult(ILoginResult result)
        {
            // A cancel completes with true, the same as a success, so callers have to read Result
            // to tell the two apart; only an error completes with false.
            if (result.Cancelled)
            {
                Result = Status.Canceled;
                HandleCompleted(true);
                return;
            }
            
            if (result.Error != null)
            {
                Result = Status.Fail;
                HandleCompleted(false);
                return;
            }
            
            Result = Status.Success;
            HandleCompleted(true);
        }

        private static readonly List<string> s_Permissions;
    }
}

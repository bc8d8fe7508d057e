/*
 * Fetches one user's picture through the Graph API path made of the user id plus "/picture", and
 * stores the returned texture on the ProfilePicture that the caller already holds.
 */
using Facebook.Unity;
using leash.core.util.operations;
namespace leash.core.facebook
{
    internal class GetProfilePictureOperation : BasicOperation
    {
        public GetProfilePictureOperation(ProfilePicture picture)
        {
            m_Picture = picture;
        }
        
        public override void Start()
        {
            base.Start();
            FB.API(m_Picture.User.Id + "/picture", HttpMethod.GET, HandleResult);
        }
        
        private void HandleResult(IGraphResult result)
        {
            // On an error or a cancel the texture is left untouched and the operation completes
            // with false.
            if (result.Error != null || result.Cancelled)
            {
                HandleCompleted(false);
                return;
            }
            
            m_Picture.Texture = result.Texture;
            HandleCompleted(true);
        }
        
        private readonly ProfilePicture m_Picture;
    }
}

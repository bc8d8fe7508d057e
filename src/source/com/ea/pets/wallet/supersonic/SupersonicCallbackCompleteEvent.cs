/*
 * Event carrying whether the server reported the callback as completed, raised at the end of each
 * status check.
 */
namespace leash.core.wallet.supersonic
{
    public class SupersonicCallbackCompleteEvent : ZGameEvent
    {
        private readonly bool m_IsSuccessful;

        public SupersonicCallbackCompleteEvent( bool isSuccessful )
        {
            m_IsSuccessful = isSuccessful;
        }

        public bool IsSuccessful
        {
            get { return m_IsSuccessful; }
        }
    }
}

/*
 * Game event that carries an IResponse, which is set once in the constructor because the setter is
 * private.
 */
namespace leash.core.network
{
    public class HttpResponseEvent : ZGameEvent
    {
        public IResponse Response { get; private set; }

        public HttpResponseEvent(IResponse response)
            : base()
        {
            Response = response;
        }
    }
}

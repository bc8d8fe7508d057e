/*
 * Plain holder for one app request's id, sender, message and data.
 */
namespace leash.core.facebook
{
    using UnityEngine;

    public class RawAppRequest
    {
        public string Id;
        public string FromId;
        public string Message;
        public string Data;     
    }
}

/*
 * Fetches the logged-in user's app requests from /me/apprequests in pages of 25 through
 * PagedGetOperation. Each item is read into an id, a sender id and a data string, and the injected
 * deserializer turns the string into typed request data.
 */
using System.Collections.Generic;
namespace leash.core.facebook
{
    internal class GetAppRequestsOperation : PagedGetOperation<DeserializedAppRequest>
    {
        public GetAppRequestsOperation(IAppRequestDeserializer deserializer)
        {
            m_Deserializer = deserializer;
        }
        
        protected override string GetEndpoint()
        {
            return "/me/apprequests";
        }
        
        protected override IDictionary<string, string> MakeParameters()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // Only the page size is set; PagedGetOperation adds the after cursor for each later
            // page.
            parameters.Add("limit", "25");
            return parameters;
        }
        
        /// <summary>
        /// The DeserializedAppRequest is built even when the deserializer fails, but the base class
        /// drops any item whose result is unsuccessful, so it never reaches Data.
        /// </summary>
        protected override DeserializeResult DeserializeObject(IDictionary<string, object> dict, out DeserializedAppRequest deserialized)
        {
            RawAppRequest request = DeserializeRaw(dict);

            IAppRequestData data;
            DeserializeResult result = m_Deserializer.Deserialize(request.Data, out data);
            
            deserialized = new DeserializedAppRequest(request.Id, request.FromId, data);
            
            return result;
        }
        
        /// <summary>
        /// A missing or non-string id stays null, while a missing message or data becomes an empty
        /// string. FromId is set only when "from" is a dictionary, and it becomes empty when that
        /// dictionary has no string id. The message is read here but not passed on.
        /// </summary>
        private RawAppRequest DeserializeRaw(IDictionary<string, object> dict)
        {
            RawAppRequest request = new RawAppRequest();

            object objId;
            object objFrom;
            dict.TryGetValue("id", out objId);
            dict.TryGetValue("from", out objFrom);

            // Just get message and data from the dict
            
            object objMessage, objData;
            dict.TryGetValue("message", out objMessage);
            dict.TryGetValue("data", out objData);
            request.Id = objId as string;
            
            request.Message = objMessage as string ?? string.Empty;
            request.Data = objData as string ?? string.Empty;
            
            // The from object is nested, so we need to get the id out here
            IDictionary<string, object> fromDict = objFrom as IDictionary<string, object>;
            if (fromDict != null)
            {
                object objFromId;
                fromDict.TryGetValue("id", out objFromId);
                request.FromId = objFromId as string ?? string.Empty;
            }
        
            return request;
        }
        
        private readonly IAppRequestDeserializer m_Deserializer;
    }
}

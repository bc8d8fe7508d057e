/*
 * Base class for Graph API GET operations that read a list spread over pages. Subclasses supply
 * the endpoint, the query parameters and a per-item deserializer. Start sends the first request,
 * and each response adds its deserialized items to Data. While a page is non-empty, that page's
 * paging.cursors.after value is written into the same parameter dictionary and the next page is
 * requested. The operation completes with true on an empty page, and with false on an API error or
 * a malformed page.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using leash.core.logging;
using leash.core.util.operations;
namespace leash.core.facebook
{
    internal abstract class PagedGetOperation<T> : BasicOperation
    {
        /// <summary>
        /// Items gathered across all pages so far; after a failure it still holds the items from
        /// earlier pages.
        /// </summary>
        public IEnumerable<T> Data { get { return m_Data; } }
        protected abstract string GetEndpoint();
        protected abstract IDictionary<string, string> MakeParameters();
        protected abstract DeserializeResult DeserializeObject(IDictionary<string, object> dict, out T deserialized);

        /// <summary>
        /// MakeParameters is a virtual call made from the base constructor, so it runs before the
        /// subclass constructor body; an override therefore cannot use fields that its own
        /// constructor sets.
        /// </summary>
        public PagedGetOperation()
        {
            m_RequestParameters = MakeParameters();
        }
        
        public override void Start()
        {
            base.Start();
            FB.API(GetEndpoint(), HttpMethod.GET, HandleResponse, m_RequestParameters);
        }

        private void HandleResponse(IGraphResult result)
        {
            // An API error ends the paging with false and keeps whatever earlier pages added.
            if (result.Error != null)
            {
                HandleCompleted(false);
                return;
            }
            
            string after;
            DeserializeResult deserializeResult = ParseAndAddData(result, out after);
            if (!deserializeResult.Success)
            {
                Log.Warning("HandleResponse", "Failed to deserialize app request. Reason: {0}", deserializeResult.FailReason);
                HandleCompleted(false);
                return;
            }
            
            // Has more pages
            if (after != null)
            {
                // The cursor overwrites the previous one in the same dictionary, so every other
                // parameter, such as limit, is sent again unchanged.
                m_RequestParameters[kParamAfterKey] = after;
                FB.API(GetEndpoint(), HttpMethod.GET, HandleResponse, m_RequestParameters);
            }
            else
            {
                HandleCompleted(true);
            }
        }
        
        private DeserializeResult ParseAndAddData(IGraphResult result, out string after)
        {
            after = null;
            // Parse to dict section
            IDictionary<string, object> dict = result.ResultDictionary;
            
            object objData;
            dict.TryGetValue(kResultDataKey, out objData);
            
            IList<object> dataDictList = objData as IList<object>;
            if (dataDictList == null)
            {
                return new DeserializeResult(false, "Missing data list from facebook response data");
            }

            bool moreRequests = false;
            // Any non-empty page leads to another request, and only an empty data list stops the
            // loop. For example, 60 friends at limit 25 arrive as pages of 25, 25 and 10, followed
            // by one more request that returns an empty page: four calls in all.
            if (dataDictList.Count > 0)
            {   
                moreRequests = true;
                DeserializeResult deserializeResult = AddItemsFromDataList(dataDictList);
                if (!deserializeResult.Success)
                {
                    return deserializeResult;
                }
            }
            
            if (moreRequests)
            {
                try
                {
                    // A non-empty page must carry paging.cursors.after; if any level is missing or
                    // has the wrong type, the page fails instead of being treated as the last one.
                    IDictionary<string, object> paging = (IDictionary<string, object>)dict[kResultPagingKey];
                    IDictionary<string, object> cursors = (IDictionary<string, object>)paging[kPagingCursorKey];
                    after = (string)cursors[kParamAfterKey];
                }
                catch (Exception e)
                {
                    // Only a missing key or a wrong type is turned into a failed result; any other
                    // exception is rethrown.
                    if (e is KeyNotFoundException || e is InvalidCastException)
                    {
                        return new DeserializeResult(false, "Failed to parse paging section of response");
                    }
                    
                    throw;
                }
            }
            
            return new DeserializeResult(true, string.Empty);
        }
        
        /// <summary>
        /// Items from this page are added to Data one at a time, so if a later item aborts the
        /// page, the earlier ones are kept.
        /// </summary>
        private DeserializeResult AddItemsFromDataList(IList<object> dataList)
        {
            for (int i = 0, count = dataList.Count; i < count; ++i)
            {
                // Each item is a dictionary, deserialize using the specific deserializer
                IDictionary<string, object> itemDict = dataList[i] as IDictionary<string, object>;
                
                // An item that is not a dictionary fails the whole page, and with it the
                // operation.
                if (itemDict == null)
                {
                    return new DeserializeResult(false, "Item in raw data list is not a dict");
                }
                
                T deserialized;
                DeserializeResult result = DeserializeObject(itemDict, out deserialized);
                if (!result.Success)
                {
                    Log.Warning("AddItemsFromDataList", "Failed to deserialize an item in the raw data list. Reason: {0}", result.FailReason);
                    // An item the subclass cannot deserialize is logged and skipped, and the page
                    // still counts as a success.
                    continue;
                }
                
                m_Data.Add(deserialized);
            }
            
            return new DeserializeResult(true, string.Empty);
        }
    
        private readonly List<T> m_Data = new List<T>();
        
        // Params are strings, so we just convert the actual object to a string when we need to
        private readonly IDictionary<string, string> m_RequestParameters;
        
        private static LogEmitter s_Log = new LogEmitter(LogGroups.Social, "PagedGetOperation");
        private LogEmitter Log { get { return s_Log; } }

        private const string kParamAfterKey = "after";
        
        private const string kResultDataKey = "data";
        private const string kResultPagingKey = "paging";

        private const string kPagingCursorKey = "cursors";
    }
}

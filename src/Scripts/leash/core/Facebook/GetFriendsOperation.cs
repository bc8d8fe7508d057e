/*
 * Fetches the logged-in user's friends from /me/friends in pages of 25, asking for first and last
 * names, and turns each item into a User.
 */
using System;
using System.Collections.Generic;
namespace leash.core.facebook
{
    internal class GetFriendsOperation : PagedGetOperation<User>
    {
        protected override string GetEndpoint()
        {
            return "/me/friends";
        }
        
        protected override IDictionary<string, string> MakeParameters()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("fields", "first_name,last_name");
            parameters.Add("limit", "25");
            return parameters;
        }
        
        /// <summary>
        /// A missing key or a non-string value makes only this item fail, and the base class logs
        /// and skips it; any other exception propagates. A null value still passes the string cast,
        /// and the User constructor then turns a null name into an empty one.
        /// </summary>
        protected override DeserializeResult DeserializeObject(IDictionary<string, object> dict, out User deserialized)
        {
            deserialized = null;
            try
            {
                string firstName = (string)dict[kDataFirstNameKey];
                string lastName = (string)dict[kDataLastNameKey];
                string id = (string)dict[kDataIdKey];
            
                deserialized = new User(firstName, lastName, id);
            }
            catch (Exception e)
            {
                if (e is KeyNotFoundException || e is InvalidCastException)
                {
                    return new DeserializeResult(false, "Failed to deserialize User item");
                }
                throw;
            }
            
            return new DeserializeResult(true, string.Empty);
        }
        
        private const string kDataFirstNameKey = "first_name";
        private const string kDataLastNameKey = "last_name";
        private const string kDataIdKey = "id";
    }
}

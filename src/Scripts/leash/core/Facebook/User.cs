/*
 * Immutable Facebook user record whose null names are turned into empty strings and whose full
 * name is built on first use; equality and the hash code depend only on Id.
 */
using System;
namespace leash.core.facebook
{
    public class User : IEquatable<User>
    {
        public readonly string FirstName;
        public readonly string LastName;
        public readonly string Id;
        public User(string firstName, string lastName, string id)
        {
            FirstName = firstName ?? string.Empty;
            LastName = lastName ?? string.Empty;
            
            Id = id;
        }
        
        private string m_FullName;
        public string FullName 
        {
            get 
            {
                if (m_FullName == null)
                {
                    // Built once and cached. For a first name "A" and an empty last name, the
                    // result is "A " with a trailing space.
                    m_FullName = FirstName + " " + LastName;
                }
                return m_FullName;
            }
        }

        /// <summary>
        /// Only Id is compared, so two users with the same id but different names are equal.
        /// </summary>
        public bool Equals(User other)
        {
            return Id == other.Id;
        }
        
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}

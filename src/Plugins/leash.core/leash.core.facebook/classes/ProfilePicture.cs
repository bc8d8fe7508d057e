/*
 * Holds a user's profile picture texture and calls Updated subscribers, passing itself, each time
 * the texture is assigned, even with the same value.
 */
using System;
using UnityEngine;

namespace leash.core.facebook
{
	internal class ProfilePicture : IProfilePicture
	{
		public ProfilePicture(User user) 
		{
			User = user;
		}
		
		public Texture2D     Texture      
		{ 
			get { return m_Texture; }
			set 
			{
				m_Texture = value;
				if (Updated != null) 
				{
					Updated (this);
				}
			}
		}
		
		public User			 User         { get; private set; }
		
		public event Action<IProfilePicture> Updated;
		
		private Texture2D    m_Texture;
	}
}

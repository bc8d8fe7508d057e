/*
 * A user's profile picture texture, with an event that passes the picture itself.
 */
using UnityEngine;

namespace leash.core.facebook
{
	public interface IProfilePicture
	{
		event System.Action<IProfilePicture> Updated;

		Texture2D Texture { get; }

		User User { get; }
	}
}

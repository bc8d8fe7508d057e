/*
 * Wraps one serialized AIPlaylist in a ConfigAsset subclass and exposes it through a settable
 * Playlist property.
 */
using UnityEngine;
using leash.core.config;

namespace leash.game.ai
{
	public class AIPlaylistHolder : ConfigAsset<AIPlaylistHolder>
	{
		[SerializeField]
		private AIPlaylist m_Playlist = new AIPlaylist();

		public AIPlaylist Playlist
		{
			get { return m_Playlist; } set { m_Playlist = value; }
		}
	}
}

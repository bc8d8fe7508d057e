using System;
using leash.game.assetbundlesystem;
using UnityEngine;

namespace leash.core.assetbundles
{
	/// <summary>
	/// Which movie downloads a puzzle scene needs: read from Resources/MovieRequirementManifest (a scene object asset
	/// name and the download priorities of its movies, per entry). A scene not listed needs none.
	/// </summary>
	public class MovieRequirementManifest : ScriptableObject
	{
		private const string kResourcePath = "MovieRequirementManifest";

		[Serializable]
		public class MovieRequirement
		{
			public string m_SceneObjectAssetName;
			public ManifestEntry.DownloadPriority[] m_Priorities;
		}

		public MovieRequirement[] m_Requirements = new MovieRequirement[0];

		private static MovieRequirementManifest s_Instance;

		public static MovieRequirementManifest Instance
		{
			get
			{
				if ( s_Instance == null )
				{
					s_Instance = Resources.Load<MovieRequirementManifest>( kResourcePath );
					if ( s_Instance == null )
					{
						s_Instance = ScriptableObject.CreateInstance<MovieRequirementManifest>();
					}
				}
				return s_Instance;
			}
		}

		public static void Shutdown()
		{
			s_Instance = null;
		}

		public ManifestEntry.DownloadPriority[] GetMovieRequirementPriority( string sceneObjectAssetName )
		{
			if ( m_Requirements != null )
			{
				for ( int i = 0; i < m_Requirements.Length; i++ )
				{
					if ( m_Requirements[i].m_SceneObjectAssetName == sceneObjectAssetName && m_Requirements[i].m_Priorities != null )
					{
						return m_Requirements[i].m_Priorities;
					}
				}
			}
			return new ManifestEntry.DownloadPriority[0];
		}
	}
}

using UnityEngine;

namespace leash.core.assetbundles
{
	/// <summary>
	/// The detail levels of the movies: Priorities lists the levels to look for, the device's own first
	/// (2 with 2 GB of memory or more, 1 with 1 GB, else 0), then each lower one.
	/// </summary>
	public static class LOD
	{
		public const int kHigh = 2;
		public const int kMedium = 1;
		public const int kLow = 0;

		private static int[] s_Priorities;

		public static int[] Priorities
		{
			get
			{
				if ( s_Priorities == null )
				{
					int level = SystemInfo.systemMemorySize >= 2048 ? kHigh : ( SystemInfo.systemMemorySize >= 1024 ? kMedium : kLow );
					s_Priorities = new int[level + 1];
					for ( int i = 0; i <= level; i++ )
					{
						s_Priorities[i] = level - i;
					}
				}
				return s_Priorities;
			}
		}
	}
}

using System;
using System.Collections.Generic;

namespace leash.core.config
{
	/// <summary>
	/// Helpers for the definition variants of the app config.
	/// </summary>
	public static class ConfigUtilities
	{
		public static List<IDefinitionVariant> ConvertToVariants<T>( this List<T> definitions ) where T : IDefinitionVariant
		{
			List<IDefinitionVariant> variants = new List<IDefinitionVariant>();
			if ( definitions != null )
			{
				for ( int i = 0; i < definitions.Count; i++ )
				{
					variants.Add( definitions[i] );
				}
			}
			return variants;
		}

		/// <summary>
		/// Picks one variant of each group, the master (or the group's first when none is), keeping the
		/// order in which the groups first appear, and processes the picked ones. A definition of group 0
		/// belongs to no group and is always picked.
		/// </summary>
		public static List<T> ProcessDefinitionVariants<T>( this List<IDefinitionVariant> variants, Func<IDefinitionVariant, T> processor )
		{
			List<IDefinitionVariant> picked = new List<IDefinitionVariant>();
			Dictionary<int, int> pickedIndexOfGroup = new Dictionary<int, int>();

			for ( int i = 0; i < variants.Count; i++ )
			{
				IDefinitionVariant variant = variants[i];
				if ( variant == null )
				{
					continue;
				}

				if ( variant.groupId == 0 )
				{
					picked.Add( variant );
					continue;
				}

				int index;
				if ( !pickedIndexOfGroup.TryGetValue( variant.groupId, out index ) )
				{
					pickedIndexOfGroup[variant.groupId] = picked.Count;
					picked.Add( variant );
				}
				else if ( variant.master && !picked[index].master )
				{
					picked[index] = variant;
				}
			}

			List<T> results = new List<T>( picked.Count );
			for ( int i = 0; i < picked.Count; i++ )
			{
				results.Add( processor( picked[i] ) );
			}
			return results;
		}
	}
}

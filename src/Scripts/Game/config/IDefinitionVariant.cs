using System;

namespace leash.core.config
{
	/// <summary>
	/// A definition of the app config that comes in variants: the definitions of one group are variants
	/// of one thing, and one of them is the master.
	/// </summary>
	public interface IDefinitionVariant
	{
		String variantId { get; set; }

		Int32 groupId { get; set; }

		Boolean master { get; set; }
	}
}

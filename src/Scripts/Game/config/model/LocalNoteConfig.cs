/*
 * An id with day and hour offsets, stored as doubles so fractions are allowed.
 */
using System;

namespace leash.core.config.model
{
	public class LocalNoteConfig
	{
		public String id { get; set; }
		public Double addDays { get; set; }
		public Double addHours { get; set; }
	}
}

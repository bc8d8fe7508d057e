/*
 * Config record for one upsell promotion. Its start and end times are kept as strings and parsed
 * on each use.
 */
using System;
using System.Collections.Generic;

namespace leash.game.upsell
{
	public class UpsellDefinition : IComparable<UpsellDefinition>
	{
		public UpsellDefinition()
		{
		}

		public string promotionId { get; set; }
		public string promotionName { get; set; }
		public string googleMtxId { get; set; }
		public string iosMtxId { get; set; }
		public string startTime { get; set; }
		public string endTime { get; set; }
		public float duration { get; set; }
		public int minLevel { get; set; }
		public int maxLevel { get; set; }
		public float discount { get; set; }
		public List<string> contents { get; set; }

		/// <summary>
		/// The comparison is reversed, so sorting puts a later start before an earlier one.
		/// </summary>
		public int CompareTo(UpsellDefinition compareDef)
		{
			DateTime startDateTime = DateTime.Parse(this.startTime);
			DateTime compareStartDateTime = DateTime.Parse(compareDef.startTime);
			return compareStartDateTime.CompareTo(startDateTime);
		}
	}
}

/*
 * Empty event type, raised to announce updated incentivized invites.
 */
using UnityEngine;

public class IncentivizedInvitesUpdatedEvent : ZGameEvent
{
	
}

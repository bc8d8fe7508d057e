/*
 * Offer actions, from presentation through two steps to accept, decline or buy now.
 */
namespace leash.game.analytics
{
	public enum AMOfferAction
	{
		Invalid,
		Presented,
		Step1,
		Step2,
		Accepted,
		Declined,
		Buy_now
	}
}

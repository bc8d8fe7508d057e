/*
 * Callback delegate that receives the INimbleTransaction of a Nimble step.
 */
namespace leash.core.iap
{
	public delegate void NimbleTransactionCallback (INimbleTransaction transaction);

}

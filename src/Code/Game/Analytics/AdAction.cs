/*
 * Ad lifecycle actions: show, fail, click and exit.
 */
namespace leash.game.analytics
{
	public enum AdAction {
		Show,
		Fail,
		Click,
		Exit
	}
}

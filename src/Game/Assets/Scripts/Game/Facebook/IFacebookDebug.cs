using leash.core.subsystems;

namespace leash.game.facebook
{
	/// <summary>
	/// The Facebook debug-menu subsystem (FacebookDebug): adds the Facebook items to the debug menu.
	/// </summary>
	public interface IFacebookDebug : ISubsystem
	{
	}
}

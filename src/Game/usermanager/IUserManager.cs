/*
 * Subsystem contract whose only member exposes the current user.
 */
using com.ea.pets.model.proto;
using crosspromo;
using leash.core.subsystems;
using UnityEngine.Events;

namespace leash.game.usermanager {
	public interface IUserManager : ISubsystem {
		ICurrentUser	currentUser { get; }
	}
}

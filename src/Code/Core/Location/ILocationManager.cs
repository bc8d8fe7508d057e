/*
 * Subsystem that returns a geolocated country as a string.
 */
using leash.core.subsystems;

namespace leash.core.location
{
	public interface ILocationManager : ISubsystem
	{
		string GetGeoLocatedCountry();
	}
}

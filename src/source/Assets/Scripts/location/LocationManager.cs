/*
 * A subsystem that reports a country code. Initialize fetches the debug menu manager and registers
 * a string entry under the override key with an empty default, finishing in one coroutine step.
 * GetGeoLocatedCountry prefers the authentication session's country and falls back to the value
 * last saved in local user data. It saves the session country whenever that differs from "ZZ".
 */
using System;
using System.Collections;
using leash.core.debugmenu;
using leash.core.subsystems;
using leash.core.network;
using leash.game.usermanager;

namespace leash.core.location
{
    public class LocationManager : ILocationManager, ISubsystem
    {
        private const string kDebugMenuKeyGeoLocatedCountryOverride = "Location/FirstGeoLocatedCountryOverride";

        private IDebugMenuManager m_DebugMenu;

        #region Interface

        public Type[] GetDependencies()
        {
            return new Type[] { typeof(IDebugMenuManager) };
        }

        public IEnumerator Initialize(SubsystemContainer container)
        {
            m_DebugMenu = GameSystems.Get<IDebugMenuManager>();
            m_DebugMenu.AddString(kDebugMenuKeyGeoLocatedCountryOverride, string.Empty);

            yield return InitializeResult.Success;
        }

        public void Shutdown()
        {
        }
        #endregion
        #region ILocationManager

        public string GetGeoLocatedCountry()
        {
            var userManager = GameSystems.Get<IUserManager>();
            // "ZZ" is the no-country value: the default before the session check, the test for
            // falling back and the default of the local lookup.
            var country = "ZZ";
            var authSession = GameSystems.Get<IAuthenticationManager>().Session;

            //Get current session country
            if (authSession != null)
            {
                country = authSession.Country;
            }

            //No session country, get last saved locally
            if (country == "ZZ")
            {
                // With no session and nothing saved locally, the result is "ZZ".
                country = userManager.currentUser.getString("LastGeolocatedCountryCode", "ZZ", UserDataStore.Local);
            }
            else
            {
                //Write to save
                userManager.currentUser.setString("LastGeolocatedCountryCode", country, UserDataStore.Local);
            }

            return country;
        }
        #endregion

    }
}

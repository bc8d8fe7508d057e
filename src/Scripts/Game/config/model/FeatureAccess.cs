/*
 * Feature access settings as public fields: an integer percentage and a list of user id strings.
 */
using System;
using System.Collections.Generic;

namespace leash.core.config.model
{
    public class FeatureAccess
    {
        #region Public Member Fields

        public Int32 accessPercentage;
        public List<String> userIdWhitelist;

        #endregion
    }
}

/*
 * Pairs a Placement value with an enabled flag, both as public fields.
 */
using System;

namespace leash.core.config.model
{
    public class UpsightPromoTrigger
    {
        #region Public Member Fields

        public Placement placement;
        public Boolean enabled;

        #endregion
    }
}

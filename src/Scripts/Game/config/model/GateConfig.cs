/*
 * A gate entry from remote config. It pairs a chapter index with a lock duration in hours and a
 * list of integer challenge levels.
 */
using System;
using System.Collections.Generic;

namespace leash.core.config.model
{
    public class GateConfig
    {
        #region Constructors

        public GateConfig()
        {
        }

        #endregion

        #region Public Member Fields

        public Int32 chapterIndex { get; set; }
        public Int32 lockHours { get; set; }
        public List<Int32> challengeLevels { get; set; }

        #endregion
    }
}

/*
 * Log upload settings as public fields, held in RemoteAppConfigDTO.logglyConfig.
 */
namespace leash.core.config.model
{
    public class LogglyConfiguration
    {
        #region Public Member Fields

        public int logLevel;
        public float samplePercentage;
        public string logglyUrl;

        #endregion
    }
}

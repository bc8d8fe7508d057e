/*
 * One log filter entry with public fields, listed in RemoteAppConfigDTO.logFilterInfos.
 */
namespace leash.core.config.model
{
    public class LogFilterInfo
    {
        public int Level;
        public string Group;
        public string Message;
        public bool Exclude;
    }
}

/*
 * Debug HUD page that, once every DebugHUD.TicksPerSecond ticks, writes the current AppTime to the
 * top-left area and the native uptime to the top-right.
 */
namespace leash.core.debug
{
    /// <summary>
    /// Displays a heads up display of timing data.
    /// </summary>
    class TimeHUD : IDebugHUD
    {
        public TimeHUD ()
        {
        }

        public string Name { get { return "Time HUD"; } }
        public int TicksBetweenUpdates { get { return DebugHUD.TicksPerSecond; } }

        public void OnHUDDisabled()
        {
        }

        public void OnHUDEnabled()
        {
        }
        
        public void UpdateHUD(DebugHUDData data)
        {
            data.TopLeft.Append(time.AppTime.Now);
            data.TopRight.Append(native.Native.Uptime());
        }
    }
}

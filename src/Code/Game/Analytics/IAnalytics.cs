/*
 * Declares the analytics subsystem: a customer id, a telemetry toggle and a tracking check, and
 * event logging from event data, an SOList, or string fields.
 */
using leash.core.config.model;
using leash.core.subsystems;

namespace leash.game.analytics
{
	public interface IAnalytics : ISubsystem
	{
		string CustomerID { get; }

		void ToggleTelemetry();

		void LogEvent(AnalyticsEventData oEventData);

		void LogEventUP(SOList data);

		void LogEventUP(string st1, string st2, string st3, string n, SOList soList = null);

		bool IsTracking();
	}
}

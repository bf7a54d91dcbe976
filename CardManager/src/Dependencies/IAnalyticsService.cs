/*
 * Analytics sink that records screen navigation and named events with no parameters, one
 * name/value pair, or a dictionary of string parameters.
 */
using System.Collections.Generic;

namespace CardManager.Dependencies
{
    public interface IAnalyticsService
    {
        void LogNavigation(string screenName);
        void LogEvent(string eventId);
        void LogEvent(string eventId, string paramName, string value);
        void LogEvent(string eventId, IDictionary<string, string> parameters);
    }
}

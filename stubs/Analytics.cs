// Stand-in for the analytics service, which is not rebuilt: messages go to standard output.
namespace Speedtest.Analytics
{
    public static class AnalyticsFactory {
        public static AnalyticsTracker Tracker { get; } = new AnalyticsTracker();
    }

    public class AnalyticsTracker {
        public void logMessage(string message) {
            System.Console.WriteLine("analytics: " + message);
        }
    }
}

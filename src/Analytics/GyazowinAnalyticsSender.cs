using Velretra.Analytics;

namespace Velretra.MireZo.Analytics
{
    /// <summary>
    /// Sends the analytics events that the capture and GIF programs relay to this station.
    /// </summary>
    public class GyazowinAnalyticsSender
    {
        private readonly AnalyticsService _analyticsService;

        public GyazowinAnalyticsSender(AnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }

        public void HandleEventMessage(string eventMessage)
        {
            _analyticsService.SendEvent(eventMessage);
        }
    }
}

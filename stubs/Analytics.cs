// Stand-in for Velretra.Analytics: analytics services are not rebuilt, so events are only recorded in
// a list and written to Trace.
using System.Collections.Generic;
using System.Diagnostics;

namespace Velretra.Analytics
{
    public class AnalyticsService
    {
        private readonly List<string> _sentEvents = new List<string>();

        public IReadOnlyList<string> SentEvents => _sentEvents;

        public void SendEvent(string eventMessage)
        {
            _sentEvents.Add(eventMessage);
            Trace.WriteLine("Analytics event: " + eventMessage);
        }
    }
}

/*
 * Polls a stats endpoint on a timer and turns its JSON reply into current, peak and cumulative
 * viewer counts. The constructor registers OnFetchChannelMetrics with the StreamMonitor base and
 * sets the polling interval. Each tick fetches the URL through WelsabexResponse.Get, parses it
 * with FromJson, and updates counters that live in the base class.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using SplitMediaLabs.StreamingSdk;

namespace Welsabex{
    public class WelsabexLiveStats : StreamMonitor
    {
        private string _url;
        /// <summary>
        /// Viewer count from the previous poll, so that only rises between polls add to the total.
        /// </summary>
        int oldViewers;
        public WelsabexLiveStats(string url, int interval)
        {
            _url = url;
            // set callback function to OnFetchChannelMetrics
            this.SetFetchChannelMetricsHandler(OnFetchChannelMetrics);

            // send request to get metrics at the given interval
            this.Interval = interval;
        }
        
        // callback function to handle FetchChannelMetricsDelegate
        private void OnFetchChannelMetrics()
        {
            if (string.IsNullOrEmpty(_url) || HideViewerCount)
                return;

            try
            {
                WelsabexLiveStatResponse res = WelsabexResponse.FromJson<WelsabexLiveStatResponse>(WelsabexResponse.Get(WebRequest.Create(_url) as HttpWebRequest));
                // When the reply carries an error, _viewers keeps its old value, so the peak and
                // total updates below change nothing.
                if (string.IsNullOrEmpty(res.error))
                    _viewers = res.views;

                if (_viewers > _maxViewers)
                    _maxViewers = _viewers;

                // Example: polls of 10, 14, 12, 15 add 10, 4, 0 and 3, giving a total of 17.
                if (oldViewers < _viewers)
                    _totalViewers += (_viewers - oldViewers);

                oldViewers = _viewers;

                SplitMediaLabs.Xsplit.AddinFramework.Utils.WriteToDebugView("viewers_count: " + _viewers + " | max_viewers: " + _maxViewers + " | total_viewers: " + _totalViewers);
            }
            catch (Exception e)
            {
                // Network and parse failures are only logged, so the next tick simply tries again.
                SplitMediaLabs.Xsplit.AddinFramework.Utils.WriteToDebugView(e.ToString());
            }
        }
    }
}

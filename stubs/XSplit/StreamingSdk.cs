// Stand-in for the XSplit Broadcaster SDK (SplitMediaLabs.StreamingSdk), which cannot be had here: not XSplit's code.
// Only the members that the Welsabex plug-in uses, each doing the plain work that its callers expect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SplitMediaLabs.StreamingSdk
{
    // A channel as XSplit keeps it: what the dialog saves and what a stream starts with.
    public class StreamChannel
    {
        public string Name;
        public string Description;
        public string Link;
        public string Username;
        public string RtmpUrl;
        public string StreamName;
        public readonly Dictionary<string, string> RtmpConfig = new Dictionary<string, string>();

        public void SetRtmpConfig(string key, string value)
        {
            RtmpConfig[key] = value;
        }
    }

    public class StartStreamArgs
    {
        public StreamChannel Channel;
        public string RtmpUrl;
        public string StreamName;
    }

    // The host shows its message to the user.
    public class ShowMessageException : Exception
    {
        public ShowMessageException(string message) : base(message) { }
        public ShowMessageException(string message, Exception inner) : base(message, inner) { }
    }

    public static class OAuth
    {
        public enum Method { GET }
    }

    public abstract class StreamAuth
    {
        public string username;
        public string password;
        public StreamChannel Channel;

        public abstract string ApiDomain { get; }

        public abstract bool CheckRtmp();

        // the address entered by hand in the channel's dialog
        public virtual bool GetRtmp(out string rtmpUrl, out string streamName)
        {
            rtmpUrl = Channel.RtmpUrl;
            streamName = Channel.StreamName;
            return !string.IsNullOrEmpty(rtmpUrl) && !string.IsNullOrEmpty(streamName);
        }

        public virtual bool GetRtmp(StartStreamArgs streamArgs)
        {
            Channel = streamArgs.Channel;
            return GetRtmp(out streamArgs.RtmpUrl, out streamArgs.StreamName);
        }

        public virtual Dictionary<string, string> GetChannels()
        {
            return new Dictionary<string, string>();
        }

        // the response body; throws when the request fails
        protected string WebRequest(OAuth.Method method, string url)
        {
            System.Net.WebRequest request = System.Net.WebRequest.Create(url);
            request.Method = method.ToString();
            using (System.Net.WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public interface IStreamStat
    {
        int Viewers { get; }
        int MaxViewers { get; }
        int TotalViewers { get; }
        void Start();
        void Stop();
    }

    public delegate void FetchChannelMetricsDelegate();

    // Keeps a stream's viewer counts: once started, calls the handler every Interval ms until stopped.
    public abstract class StreamMonitor : IStreamStat
    {
        protected int _viewers;
        protected int _maxViewers;
        protected int _totalViewers;
        private FetchChannelMetricsDelegate _fetchChannelMetrics;
        private volatile bool _running;

        public int Interval { get; set; }
        public bool HideViewerCount { get; set; }
        public int Viewers { get { return _viewers; } }
        public int MaxViewers { get { return _maxViewers; } }
        public int TotalViewers { get { return _totalViewers; } }

        protected void SetFetchChannelMetricsHandler(FetchChannelMetricsDelegate handler)
        {
            _fetchChannelMetrics = handler;
        }

        public void Start()
        {
            _running = true;
            new Thread(delegate ()
            {
                while (_running)
                {
                    _fetchChannelMetrics();
                    Thread.Sleep(Interval);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _running = false;
        }
    }
}

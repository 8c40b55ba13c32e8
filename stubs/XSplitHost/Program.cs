// Stand-in for XSplit Broadcaster, which cannot be had here: not XSplit's code. It does XSplit's part with the
// Welsabex plug-in and no more: lists the service, opens its channel dialog, starts a stream on the saved channel
// and follows the viewer counts until Enter is pressed.
using System;
using System.Threading;
using System.Windows.Forms;
using SplitMediaLabs.StreamingSdk;
using Welsabex;

namespace XSplitHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            using (WelsabexProps props = new WelsabexProps())
            {
                Console.WriteLine("Service: {0}, menu \"{1}\", icon {2}x{3}, id {4}", WelsabexProps.ServiceName, WelsabexProps.MenuName,
                    WelsabexProps.ServiceIcon.Width, WelsabexProps.ServiceIcon.Height, props._serviceId);
                if (props.ShowDialog() != DialogResult.OK)
                {
                    Console.WriteLine("Dialog closed: " + props.DialogResult);
                    return;
                }
                StreamChannel channel = props.Channel;
                Console.WriteLine("Saved channel: name \"{0}\", username \"{1}\", link \"{2}\", RTMP URL \"{3}\", stream name \"{4}\"",
                    channel.Name, channel.Username, channel.Link, channel.RtmpUrl, channel.StreamName);

                StartStreamArgs args = new StartStreamArgs { Channel = channel };
                try
                {
                    if (!props.StreamAuth.GetRtmp(args))
                    {
                        Console.WriteLine("No RTMP address: the stream does not start.");
                        return;
                    }
                }
                catch (ShowMessageException ex)
                {
                    Console.WriteLine("Message: " + ex.Message);
                    return;
                }
                string rtmpArgs;
                channel.RtmpConfig.TryGetValue("rtmp_args", out rtmpArgs);
                Console.WriteLine("Streaming to RTMP URL {0}, stream name {1}, rtmp_args {2}", args.RtmpUrl, args.StreamName, rtmpArgs ?? "(none)");

                IStreamStat monitor = props.CreateStreamMonitor(channel.Name);
                monitor.Start();
                bool stop = false;
                new Thread(delegate () { Console.ReadLine(); stop = true; }) { IsBackground = true }.Start();
                string shown = null;
                Console.WriteLine("Press Enter to stop the stream.");
                while (!stop)
                {
                    string counts = string.Format("Viewers {0}, max {1}, total {2}", monitor.Viewers, monitor.MaxViewers, monitor.TotalViewers);
                    if (counts != shown)
                        Console.WriteLine(shown = counts);
                    Thread.Sleep(200);
                }
                monitor.Stop();
                Console.WriteLine("Stream stopped.");
            }
        }
    }
}

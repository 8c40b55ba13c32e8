/*
 * Runs the Welsabex dialog and stream monitor against a local API server that ApiFixture starts
 * once per test class and feeds from a temporary accounts file. Tests change what the server
 * answers by rewriting that file through SetViews. The constructor resets alice's views to 0
 * before each test, because xUnit builds a new ServiceTests for each test while the fixture,
 * server and file are shared. Tests cover sign-in and the channel list, RTMP arguments from
 * GetRtmp, and StreamMonitor's viewer counts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SplitMediaLabs.StreamingSdk;
using WelsabexApi;
using Xunit;

namespace Welsabex.Tests
{
    public class ApiFixture : IDisposable
    {
        /// <summary>
        /// The server is given this path, so rewriting the file between requests is how tests
        /// change its replies.
        /// </summary>
        public readonly string AccountsFile = Path.GetTempFileName();
        private readonly WelsabexApiServer _server;

        public ApiFixture()
        {
            _server = new WelsabexApiServer(WelsabexApiServer.DefaultPrefix, AccountsFile);
        }

        // alice's current views; "none" leaves her out, so that the stats call answers an error
        public void SetViews(object views)
        {
            // Writes alice's line, then bob's, whose view count is always 3. SetViews(5) ends
            // alice's line with 5; SetViews(0) is what each test starts from. Only the string
            // "none" matches, because an int never equals a string.
            File.WriteAllText(AccountsFile, (views.Equals("none") ? "" : "alice secret1 alice_live AliceLive Gaming rtmp://127.0.0.1/live " + views + "\n")
                + "bob secret2 bob_stream BobPlays Music rtmp://127.0.0.1/app?token=bob42 3\n");
        }

        public void Dispose()
        {
            // Stops the server before deleting the file it was given.
            _server.Dispose();
            File.Delete(AccountsFile);
        }
    }

    public class ServiceTests : IClassFixture<ApiFixture>
    {
        private readonly ApiFixture _api;

        public ServiceTests(ApiFixture api)
        {
            _api = api;
            api.SetViews(0);
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 20 ms for up to 10 seconds, then checks once more so that a timeout
            // fails the assertion instead of passing silently.
            while (!condition() && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(20);
            Assert.True(condition());
        }

        [Fact]
        public void SignInFillsChannelListWithStreamAndLink()
        {
            using (WelsabexProps props = new WelsabexProps())
            {
                props.Show();
                DialogTests.Find<TextBox>(props, "txtUsername").Text = "alice";
                DialogTests.Find<TextBox>(props, "txtPassword").Text = "secret1";
                DialogTests.Find<Button>(props, "btnRefresh").PerformClick();
                ComboBox channels = DialogTests.Find<ComboBox>(props, "cboStreamChannel");
                // Signing in as alice must yield exactly one entry, her stream name followed by
                // its link.
                Assert.Equal(new object[] { "alice_live (http://127.0.0.1:47811/live/alice_live)" }, channels.Items.Cast<object>());
            }
        }

        [Fact]
        public void WrongPasswordGivesServiceError()
        {
            Assert.Equal("Request to Welsabex.tv returned an error: Invalid username or password.", DialogTests.SignInError("wrong"));
        }

        [Fact]
        public void WithoutUsernameTheDialogsHandEnteredAddressIsUsed()
        {
            using (WelsabexProps props = new WelsabexProps())
            {
                props.Show();
                DialogTests.Find<TextBox>(props, "txtName").Text = "Mine";
                DialogTests.Find<TextBox>(props, "txtRtmpUrl").Text = "rtmp://127.0.0.1/own";
                DialogTests.Find<TextBox>(props, "txtStreamName").Text = "key1";
                DialogTests.Find<Button>(props, "btnOK").PerformClick();
                StartStreamArgs args = new StartStreamArgs { Channel = props.Channel };
                // No username was entered, so GetRtmp takes the URL and stream name from the boxes
                // filled above.
                Assert.True(props.StreamAuth.GetRtmp(args));
                Assert.Equal("rtmp://127.0.0.1/own", args.RtmpUrl);
                Assert.Equal("key1", args.StreamName);
            }
        }

        [Theory]
        [InlineData("alice", "secret1", null)]
        [InlineData("bob", "secret2", "inline")] // its RTMP URL carries a query string
        public void StreamStartSetsRtmpArgsForQueryString(string username, string password, string rtmpArgs)
        {
            WelsabexProps props = new WelsabexProps();
            props.StreamAuth.username = username;
            props.StreamAuth.password = password;
            StartStreamArgs args = new StartStreamArgs { Channel = props.Channel };
            Assert.True(props.StreamAuth.GetRtmp(args));
            string value;
            // When no rtmp_args entry is set, TryGetValue leaves value null, which is what alice's
            // case expects. Bob's URL has a query string, so his case expects "inline".
            props.Channel.RtmpConfig.TryGetValue("rtmp_args", out value);
            Assert.Equal(rtmpArgs, value);
        }

        private IStreamStat StartMonitor(bool hideViewerCount)
        {
            WelsabexProps props = new WelsabexProps();
            props.Channel.Username = "alice";
            StreamMonitor monitor = (StreamMonitor)props.CreateStreamMonitor("Mine");
            // A short interval lets several polls happen within the waits and sleeps below.
            monitor.Interval = 20;
            monitor.HideViewerCount = hideViewerCount;
            monitor.Start();
            return monitor;
        }

        [Fact]
        public void MonitorKeepsViewersMaxAndTotal()
        {
            IStreamStat monitor = StartMonitor(false);
            // Each count is awaited before the next, so no value is skipped. The expected total of
            // 10 is 5 from the first rise plus 5 from the rise from 3 to 8; the drop to 3 adds
            // nothing.
            foreach (int views in new[] { 5, 3, 8 })
            {
                _api.SetViews(views);
                WaitFor(() => monitor.Viewers == views);
            }
            monitor.Stop();
            Assert.Equal(8, monitor.MaxViewers);
            Assert.Equal(10, monitor.TotalViewers);
        }

        [Fact]
        public void MonitorKeepsLastCountsOnErrorReply()
        {
            IStreamStat monitor = StartMonitor(false);
            _api.SetViews(5);
            WaitFor(() => monitor.Viewers == 5);
            _api.SetViews("none");
            // Leaves time for several failed polls, after which all three counts must still be 5.
            Thread.Sleep(300);
            monitor.Stop();
            Assert.Equal(new[] { 5, 5, 5 }, new[] { monitor.Viewers, monitor.MaxViewers, monitor.TotalViewers });
        }

        [Fact]
        public void MonitorFetchesNothingWhenViewerCountHidden()
        {
            // Views are set before the monitor starts, so a Viewers of 0 shows that no fetch took
            // place.
            _api.SetViews(5);
            IStreamStat monitor = StartMonitor(true);
            Thread.Sleep(300);
            monitor.Stop();
            Assert.Equal(0, monitor.Viewers);
        }
    }
}

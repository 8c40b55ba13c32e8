using System.Linq;
using System.Windows.Forms;
using SplitMediaLabs.StreamingSdk;
using XSplit.ControlLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)] // one API stand-in port, one UI at a time

namespace Welsabex.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Searches the whole control tree, nested panels and group boxes included; Single throws
        /// when no control or more than one has the name, so either case fails the test.
        /// </summary>
        internal static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void ServiceRegistersWithItsIcon()
        {
            Assert.Equal("Welsabex", WelsabexProps.ServiceName);
            Assert.Equal(16, WelsabexProps.ServiceIcon.Width);
            Assert.Equal(16, WelsabexProps.ServiceIcon.Height);
        }

        [Fact]
        public void DialogOpensWithLogoAndLocalizedTexts()
        {
            using (WelsabexProps props = new WelsabexProps())
            {
                props.Show();
                Assert.Equal(124, Find<PictureBox>(props, "pictureBox1").Image.Height);
                Assert.Equal("Welsabex.tv Properties", props.Text);
                Assert.Equal("No Welsabex.tv account yet? Sign up here", Find<LinkLabel>(props, "lnkSignUpHere").Text);
            }
        }

        [Fact]
        public void EncodingResetSetsBufferFromMaxBitrateAndLoadingLeavesIt()
        {
            using (WelsabexProps props = new WelsabexProps())
            {
                props.Show();
                Find<NumericUpDown>(props, "numMaxBitrate2").Value = 3000;
                decimal[] loaded = null, reset = null;
                // Configure opens the encoding dialog modally, so this Windows Forms timer ticks
                // inside that dialog's message loop; it is stopped before acting so that a later
                // tick cannot click Reset or close the dialog twice, and PerformClick below
                // returns only after the dialog closes.
                Timer timer = new Timer { Interval = 100 };
                timer.Tick += delegate
                {
                    VideoEncodingConfig vec = Application.OpenForms.OfType<VideoEncodingConfig>().FirstOrDefault();
                    if (vec == null || !vec.Visible)
                        return;
                    timer.Stop();
                    loaded = new[] { vec.numBuffer.Value, vec.numBuffer2.Value };
                    Find<Button>(vec, "btnReset").PerformClick();
                    reset = new[] { vec.numBuffer.Value, vec.numBuffer2.Value };
                    vec.Close();
                };
                timer.Start();
                Find<Button>(props, "btnConfigure").PerformClick();
                Assert.Equal(new[] { VideoEncodingConfig.DefaultBuffer, VideoEncodingConfig.DefaultBuffer }, loaded);
                // With the max bitrate set to 3000 above, Reset is expected to give 3000 × 2 =
                // 6000 in both boxes.
                decimal buffer = 3000 * ChannelPropsForm1.MaxBitrateToBufferSizeMultiplier;
                Assert.Equal(new[] { buffer, buffer }, reset);
            }
        }

        // signs alice in and gives the message shown, checking that the channel is refused too
        internal static string SignInError(string password)
        {
            WelsabexProps props = new WelsabexProps();
            props.StreamAuth.username = "alice";
            props.StreamAuth.password = password;
            string rtmpUrl, streamName;
            Assert.False(props.StreamAuth.CheckRtmp());
            return Assert.Throws<ShowMessageException>(() => props.StreamAuth.GetRtmp(out rtmpUrl, out streamName)).Message;
        }

        [Fact]
        public void NoServiceAnsweringGivesUnexpectedResult() // no API stand-in runs for this class
        {
            Assert.Equal("Welsabex.tv service returned an unexpected result.", SignInError("secret1"));
        }
    }
}

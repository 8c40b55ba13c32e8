// Stand-in for XSplit Broadcaster's channel dialogs (XSplit.ControlLibrary): not XSplit's code. It lays out plainly the
// controls that a plug-in's dialog sets up, and calls the plug-in's overrides where XSplit calls them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Resources;
using System.Windows.Forms;
using SplitMediaLabs.StreamingSdk;

namespace XSplit.ControlLibrary
{
    public abstract class ChannelPropsForm1 : Form
    {
        public const int MaxBitrateToBufferSizeMultiplier = 2;

        protected GroupBox grpChannelCustom, grpChannel, grpVideoEncoding, grpAudioEncoding, grpNetworkConnection;
        protected Panel pnlBwTest, pnlNConfigure, pnlNExtra, pnlNBuffer, pnlNResolution, pnlNPreset, pnlNMaxKeyint, pnlNQuality, pnlStrictCBR, pnlNFPS, pnlMainBorder;
        protected FlowLayoutPanel flpStreamDelay, flpMultitrack;
        protected PictureBox pictureBox1, pictureBox2, pbMultitrack;
        protected NumericUpDown numMaxBitrate, numMaxBitrate2, numStreamDelay;
        protected TextBox txtName, txtLink, txtDescription, txtStreamName, txtRtmpUrl, txtnumBitrate;
        protected ComboBox cboFlashUserAgent2, cboIngest, cboStreamChannel, cboMode, cboAudioCodec, cboAudioBitrate, cboAudioFormat, cboAdapter;
        protected Label lblIngest, lblVersion;
        protected LinkLabel lnkSignUpHere;
        protected CheckBox chkRecordStream;
        protected Button btnCancel, btnOK, btnDeleteChannel;
        private TextBox txtUsername, txtPassword;
        private Panel pnlLogin;
        private FlowLayoutPanel _root;
        private decimal _bufferSize = VideoEncodingConfig.DefaultBuffer;

        protected string _serviceName;
        protected ResourceManager _resourceManager;
        protected readonly List<ResourceManager> ResMgrs = new List<ResourceManager>();
        protected bool programmaticChange;
        private StreamAuth _streamAuth;

        public abstract Guid _serviceId { get; }
        public StreamChannel Channel { get; private set; }
        public bool FetchChannelsOnUsernameInput { get; set; }
        public bool RequiresLogin { get; set; }
        public bool SelectFlashUserAgent { get; set; }
        public string SignUpLinkUrl { get; set; }
        protected virtual bool UseKbitAudioRate { get { return false; } }

        public StreamAuth StreamAuth
        {
            get { return _streamAuth; }
            set
            {
                _streamAuth = value;
                if (value != null)
                    value.Channel = Channel;
            }
        }

        protected ChannelPropsForm1()
        {
            Channel = new StreamChannel();
            pictureBox1 = new PictureBox { Name = "pictureBox1", Dock = DockStyle.Left };
            Button btnRefresh = Make<Button>("btnRefresh", "Refresh"), btnConfigure = Make<Button>("btnConfigure", "Configure...");
            grpChannel = Group("grpChannel", "Account",
                pnlLogin = Flow(null, FlowDirection.TopDown, Row(null, "Username:", txtUsername = Make<TextBox>("txtUsername", "")),
                    Row(null, "Password:", txtPassword = Make<TextBox>("txtPassword", ""))),
                Row(null, "Channel:", cboStreamChannel = Make<ComboBox>("cboStreamChannel", ""), btnRefresh));
            grpChannelCustom = Group("grpChannelCustom", "Channel",
                Row(null, "Name:", txtName = Make<TextBox>("txtName", "")), Row(null, "Link:", txtLink = Make<TextBox>("txtLink", "")),
                Row(null, "Description:", txtDescription = Make<TextBox>("txtDescription", "")),
                Row(null, "RTMP URL:", txtRtmpUrl = Make<TextBox>("txtRtmpUrl", "")), Row(null, "Stream name:", txtStreamName = Make<TextBox>("txtStreamName", "")),
                Row(null, "Flash user agent:", cboFlashUserAgent2 = Make<ComboBox>("cboFlashUserAgent2", "")),
                Row(null, "", lblIngest = Make<Label>("lblIngest", "Ingest server:"), cboIngest = Make<ComboBox>("cboIngest", "")));
            FlowLayoutPanel videoRows = Flow(null, FlowDirection.LeftToRight, pnlNConfigure = Row("pnlNConfigure", "Encoding:", btnConfigure),
                    pnlNQuality = Row("pnlNQuality", "Mode:", cboMode = Make<ComboBox>("cboMode", "")),
                    pnlNBuffer = Row("pnlNBuffer", "Max bitrate:", numMaxBitrate2 = Number("numMaxBitrate2", 2500)),
                    pnlBwTest = Row("pnlBwTest", "Bandwidth test:", txtnumBitrate = Make<TextBox>("txtnumBitrate", ""), numMaxBitrate = Number("numMaxBitrate", 2500),
                        pictureBox2 = new PictureBox { Name = "pictureBox2", Size = new Size(16, 16) }),
                    pnlNResolution = Row("pnlNResolution", "Resolution"), pnlNPreset = Row("pnlNPreset", "Preset"), pnlNFPS = Row("pnlNFPS", "Frame rate"),
                    pnlNMaxKeyint = Row("pnlNMaxKeyint", "Keyframe interval"), pnlStrictCBR = Row("pnlStrictCBR", "Strict CBR"), pnlNExtra = Row("pnlNExtra", "Extra options"));
            videoRows.AutoSize = false;
            videoRows.WrapContents = true;
            videoRows.Size = new Size(640, 150);
            grpVideoEncoding = Group("grpVideoEncoding", "Video encoding", videoRows);
            grpAudioEncoding = Group("grpAudioEncoding", "Audio encoding", Row(null, "Codec:", cboAudioCodec = Make<ComboBox>("cboAudioCodec", "")),
                Row(null, "Format:", cboAudioFormat = Make<ComboBox>("cboAudioFormat", "")), Row(null, "Bitrate:", cboAudioBitrate = Make<ComboBox>("cboAudioBitrate", "")));
            grpNetworkConnection = Group("grpNetworkConnection", "Network connection", Row(null, "Adapter:", cboAdapter = Make<ComboBox>("cboAdapter", "")));
            pnlMainBorder = Flow("pnlMainBorder", FlowDirection.TopDown, grpVideoEncoding, grpAudioEncoding, grpNetworkConnection);
            pnlMainBorder.BorderStyle = BorderStyle.FixedSingle;
            flpStreamDelay = Row("flpStreamDelay", "Stream delay (s):", numStreamDelay = Number("numStreamDelay", 0));
            flpMultitrack = Row("flpMultitrack", "Multitrack audio", pbMultitrack = new PictureBox { Name = "pbMultitrack", Size = new Size(16, 16) });
            _root = Flow(null, FlowDirection.TopDown, grpChannel, grpChannelCustom, pnlMainBorder,
                chkRecordStream = Make<CheckBox>("chkRecordStream", "Record the stream locally"), flpStreamDelay, flpMultitrack,
                lnkSignUpHere = Make<LinkLabel>("lnkSignUpHere", "Sign up"), lblVersion = Make<Label>("lblVersion", "v" + GetType().Assembly.GetName().Version),
                Row(null, "", btnOK = Make<Button>("btnOK", "OK"), btnCancel = Make<Button>("btnCancel", "Cancel"), btnDeleteChannel = Make<Button>("btnDeleteChannel", "Delete channel")));
            _root.Dock = DockStyle.Fill;
            _root.AutoScroll = true;
            Controls.Add(_root);
            Controls.Add(pictureBox1);

            txtUsername.TextChanged += delegate { StreamAuth.username = txtUsername.Text; };
            txtPassword.TextChanged += delegate { StreamAuth.password = txtPassword.Text; };
            btnRefresh.Click += delegate { FetchChannels2(); };
            btnConfigure.Click += delegate
            {
                VideoEncodingConfig vec = new VideoEncodingConfig(_bufferSize);
                OnVideoEncodingConfigBeforeShowDialog(vec);
                if (vec.ShowDialog(this) == DialogResult.OK)
                    _bufferSize = vec.numBuffer.Value;
            };
            btnOK.Click += delegate
            {
                if (OnBeforeValidate())
                {
                    Save();
                    DialogResult = DialogResult.OK;
                }
            };
            txtPassword.UseSystemPasswordChar = true;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnDeleteChannel.DialogResult = DialogResult.Abort;
            LoadResourceManagers();
        }

        protected virtual void LoadResourceManagers()
        {
        }

        public string GetLocalizedText(string key, string defaultText)
        {
            foreach (ResourceManager resourceManager in ResMgrs)
            {
                try
                {
                    string text = resourceManager.GetString(key);
                    if (text != null)
                        return text;
                }
                catch (MissingManifestResourceException)
                {
                }
            }
            return defaultText;
        }

        public abstract IStreamStat CreateStreamMonitor(string channelName);

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Size fit = _root.PreferredSize; // the whole dialog, as far as the screen allows
            ClientSize = new Size(pictureBox1.Width + fit.Width + 20, Math.Min(fit.Height, Screen.PrimaryScreen.WorkingArea.Height - 40));
            Text = GetLocalizedText(Name, Text);
            Localize(Controls);
            pnlLogin.Visible = RequiresLogin;
            cboFlashUserAgent2.Parent.Visible = SelectFlashUserAgent;
            foreach (int rate in new[] { 64, 96, 128, 160, 192 })
                cboAudioBitrate.Items.Add(UseKbitAudioRate ? rate + " kbit/s" : rate * 1000 + " bit/s");
            txtName.Text = Channel.Name;
            txtDescription.Text = Channel.Description;
            txtUsername.Text = Channel.Username;
            ShowAddress();
            programmaticChange = true;
            FetchChannels2();
        }

        // fills the channel list from the service
        protected virtual void FetchChannels2()
        {
            cboStreamChannel.Items.Clear();
            try
            {
                foreach (KeyValuePair<string, string> channel in StreamAuth.GetChannels())
                    cboStreamChannel.Items.Add(channel.Key + " (" + channel.Value + ")");
            }
            catch (ShowMessageException ex)
            {
                ShowMessage(ex.Message);
            }
            if (cboStreamChannel.Items.Count > 0)
            {
                cboStreamChannel.SelectedIndex = 0;
                ShowAddress(); // as the service gave it
            }
        }

        protected bool CheckPort443(bool showMessage)
        {
            try
            {
                Dns.GetHostAddresses(StreamAuth.ApiDomain);
                return true;
            }
            catch (Exception ex)
            {
                if (showMessage)
                    ShowMessage(GetLocalizedText("msgNoConnection", "Cannot reach the service: ") + ex.Message);
                return false;
            }
        }

        // a channel needs a name and an RTMP address with a stream name, by hand or from the service
        protected virtual bool OnBeforeValidate()
        {
            if (txtName.Text.Trim().Length == 0)
            {
                ShowMessage(GetLocalizedText("msgNoName", "Please enter a name for the channel."));
                return false;
            }
            TakeAddress();
            try
            {
                string rtmpUrl, streamName;
                if (StreamAuth.GetRtmp(out rtmpUrl, out streamName))
                {
                    ShowAddress();
                    return true;
                }
                ShowMessage(GetLocalizedText("msgNoRtmp", "Please sign in, or enter an RTMP URL and a stream name."));
            }
            catch (ShowMessageException ex)
            {
                ShowMessage(ex.Message);
            }
            return false;
        }

        protected virtual void Save()
        {
            Channel.Name = txtName.Text;
            Channel.Description = txtDescription.Text;
            Channel.Username = txtUsername.Text;
            TakeAddress();
        }

        protected virtual void OnVideoEncodingConfigBeforeShowDialog(VideoEncodingConfig vec)
        {
        }

        private void ShowAddress()
        {
            txtLink.Text = Channel.Link;
            txtRtmpUrl.Text = Channel.RtmpUrl;
            txtStreamName.Text = Channel.StreamName;
        }

        private void TakeAddress()
        {
            Channel.Link = txtLink.Text;
            Channel.RtmpUrl = txtRtmpUrl.Text;
            Channel.StreamName = txtStreamName.Text;
        }

        private void ShowMessage(string text)
        {
            MessageBox.Show(this, text, Text);
        }

        // the controls' texts from the resources, by control name
        private void Localize(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                if (!string.IsNullOrEmpty(control.Name) && !(control is TextBox))
                    control.Text = GetLocalizedText(control.Name, control.Text);
                Localize(control.Controls);
            }
        }

        internal static T Make<T>(string name, string text) where T : Control, new()
        {
            T control = new T { Name = name, Text = text };
            if (control is TextBox || control is ComboBox)
                control.Width = 260;
            else
                control.AutoSize = true;
            return control;
        }

        internal static NumericUpDown Number(string name, decimal value)
        {
            return new NumericUpDown { Name = name, Maximum = 100000, Value = value };
        }

        private static FlowLayoutPanel Flow(string name, FlowDirection direction, params Control[] controls)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Name = name ?? "", FlowDirection = direction, AutoSize = true, WrapContents = false };
            panel.Controls.AddRange(controls);
            return panel;
        }

        internal static FlowLayoutPanel Row(string name, string caption, params Control[] controls)
        {
            FlowLayoutPanel row = Flow(name, FlowDirection.LeftToRight, new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            row.Controls.AddRange(controls);
            return row;
        }

        private static GroupBox Group(string name, string text, params Control[] controls)
        {
            GroupBox group = new GroupBox { Name = name, Text = text, AutoSize = true };
            FlowLayoutPanel content = Flow(null, FlowDirection.TopDown, controls);
            content.Location = new Point(6, 18);
            group.Controls.Add(content);
            return group;
        }
    }

    // The video encoding dialog: its buffer sizes come from the saved value, or from the defaults on Reset.
    public class VideoEncodingConfig : Form
    {
        public const decimal DefaultBuffer = 1000;

        public NumericUpDown numBuffer = ChannelPropsForm1.Number("numBuffer", DefaultBuffer);
        public NumericUpDown numBuffer2 = ChannelPropsForm1.Number("numBuffer2", DefaultBuffer);
        public Action<bool> AfterInitFields;
        private readonly decimal _savedBuffer;

        public VideoEncodingConfig(decimal savedBuffer)
        {
            _savedBuffer = savedBuffer;
            Text = "Video Encoding";
            Button btnReset = ChannelPropsForm1.Make<Button>("btnReset", "Reset"), btnOK = ChannelPropsForm1.Make<Button>("btnOK", "OK");
            btnReset.Click += delegate { InitFields(true); };
            btnOK.DialogResult = DialogResult.OK;
            Controls.Add(ChannelPropsForm1.Row(null, "Buffer size:", numBuffer, numBuffer2, btnReset, btnOK));
            ClientSize = Controls[0].PreferredSize;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitFields(false);
        }

        private void InitFields(bool reset)
        {
            numBuffer.Value = numBuffer2.Value = reset ? DefaultBuffer : _savedBuffer;
            if (AfterInitFields != null)
                AfterInitFields(reset);
        }
    }
}

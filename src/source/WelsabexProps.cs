/*
 * Provides the channel properties dialog for the service on top of ChannelPropsForm1, wiring in
 * WelsabexAuth for login and RTMP lookup and building a WelsabexLiveStats monitor from the auth
 * object's stats settings. Overrides adjust the base dialog: a file-based resource manager for
 * localization, a port 443 check on refresh and before validation, and an automatic buffer size
 * when video encoding fields are reset. InitializeComponent only moves and resizes controls
 * inherited from the base form and sets dialog options.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

using SplitMediaLabs.StreamingSdk;
using SplitMediaLabs.Xsplit.AddinFramework;

using XSplit.ControlLibrary;

namespace Welsabex
{
    public class WelsabexProps : ChannelPropsForm1
    {
        public static string ServiceName = "Welsabex";
        public static string MenuName = "Welsabex.tv";
        public static System.Drawing.Bitmap ServiceIcon = Welsabex.Properties.Resources._16x16_WelsabexTv;

        public override Guid _serviceId { get { return new Guid("5a8fe397-7127-4dd4-ba71-03dfd9c302bc"); } }

        private bool _useNewPresetUI;
        private bool _topAdjustedForNewPresetUI;

        // supports setting a default Buffer size.
        private VideoEncodingConfig custVec;

        private System.ComponentModel.IContainer components;

        public WelsabexProps()
        {
            InitializeComponent();

            // set name
            _serviceName = ServiceName;

            // In the designer no auth object is created, so no config file is read.
            if (DesignMode)
                return;
            StreamAuth = new WelsabexAuth(this);
     
        }

        ~WelsabexProps()
        {
            StreamAuth = null;
        }

        protected override void LoadResourceManagers()
        {

            base.LoadResourceManagers();
            string asmName = Assembly.GetExecutingAssembly().GetName().Name;
            // Looks for resource files named after the assembly in Host.LocalizationPath and adds
            // them after the base managers.
            _resourceManager = System.Resources.ResourceManager.CreateFileBasedResourceManager(asmName, Host.LocalizationPath, null);
            ResMgrs.Add(_resourceManager);
        }

        public override IStreamStat CreateStreamMonitor(string channelName)
        {
            WelsabexAuth auth = StreamAuth as WelsabexAuth;
            IStreamStat result = null;
            if (auth != null)
                result = new WelsabexLiveStats(string.Format("{0}?{1}", auth.StatsApiUrl, auth.StatsApiParams.Replace("%login%", Channel.Username)), 15000);
            return result;
        }

        #region Dialog methods
        protected override void OnLoad(EventArgs e)
        {
            // Stays true from loading until the form is shown, marking changes made during setup.
            programmaticChange = true;
            base.OnLoad(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            programmaticChange = false;
        }

        protected override void Save()
        {
            base.Save();
        }

        protected override bool UseKbitAudioRate
        {
            get { return true; }
        }

        // Refresh Click
        protected override void FetchChannels2()
        {
            base.FetchChannels2();

            // if no channel created yet, do 443 port check
            if (cboStreamChannel.Items.Count == 0)
            {
                if (programmaticChange)
                {
                    // During loading the check is queued with BeginInvoke so it runs after the
                    // current message finishes, once the form is up.
                    this.BeginInvoke(new MethodInvoker(delegate { CheckPort443(true); }));
                    return;
                }

                CheckPort443(true);
            }
        }

        protected override bool OnBeforeValidate()
        {
            // The && short-circuits, so the port check runs only when base validation passes.
            return base.OnBeforeValidate() && CheckPort443(true);
        }
        // this function is called inside SDK's VideoEncodingConfig
        // used to support default Buffer size rate.
        protected override void OnVideoEncodingConfigBeforeShowDialog(VideoEncodingConfig vec)
        {
            base.OnVideoEncodingConfigBeforeShowDialog(vec);
            vec.AfterInitFields = OnAfterInitFields;
            // Kept so OnAfterInitFields can reach this dialog's buffer fields.
            custVec = vec;
        }

        private void OnAfterInitFields(bool reset)
        {
            //  Supports an auto setting of Buffer size based on Max Bitrate value.  
            if (reset)
            {
                // Both buffer fields get the max bitrate times the multiplier, e.g. 3000 with a
                // multiplier of 2 gives 6000; nothing changes when reset is false.
                custVec.numBuffer.Value = custVec.numBuffer2.Value = numMaxBitrate2.Value * MaxBitrateToBufferSizeMultiplier;

            }
        }

        protected override void Dispose(bool disposing)
        {

            // The logo image is disposed and cleared before the base form is disposed.
            if (pictureBox1.Image != null)
            {
                pictureBox1.Image.Dispose();
                pictureBox1.Image = null;
            }

            StreamAuth = null;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Designer Code
        private void InitializeComponent() {

            this.grpChannelCustom.SuspendLayout();
            this.grpChannel.SuspendLayout();
            this.grpVideoEncoding.SuspendLayout();
            this.grpAudioEncoding.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnlBwTest.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxBitrate)).BeginInit();
            this.pnlNConfigure.SuspendLayout();
            this.pnlNExtra.SuspendLayout();
            this.pnlNBuffer.SuspendLayout();
            this.pnlNResolution.SuspendLayout();
            this.pnlNPreset.SuspendLayout();
            this.pnlNMaxKeyint.SuspendLayout();
            this.pnlNQuality.SuspendLayout();
            this.pnlStrictCBR.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxBitrate2)).BeginInit();
            this.flpStreamDelay.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numStreamDelay)).BeginInit();
            this.pnlNFPS.SuspendLayout();
            this.grpNetworkConnection.SuspendLayout();
            this.flpMultitrack.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbMultitrack)).BeginInit();
            this.SuspendLayout();
            // 
            // grpChannelCustom
            // 
            this.grpChannelCustom.Location = new System.Drawing.Point(71, 12);
            this.grpChannelCustom.Margin = new System.Windows.Forms.Padding(4);
            this.grpChannelCustom.Padding = new System.Windows.Forms.Padding(4);
            this.grpChannelCustom.Size = new System.Drawing.Size(619, 178);
            // 
            // txtName
            // 
            this.txtName.Margin = new System.Windows.Forms.Padding(5);
            this.txtName.Size = new System.Drawing.Size(521, 20);
            // 
            // cboFlashUserAgent2
            // 
            this.cboFlashUserAgent2.Margin = new System.Windows.Forms.Padding(2);
            // 
            // txtLink
            // 
            this.txtLink.Margin = new System.Windows.Forms.Padding(5);
            this.txtLink.Size = new System.Drawing.Size(521, 20);
            // 
            // txtDescription
            // 
            this.txtDescription.Margin = new System.Windows.Forms.Padding(5);
            this.txtDescription.Size = new System.Drawing.Size(521, 20);
            // 
            // txtStreamName
            // 
            this.txtStreamName.Margin = new System.Windows.Forms.Padding(5);
            this.txtStreamName.Size = new System.Drawing.Size(521, 20);
            // 
            // txtRtmpUrl
            // 
            this.txtRtmpUrl.Margin = new System.Windows.Forms.Padding(5);
            this.txtRtmpUrl.Size = new System.Drawing.Size(521, 20);
            // 
            // lblIngest
            // 
            this.lblIngest.Visible = false;
            // 
            // cboIngest
            // 
            this.cboIngest.Margin = new System.Windows.Forms.Padding(4);
            this.cboIngest.Size = new System.Drawing.Size(351, 21);
            this.cboIngest.Visible = false;
            // 
            // grpChannel
            // 
            this.grpChannel.Margin = new System.Windows.Forms.Padding(5);
            this.grpChannel.Padding = new System.Windows.Forms.Padding(5);
            this.grpChannel.Size = new System.Drawing.Size(519, 89);
            // 
            // chkRecordStream
            // 
            this.chkRecordStream.Location = new System.Drawing.Point(71, 295);
            this.chkRecordStream.Margin = new System.Windows.Forms.Padding(5);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(517, 388);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(5);
            this.btnCancel.TabIndex = 11;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(436, 388);
            this.btnOK.Margin = new System.Windows.Forms.Padding(5);
            this.btnOK.TabIndex = 10;
            // 
            // cboStreamChannel
            // 
            this.cboStreamChannel.Margin = new System.Windows.Forms.Padding(5);
            this.cboStreamChannel.Size = new System.Drawing.Size(351, 21);
            // 
            // grpVideoEncoding
            // 
            this.grpVideoEncoding.Location = new System.Drawing.Point(71, 107);
            this.grpVideoEncoding.Margin = new System.Windows.Forms.Padding(5);
            this.grpVideoEncoding.Padding = new System.Windows.Forms.Padding(5);
            // 
            // grpAudioEncoding
            // 
            this.grpAudioEncoding.Location = new System.Drawing.Point(71, 189);
            this.grpAudioEncoding.Margin = new System.Windows.Forms.Padding(5);
            this.grpAudioEncoding.Padding = new System.Windows.Forms.Padding(5);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Welsabex.Properties.Resources.Vert_Welsabex;
            this.pictureBox1.Location = new System.Drawing.Point(2, 12);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(4);
            this.pictureBox1.Size = new System.Drawing.Size(64, 124);
            // 
            // lnkSignUpHere
            // 
            this.lnkSignUpHere.Location = new System.Drawing.Point(68, 362);
            this.lnkSignUpHere.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lnkSignUpHere.Tag = "https://signup.example/channel";
            // 
            // pnlBwTest
            // 
            this.pnlBwTest.Location = new System.Drawing.Point(424, 65);
            // 
            // txtnumBitrate
            // 
            this.txtnumBitrate.Margin = new System.Windows.Forms.Padding(4);
            // 
            // cboMode
            // 
            this.cboMode.Margin = new System.Windows.Forms.Padding(2);
            // 
            // cboAudioCodec
            // 
            this.cboAudioCodec.Margin = new System.Windows.Forms.Padding(2);
            // 
            // cboAudioBitrate
            // 
            this.cboAudioBitrate.Margin = new System.Windows.Forms.Padding(2);
            // 
            // cboAudioFormat
            // 
            this.cboAudioFormat.Margin = new System.Windows.Forms.Padding(2);
            // 
            // pnlMainBorder
            // 
            this.pnlMainBorder.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.pnlMainBorder.Margin = new System.Windows.Forms.Padding(5);
            this.pnlMainBorder.Size = new System.Drawing.Size(525, 278);
            // 
            // numMaxBitrate
            // 
            this.numMaxBitrate.Margin = new System.Windows.Forms.Padding(5);
            // 
            // lblVersion
            // 
            this.lblVersion.Location = new System.Drawing.Point(478, 291);
            this.lblVersion.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            // 
            // numMaxBitrate2
            // 
            this.numMaxBitrate2.Margin = new System.Windows.Forms.Padding(5);
            // 
            // flpStreamDelay
            // 
            this.flpStreamDelay.Location = new System.Drawing.Point(68, 336);
            this.flpStreamDelay.Margin = new System.Windows.Forms.Padding(5);
            // 
            // grpNetworkConnection
            // 
            this.grpNetworkConnection.Location = new System.Drawing.Point(71, 240);
            this.grpNetworkConnection.Margin = new System.Windows.Forms.Padding(5);
            this.grpNetworkConnection.Padding = new System.Windows.Forms.Padding(5);
            // 
            // cboAdapter
            // 
            this.cboAdapter.Margin = new System.Windows.Forms.Padding(2);
            // 
            // btnDeleteChannel
            // 
            this.btnDeleteChannel.Location = new System.Drawing.Point(70, 388);
            this.btnDeleteChannel.Margin = new System.Windows.Forms.Padding(2);
            this.btnDeleteChannel.TabIndex = 9;
            // 
            // flpMultitrack
            // 
            this.flpMultitrack.Location = new System.Drawing.Point(89, 316);
            // 
            // WelsabexProps
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(599, 419);
            this.FetchChannelsOnUsernameInput = false;
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(5);
            this.Name = "WelsabexProps";
            this.RequiresLogin = true;
            this.SelectFlashUserAgent = false;
            this.SignUpLinkUrl = "https://signup.example/channel";
            this.Text = "Welsabex.tv Properties";
            this.grpChannelCustom.ResumeLayout(false);
            this.grpChannelCustom.PerformLayout();
            this.grpChannel.ResumeLayout(false);
            this.grpChannel.PerformLayout();
            this.grpVideoEncoding.ResumeLayout(false);
            this.grpVideoEncoding.PerformLayout();
            this.grpAudioEncoding.ResumeLayout(false);
            this.grpAudioEncoding.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnlBwTest.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numMaxBitrate)).EndInit();
            this.pnlNConfigure.ResumeLayout(false);
            this.pnlNExtra.ResumeLayout(false);
            this.pnlNExtra.PerformLayout();
            this.pnlNBuffer.ResumeLayout(false);
            this.pnlNBuffer.PerformLayout();
            this.pnlNResolution.ResumeLayout(false);
            this.pnlNResolution.PerformLayout();
            this.pnlNPreset.ResumeLayout(false);
            this.pnlNPreset.PerformLayout();
            this.pnlNMaxKeyint.ResumeLayout(false);
            this.pnlNMaxKeyint.PerformLayout();
            this.pnlNQuality.ResumeLayout(false);
            this.pnlNQuality.PerformLayout();
            this.pnlStrictCBR.ResumeLayout(false);
            this.pnlStrictCBR.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxBitrate2)).EndInit();
            this.flpStreamDelay.ResumeLayout(false);
            this.flpStreamDelay.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numStreamDelay)).EndInit();
            this.pnlNFPS.ResumeLayout(false);
            this.pnlNFPS.PerformLayout();
            this.grpNetworkConnection.ResumeLayout(false);
            this.grpNetworkConnection.PerformLayout();
            this.flpMultitrack.ResumeLayout(false);
            this.flpMultitrack.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbMultitrack)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}

/*
 * Logs in to the service's auth API to get the RTMP ingest URL and stream name, and exposes the
 * stats API settings used for viewer monitoring. All URLs and query templates come from an XML
 * file beside the assembly; LoadConfig fills every one of them at once, and each lazy property
 * calls it whenever its value is still empty. GetRtmp builds the auth query from a template, keeps
 * the parsed reply in _welsabexJson and copies the results onto Channel; CheckRtmp and GetChannels
 * reuse that call. Failures reach the user as ShowMessageException with text localized through the
 * owning WelsabexProps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using SplitMediaLabs.StreamingSdk;
using SplitMediaLabs.Xsplit.AddinFramework;

namespace Welsabex
{
    public class WelsabexAuth : StreamAuth
    {
        private string _apiDomain;
        /// <summary>
        /// Supplies localized error text; LoadConfig only throws when this is set.
        /// </summary>
        private static WelsabexProps _parent;
        private WelsabexAuthResponse _welsabexJson;
        private string _linkUrl;

        private string _authApiUrl;
        private string _authApiParams;
        private static string _configFile;

        public override string ApiDomain
        {
            get
            {
                // Reading this can trigger LoadConfig through AuthApiUrl; only the host part is
                // kept, without scheme, port or path.
                if (string.IsNullOrEmpty(_apiDomain))
                {
                    Uri uriInfo = new Uri(AuthApiUrl);
                    _apiDomain = uriInfo.Host;
                }
                return _apiDomain;
            }
        }

        private string _statsApiUrl;
        internal string StatsApiUrl
        {
            get
            {
                // If the config has no value, this stays empty and LoadConfig runs again on every
                // read.
                if (string.IsNullOrEmpty(_statsApiUrl))
                    LoadConfig();
                return _statsApiUrl;
            }
        }

        private string _statsApiParams;
        internal string StatsApiParams
        {
            get
            {
                if (string.IsNullOrEmpty(_statsApiParams))
                    LoadConfig();
                return _statsApiParams;
            }
        }

        public WelsabexAuth(WelsabexProps parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Turns every failure, including ShowMessageException, into false, so it can serve as a
        /// quiet probe that also fills _welsabexJson.
        /// </summary>
        public override bool CheckRtmp()
        {
            try
            {
                string url;
                string key;
                return GetRtmp(out url, out key);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool GetRtmp(out string rtmpUrl, out string streamName)
        {
            // Without both credentials the base implementation is used and no API call is made.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return base.GetRtmp(out rtmpUrl, out streamName);

            // The template's placeholders are replaced with escaped credentials, e.g.
            // "u=%username%&p=%password%" with user "a b" gives "u=a%20b&p=…".
            string url = AuthApiUrl + "?" + AuthApiParams.Replace("%username%", Uri.EscapeDataString(username)).Replace("%password%", Uri.EscapeDataString(password));
            try
            {
                string res = WebRequest(OAuth.Method.GET, url);
                _welsabexJson = WelsabexResponse.FromJson<WelsabexAuthResponse>(res);

                if (string.IsNullOrEmpty(_welsabexJson.error))
                {
                    Channel.RtmpUrl = rtmpUrl = _welsabexJson.rtmp_url;
                    Channel.StreamName = streamName = _welsabexJson.streamname;
                    // The link template's %streamname% is replaced and the result is stored back
                    // into _linkUrl.
                    Channel.Link = _linkUrl = _linkUrl.Replace("%streamname%", streamName);
                }
                else
                    throw new ShowMessageException(_parent.GetLocalizedText("msgGetRtmpFailed", "Request to Welsabex.tv returned an error: ") + _welsabexJson.error);
            }
            catch (ShowMessageException)
            {
                // Rethrown as is so the service's own error text is not wrapped by the generic
                // message below.
                throw;
            }
            catch (Exception e)
            {
                throw new ShowMessageException(_parent.GetLocalizedText("msgGetRtmpFailed1", "Welsabex.tv service returned an unexpected result."), e);
            }
            // A reply without an error but with an empty URL or stream name returns false rather
            // than throwing.
            return !string.IsNullOrEmpty(rtmpUrl) && !string.IsNullOrEmpty(streamName);
        }

        public override bool GetRtmp(StartStreamArgs streamArgs)
        {
            bool result = base.GetRtmp(streamArgs);
            if (result)
            {
                // Runs only after the base call succeeded; any '?' or '&' in the URL counts as a
                // query string.
                if (Regex.IsMatch(streamArgs.RtmpUrl, @"[?&]")) // url contains query string params
                    streamArgs.Channel.SetRtmpConfig("rtmp_args", "inline"); // append query strings as rtmp args instead          
            }
            return result;
        }

        public override Dictionary<string, string> GetChannels()
        {
            // NOTES: Utility function for getting channel like list like YouTube.
            //        Your service might not use this, but in this SDK is already
            //        implemented as callback function.

            Dictionary<string, string> result = base.GetChannels();
            // ensure the _welsabexJson.channel_name is not null
            if (_welsabexJson == null || string.IsNullOrEmpty(_welsabexJson.channel_name))
                CheckRtmp();

            // If the login failed or credentials are missing, _welsabexJson may still be null and
            // nothing is added; Dictionary.Add throws if the base result already holds the same
            // stream name.
            if (_welsabexJson != null && !string.IsNullOrEmpty(_welsabexJson.channel_name))
                result.Add(_welsabexJson.streamname, _linkUrl);
            return result;
        }

        private void LoadConfig()
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // Reads config/authApi (url, params), config/link (url) and config/statsApi (url,
                // params), each defaulting to an empty string.
                doc.Load(WelsabexAuth.ConfigFile);

                AuthApiUrl = SplitMediaLabs.Xsplit.AddinFramework.Utils.GetXmlValueDef(doc.SelectSingleNode("config/authApi"), "url", "");
                AuthApiParams = SplitMediaLabs.Xsplit.AddinFramework.Utils.GetXmlValueDef(doc.SelectSingleNode("config/authApi"), "params", "");

                _linkUrl = SplitMediaLabs.Xsplit.AddinFramework.Utils.GetXmlValueDef(doc.SelectSingleNode("config/link"), "url", "");

                _statsApiUrl = SplitMediaLabs.Xsplit.AddinFramework.Utils.GetXmlValueDef(doc.SelectSingleNode("config/statsApi"), "url", "");
                _statsApiParams = SplitMediaLabs.Xsplit.AddinFramework.Utils.GetXmlValueDef(doc.SelectSingleNode("config/statsApi"), "params", "");
            }
            catch (Exception ex)
            {
                // Without a parent the error is dropped and the values stay empty, so the next
                // property read tries loading again.
                if (_parent != null)
                    throw new ShowMessageException(_parent.GetLocalizedText("msgLoadConfigFailed", "Error loading Welsabex.tv service configuration."), ex);
            }
        }

        protected string AuthApiParams
        {
            get
            {
                if (string.IsNullOrEmpty(_authApiParams))
                    LoadConfig();
                return _authApiParams;
            }
            set { _authApiParams = value; }
        }

        protected string AuthApiUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_authApiUrl))
                    LoadConfig();
                return _authApiUrl;
            }
            set
            { _authApiUrl = value; }
        }

        protected static string ConfigFile
        {
            get
            {
                if (string.IsNullOrEmpty(_configFile))
                {
                    // ChangeExtension swaps the assembly's extension, so "Welsabex.dll" becomes
                    // "Welsabex.config.xml" in the same folder.
                    _configFile = Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, "config.xml");
                }
                return _configFile;
            }
        }

    }
}

// Stand-in for the Welsabex.tv web API, which cannot be had here: not the service's code. It answers the sign-in
// and the viewer stats calls from an accounts file (see accounts.txt), read afresh on each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace WelsabexApi
{
    public class WelsabexApiServer : IDisposable
    {
        public const string DefaultPrefix = "http://127.0.0.1:47811/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _accountsFile;
        private readonly Dictionary<string, int> _maxViews = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _visits = new Dictionary<string, int>();

        public WelsabexApiServer(string prefix, string accountsFile)
        {
            _accountsFile = accountsFile;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            string accountsFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt");
            string prefix = args.Length > 1 ? args[1] : DefaultPrefix;
            new WelsabexApiServer(prefix, accountsFile);
            Console.WriteLine("Welsabex.tv API stand-in on {0}, accounts from {1}", prefix, accountsFile);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                object answer;
                try
                {
                    answer = Answer(context.Request);
                }
                catch (Exception ex)
                {
                    answer = new { error = ex.Message }; // an accounts file being written, say
                }
                byte[] body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(answer));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private object Answer(HttpListenerRequest request)
        {
            string[] account;
            switch (request.Url.AbsolutePath)
            {
                case "/api/auth":
                    account = FindAccount(request.QueryString["username"]);
                    if (account == null || account[1] != request.QueryString["password"])
                        return new { error = "Invalid username or password." };
                    return new
                    {
                        SID = Guid.NewGuid().ToString("N"), streamname = account[2], rtmp_url = account[5], CID = account[7], CHID = account[7],
                        channel_name = account[3], category_name = account[4], quotatime = "0"
                    };
                case "/api/stats":
                    string login = request.QueryString["login"];
                    account = FindAccount(login);
                    if (account == null)
                        return new { error = "Unknown login." };
                    int views = int.Parse(account[6]);
                    lock (_maxViews)
                    {
                        int max, visits;
                        _maxViews.TryGetValue(login, out max);
                        _visits.TryGetValue(login, out visits);
                        _maxViews[login] = max = Math.Max(max, views);
                        _visits[login] = ++visits;
                        return new { views = views, views_max = max, link = "http://" + request.Url.Authority + "/live/" + account[2], visits = visits };
                    }
                default:
                    return new { error = "Unknown call." };
            }
        }

        // the account's fields, and its line number last
        private string[] FindAccount(string username)
        {
            string[] lines = File.ReadAllLines(_accountsFile);
            for (int i = 0; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 7 && !fields[0].StartsWith("#") && fields[0] == username)
                    return new List<string>(fields) { (i + 1).ToString() }.ToArray();
            }
            return null;
        }
    }
}

/*
 * Small HTTP and JSON helpers plus the classes that replies are parsed into. Get reads a whole
 * response body as a string, FromJson turns that string into a typed object with
 * DataContractJsonSerializer, and the two response classes list the fields that the auth and stats
 * replies can carry.
 */
using System.Text;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;

namespace Welsabex
{
    class WelsabexResponse
    {
        public static T FromJson<T>(string json)
        {
            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
            {
                // For these plain classes the serializer matches JSON names to public field names,
                // so fields absent from the reply stay null or 0.
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        public static string Get(HttpWebRequest webRequest)
        {
            StreamReader sr = null;
            string content = "";
            Stream stream = null;
            WebResponse response = null;
            try
            {

                // Any failure during the request or read is swallowed and the method returns an
                // empty string, which FromJson then fails to parse.
                response = webRequest.GetResponse();
                stream = response.GetResponseStream();
                sr = new StreamReader(stream);
                content = sr.ReadToEnd();
            }
            catch
            {
            }
            finally
            {
                try
                {
                    if (stream != null)
                        stream.Close();
                    if (response != null)
                        response.Close();
                    sr.Close();
                    sr = null;
                }
                catch { }
            }
            return content;
        }
    }

    /// <summary>
    /// WelsabexAuth reads streamname, rtmp_url, channel_name and error; field names must match the
    /// JSON keys exactly.
    /// </summary>
    public class WelsabexAuthResponse
    {
        public string SID;
        public string streamname;
        public string rtmp_url;
        public string CID;
        public string CHID;
        public string channel_name;
        public string category_name;
        public string quotatime;
        public string error;
    }

    /// <summary>
    /// WelsabexLiveStats reads views and error.
    /// </summary>
    public class WelsabexLiveStatResponse
    {
        public int views;        
        public int views_max;       
        public string link;           
        public int visits;
        public string error;
    }
}

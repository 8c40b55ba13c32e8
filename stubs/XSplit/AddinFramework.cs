// Stand-in for XSplit Broadcaster's add-in framework (SplitMediaLabs.Xsplit.AddinFramework): not XSplit's code.
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace SplitMediaLabs.Xsplit.AddinFramework
{
    public static class Host
    {
        // the Localization folder beside the plug-in
        public static string LocalizationPath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "Localization"); }
        }
    }

    public static class Utils
    {
        public static void WriteToDebugView(string text)
        {
            Trace.WriteLine(text);
        }

        public static string GetXmlValueDef(XmlNode node, string name, string defaultValue)
        {
            XmlAttribute attribute = node == null ? null : node.Attributes[name];
            return attribute == null ? defaultValue : attribute.Value;
        }
    }
}

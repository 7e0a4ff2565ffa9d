using System.IO;
using System.Text.RegularExpressions;

namespace Daltevik
{
    /// <summary>
    /// The current document that both windows show.
    /// </summary>
    internal static class Document
    {
        static string source = "";
        static string uri = "";

        internal static string Source
        {
            get
            {
                return source;
            }
        }
        internal static string Uri
        {
            get
            {
                return uri;
            }
        }
        internal static string Title
        {
            get
            {
                Match m = Regex.Match(source, @"<title\b[^>]*>(.*?)</title", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (!m.Success)
                    return "";
                return System.Web.HttpUtility.HtmlDecode(m.Groups[1].Value).Trim();
            }
        }
        /// <summary>
        /// The html inside the body element, or the whole source where there is none.
        /// </summary>
        internal static string Body
        {
            get
            {
                Match m = Regex.Match(source, @"<body\b[^>]*>(.*)</body", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (!m.Success)
                    return source;
                return m.Groups[1].Value;
            }
        }

        internal static void LoadFromFile(string file)
        {
            set(File.ReadAllText(file), file);
            if (BrowserForm.Opened)
                BrowserForm.This.SynchronizeDocument();
        }
        /// <summary>
        /// A page that the browser window downloaded becomes the document.
        /// </summary>
        internal static void BrowserFormDownloadedNew(string source, string uri, string url)
        {
            set(source, uri);
        }
        static void set(string new_source, string new_uri)
        {
            source = new_source;
            uri = new_uri;
            // The capture labels belong to the old document.
            if (SourceForm.Opened)
            {
                SourceForm.This.CaptureLabels.Clear();
                SourceForm.This.SynchronizeDocument();
            }
        }
    }
}

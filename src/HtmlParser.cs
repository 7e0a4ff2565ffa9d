using System.Collections;
using System.Text.RegularExpressions;

namespace Daltevik
{
    /// <summary>
    /// Tells which characters of an html text the page shows: those outside tags, comments and
    /// the doctype, and outside the contents of script, style and title.
    /// </summary>
    internal class HtmlParser
    {
        static readonly Regex hidden = new Regex(@"<!--.*?(?:-->|$)|<(script|style|title)\b[^>]*>.*?(?:</\1\s*>|$)|<[a-z/!?][^>]*>?", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        BitArray visible;

        internal HtmlParser(string html)
        {
            visible = new BitArray(html.Length, true);
            foreach (Match m in hidden.Matches(html))
                for (int i = m.Index + m.Length - 1; i >= m.Index; i--)
                    visible[i] = false;
        }

        internal bool Visible(int i)
        {
            return i >= 0 && i < visible.Length && visible[i];
        }
    }
}

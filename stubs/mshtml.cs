// A stand-in for the mshtml interop types, written for this project. There is no renderer: a range
// indexes the page's text as the HtmlEditor stand-in shows it in a RichTextBox.
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using onlyconnect;

namespace mshtml
{
    public interface IHTMLElement
    {
        string outerHTML { get; }
        object getAttribute(string name, int flags);
        void setAttribute(string name, object value, int flags);
    }

    public interface IHTMLElement2 { void focus(); }

    public interface IHTMLTxtRange
    {
        string text { get; }
        int moveStart(string unit, int count);
        int moveEnd(string unit, int count);
        bool findText(string text, int count, int flags);
        void select();
        bool inRange(IHTMLTxtRange range);
        void moveToElementText(IHTMLElement element);
        bool expand(string unit);
    }

    public class HTMLDocument
    {
        HtmlEditor editor;
        internal HTMLDocument(HtmlEditor editor) { this.editor = editor; }
        public HTMLSelection selection { get { return new HTMLSelection(editor); } }
        public IHTMLElement body { get { return new Element(editor, true); } }
        public IHTMLElement documentElement { get { return new Element(editor, false); } }
    }

    public class HTMLSelection
    {
        HtmlEditor editor;
        internal HTMLSelection(HtmlEditor editor) { this.editor = editor; }

        public object createRange()
        {
            int s = editor.view.SelectionStart;
            return new TxtRange(editor, s, s + editor.view.SelectionLength);
        }

        public void empty() { editor.view.Select(0, 0); }
    }

    class Element : IHTMLElement, IHTMLElement2
    {
        static readonly Regex body_tag = new Regex(@"<body\b(?:.*</body\s*>|.*)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        HtmlEditor editor;
        bool is_body;
        internal Element(HtmlEditor editor, bool is_body) { this.editor = editor; this.is_body = is_body; }

        public string outerHTML
        {
            get
            {
                string h = editor.GetDocumentSource();
                Match m = body_tag.Match(h);
                return is_body && m.Success ? m.Value : h;
            }
        }

        // Only "scrollTop" is used: here the index of the character at the view's top left.
        public object getAttribute(string name, int flags) { return editor.view.GetCharIndexFromPosition(new Point(1, 1)); }

        // Scrolling to the end first makes ScrollToCaret bring the index up to the top line.
        public void setAttribute(string name, object value, int flags)
        {
            editor.view.Select(editor.text.Length, 0);
            editor.view.ScrollToCaret();
            editor.view.Select((int)value, 0);
            editor.view.ScrollToCaret();
        }

        public void focus() { editor.view.Focus(); }
    }

    class TxtRange : IHTMLTxtRange
    {
        HtmlEditor editor;
        int start, end;
        internal TxtRange(HtmlEditor editor, int start, int end) { this.editor = editor; this.start = start; this.end = end; }

        public string text { get { return editor.text.Substring(start, end - start); } }

        int clamp(int i) { return Math.Max(0, Math.Min(i, editor.text.Length)); }

        /// <summary>
        /// The unit is ignored and count always moves by characters in this stub, unlike MSHTML,
        /// which also moves by words, sentences or "textedit".
        /// </summary>
        public int moveStart(string unit, int count)
        {
            count = clamp(start + count) - start;
            start += count;
            end = Math.Max(start, end);
            return count;
        }

        public int moveEnd(string unit, int count)
        {
            count = clamp(end + count) - end;
            end += count;
            start = Math.Min(start, end);
            return count;
        }

        // As IE: count > 0 searches from the start to the page end, count < 0 backwards for the
        // last match ending by the range's end, 0 only inside the range. Flag 4 matches case.
        public bool findText(string text, int count, int flags)
        {
            string page = editor.text;
            int n = text.Length;
            int lo = count < 0 ? 0 : start;
            int hi = (count > 0 ? page.Length : end) - n;
            StringComparison c = (flags & 4) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int i = count < 0 ? hi : lo; n > 0 && i >= lo && i <= hi; i += count < 0 ? -1 : 1)
                if (string.Compare(page, i, text, 0, n, c) == 0)
                {
                    start = i;
                    end = i + n;
                    return true;
                }
            return false;
        }

        public void select()
        {
            editor.view.Select(start, end - start);
            editor.view.ScrollToCaret();
        }

        public bool inRange(IHTMLTxtRange range)
        {
            return ((TxtRange)range).start >= start && ((TxtRange)range).end <= end;
        }

        /// <summary>
        /// Any element gives the whole page text in this stub, unlike MSHTML, which fits the range
        /// to that element's own text.
        /// </summary>
        public void moveToElementText(IHTMLElement element) { start = 0; end = editor.text.Length; }

        /// <summary>
        /// Whatever the unit, this stub grows only an empty range, by one character; MSHTML expands
        /// the range to the whole enclosing unit, such as a word or a sentence.
        /// </summary>
        public bool expand(string unit)
        {
            if (start != end || end >= editor.text.Length)
                return false;
            end++;
            return true;
        }
    }
}

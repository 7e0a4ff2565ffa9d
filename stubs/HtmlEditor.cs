// A stand-in for the onlyconnect HtmlEditor browser control, written for this project. There is no
// renderer: the page's text is shown in a read-only RichTextBox, with its links clickable.
using System;
using System.Collections;
using System.Drawing;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace onlyconnect
{
    public delegate void StatusChangedHandler(object sender, string status);
    public delegate void BeforeNavigateEventHandler(object sender, BeforeNavigateEventArgs e);
    public delegate void ReadyStateChangedHandler(object sender, ReadyStateChangedEventArgs e);

    public class BeforeNavigateEventArgs : EventArgs { public string NewTarget; public bool Cancel; }
    public class ReadyStateChangedEventArgs : EventArgs { }
    public enum EncodingType { International }
    public class ComposeSettings { public Color BackColor, ForeColor; public Font DefaultFont; public bool Enabled; }

    public class HtmlEditor : UserControl
    {
        // Kept for the designer; nothing reads them.
        public ComposeSettings DefaultComposeSettings = new ComposeSettings();
        public EncodingType DocumentEncoding;
        public bool OpenLinksInNewWindow, IsActiveContentEnabled, SelectionBullets, SelectionNumbering;
        public HorizontalAlignment SelectionAlignment;
        public Font SelectionFont;
        public Color SelectionForeColor;

        public event StatusChangedHandler StatusChanged;
        public event BeforeNavigateEventHandler BeforeNavigate;
        public event ReadyStateChangedHandler ReadyStateChanged;

        // The program's HtmlParser hides the same matches, so character counts agree.
        static readonly Regex hidden = new Regex(@"<!--.*?(?:-->|$)|<(script|style|title)\b[^>]*>.*?(?:</\1\s*>|$)|<[a-z/!?][^>]*>?", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        static readonly Regex link_open = new Regex(@"^<a\b[^>]*?\shref\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]*))", RegexOptions.IgnoreCase);
        static readonly Regex link_close = new Regex(@"^</a\b", RegexOptions.IgnoreCase);

        internal RichTextBox view = new RichTextBox();
        internal string text = "";
        string html = "", url, ready_state = "complete";
        ArrayList links = new ArrayList();
        WebClient client;

        class Link { public int start, end; public string href; }

        public HtmlEditor()
        {
            view.ReadOnly = true;
            view.HideSelection = false;
            view.Dock = DockStyle.Fill;
            view.MouseClick += new MouseEventHandler(view_MouseClick);
            Controls.Add(view);
        }

        public string ReadyState { get { return ready_state; } }
        /// <summary>
        /// This stub builds a new wrapper around the control at each read, whereas the real control
        /// returns the document object of its MSHTML browser.
        /// </summary>
        public mshtml.HTMLDocument Document { get { return new mshtml.HTMLDocument(this); } }
        public string GetDocumentSource() { return html; }

        public Color SelectionBackColor { get { return view.SelectionBackColor; } set { view.SelectionBackColor = value; } }

        public void LoadDocument(string html)
        {
            Stop();
            url = null;
            show(html);
            ready_changed();
        }

        public void LoadUrl(string url)
        {
            Stop();
            ready_state = "loading";
            set_status("Opening " + url);
            // One client per load: a completion from any other client is ignored.
            client = new WebClient();
            client.Encoding = Encoding.UTF8;
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(downloaded);
            try
            {
                // The url becomes the page's (for Reload and links) once its html arrives.
                client.DownloadStringAsync(new Uri(url), url);
            }
            catch (Exception e)
            {
                client = null;
                ready_state = "complete";
                set_status(e.Message);
            }
        }

        public void Stop()
        {
            if (client != null)
                client.CancelAsync();
            client = null;
            ready_state = "complete";
        }

        public void Reload()
        {
            if (url != null) LoadUrl(url); else LoadDocument(html);
        }

        void downloaded(object sender, DownloadStringCompletedEventArgs e)
        {
            // WebClient posts to the thread that started it when that thread has a
            // SynchronizationContext; otherwise this hops onto the control's thread.
            if (InvokeRequired)
            {
                BeginInvoke(new DownloadStringCompletedEventHandler(downloaded), new object[] { sender, e });
                return;
            }
            if (sender != client || e.Cancelled)
                return;
            client = null;
            ready_state = "complete";
            if (e.Error != null)
            {
                set_status(e.Error.Message);
                return;
            }
            show(e.Result);
            url = (string)e.UserState;
            set_status("Done");
            ready_changed();
        }

        void show(string html)
        {
            this.html = html;
            StringBuilder sb = new StringBuilder();
            // The view is filled from RTF: formatting links one by one with Select is slow in Mono.
            StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi{\colortbl;\red0\green0\blue255;}");
            ArrayList found = new ArrayList();
            Link open = null;
            int i = 0;
            for (Match m = hidden.Match(html); ; m = m.NextMatch())
            {
                int stop = m.Success ? m.Index : html.Length;
                // RichTextBox counts "\r\n" as one character, so '\r' is left out.
                string run = WebUtility.HtmlDecode(html.Substring(i, stop - i)).Replace("\r", "");
                sb.Append(run);
                foreach (char c in run)
                    if (c == '\n')
                        rtf.Append("\\par\n");
                    else if (c == '\\' || c == '{' || c == '}')
                        rtf.Append('\\').Append(c);
                    else if (c < ' ' || c > '~')
                        rtf.Append("\\u").Append((short)c).Append('?');
                    else
                        rtf.Append(c);
                Match a = link_open.Match(m.Value);
                // A link ends at </a>, at the next link or at the page's end.
                if (open != null && (a.Success || !m.Success || link_close.IsMatch(m.Value)))
                {
                    open.end = sb.Length;
                    found.Add(open);
                    open = null;
                    rtf.Append('}');
                }
                if (!m.Success)
                    break;
                i = m.Index + m.Length;
                if (a.Success)
                {
                    open = new Link();
                    open.start = sb.Length;
                    open.href = WebUtility.HtmlDecode(a.Groups[1].Value + a.Groups[2].Value + a.Groups[3].Value);
                    rtf.Append(@"{\cf1\ul ");
                }
            }
            text = sb.ToString();
            links = found;
            view.Select(0, 0);
            view.Rtf = rtf.Append('}').ToString();
            ready_state = "complete";
        }

        void view_MouseClick(object sender, MouseEventArgs m)
        {
            int i = view.GetCharIndexFromPosition(m.Location);
            foreach (Link k in links)
                if (m.Button == MouseButtons.Left && i >= k.start && i < k.end)
                {
                    BeforeNavigateEventArgs e = new BeforeNavigateEventArgs();
                    e.NewTarget = k.href;
                    try
                    {
                        e.NewTarget = new Uri(new Uri(url), k.href).ToString();
                    }
                    catch
                    {
                        // No page url, or one the href cannot be joined to: the href as it is.
                    }
                    if (BeforeNavigate != null)
                        BeforeNavigate(this, e);
                    if (!e.Cancel)
                        LoadUrl(e.NewTarget);
                    return;
                }
        }

        void set_status(string status)
        {
            if (StatusChanged != null)
                StatusChanged(this, status);
        }

        void ready_changed()
        {
            if (ReadyStateChanged != null)
                ReadyStateChanged(this, new ReadyStateChangedEventArgs());
        }
    }
}

/*
 * Runs the single browser window, which shows the shared Document in an HTML editor control, moves
 * to typed or saved addresses, searches page text and marks regex capture spans reported by
 * SourceForm. The static This property creates the form on first use, and most other code reaches
 * it through This. The nested UriManager routes every load. It either redraws Document.Source in
 * place, setting ignore_browser_ReadyStateChanged so the result is not fed back, or navigates,
 * after which browser_ReadyStateChanged passes the new HTML to Document.BrowserFormDownloadedNew.
 * UriManager also keeps a history of addresses and a map from saved files to the urls they came
 * from.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;

namespace Daltevik
{
    internal class BrowserForm : Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Private, so the only way to create the form is through This. InitializeComponent must
        /// run before set_tool_tip, because tips attach to controls it creates.
        /// </summary>
        BrowserForm()
        {
            InitializeComponent();
            set_tool_tip();
            Icon = Program.AppIcon;
        }
        /// <summary>
        /// Fills a 12x12 bitmap pixel by pixel with the saved mark color and uses it as the
        /// MarkColor button's swatch. Runs on load and after each color change.
        /// </summary>
        private void set_mark_color_button_image()
        {
            Bitmap mark = new Bitmap(12, 12);
            for (int i = mark.Width - 1; i >= 0; i--)
                for (int k = mark.Height - 1; k >= 0; k--)
                    mark.SetPixel(i, k, Settings.Default.CaptureMarkColorInBrowser);
            this.MarkColor.Image = mark;
        }
        /// <summary>
        /// If the saved JavaScript flag differs from the checkbox, assigning Checked raises
        /// EnableJavaScript_CheckedChanged, which reloads and synchronizes before the call below.
        /// </summary>
        private void BrowserForm_Load(object sender, EventArgs e)
        {
            flagEnableJavaScript.Checked = Settings.Default.flagEnableJavaScript;
            set_mark_color_button_image();

            // Overrides the true value set in InitializeComponent.
            browser.OpenLinksInNewWindow = false;
            SynchronizeDocument();
        }

        private static BrowserForm browser_form = null;
        /// <summary>
        /// Lazily creates the single instance. If the constructor throws, the browser window is
        /// disabled in saved settings, an error is shown and the process exits with code 0, so a
        /// caller never receives null from here.
        /// </summary>
        static internal BrowserForm This
        {
            get
            {
                if (browser_form == null)
                    try
                    {
                        browser_form = new BrowserForm();
                    }
                    catch
                    {
                        Settings.Default.flagDisableBrowserWindow = true;
                        Settings.Default.Save();
                        Message.Error(Program.AppTitle + " could not start Browser window so it was disabled. About this problem refer the documentation. You have to restart the program now.");
                        System.Environment.Exit(0);
                    }
                return browser_form;
            }
        }
        /// <summary>
        /// Tests for an instance without creating one, unlike This.
        /// </summary>
        static internal bool Opened
        {
            get
            {
                return browser_form != null;
            }
        }

        /// <summary>
        /// Appended after Document.Title in the window caption each time the current document is
        /// synchronized.
        /// </summary>
        string title = "- BROWSER - " + Program.Title;
        /// <summary>
        /// Load(null) takes the synchronize branch of UriManager.Load, redrawing Document.Source
        /// without navigating.
        /// </summary>
        internal void SynchronizeDocument()
        {
            uri_manager.Load(null);
        }
        /// <summary>
        /// Does exactly what SynchronizeDocument does.
        /// </summary>
        internal void SynchronizeDocumentWithReload()
        {
            uri_manager.Load(null);
        }
        private void File_Click(object sender, System.EventArgs e)
        {
            FileClick(This);
        }
        /// <summary>
        /// Shows an open dialog parented to owner, stores the chosen file's folder as the next
        /// starting folder and loads the file into Document. A cancelled dialog or an empty file
        /// name changes nothing.
        /// </summary>
        internal void FileClick(Form owner)
        {
            OpenFileDialog file_dialog = new OpenFileDialog();
            file_dialog.Title = "Pick a file to be parsed";
            if (Settings.Default.BrowserFormInitialDirectory != null)
                file_dialog.InitialDirectory = Settings.Default.BrowserFormInitialDirectory;
            if (file_dialog.ShowDialog(owner) != DialogResult.OK || file_dialog.FileName == "")
                return;
            FileInfo fi = new FileInfo(file_dialog.FileName);
            Settings.Default.BrowserFormInitialDirectory = fi.DirectoryName;
            Settings.Default.Save();

            Document.LoadFromFile(file_dialog.FileName);

            // The owner is raised again unless the browser window is disabled and the owner is
            // something other than SourceForm.
            if (!Settings.Default.flagDisableBrowserWindow || owner == SourceForm.This)
            {
                owner.BringToFront();
                owner.Activate();
            }
        }

        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Searches backward from the current selection. Pulling the end in by one character keeps
        /// the current match from being found again. A negative count in findText means a backward
        /// search.
        /// </summary>
        private void FindPrev_Click(object sender, EventArgs e)
        {
            try
            {
                mshtml.IHTMLTxtRange r = (mshtml.IHTMLTxtRange)browser.Document.selection.createRange();
                while (true)
                {
                    r.moveEnd("character", -1);
                    if (!r.findText(FindBox.Text, -10000000, 0))
                        break;
                    try
                    {
                        r.select();
                        break;
                    }
                    catch
                    {
                        // When select throws, the match is not displayed. Answering yes loops
                        // again with r on that hidden match, so the next search starts before it.
                        if (!Message.YesNo("Such text exists in the page but it is not displayed. Continue after it?"))
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Message.Error(ex);
            }
        }
        private void FindNext_Click(object sender, System.EventArgs e)
        {
            find(true);
        }
        /// <summary>
        /// Searches forward from the current selection for FindBox.Text. With next true, the start
        /// moves one character so the match already selected is skipped. With next false, the
        /// search includes the selection's start.
        /// </summary>
        private void find(bool next)
        {
            try
            {
                mshtml.IHTMLTxtRange r = (mshtml.IHTMLTxtRange)browser.Document.selection.createRange();
                while (true)
                {
                    if (next)
                        r.moveStart("character", 1);
                    // A failed findText ends the loop and leaves the old selection in place.
                    if (!r.findText(FindBox.Text, 10000000, 0))
                        break;
                    try
                    {
                        r.select();
                        break;
                    }
                    catch
                    {
                        if (!Message.YesNo("Such text exists in the page but it is not displayed. Continue after it?"))
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Message.Error(ex);
            }
        }
        /// <summary>
        /// Clearing the selection and focusing the body makes createRange in find start from the
        /// body. The search then runs from there, and focus returns to FindBox so typing can
        /// continue.
        /// </summary>
        private void FindBox_TextChanged(object sender, System.EventArgs e)
        {
            mshtml.HTMLDocument html_document = browser.Document;
            html_document.selection.empty();
            ((mshtml.IHTMLElement2)html_document.body).focus();
            find(false);
            FindBox.Focus();
        }

        private void Refresh_Click(object sender, System.EventArgs e)
        {
            uri_manager.Refresh();
        }

        /// <summary>
        /// Maps the selected page text to the source window by counting how many times the
        /// selection's first character appears in the page before the selection. For page text
        /// "abcab" with "ab" selected at offset 3: 'a' at offset 0 lies outside the selection, so c
        /// is 1. The 'a' at offset 3 is inside, so the loop stops and SourceForm gets ('a', 1,
        /// "ab").
        /// </summary>
        private void Source_Click(object sender, EventArgs e)
        {
            try
            {
                mshtml.IHTMLTxtRange selection = (mshtml.IHTMLTxtRange)browser.Document.selection.createRange();
                string t = selection.text;
                if (!string.IsNullOrEmpty(t))
                {
                    mshtml.IHTMLTxtRange r = (mshtml.IHTMLTxtRange)browser.Document.selection.createRange();
                    // Widens r in both directions by the source length, a count used as a bound so
                    // the search starts at the page's beginning.
                    r.moveStart("character", -Document.Source.Length);
                    r.moveEnd("character", Document.Source.Length);
                    t = t.Trim();
                    string first_char = t[0].ToString();
                    int c = 0;
                    while (r.findText(first_char, 0, 0))
                    {
                        if (selection.inRange(r))
                            break;
                        c++;
                        // After each hit outside the selection, the end is pushed out again and
                        // the start moved past the found character, so the next findText finds the
                        // following occurrence.
                        r.moveEnd("character", Document.Source.Length);
                        r.moveStart("character", 1);
                    }
                    SourceForm.This.SelectByFirstCharCountInText(t[0], c, t);
                }
                SourceForm.This.Visible = true;
                SourceForm.This.Activate();
                SourceForm.This.Focus();
            }
            catch (Exception ex)
            {
                Message.Error(ex);
            }
        }
        private void Source_Click2(object sender, EventArgs e)
        {
            SourceForm.This.Visible = true;
            SourceForm.This.Activate();
        }
        private void Help_Click(object sender, EventArgs e)
        {
            Program.Help();
        }

        /// <summary>
        /// Every navigation is cancelled unless Ctrl is held or AllowNavigate is checked. Allowed
        /// targets go into the history and turn the address box busy.
        /// </summary>
        private void browser_BeforeNavigate(object s, onlyconnect.BeforeNavigateEventArgs e)
        {
            if (Control.ModifierKeys != Keys.Control && !AllowNavigate.Checked)
            {
                Status.Text = "Cancelled";
                e.Cancel = true;
                return;
            }
            uri_manager.LastNavigatedUri = e.NewTarget;
            Uri.BackColor = UriBusyBackColor;
        }
        /// <summary>
        /// Set just before loading content already held in Document, so the next "complete" state
        /// only clears the busy color. The handler resets it.
        /// </summary>
        bool ignore_browser_ReadyStateChanged = false;

        /// <summary>
        /// Confirmation is asked only when no SourceForm instance exists. Clearing the static field
        /// lets This build a fresh form later and lets the Dispose override reach the base class.
        /// </summary>
        private void BrowserForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!SourceForm.Opened && !Message.YesNo("Exiting " + Application.ProductName + ". Proceed?"))
            {
                e.Cancel = true;
                return;
            }
            browser_form = null;

            Dispose();
        }

        private void About_Click(object sender, EventArgs e)
        {
            AboutForm about = new AboutForm();
            about.ShowDialog();
        }

        /// <summary>
        /// Stores the flag in memory without saving it, switches active content in the control,
        /// then reloads and redraws the current document.
        /// </summary>
        private void EnableJavaScript_CheckedChanged(object sender, EventArgs e)
        {
            if (flagEnableJavaScript.Checked)
                flagEnableJavaScript.BackColor = Color.LightCoral;
            else
                flagEnableJavaScript.BackColor = Color.Empty;
            Settings.Default.flagEnableJavaScript = flagEnableJavaScript.Checked;
            browser.IsActiveContentEnabled = Settings.Default.flagEnableJavaScript;
            browser.Reload();
            SynchronizeDocument();
        }

        private void BrowserForm_DragDrop(object sender, DragEventArgs e)
        {
            string[] formats = e.Data.GetFormats();
            e.Data.GetData(typeof(string));
        }

        /// <summary>
        /// Internal so other windows can open the same picker. A cancelled dialog changes nothing;
        /// otherwise the color is saved and the swatch redrawn.
        /// </summary>
        internal void MarkColor_Click(object sender, EventArgs e)
        {
            ColorDialog cd = new ColorDialog();
            cd.Color = Settings.Default.CaptureMarkColorInBrowser;
            if (cd.ShowDialog(this) != DialogResult.OK)
                return;
            Settings.Default.CaptureMarkColorInBrowser = cd.Color;
            Settings.Default.Save();
            set_mark_color_button_image();
        }

        private void Save_Click(object sender, EventArgs e)
        {
            uri_manager.Save();
        }

        /// <summary>
        /// Back color of the address box while a load is in progress. Load, Refresh and
        /// BeforeNavigate set it; a finished load, Stop and a completed synchronize clear it.
        /// </summary>
        readonly static Color UriBusyBackColor = Color.LimeGreen;

        private void Stop_Click(object sender, EventArgs e)
        {
            browser.Stop();
            Uri.BackColor = Color.Empty;
            // Only the "complete" and "interactive" states count as stopped.
            if (This.browser.ReadyState != "complete" && This.browser.ReadyState != "interactive")
                set_status("Browser could not stop. Wait or try again.");
            else
                set_status("Browser Stopped");
        }

        /// <summary>
        /// Only the "complete" state is handled. A navigated page's HTML is handed to Document
        /// under LastNavigatedUri.
        /// </summary>
        private void browser_ReadyStateChanged(object sender, onlyconnect.ReadyStateChangedEventArgs e)
        {
            if (browser.ReadyState != "complete")
                return;

            // With scripts on, messages are pumped for one second so scripts can change the page
            // before it is read.
            if (Settings.Default.flagEnableJavaScript)
            {
                DateTime end = DateTime.Now + new TimeSpan(0, 0, 0, 1);
                while (DateTime.Now < end)
                    Application.DoEvents();
            }

            Uri.BackColor = Color.Empty;

            if (ignore_browser_ReadyStateChanged)
            {
                ignore_browser_ReadyStateChanged = false;
                return;
            }

            // With scripts on, the body's outerHTML is taken so the text reflects script changes.
            // Otherwise the control's document source is used.
            if (Settings.Default.flagEnableJavaScript)
                Document.BrowserFormDownloadedNew(browser.Document.body.outerHTML, uri_manager.LastNavigatedUri, uri_manager.LastNavigatedUri);
            else
                Document.BrowserFormDownloadedNew(browser.GetDocumentSource(), uri_manager.LastNavigatedUri, uri_manager.LastNavigatedUri);

            Uri.Text = uri_manager.LastNavigatedUri;
        }

        /// <summary>
        /// Enter loads whatever text is in the address box.
        /// </summary>
        private void Uri_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                uri_manager.Load(Uri.Text);
        }

        /// <summary>
        /// GetUri returns null for an index outside the history, and Load treats null as a request
        /// to synchronize.
        /// </summary>
        private void Uri_SelectedIndexChanged(object sender, EventArgs e)
        {
            uri_manager.Load(uri_manager.GetUri(Uri.SelectedIndex));
        }

        private void AllowNavigate_CheckedChanged(object sender, EventArgs e)
        {
            if (AllowNavigate.Checked)
                AllowNavigate.BackColor = Color.LimeGreen;
            else
                AllowNavigate.BackColor = Color.Empty;
        }

        private void bSettings_Click(object sender, EventArgs e)
        {
            SettingsForm.ThisShow(SettingsForm.Page.BROWSER);
        }

        /// <summary>
        /// Holds the address history and the map from saved files to source urls. It reaches the
        /// form only through BrowserForm.This.
        /// </summary>
        class UriManager
        {
            /// <summary>
            /// Last navigated uri in the web browser
            /// </summary>
            internal string LastNavigatedUri
            {
                get
                {
                    return _LastNavigatedUri;
                }
                // Empty values and about:blank are ignored. A new value is inserted right after
                // the current entry, and existing entries keep their place. For history [a, b, c]
                // with current a, navigating to d gives [a, d, b, c]. At start the current value
                // is about:blank, which is not in the list, so IndexOf gives -1 and the first
                // entry goes in at index 0.
                set
                {
                    if (string.IsNullOrEmpty(value) || value.StartsWith("about:blank"))
                        return;

                    if (!uri_memory.Contains(value))
                    {
                        int i = uri_memory.IndexOf(_LastNavigatedUri);
                        uri_memory.Insert(i + 1, value);
                    }
                    _LastNavigatedUri = value;
                    BrowserForm.This.Stop.Enabled = true;
                    BrowserForm.This.Uri.Text = value;
                    if (value.StartsWith("http"))
                        BrowserForm.This.Uri.ForeColor = BrowserForm.This.url_color;
                    else
                        BrowserForm.This.Uri.ForeColor = Color.Empty;
                }
            }
            /// <summary>
            /// A file with no entry in the map and a file stored with an empty url both yield null.
            /// </summary>
            internal string GetUrlByFile(string file)
            {
                string url = (string)url_by_file[file];
                if (url == string.Empty)
                    url = null;
                return url;
            }
            /// <summary>
            /// Uris that could be quickly browsed
            /// </summary>
            internal string[] Uris
            {
                get
                {
                    return (string[])uri_memory.ToArray(typeof(string));
                }
            }
            /// <summary>
            /// Returns null for an out-of-range index instead of throwing.
            /// </summary>
            internal string GetUri(int index)
            {
                if (index < 0 || index >= uri_memory.Count)
                    return null;
                return (string)uri_memory[index];
            }

            /// <summary>
            /// Ordered history shown in the address drop-down.
            /// </summary>
            ArrayList uri_memory = new ArrayList();
            /// <summary>
            /// Maps a saved file path to the url recorded when it was saved. Entries are filled by
            /// Save and by read_url_from_source.
            /// </summary>
            Hashtable url_by_file = new Hashtable();
            string _LastNavigatedUri = "about:blank";

            /// <summary>
            /// Writes Document.Source to a chosen file, prefixed by a comment holding the
            /// HTML-encoded source url. It then replaces the document's history entry with the file
            /// path and records the url for that path. Failures are reported through Message.Error.
            /// </summary>
            internal void Save()
            {
                try
                {
                    SaveFileDialog file_dialog = new SaveFileDialog();
                    file_dialog.DefaultExt = "htm";
                    file_dialog.CheckPathExists = true;
                    string file_name = Regex.Replace(Document.Uri, @".+[:\\/](.+)", "$1", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    file_name = Regex.Replace(file_name, @"[\\/]", "", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    file_name = Regex.Replace(file_name, @"[:\?]", "-", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    file_dialog.FileName = file_name + ".htm";
                    file_dialog.Title = "Save source of the current document to a file";
                    file_dialog.AddExtension = true;
                    if (Settings.Default.BrowserFormInitialDirectory != null)
                        file_dialog.InitialDirectory = Settings.Default.BrowserFormInitialDirectory;
                    if (file_dialog.ShowDialog(BrowserForm.This) != DialogResult.OK)
                        return;
                    FileInfo fi = new FileInfo(file_dialog.FileName);
                    Settings.Default.BrowserFormInitialDirectory = fi.DirectoryName;
                    Settings.Default.Save();

                    string url = "";
                    if (Document.Uri.StartsWith("http"))
                        url = Document.Uri;
                    else
                        url = GetUrlByFile(Document.Uri);
                    // This header is the form that read_url_from_source matches when the file is
                    // opened again.
                    string page = "<!-- " + Program.AppTitle + " added: \nurl='" + System.Web.HttpUtility.HtmlEncode(url) + "'" + "-->\n\n" + Document.Source;

                    System.IO.File.WriteAllText(file_dialog.FileName, page);

                    // If the saved path is already in the history, that entry stays and the
                    // document's old entry is removed. Otherwise the old entry is replaced in
                    // place, or the path is appended when the document was not listed.
                    int old_position = uri_memory.IndexOf(Document.Uri);
                    int new_position = uri_memory.IndexOf(file_dialog.FileName);
                    if (new_position >= 0)
                    {//saved to an already registered file
                        uri_memory[new_position] = file_dialog.FileName;
                        if (old_position >= 0 && old_position != new_position)
                            uri_memory.RemoveAt(old_position);
                    }
                    else
                    {
                        if (old_position >= 0)
                            uri_memory[old_position] = file_dialog.FileName;
                        else
                            uri_memory.Add(file_dialog.FileName);
                    }

                    url_by_file[file_dialog.FileName] = url;
                }
                catch (Exception ex)
                {
                    Message.Error(ex);
                }
            }
            /// <summary>
            /// The regex anchors at the very start of the source, with no Multiline option, so only
            /// a header at the beginning counts. Singleline lets the url span line breaks.
            /// </summary>
            void read_url_from_source()
            {
                Match m = Regex.Match(Document.Source, @"^<!--[^>]*?url='(.*?)'-->", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
                if (!m.Success)
                    return;
                string url = System.Web.HttpUtility.HtmlDecode(m.Result("$1"));
                url_by_file[Document.Uri] = url;
            }
            /// <summary>
            /// Dispatches a load. Null, empty or the current document's address redraws
            /// Document.Source. A path opens a local file. Anything else is fetched over http. The
            /// cached parser is dropped because the text it indexed may change.
            /// </summary>
            internal void Load(string uri)
            {
                BrowserForm.This.browser.Stop();
                BrowserForm.This.html_parser = null;
                BrowserForm.This.Uri.BackColor = BrowserForm.UriBusyBackColor;
                if (string.IsNullOrEmpty(uri) || uri == Document.Uri)
                {//syncronize current document
                    BrowserForm.This.Text = Document.Title + " " + BrowserForm.This.title;
                    // The flag is set before LoadDocument so the "complete" event does not push
                    // the same source back into Document.
                    BrowserForm.This.ignore_browser_ReadyStateChanged = true;

                    LastNavigatedUri = Document.Uri;
                    BrowserForm.This.browser.LoadDocument(Document.Source);
                    // Pumps messages until the control reports a loaded state, so the source
                    // header is read and the busy color cleared only after rendering.
                    while (BrowserForm.This.browser.ReadyState != "complete" && BrowserForm.This.browser.ReadyState != "interactive")
                        Application.DoEvents();
                    read_url_from_source();
                    BrowserForm.This.Uri.BackColor = Color.Empty;
                    return;
                }

                // A second character ':' means a drive-letter path, and a leading '/' a rooted path,
                // so the input is treated as a local file. A file that no longer exists can be
                // fetched again from the url recorded when it was saved.
                if (uri.Length > 2 && (uri[1] == ':' || uri[0] == '/'))
                {// there is a file name at front
                    if (!File.Exists(uri))
                    {
                        // For a missing file with a recorded url, a yes answer fetches the url
                        // instead through the http branch of this method.
                        string url = GetUrlByFile(uri);
                        if (url != null && Message.YesNo(uri + " does not exist.\n Load it from the Internet?"))
                        {
                            Load(url);
                            return;
                        }
                    }
                    Document.LoadFromFile(uri);
                    LastNavigatedUri = uri;
                    read_url_from_source();
                    return;
                }
                else if (!uri.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                    uri = "http://" + uri;

                LastNavigatedUri = uri;
                BrowserForm.This.browser.LoadUrl(uri);
                BrowserForm.This.Uri.BackColor = Color.Empty;
            }
            /// <summary>
            /// Reloads the current page from the web, using the document's own http address or the
            /// url recorded for a saved file. A file with no url only shows a notice. A nonzero
            /// scroll position is restored after pumping messages until the reload completes.
            /// </summary>
            internal void Refresh()
            {
                int scroll_top = 0;
                mshtml.IHTMLElement root = BrowserForm.This.browser.Document.documentElement;
                if (root != null)
                    scroll_top = (int)root.getAttribute("scrollTop", 0);
                string uri = null;
                if (Document.Uri.StartsWith("http"))
                    uri = Document.Uri;
                else
                {
                    uri = GetUrlByFile(Document.Uri);
                    if (uri == null)
                    {
                        Message.Inform(Document.Uri + " does not have url");
                        return;
                    }
                }
                BrowserForm.This.browser.Stop();
                BrowserForm.This.html_parser = null;
                BrowserForm.This.Uri.BackColor = BrowserForm.UriBusyBackColor;
                LastNavigatedUri = uri;
                BrowserForm.This.browser.LoadUrl(uri);
                if (scroll_top != 0)
                {
                    while (BrowserForm.This.browser.ReadyState != "complete")
                        Application.DoEvents();
                    BrowserForm.This.browser.Document.documentElement.setAttribute("scrollTop", scroll_top, 0);
                }
            }
        }
        /// <summary>
        /// The item list is rebuilt from the history each time the drop-down opens.
        /// </summary>
        private void Uri_DropDown(object sender, EventArgs e)
        {
            Uri.Items.Clear();
            foreach (string u in uri_manager.Uris)
                Uri.Items.Add(u);
        }
        /// <summary>
        /// Holds this form's history and file-to-url map.
        /// </summary>
        UriManager uri_manager = new UriManager();

        /// <summary>
        /// Text color for http addresses in the address box and its list.
        /// </summary>
        readonly Color url_color = Color.Blue;

        private void browser_StatusChanged(object sender, string status)
        {
            set_status(status);
        }
        /// <summary>
        /// An empty status becomes a single space, the same text InitializeComponent gives the
        /// label.
        /// </summary>
        void set_status(string status)
        {
            if (string.IsNullOrEmpty(status))
                status = " ";
            Status.Text = status;
        }

        /// <summary>
        /// Owner-draws history items, vertically centered: Y + (Bounds.Height − Font.Height) / 2.
        /// Http items are drawn blue. Files with a recorded url appear as the name after the last
        /// backslash, a red "  &lt;  " and the url in blue. Other files show the full path in
        /// black.
        /// </summary>
        private void Uri_DrawItem(object sender, DrawItemEventArgs e)
        {
            // A negative index means there is no item to draw.
            if (e.Index < 0)
                return;

            StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
            PointF point = new PointF(e.Bounds.X, e.Bounds.Y + (e.Bounds.Height - e.Font.Height) / 2f);
            Brush brush_url = new SolidBrush(url_color);
            string item = (string)((ComboBox)sender).Items[e.Index];
            if (!item.StartsWith("http"))
            {//file
                Brush brush_file = new SolidBrush(Color.Black);

                string file = item.Substring(item.LastIndexOf("\\") + 1);

                string url = uri_manager.GetUrlByFile(item);
                if (url != null)
                {
                    e.Graphics.DrawString(file, e.Font, brush_file, point, stringFormat);
                    SizeF measured_file_size = e.Graphics.MeasureString(file, e.Font, point, stringFormat);
                    point.X += measured_file_size.Width;

                    Brush brush_delimiter = new SolidBrush(Color.Red);
                    string delimiter = "  <  ";
                    e.Graphics.DrawString(delimiter, e.Font, brush_delimiter, point, stringFormat);
                    measured_file_size = e.Graphics.MeasureString(delimiter, e.Font, point, stringFormat);
                    point.X += measured_file_size.Width;

                    e.Graphics.DrawString(url, e.Font, brush_url, point, stringFormat);
                    brush_delimiter.Dispose();
                }
                else
                    e.Graphics.DrawString(item, e.Font, brush_file, point, stringFormat);
                brush_file.Dispose();
            }
            else
                e.Graphics.DrawString(item, e.Font, brush_url, point, stringFormat);
            brush_url.Dispose();
            stringFormat.Dispose();
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Skips base disposal while browser_form is still set. FormClosing clears it before
        /// calling Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (browser_form == null)
                base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.Button FindNext;
        private System.Windows.Forms.Button FindPrev;
        private System.Windows.Forms.TextBox FindBox;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button Source;
        private System.Windows.Forms.Button Help;
        private System.Windows.Forms.Button About;
        private System.Windows.Forms.Button OpenFile;
        /// <summary>
        /// Page view. Editing is turned off in the designer settings below, and all loading and
        /// searching go through this control.
        /// </summary>
        private onlyconnect.HtmlEditor browser;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox flagEnableJavaScript;
        private System.Windows.Forms.CheckBox AllowNavigate;
        private System.Windows.Forms.Button Stop;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button MarkColor;
        private System.Windows.Forms.Button Save;
        private System.Windows.Forms.ComboBox Uri;
        private System.Windows.Forms.Button bSettings;
        private StatusStrip StatusBar;
        private ToolStripStatusLabel Status;
        /// <summary>
        /// Designer-built layout: the editor fills the form above a bottom panel holding the
        /// address box, find box and button row, with the status strip below.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowserForm));
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.FindNext = new System.Windows.Forms.Button();
            this.FindPrev = new System.Windows.Forms.Button();
            this.FindBox = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.AllowNavigate = new System.Windows.Forms.CheckBox();
            this.flagEnableJavaScript = new System.Windows.Forms.CheckBox();
            this.Source = new System.Windows.Forms.Button();
            this.Help = new System.Windows.Forms.Button();
            this.About = new System.Windows.Forms.Button();
            this.OpenFile = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.Stop = new System.Windows.Forms.Button();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.Save = new System.Windows.Forms.Button();
            this.MarkColor = new System.Windows.Forms.Button();
            this.bSettings = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.Uri = new System.Windows.Forms.ComboBox();
            this.browser = new onlyconnect.HtmlEditor();
            this.StatusBar = new System.Windows.Forms.StatusStrip();
            this.Status = new System.Windows.Forms.ToolStripStatusLabel();
            this.flowLayoutPanel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.StatusBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonRefresh.Image = ((System.Drawing.Image)(resources.GetObject("buttonRefresh.Image")));
            this.buttonRefresh.Location = new System.Drawing.Point(114, 3);
            this.buttonRefresh.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(37, 23);
            this.buttonRefresh.TabIndex = 3;
            this.buttonRefresh.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.Refresh_Click);
            // 
            // FindNext
            // 
            this.FindNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.FindNext.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.FindNext.Image = ((System.Drawing.Image)(resources.GetObject("FindNext.Image")));
            this.FindNext.Location = new System.Drawing.Point(38, 3);
            this.FindNext.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.FindNext.Name = "FindNext";
            this.FindNext.Size = new System.Drawing.Size(37, 23);
            this.FindNext.TabIndex = 1;
            this.FindNext.UseVisualStyleBackColor = true;
            this.FindNext.Click += new System.EventHandler(this.FindNext_Click);
            // 
            // FindPrev
            // 
            this.FindPrev.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.FindPrev.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.FindPrev.Image = ((System.Drawing.Image)(resources.GetObject("FindPrev.Image")));
            this.FindPrev.Location = new System.Drawing.Point(0, 3);
            this.FindPrev.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.FindPrev.Name = "FindPrev";
            this.FindPrev.Size = new System.Drawing.Size(37, 23);
            this.FindPrev.TabIndex = 0;
            this.FindPrev.UseVisualStyleBackColor = true;
            this.FindPrev.Click += new System.EventHandler(this.FindPrev_Click);
            // 
            // FindBox
            // 
            this.FindBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.FindBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FindBox.Location = new System.Drawing.Point(31, 29);
            this.FindBox.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.FindBox.Name = "FindBox";
            this.FindBox.Size = new System.Drawing.Size(309, 22);
            this.FindBox.TabIndex = 1;
            this.FindBox.TextChanged += new System.EventHandler(this.FindBox_TextChanged);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(0, 29);
            this.label8.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(30, 22);
            this.label8.TabIndex = 4;
            this.label8.Text = "Find:";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // AllowNavigate
            // 
            this.AllowNavigate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.AllowNavigate.Appearance = System.Windows.Forms.Appearance.Button;
            this.AllowNavigate.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.AllowNavigate.Image = ((System.Drawing.Image)(resources.GetObject("AllowNavigate.Image")));
            this.AllowNavigate.Location = new System.Drawing.Point(317, 3);
            this.AllowNavigate.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.AllowNavigate.Name = "AllowNavigate";
            this.AllowNavigate.Size = new System.Drawing.Size(37, 23);
            this.AllowNavigate.TabIndex = 7;
            this.AllowNavigate.UseVisualStyleBackColor = false;
            this.AllowNavigate.CheckedChanged += new System.EventHandler(this.AllowNavigate_CheckedChanged);
            // 
            // flagEnableJavaScript
            // 
            this.flagEnableJavaScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.flagEnableJavaScript.Appearance = System.Windows.Forms.Appearance.Button;
            this.flagEnableJavaScript.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.flagEnableJavaScript.Image = ((System.Drawing.Image)(resources.GetObject("flagEnableJavaScript.Image")));
            this.flagEnableJavaScript.Location = new System.Drawing.Point(393, 3);
            this.flagEnableJavaScript.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.flagEnableJavaScript.Name = "flagEnableJavaScript";
            this.flagEnableJavaScript.Size = new System.Drawing.Size(37, 23);
            this.flagEnableJavaScript.TabIndex = 9;
            this.flagEnableJavaScript.UseVisualStyleBackColor = true;
            this.flagEnableJavaScript.CheckedChanged += new System.EventHandler(this.EnableJavaScript_CheckedChanged);
            // 
            // Source
            // 
            this.Source.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Source.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Source.Image = ((System.Drawing.Image)(resources.GetObject("Source.Image")));
            this.Source.Location = new System.Drawing.Point(228, 3);
            this.Source.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.Source.MinimumSize = new System.Drawing.Size(54, 23);
            this.Source.Name = "Source";
            this.Source.Size = new System.Drawing.Size(88, 23);
            this.Source.TabIndex = 6;
            this.Source.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Source.UseVisualStyleBackColor = true;
            this.Source.Click += new System.EventHandler(this.Source_Click);
            // 
            // Help
            // 
            this.Help.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Help.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Help.Image = ((System.Drawing.Image)(resources.GetObject("Help.Image")));
            this.Help.Location = new System.Drawing.Point(507, 3);
            this.Help.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.Help.Name = "Help";
            this.Help.Size = new System.Drawing.Size(37, 23);
            this.Help.TabIndex = 12;
            this.Help.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Help.UseVisualStyleBackColor = true;
            this.Help.Click += new System.EventHandler(this.Help_Click);
            // 
            // About
            // 
            this.About.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.About.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.About.Image = ((System.Drawing.Image)(resources.GetObject("About.Image")));
            this.About.Location = new System.Drawing.Point(469, 3);
            this.About.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.About.Name = "About";
            this.About.Size = new System.Drawing.Size(37, 23);
            this.About.TabIndex = 11;
            this.About.UseVisualStyleBackColor = true;
            this.About.Click += new System.EventHandler(this.About_Click);
            // 
            // OpenFile
            // 
            this.OpenFile.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.OpenFile.Image = ((System.Drawing.Image)(resources.GetObject("OpenFile.Image")));
            this.OpenFile.Location = new System.Drawing.Point(76, 3);
            this.OpenFile.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.OpenFile.Name = "OpenFile";
            this.OpenFile.Size = new System.Drawing.Size(37, 23);
            this.OpenFile.TabIndex = 2;
            this.OpenFile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.OpenFile.UseVisualStyleBackColor = true;
            this.OpenFile.Click += new System.EventHandler(this.File_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(1, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 23);
            this.label1.TabIndex = 3;
            this.label1.Text = "Uri:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // Stop
            // 
            this.Stop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Stop.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Stop.Image = ((System.Drawing.Image)(resources.GetObject("Stop.Image")));
            this.Stop.Location = new System.Drawing.Point(152, 3);
            this.Stop.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.Stop.Name = "Stop";
            this.Stop.Size = new System.Drawing.Size(37, 23);
            this.Stop.TabIndex = 4;
            this.Stop.UseVisualStyleBackColor = true;
            this.Stop.Click += new System.EventHandler(this.Stop_Click);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel2.Controls.Add(this.FindPrev);
            this.flowLayoutPanel2.Controls.Add(this.FindNext);
            this.flowLayoutPanel2.Controls.Add(this.OpenFile);
            this.flowLayoutPanel2.Controls.Add(this.buttonRefresh);
            this.flowLayoutPanel2.Controls.Add(this.Stop);
            this.flowLayoutPanel2.Controls.Add(this.Save);
            this.flowLayoutPanel2.Controls.Add(this.Source);
            this.flowLayoutPanel2.Controls.Add(this.AllowNavigate);
            this.flowLayoutPanel2.Controls.Add(this.MarkColor);
            this.flowLayoutPanel2.Controls.Add(this.flagEnableJavaScript);
            this.flowLayoutPanel2.Controls.Add(this.bSettings);
            this.flowLayoutPanel2.Controls.Add(this.About);
            this.flowLayoutPanel2.Controls.Add(this.Help);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(344, 25);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(546, 29);
            this.flowLayoutPanel2.TabIndex = 22;
            // 
            // Save
            // 
            this.Save.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Save.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.Save.Image = ((System.Drawing.Image)(resources.GetObject("Save.Image")));
            this.Save.Location = new System.Drawing.Point(190, 3);
            this.Save.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.Save.Name = "Save";
            this.Save.Size = new System.Drawing.Size(37, 23);
            this.Save.TabIndex = 5;
            this.Save.UseVisualStyleBackColor = true;
            this.Save.Click += new System.EventHandler(this.Save_Click);
            // 
            // MarkColor
            // 
            this.MarkColor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.MarkColor.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.MarkColor.Image = ((System.Drawing.Image)(resources.GetObject("MarkColor.Image")));
            this.MarkColor.Location = new System.Drawing.Point(355, 3);
            this.MarkColor.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.MarkColor.Name = "MarkColor";
            this.MarkColor.Size = new System.Drawing.Size(37, 23);
            this.MarkColor.TabIndex = 8;
            this.MarkColor.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.MarkColor.UseVisualStyleBackColor = true;
            this.MarkColor.Click += new System.EventHandler(this.MarkColor_Click);
            // 
            // bSettings
            // 
            this.bSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bSettings.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.bSettings.Image = ((System.Drawing.Image)(resources.GetObject("bSettings.Image")));
            this.bSettings.Location = new System.Drawing.Point(431, 3);
            this.bSettings.Margin = new System.Windows.Forms.Padding(0, 3, 1, 3);
            this.bSettings.Name = "bSettings";
            this.bSettings.Size = new System.Drawing.Size(37, 23);
            this.bSettings.TabIndex = 10;
            this.bSettings.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.bSettings.UseVisualStyleBackColor = true;
            this.bSettings.Click += new System.EventHandler(this.bSettings_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.Uri);
            this.panel1.Controls.Add(this.flowLayoutPanel2);
            this.panel1.Controls.Add(this.label8);
            this.panel1.Controls.Add(this.FindBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 443);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(890, 53);
            this.panel1.TabIndex = 23;
            // 
            // Uri
            // 
            this.Uri.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.Uri.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.Uri.FormattingEnabled = true;
            this.Uri.Location = new System.Drawing.Point(31, 3);
            this.Uri.Name = "Uri";
            this.Uri.Size = new System.Drawing.Size(859, 21);
            this.Uri.TabIndex = 0;
            this.Uri.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.Uri_DrawItem);
            this.Uri.SelectedIndexChanged += new System.EventHandler(this.Uri_SelectedIndexChanged);
            this.Uri.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Uri_KeyDown);
            this.Uri.DropDown += new System.EventHandler(this.Uri_DropDown);
            // 
            // browser
            // 
            this.browser.AllowDrop = true;
            this.browser.DefaultComposeSettings.BackColor = System.Drawing.Color.White;
            this.browser.DefaultComposeSettings.DefaultFont = new System.Drawing.Font("Arial", 10F);
            this.browser.DefaultComposeSettings.Enabled = false;
            this.browser.DefaultComposeSettings.ForeColor = System.Drawing.Color.Black;
            this.browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browser.DocumentEncoding = onlyconnect.EncodingType.International;
            this.browser.IsActiveContentEnabled = false;
            this.browser.Location = new System.Drawing.Point(0, 0);
            this.browser.Name = "browser";
            this.browser.OpenLinksInNewWindow = true;
            this.browser.SelectionAlignment = System.Windows.Forms.HorizontalAlignment.Left;
            this.browser.SelectionBackColor = System.Drawing.Color.Empty;
            this.browser.SelectionBullets = false;
            this.browser.SelectionFont = null;
            this.browser.SelectionForeColor = System.Drawing.Color.Empty;
            this.browser.SelectionNumbering = false;
            this.browser.Size = new System.Drawing.Size(890, 443);
            this.browser.TabIndex = 0;
            this.browser.TabStop = false;
            this.browser.Text = "htmlEditor1";
            this.browser.StatusChanged += new onlyconnect.StatusChangedHandler(this.browser_StatusChanged);
            this.browser.BeforeNavigate += new onlyconnect.BeforeNavigateEventHandler(this.browser_BeforeNavigate);
            this.browser.ReadyStateChanged += new onlyconnect.ReadyStateChangedHandler(this.browser_ReadyStateChanged);
            // 
            // StatusBar
            // 
            this.StatusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Status});
            this.StatusBar.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.StatusBar.Location = new System.Drawing.Point(0, 496);
            this.StatusBar.Name = "StatusBar";
            this.StatusBar.Size = new System.Drawing.Size(890, 18);
            this.StatusBar.TabIndex = 24;
            // 
            // Status
            // 
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(10, 13);
            this.Status.Text = " ";
            // 
            // BrowserForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(890, 514);
            this.Controls.Add(this.browser);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.StatusBar);
            this.MinimumSize = new System.Drawing.Size(898, 541);
            this.Name = "BrowserForm";
            this.Text = "Regex Treeer";
            this.Load += new System.EventHandler(this.BrowserForm_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.BrowserForm_DragDrop);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BrowserForm_FormClosing);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.StatusBar.ResumeLayout(false);
            this.StatusBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        ToolTip ToolTip = new ToolTip();
        /// <summary>
        /// AutoPopDelay is in milliseconds, so each tip stays up for 100 seconds.
        /// </summary>
        void set_tool_tip()
        {
            ToolTip.AutoPopDelay = 100000;
            ToolTip.SetToolTip(this.buttonRefresh, "Reload the document from the Internet");
            ToolTip.SetToolTip(this.FindPrev, "Find previous");
            ToolTip.SetToolTip(this.FindNext, "Find next");
            ToolTip.SetToolTip(this.Source, "Switch to Source");
            ToolTip.SetToolTip(this.OpenFile, "Open file");
            ToolTip.SetToolTip(this.flagEnableJavaScript, "Enable JavaScript");
            ToolTip.SetToolTip(this.Help, "Help");
            ToolTip.SetToolTip(this.About, "About");
            ToolTip.SetToolTip(this.bSettings, "Settings");
            ToolTip.SetToolTip(this.AllowNavigate, "Allow navigating");
            ToolTip.SetToolTip(this.Stop, "Stop web browser");
            ToolTip.SetToolTip(this.MarkColor, "Change mark color");
            ToolTip.SetToolTip(this.Save, "Save");
        }

        /// <summary>
        /// Built lazily from the source by the marking methods and reset to null by Load and
        /// Refresh, so it always indexes the text being marked.
        /// </summary>
        HtmlParser html_parser;
        /// <summary>
        /// Rebuilt from the current mark color on each MarkParseCaptures call.
        /// </summary>
        string mark_start_tag;
        string mark_end_tag = "</font>";
        /// <summary>
        /// Wraps the visible text of each capture in a colored font tag inside a copy of
        /// Document.Source, then shows that copy. With no capture labels it simply redraws the
        /// plain document.
        /// </summary>
        internal void MarkParseCaptures()
        {
            if (SourceForm.This.CaptureLabels == null || SourceForm.This.CaptureLabels.Count < 1)
            {
                This.SynchronizeDocument();
                return;
            }

            // ColorTranslator.ToHtml returns a known color's name or a #RRGGBB value.
            string m = ColorTranslator.ToHtml(Settings.Default.CaptureMarkColorInBrowser);
            mark_start_tag = "<font style='background-color: " + m + "'>";
            // Only labels at the deepest level are marked. Labels sharing a start offset overwrite
            // one another in the list, so the one enumerated last is kept.
            int level = 0;
            foreach (SourceForm.CaptureLabel h in SourceForm.This.CaptureLabels)
                if (level < h.level)
                    level = h.level;

            SortedList sorted_highlights = new SortedList();//capture starts determined end highlighting order

            foreach (SourceForm.CaptureLabel h in SourceForm.This.CaptureLabels)
                if (h.level == level)
                    sorted_highlights[h.start] = h;

            StringBuilder source = new StringBuilder(Document.Source);

            if (html_parser == null)
                html_parser = new HtmlParser(Document.Source);

            // Runs from the highest start down, so tags inserted for one capture never shift the
            // offsets of captures earlier in the text.
            for (int i = sorted_highlights.Count - 1; i >= 0; i--)
            {
                SourceForm.CaptureLabel h = (SourceForm.CaptureLabel)sorted_highlights.GetByIndex(i);
                highlight_capture(source, h.start, h.end);
            }

            // Keeps the marked copy from being passed back into Document when it finishes loading.
            ignore_browser_ReadyStateChanged = true;
            browser.LoadDocument(source.ToString());
        }
        /// <summary>
        /// Scans the capture from end−1 down to start and wraps each unbroken run of visible
        /// characters. Inserting only at or after the current index keeps lower offsets valid
        /// against the parser. For "&lt;b&gt;hi&lt;/b&gt;" with capture 0..9, 'i' sets tag_end to
        /// 5, '&gt;' at 2 closes the run, and the result is "&lt;b&gt;&lt;font
        /// …&gt;hi&lt;/font&gt;&lt;/b&gt;".
        /// </summary>
        void highlight_capture(StringBuilder source, int start, int end)
        {
            try
            {
                int tag_start = -1;
                int tag_end = -1;
                int Length = source.Length;
                for (int i = end - 1; i >= start; i--)
                {
                    if (tag_end < 0)
                    {
                        if (html_parser.Visible(i))
                            tag_end = i + 1;
                    }
                    else if (!html_parser.Visible(i))
                    {
                        tag_start = i;

                        // The end tag goes in first because it sits after the start tag, so
                        // inserting it does not move the start offset.
                        if (tag_end < Length)
                            source = source.Insert(tag_end, mark_end_tag);
                        else
                            source = source.Append(mark_end_tag);
                        source = source.Insert(tag_start + 1, mark_start_tag);
                        tag_end = -1;
                    }
                    // A run still open when the scan reaches start is closed at start itself, not
                    // one past it.
                    if (tag_end >= 0 && i == start)
                    {
                        tag_start = i;
                        if (tag_end < Length)
                            source = source.Insert(tag_end, mark_end_tag);
                        else
                            source = source.Append(mark_end_tag);
                        source = source.Insert(tag_start, mark_start_tag);
                        tag_end = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                Message.Error(ex);
            }
        }

        /// <summary>
        /// Redraws the plain document, then marks each deepest-level capture by selecting matching
        /// text in the live page and coloring the selection. Offsets refer to the lowercased
        /// Document.Body.
        /// </summary>
        internal void MarkParseCaptures2()
        {
            if (SourceForm.This.CaptureLabels == null || SourceForm.This.CaptureLabels.Count < 1)
            {
                This.SynchronizeDocument();
                return;
            }

            int level = 0;
            foreach (SourceForm.CaptureLabel h in SourceForm.This.CaptureLabels)
                if (level < h.level)
                    level = h.level;

            SortedList sorted_highlights = new SortedList();//capture starts determined end highlighting order
            foreach (SourceForm.CaptureLabel h in SourceForm.This.CaptureLabels)
                if (h.level == level)
                    sorted_highlights[h.start] = h;

            This.SynchronizeDocument();
            string source = Document.Body.ToLower();

            if (html_parser == null)
                html_parser = new HtmlParser(source);

            for (int i = sorted_highlights.Count - 1; i >= 0; i--)
            {
                SourceForm.CaptureLabel h = (SourceForm.CaptureLabel)sorted_highlights.GetByIndex(i);
                highlight_capture2(source, h.start, h.end);
            }

            browser.Document.selection.empty();
        }

        /// <summary>
        /// Walks the capture forward and cuts it at each character the parser reports as not
        /// visible, or at end. Each visible run is then marked in the page at the matching
        /// occurrence.
        /// </summary>
        void highlight_capture2(string source, int start, int end)
        {
            try
            {
                int highlight_start = -1;
                int highlight_end = 0;
                for (int i = start; i <= end; i++)
                {
                    if ((highlight_start < 0) && html_parser.Visible(i))
                        highlight_start = i;

                    if (highlight_start >= 0)
                        if ((!html_parser.Visible(i)) || (i == end))
                        {
                            highlight_end = i;//exclusive
                            string html = source.Substring(highlight_start, highlight_end - highlight_start);
                            int visible_text_count = get_visible_text_count(source, html, highlight_start);
                            find_and_highlight_in_browser(source, html, visible_text_count);
                            highlight_start = -1;
                        }
                }
            }
            catch (Exception ex)
            {
                Message.Error(ex);
            }
        }

        /// <summary>
        /// Counts occurrences of text that begin before start and whose every character the parser
        /// reports as visible. Because text was cut from source at start, IndexOf eventually
        /// reaches that position and the loop ends. That count picks which rendered match is the
        /// same occurrence.
        /// </summary>
        int get_visible_text_count(string source, string text, int start)
        {
            int count = 0;
            int i = -1;
            for (; ; )
            {
                bool visible = true;
                i = source.IndexOf(text, i + 1);
                if (i >= start)
                    break;
                for (int j = 0; j < text.Length; j++)
                    if (!html_parser.Visible(i + j))
                    {
                        visible = false;
                        break;
                    }
                if (visible)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Searches the body text for part_label and colors the match whose zero-based number
        /// equals part_label_count. For a count of 1, the first hit is skipped and the second
        /// selected.
        /// </summary>
        void find_and_highlight_in_browser(string source, string part_label, int part_label_count)
        {
            mshtml.HTMLDocument html_document = browser.Document;
            html_document.selection.empty();
            ((mshtml.IHTMLElement2)html_document.body).focus();
            mshtml.IHTMLTxtRange r = (mshtml.IHTMLTxtRange)browser.Document.selection.createRange();
            r.moveToElementText(browser.Document.body);
            int i = 0;
            for (; ; )
            {
                if (!r.findText(part_label, 10000000, 0))
                    break;

                if (i == part_label_count)
                {
                    r.expand("character");
                    r.select();
                    browser.SelectionBackColor = Settings.Default.CaptureMarkColorInBrowser;
                    break;
                }
                i++;
                // Moving the start one character past the hit makes the next findText return the
                // following match.
                r.moveStart("character", 1);
            }
        }
    }

}

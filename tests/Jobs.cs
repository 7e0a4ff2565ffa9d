/*
 * Drives the program end to end. A static constructor starts one STA thread with an unshown form
 * and a message loop, and an HttpListener on a free loopback port that serves pages from a shared
 * table. Each test passes its body to ui, which runs Program.Start and then the body on that
 * thread through Invoke, and rethrows any failure on the test's thread. Inside the body, helpers
 * reach private controls and handlers by reflection, press buttons, and pump messages with
 * pump_until while downloads finish. Tests that change a setting or a checkbox put the old value
 * back in a finally block.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Daltevik.Tests
{
    /// <summary>
    /// The jobs of the two windows, driven through their own buttons and events on one UI thread,
    /// with pages served from 127.0.0.1.
    /// </summary>
    public class Jobs
    {
        // --- the UI thread, the pages and reflection -------------------------------------------
        static Form host;
        /// <summary>
        /// Maps a path to its page text. serve fills it from the UI thread and the server thread
        /// reads it, hence the synchronized wrapper; a path with no entry is answered with 404 and
        /// the body "missing".
        /// </summary>
        static Hashtable pages = Hashtable.Synchronized(new Hashtable());
        static string root;
        /// <summary>
        /// Set by the server thread once it has finished, or failed, answering a request for /slow;
        /// Stop_stops_a_download resets it and waits on it.
        /// </summary>
        static ManualResetEvent slow_served = new ManualResetEvent(false);

        /// <summary>
        /// Runs once, before the first test; the UI thread and the server thread are background
        /// threads and live until the test process ends.
        /// </summary>
        static Jobs()
        {
            // The thread sets a local: a static field would wait for this constructor to end.
            ManualResetEvent ready = new ManualResetEvent(false);
            Form form = null;
            // Reading Handle creates the window, so host.Invoke can post to this thread once
            // Application.Run pumps; the form itself is never shown.
            Thread ui = new Thread(() => { form = new Form(); IntPtr h = form.Handle; ready.Set(); Application.Run(); });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            ready.WaitOne();
            host = form;

            // Port 0 asks the system for a free port; the listener is stopped at once so
            // HttpListener can take that same port for root.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            root = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(root);
            server.Start();
            Thread serve = new Thread(() =>
            {
                while (true)
                {
                    // GetContext blocks until a request arrives, and requests are answered one at
                    // a time, so a /slow request holds up any others for its 1.5 seconds.
                    HttpListenerContext c = server.GetContext();
                    string path = c.Request.Url.AbsolutePath;
                    try
                    {
                        if (path == "/slow")
                            Thread.Sleep(1500);
                        string page = (string)pages[path];
                        // For example, a request for /page after serve("/page", html) gets 200 and
                        // html; a path never served gets 404 and "missing".
                        c.Response.StatusCode = page == null ? 404 : 200;
                        byte[] body = Encoding.UTF8.GetBytes(page ?? "missing");
                        c.Response.OutputStream.Write(body, 0, body.Length);
                        c.Response.Close();
                    }
                    catch (Exception)
                    {
                        // A stopped download has closed the connection.
                    }
                    // Outside the try, so the event is set whether the slow page was written or
                    // its connection was already gone.
                    if (path == "/slow")
                        slow_served.Set();
                }
            });
            serve.IsBackground = true;
            serve.Start();
        }

        /// <summary>
        /// Runs body on the UI thread after the program's start, as the user would find it.
        /// </summary>
        static void ui(Action body)
        {
            ExceptionDispatchInfo error = null;
            // Invoke blocks until the delegate has run on the UI thread, so the test method
            // returns only after body does.
            host.Invoke((MethodInvoker)(() =>
            {
                try
                {
                    Program.Start();
                    body();
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
            }));
            // Rethrown on the test's thread with the stack trace from where the body failed, so
            // the test reports the real assertion.
            if (error != null)
                error.Throw();
        }
        /// <summary>
        /// Called from inside ui, where the UI thread is busy with the test body; DoEvents lets
        /// queued messages and download events run meanwhile. After ten seconds without done, the
        /// final Assert fails the test.
        /// </summary>
        static void pump_until(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }
        /// <summary>
        /// Reads a private field, declared on the object's own type or on a type it derives from.
        /// </summary>
        static object get(object o, string name)
        {
            FieldInfo field = null;
            // GetField on a derived type does not return private fields of its base types, hence
            // the walk up BaseType; a name that no type declares ends with t null and a
            // NullReferenceException.
            for (Type t = o.GetType(); field == null; t = t.BaseType)
                field = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            return field.GetValue(o);
        }
        static void call(object o, string name, params object[] args)
        {
            // Searches only the runtime type, unlike get; it calls event handlers such as
            // Uri_KeyDown directly, with made-up event arguments.
            o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }
        static BrowserForm b
        {
            get { return BrowserForm.This; }
        }
        static onlyconnect.HtmlEditor browser
        {
            get { return (onlyconnect.HtmlEditor)get(b, "browser"); }
        }
        static RichTextBox page_view
        {
            // Takes the HtmlEditor's first child control as the RichTextBox that holds the page's
            // visible text.
            get { return (RichTextBox)browser.Controls[0]; }
        }
        static TextBox source_view
        {
            get { return (TextBox)get(SourceForm.This, "source"); }
        }
        static void click(Form f, string button)
        {
            ((Button)get(f, button)).PerformClick();
        }
        static string file(string html)
        {
            // Each call makes a new name, so tests never read each other's files; the files are
            // left in the temp folder.
            string f = Path.Combine(Path.GetTempPath(), "daltevik-" + Guid.NewGuid().ToString("N") + ".htm");
            File.WriteAllText(f, html);
            return f;
        }
        /// <summary>
        /// Types uri into the Uri box and presses Enter; a download is waited for.
        /// </summary>
        static void enter_uri(string uri)
        {
            ComboBox box = (ComboBox)get(b, "Uri");
            box.Text = uri;
            // Calls the handler as if Enter had been pressed, without a real key message.
            call(b, "Uri_KeyDown", box, new KeyEventArgs(Keys.Return));
            // Loading runs asynchronously, so the test waits for ReadyState "complete" before
            // asserting.
            pump_until(() => browser.ReadyState == "complete");
        }
        static string serve(string path, string html)
        {
            // path must begin with "/": the slash is dropped because root already ends with one,
            // so "/page" becomes root + "page".
            pages[path] = html;
            return root + path.Substring(1);
        }
        /// <summary>
        /// Presses Save and answers its file dialog with path, and Yes to the question whether to
        /// replace it, from a timer that ticks inside the dialogs' own message loops.
        /// </summary>
        static void save_as(string path)
        {
            bool named = false;
            // A Windows Forms timer ticks on the UI thread inside whatever message loop is running
            // there, including a modal dialog's, so it can act while click is blocked.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                // Iterates over a copy of OpenForms, because setting DialogResult closes a form
                // and would change the collection during the loop.
                foreach (Form f in new ArrayList(Application.OpenForms))
                    if (f.GetType().Name == "MessageBoxForm")
                        f.DialogResult = DialogResult.Yes;
                    else if (f.GetType().Name == "DialogForm" && !named)
                    {
                        // The file name is typed only once; later ticks leave the save dialog
                        // alone while its posted button click is pending.
                        named = true;
                        // The dialog form reaches the name box and the Save button through its
                        // owner field.
                        object dialog = get(f, "owner");
                        ((ComboBox)get(dialog, "fileNameComboBox")).Text = path;
                        // Posted, so this tick ends and the next one can answer the question.
                        f.BeginInvoke((MethodInvoker)((Button)get(dialog, "openSaveButton")).PerformClick);
                    }
            };
            timer.Start();
            try
            {
                click(b, "Save");
            }
            finally
            {
                // Disposed even when Save throws, so the timer cannot answer the dialogs of later
                // tests.
                timer.Dispose();
            }
        }

        // --- the jobs ------------------------------------------------------------------------
        [Fact]
        public void Start_opens_both_windows_and_a_file_shows_in_both()
        {
            ui(() =>
            {
                Assert.True(SourceForm.This.Visible);
                // The browser window opens only when the setting does not disable it.
                Assert.Equal(!Settings.Default.flagDisableBrowserWindow, BrowserForm.Opened && b.Visible);
                Document.LoadFromFile(file("<html><head><title>First</title></head><body>Hello <b>there</b> &amp; more</body></html>"));
                Assert.Equal("First - SOURCE - " + Program.Title, SourceForm.This.Text);
                Assert.Equal("First - BROWSER - " + Program.Title, b.Text);
                Assert.Equal(Document.Source, source_view.Text);
                // Tags are dropped and &amp; is shown as &.
                Assert.Equal("Hello there & more", page_view.Text);
            });
        }

        [Fact]
        public void Uri_box_loads_a_url_and_a_file_path_and_the_history_loads_them_again()
        {
            ui(() =>
            {
                string url = serve("/page", "<html><body>Served page</body></html>");
                enter_uri(url);
                Assert.Equal(url, Document.Uri);
                Assert.Equal("<html><body>Served page</body></html>", Document.Source);
                Assert.Equal(Document.Source, source_view.Text);
                Assert.Equal("Done", ((ToolStripStatusLabel)get(b, "Status")).Text);

                string f = file("<p>From a file</p>");
                enter_uri(f);
                Assert.Equal(f, Document.Uri);
                Assert.Equal("From a file", page_view.Text);

                ComboBox box = (ComboBox)get(b, "Uri");
                // Opening the drop-down fills the box with the history, so the loaded url and file
                // can be looked up by their text.
                call(b, "Uri_DropDown", box, EventArgs.Empty);
                box.SelectedIndex = box.Items.IndexOf(url);
                pump_until(() => browser.ReadyState == "complete");
                Assert.Equal(url, Document.Uri);
                call(b, "Uri_DropDown", box, EventArgs.Empty);
                box.SelectedIndex = box.Items.IndexOf(f);
                // No pump here: a file chosen from the history is expected to load before
                // SelectedIndex returns.
                Assert.Equal(f, Document.Uri);
                Assert.Equal("<p>From a file</p>", source_view.Text);
            });
        }

        [Fact]
        public void Find_selects_matches_forward_and_back_ignoring_case()
        {
            ui(() =>
            {
                Document.LoadFromFile(file("<p>one Two</p><p>two <i>TWO</i></p>"));
                TextBox find = (TextBox)get(b, "FindBox");
                find.Text = "two";
                // Typing in the box searches at once. The page text is "one Twotwo TWO", with the
                // paragraphs joined by nothing, so matches start at 4, 7 and 11.
                Assert.Equal(4, page_view.SelectionStart);
                Assert.Equal("Two", page_view.SelectedText);
                click(b, "FindNext");
                Assert.Equal(7, page_view.SelectionStart);
                click(b, "FindNext");
                Assert.Equal(11, page_view.SelectionStart);
                // At the last match FindNext finds nothing more, and the selection stays at 11.
                click(b, "FindNext");
                Assert.Equal(11, page_view.SelectionStart);
                click(b, "FindPrev");
                Assert.Equal(7, page_view.SelectionStart);
                Assert.Equal(3, page_view.SelectionLength);

                find.Text = "three";
                // A search with no match clears the selection.
                Assert.Equal(0, page_view.SelectionLength);
            });
        }

        [Fact]
        public void Source_selects_the_pages_selected_text_in_the_source()
        {
            ui(() =>
            {
                Document.LoadFromFile(file("<html><head><title>a</title><style>a{}</style></head><body><!--abc-->abc <a href='x'>b</a> abc</body></html>"));
                Assert.Equal("abc b abc", page_view.Text);
                // Selects the second "abc" of the visible text, from 6 to 9; the comment, title
                // and style add nothing to the visible text.
                page_view.Select(6, 3);
                click(b, "Source");
                // The selection maps to the last "abc" in the source, not to the first visible one
                // or to the one inside the comment.
                Assert.Equal(Document.Source.LastIndexOf("abc"), source_view.SelectionStart);
                Assert.Equal("abc", source_view.SelectedText);
            });
        }

        [Fact]
        public void Refresh_reloads_a_saved_page_from_the_url_in_its_header()
        {
            ui(() =>
            {
                string url = serve("/fresh", "<p>Fresh</p>");
                // The header comment, as Save writes it, holds the url the page came from; Refresh
                // loads that url rather than the file's own content.
                enter_uri(file("<!-- " + Program.AppTitle + " added: \nurl='" + url + "'-->\n\n<p>Saved</p>"));
                click(b, "buttonRefresh");
                pump_until(() => browser.ReadyState == "complete");
                Assert.Equal(url, Document.Uri);
                Assert.Equal("<p>Fresh</p>", Document.Source);
            });
        }

        [Fact]
        public void Save_writes_the_source_under_its_url_and_the_file_takes_its_place_in_the_history()
        {
            ui(() =>
            {
                string url = serve("/save", "<p>Kept</p>");
                enter_uri(url);
                // An empty folder: under Mono the dialog can hang making thumbnails of the files it lists.
                string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "daltevik-" + Guid.NewGuid().ToString("N"))).FullName;
                string was = Settings.Default.BrowserFormInitialDirectory;
                Settings.Default.BrowserFormInitialDirectory = dir;
                try
                {
                    string f = Path.Combine(dir, "saved.htm");
                    save_as(f);
                    // The file starts with the header comment naming the url, then a blank line,
                    // then the source.
                    Assert.Equal("<!-- " + Program.AppTitle + " added: \nurl='" + url + "'-->\n\n<p>Kept</p>", File.ReadAllText(f));
                    ComboBox box = (ComboBox)get(b, "Uri");
                    call(b, "Uri_DropDown", box, EventArgs.Empty);
                    Assert.Contains(f, box.Items.Cast<string>());
                    // The url's history entry gives way to the saved file.
                    Assert.DoesNotContain(url, box.Items.Cast<string>());

                    // Saved over itself, the current file keeps its entry.
                    enter_uri(f);
                    save_as(f);
                    call(b, "Uri_DropDown", box, EventArgs.Empty);
                    Assert.Contains(f, box.Items.Cast<string>());
                }
                finally
                {
                    // Save wrote the folder into the settings.
                    Settings.Default.BrowserFormInitialDirectory = was;
                    // Save also stores the chosen folder; saving the old value back keeps later
                    // runs from starting in the deleted folder.
                    Settings.Default.Save();
                    Directory.Delete(dir, true);
                }
            });
        }

        [Fact]
        public void Stop_stops_a_download()
        {
            ui(() =>
            {
                Document.LoadFromFile(file("<p>Before</p>"));
                string before = Document.Uri;
                // Reset so that the wait below sees only this test's /slow request.
                slow_served.Reset();
                ComboBox box = (ComboBox)get(b, "Uri");
                box.Text = serve("/slow", "<p>Slow</p>");
                call(b, "Uri_KeyDown", box, new KeyEventArgs(Keys.Return));
                // Right after Enter the download is still running, because the server holds /slow
                // for 1.5 seconds.
                Assert.Equal("loading", browser.ReadyState);
                click(b, "Stop");
                Assert.Equal("Browser Stopped", ((ToolStripStatusLabel)get(b, "Status")).Text);
                // Waits up to five seconds for the server to finish answering, then pumps for half
                // a second so that a late completion would have reached the page.
                slow_served.WaitOne(5000);
                DateTime end = DateTime.Now.AddMilliseconds(500);
                while (DateTime.Now < end)
                    Application.DoEvents();
                Assert.Equal(before, Document.Uri);
                Assert.Equal("Before", page_view.Text);
            });
        }

        [Fact]
        public void A_link_is_followed_only_while_navigating_is_allowed()
        {
            ui(() =>
            {
                string target = serve("/target", "<p>Target</p>");
                string url = serve("/links", "<p>Go <a href=\"target\">there</a></p>");
                enter_uri(url);
                // OnMouseClick is protected, so it is invoked by reflection to run the page view's
                // click handling as a real click would.
                MethodInfo mouse_click = typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic);
                // Character 4 of "Go there" lies in the link text; 2 pixels in from its top left
                // corner lands on it.
                Point p = page_view.GetPositionFromCharIndex(4);
                MouseEventArgs on_link = new MouseEventArgs(MouseButtons.Left, 1, p.X + 2, p.Y + 2, 0);

                mouse_click.Invoke(page_view, new object[] { on_link });
                // With navigation off, the click is cancelled and the page stays.
                Assert.Equal("Cancelled", ((ToolStripStatusLabel)get(b, "Status")).Text);
                Assert.Equal(url, Document.Uri);

                CheckBox allow = (CheckBox)get(b, "AllowNavigate");
                allow.Checked = true;
                try
                {
                    mouse_click.Invoke(page_view, new object[] { on_link });
                    pump_until(() => browser.ReadyState == "complete");
                }
                finally
                {
                    allow.Checked = false;
                }
                // The relative href "target" resolves against the /links url to the served /target
                // page.
                Assert.Equal(target, Document.Uri);
                Assert.Equal("<p>Target</p>", Document.Source);
            });
        }

        [Fact]
        public void JavaScript_on_takes_a_downloaded_page_from_its_body()
        {
            ui(() =>
            {
                CheckBox js = (CheckBox)get(b, "flagEnableJavaScript");
                bool was = Settings.Default.flagEnableJavaScript;
                // Unchecking first makes setting true a change, so the checkbox's handler runs
                // even when the box was already checked.
                js.Checked = false;
                js.Checked = true;
                try
                {
                    Assert.True(Settings.Default.flagEnableJavaScript);
                    Assert.Equal(Color.LightCoral, js.BackColor);
                    enter_uri(serve("/script", "<html><head><title>S</title></head><body class=\"x\">Body text</body></html>"));
                    // With JavaScript on, the source is the body element's outer HTML, not the
                    // whole page as served.
                    Assert.Equal("<body class=\"x\">Body text</body>", Document.Source);
                }
                finally
                {
                    js.Checked = was;
                    Settings.Default.flagEnableJavaScript = was;
                }
            });
        }

        [Fact]
        public void Parse_labels_every_capture_with_its_nesting_level()
        {
            ui(() =>
            {
                Document.LoadFromFile(file("ab ab"));
                ((TextBox)get(SourceForm.This, "RegexBox")).Text = "((a)(b))";
                click(SourceForm.This, "Parse");
                ArrayList levels = new ArrayList();
                foreach (SourceForm.CaptureLabel l in SourceForm.This.CaptureLabels)
                    levels.Add(l.start + "-" + l.end + ":" + l.level);
                // Each match lists group 0 at level 0, the outer group at level 1, then its two
                // inner groups at level 2; "ab ab" gives two matches, from 0 to 2 and from 3 to 5.
                Assert.Equal(new object[] { "0-2:0", "0-2:1", "0-1:2", "1-2:2", "3-5:0", "3-5:1", "3-4:2", "4-5:2" }, levels.ToArray());

                Document.LoadFromFile(file("ab"));
                // Loading another document clears the labels.
                Assert.Empty(SourceForm.This.CaptureLabels);
            });
        }

        [Fact]
        public void Parse_marks_the_deepest_captures_in_the_page_around_visible_text_only()
        {
            ui(() =>
            {
                Document.LoadFromFile(file("<html><body><b>ab</b>cd</body></html>"));
                ((TextBox)get(SourceForm.This, "RegexBox")).Text = "a(b</b>c)";
                click(SourceForm.This, "Parse");
                string mark = "<font style='background-color: " + ColorTranslator.ToHtml(Settings.Default.CaptureMarkColorInBrowser) + "'>";
                // The capture "b</b>c" spans a closing tag, so it is marked in two pieces, each a
                // font tag around only the visible character; the tag itself stays unmarked.
                Assert.Equal("<html><body><b>a" + mark + "b</font></b>" + mark + "c</font>d</body></html>", browser.GetDocumentSource());
                // The marks change only the browser's copy; the document's source keeps the text
                // as loaded.
                Assert.Equal("<html><body><b>ab</b>cd</body></html>", Document.Source);
            });
        }

        [Fact]
        public void Settings_button_opens_the_settings_on_the_browser_page()
        {
            ui(() =>
            {
                click(b, "bSettings");
                SettingsForm settings = null;
                foreach (Form f in Application.OpenForms)
                    if (f is SettingsForm)
                        settings = (SettingsForm)f;
                Assert.True(settings.Visible);
                // The settings window opens on its browser tab and shows the current flag.
                Assert.Equal("BrowserPage", ((TabControl)get(settings, "pages")).SelectedTab.Name);
                Assert.Equal(Settings.Default.flagDisableBrowserWindow, ((CheckBox)get(settings, "flagDisableBrowserWindow")).Checked);
                click(settings, "Cancel");
                // Cancel hides the window.
                Assert.False(settings.Visible);
            });
        }
    }

    public class HtmlParserTests
    {
        [Fact]
        public void Only_text_outside_tags_comments_script_style_and_title_is_visible()
        {
            string html = "<!DOCTYPE html><title>t</title><style>s</style><script>x<y</script>A<!-- c -->B<br/>C < D";
            HtmlParser p = new HtmlParser(html);
            StringBuilder visible = new StringBuilder();
            // Starts at -1 and ends at html.Length, so Visible must answer false outside the
            // string, or html[i] would throw.
            for (int i = -1; i <= html.Length; i++)
                if (p.Visible(i))
                    visible.Append(html[i]);
            // The doctype, title, style, script (its "<y" included), comment and <br/> are hidden;
            // a "<" followed by a space stays visible text.
            Assert.Equal("ABC < D", visible.ToString());
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace Daltevik
{
    internal static class Program
    {
        /// <summary>
        /// Opens the source window and, unless it is disabled, the browser window, then runs the
        /// message loop until both are closed, in whichever order.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Start();
            Application.Idle += new EventHandler(Application_Idle);
            Application.Run();
            Settings.Default.Save();
        }
        internal static void Start()
        {
            SourceForm.This.Show();
            if (!Settings.Default.flagDisableBrowserWindow)
                BrowserForm.This.Show();
        }
        static void Application_Idle(object sender, EventArgs e)
        {
            // A window counts while it is shown: the browser window can exist hidden, created only
            // to open a file for the source window.
            if (!(SourceForm.Opened && SourceForm.This.Visible) && !(BrowserForm.Opened && BrowserForm.This.Visible))
                Application.ExitThread();
        }

        internal static string AppTitle
        {
            get
            {
                return Application.ProductName;
            }
        }
        internal static string Title
        {
            get
            {
                return AppTitle + " " + Application.ProductVersion;
            }
        }
        internal static Icon AppIcon
        {
            get
            {
                return SystemIcons.Application;
            }
        }
        internal static void Help()
        {
            Message.Inform(Title + "\n\n"
                + "The source window shows the HTML source of the current document. Type a regular expression and press Parse: "
                + "every capture of every match is labelled, and the browser window marks the captures of the deepest level in the page.\n\n"
                + "The browser window shows the page. Open a file with Open file, or type a URL or a file path into the Uri box and press Enter; "
                + "the Uri drop-down keeps the history. Find searches the page; Source selects the page's selected text in the source window; "
                + "Refresh reloads the document from its URL; Save writes its source with the URL to a file. "
                + "Links in the page are followed only while Allow navigating is down or Ctrl is held.");
        }
    }
}

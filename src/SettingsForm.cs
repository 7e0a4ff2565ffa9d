/*
 * Shows one modeless settings window with a single tab. ThisShow reloads the checkbox from the
 * saved setting each time, so a change left without OK is dropped; OK writes the checkbox into the
 * settings and saves them at once, while Cancel or Escape only closes the window.
 */
using System;
using System.Windows.Forms;

namespace Daltevik
{
    internal class SettingsForm : Form
    {
        /// <summary>
        /// The pages of the settings window.
        /// </summary>
        internal enum Page
        {
            BROWSER,
        }

        SettingsForm()
        {
            InitializeComponent();
            Icon = Program.AppIcon;
            Text = "Settings - " + Program.Title;
        }

        private static SettingsForm settings_form = null;
        /// <summary>
        /// Shows the single settings window on the page, with the values as they are saved.
        /// </summary>
        static internal void ThisShow(Page page)
        {
            // Close disposes a modeless form, so once the window has been closed a new one is
            // built here instead of the old one being shown again.
            if (settings_form == null || settings_form.IsDisposed)
                settings_form = new SettingsForm();
            settings_form.flagDisableBrowserWindow.Checked = Settings.Default.flagDisableBrowserWindow;
            settings_form.pages.SelectedTab = settings_form.BrowserPage;
            settings_form.Show();
            settings_form.Activate();
        }

        private void OK_Click(object sender, EventArgs e)
        {
            // Program.Start reads this only when the program starts, but Parse in the source
            // window reads it on each parse.
            Settings.Default.flagDisableBrowserWindow = flagDisableBrowserWindow.Checked;
            Settings.Default.Save();
            Close();
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Windows Form Designer generated code
        private System.Windows.Forms.TabControl pages;
        private System.Windows.Forms.TabPage BrowserPage;
        private System.Windows.Forms.CheckBox flagDisableBrowserWindow;
        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.Button Cancel;
        private void InitializeComponent()
        {
            this.pages = new System.Windows.Forms.TabControl();
            this.BrowserPage = new System.Windows.Forms.TabPage();
            this.flagDisableBrowserWindow = new System.Windows.Forms.CheckBox();
            this.OK = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.pages.SuspendLayout();
            this.BrowserPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // pages
            // 
            this.pages.Controls.Add(this.BrowserPage);
            this.pages.Location = new System.Drawing.Point(8, 8);
            this.pages.Name = "pages";
            this.pages.SelectedIndex = 0;
            this.pages.Size = new System.Drawing.Size(384, 120);
            this.pages.TabIndex = 0;
            // 
            // BrowserPage
            // 
            this.BrowserPage.Controls.Add(this.flagDisableBrowserWindow);
            this.BrowserPage.Name = "BrowserPage";
            this.BrowserPage.Text = "Browser";
            // 
            // flagDisableBrowserWindow
            // 
            this.flagDisableBrowserWindow.Location = new System.Drawing.Point(12, 12);
            this.flagDisableBrowserWindow.Name = "flagDisableBrowserWindow";
            this.flagDisableBrowserWindow.Size = new System.Drawing.Size(350, 40);
            this.flagDisableBrowserWindow.TabIndex = 0;
            this.flagDisableBrowserWindow.Text = "Disable the browser window (takes effect at the next start)";
            // 
            // OK
            // 
            this.OK.Location = new System.Drawing.Point(236, 136);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(75, 23);
            this.OK.TabIndex = 1;
            this.OK.Text = "OK";
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // Cancel
            // 
            this.Cancel.Location = new System.Drawing.Point(317, 136);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(75, 23);
            this.Cancel.TabIndex = 2;
            this.Cancel.Text = "Cancel";
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.OK;
            this.CancelButton = this.Cancel;
            this.ClientSize = new System.Drawing.Size(400, 168);
            this.Controls.Add(this.pages);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.pages.ResumeLayout(false);
            this.BrowserPage.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}

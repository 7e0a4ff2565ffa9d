/*
 * Shows Document.Source read-only and parses it with the regular expression typed below: every
 * capture of every match becomes a CaptureLabel with a nesting level, and the browser window is
 * asked to mark them. The form is a lazily built singleton reached through This; Opened tells
 * whether it exists without building it, and closing clears it, so the next This makes a fresh
 * one. Document refreshes it through SynchronizeDocument when the document changes.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Text.RegularExpressions;

namespace Daltevik
{
    internal class SourceForm : Form
    {
        /// <summary>
        /// A capture of a parse: [start, end) in the source, and level, the number of captures of
        /// the same match that enclose it.
        /// </summary>
        internal class CaptureLabel
        {
            internal int level, start, end;
        }

        /// <summary>
        /// Replaced whole by each Parse, not added to; its offsets refer to Document.Source as it
        /// was when parsed.
        /// </summary>
        internal ArrayList CaptureLabels = new ArrayList();

        SourceForm()
        {
            InitializeComponent();
            Icon = Program.AppIcon;
        }

        private static SourceForm source_form = null;
        static internal SourceForm This
        {
            get
            {
                if (source_form == null)
                    source_form = new SourceForm();
                return source_form;
            }
        }
        static internal bool Opened
        {
            get
            {
                return source_form != null;
            }
        }

        string title = "- SOURCE - " + Program.Title;
        internal void SynchronizeDocument()
        {
            Text = Document.Title + " " + title;
            source.Text = Document.Source;
        }

        private void SourceForm_Load(object sender, EventArgs e)
        {
            SynchronizeDocument();
        }

        private void OpenFile_Click(object sender, EventArgs e)
        {
            BrowserForm.This.FileClick(this);
        }

        private void Settings_Click(object sender, EventArgs e)
        {
            SettingsForm.ThisShow(SettingsForm.Page.BROWSER);
        }

        private void Parse_Click(object sender, EventArgs e)
        {
            Regex regex;
            try
            {
                // A bad pattern throws ArgumentException, which is shown as an error, and the
                // previous labels stay.
                regex = new Regex(RegexBox.Text);
            }
            catch (ArgumentException ex)
            {
                Message.Error(ex);
                return;
            }
            ArrayList labels = new ArrayList();
            foreach (Match m in regex.Matches(Document.Source))
            {
                // The captures of one match, in group order, so that of two with the same span the
                // earlier one, of the lower-numbered group, encloses the other.
                ArrayList captures = new ArrayList();
                // Group 0, the whole match, comes first; a repeated group gives one capture per
                // repetition, and a group that took no part gives none.
                for (int g = 0; g < m.Groups.Count; g++)
                    foreach (Capture c in m.Groups[g].Captures)
                    {
                        CaptureLabel l = new CaptureLabel();
                        l.start = c.Index;
                        l.end = c.Index + c.Length;
                        captures.Add(l);
                    }
                // Level counts the other captures that contain this one, a tie in span going to
                // the earlier group. E.g. (a(b)) on "ab": group 0 [0,2) gets 0; group 1 [0,2) is
                // held by group 0, same span but earlier, so 1; group 2 [1,2) is held by both, so
                // 2.
                for (int i = 0; i < captures.Count; i++)
                {
                    CaptureLabel l = (CaptureLabel)captures[i];
                    for (int k = 0; k < captures.Count; k++)
                    {
                        CaptureLabel o = (CaptureLabel)captures[k];
                        if (k != i && o.start <= l.start && l.end <= o.end && (o.start != l.start || o.end != l.end || k < i))
                            l.level++;
                    }
                }
                labels.AddRange(captures);
            }
            CaptureLabels = labels;
            // Read at each parse, so a change made in the settings window acts here at once.
            if (!Settings.Default.flagDisableBrowserWindow)
            {
                BrowserForm.This.Show();
                BrowserForm.This.MarkParseCaptures();
            }
        }

        /// <summary>
        /// Selects the text that starts at the (count+1)th visible occurrence of c in the source,
        /// case ignored, spanning as many visible characters as text has.
        /// </summary>
        internal void SelectByFirstCharCountInText(char c, int count, string text)
        {
            string s = Document.Source;
            HtmlParser parser = new HtmlParser(s);
            c = char.ToLower(c);
            for (int i = 0; i < s.Length; i++)
            {
                // count falls only on visible matches of c, since the || stops before it
                // otherwise; the first such match met with count at 0 is the start. E.g. c='a',
                // count=1 on "bAnana": 'A' at 1 takes count to 0 and is passed, 'a' at 3 is
                // chosen. With no such match the selection is left as it was.
                if (!parser.Visible(i) || char.ToLower(s[i]) != c || count-- > 0)
                    continue;
                int end = i;
                // Only text's length is used: end passes text.Length visible characters, so markup
                // between them is selected too, e.g. "a<b>bc" with a three-character text gives
                // the span [0,6); at the source's end it stops short.
                for (int n = 0; end < s.Length && n < text.Length; end++)
                    if (parser.Visible(end))
                        n++;
                source.Select(i, end - i);
                source.ScrollToCaret();
                return;
            }
        }

        private void SourceForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Confirmation is asked only when the browser window is closed or hidden, since
            // closing this window then exits the program.
            if (!(BrowserForm.Opened && BrowserForm.This.Visible) && !Message.YesNo("Exiting " + Application.ProductName + ". Proceed?"))
            {
                e.Cancel = true;
                return;
            }
            // Cleared so that Opened turns false, Document stops updating this closing window, and
            // a later This builds a new one.
            source_form = null;
        }

        #region Windows Form Designer generated code
        private System.Windows.Forms.TextBox source;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox RegexBox;
        private System.Windows.Forms.Button Parse;
        private System.Windows.Forms.Button OpenFile;
        private System.Windows.Forms.Button bSettings;
        private void InitializeComponent()
        {
            this.source = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.RegexBox = new System.Windows.Forms.TextBox();
            this.Parse = new System.Windows.Forms.Button();
            this.OpenFile = new System.Windows.Forms.Button();
            this.bSettings = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // source
            // 
            this.source.Dock = System.Windows.Forms.DockStyle.Fill;
            this.source.Font = new System.Drawing.Font("Courier New", 9.75F);
            this.source.HideSelection = false;
            this.source.Multiline = true;
            this.source.Name = "source";
            this.source.ReadOnly = true;
            this.source.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.source.TabIndex = 1;
            this.source.WordWrap = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.RegexBox);
            this.panel1.Controls.Add(this.Parse);
            this.panel1.Controls.Add(this.OpenFile);
            this.panel1.Controls.Add(this.bSettings);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(890, 30);
            this.panel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 23);
            this.label1.Text = "Regex:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // RegexBox
            // 
            this.RegexBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.RegexBox.Font = new System.Drawing.Font("Courier New", 9.75F);
            this.RegexBox.Location = new System.Drawing.Point(46, 4);
            this.RegexBox.Name = "RegexBox";
            this.RegexBox.Size = new System.Drawing.Size(594, 22);
            this.RegexBox.TabIndex = 0;
            // 
            // Parse
            // 
            this.Parse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Parse.Location = new System.Drawing.Point(644, 3);
            this.Parse.Name = "Parse";
            this.Parse.Size = new System.Drawing.Size(75, 23);
            this.Parse.TabIndex = 1;
            this.Parse.Text = "Parse";
            this.Parse.Click += new System.EventHandler(this.Parse_Click);
            // 
            // OpenFile
            // 
            this.OpenFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.OpenFile.Location = new System.Drawing.Point(723, 3);
            this.OpenFile.Name = "OpenFile";
            this.OpenFile.Size = new System.Drawing.Size(84, 23);
            this.OpenFile.TabIndex = 2;
            this.OpenFile.Text = "Open file";
            this.OpenFile.Click += new System.EventHandler(this.OpenFile_Click);
            // 
            // bSettings
            // 
            this.bSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bSettings.Location = new System.Drawing.Point(811, 3);
            this.bSettings.Name = "bSettings";
            this.bSettings.Size = new System.Drawing.Size(76, 23);
            this.bSettings.TabIndex = 3;
            this.bSettings.Text = "Settings";
            this.bSettings.Click += new System.EventHandler(this.Settings_Click);
            // 
            // SourceForm
            // 
            this.AcceptButton = this.Parse;
            this.ClientSize = new System.Drawing.Size(890, 514);
            this.Controls.Add(this.source);
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(600, 300);
            this.Name = "SourceForm";
            this.Load += new System.EventHandler(this.SourceForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SourceForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}

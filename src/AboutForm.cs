/*
 * Shows the program's name and version in a fixed dialog set to open centred on its parent; OK,
 * Enter and Escape all close it with the result OK.
 */
using System;
using System.Windows.Forms;

namespace Daltevik
{
    internal class AboutForm : Form
    {
        internal AboutForm()
        {
            InitializeComponent();
            Icon = Program.AppIcon;
            Text = "About " + Program.AppTitle;
            name.Text = Program.Title;
        }

        #region Windows Form Designer generated code
        private System.Windows.Forms.Label name;
        private System.Windows.Forms.Button OK;
        private void InitializeComponent()
        {
            this.name = new System.Windows.Forms.Label();
            this.OK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // name
            // 
            this.name.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            this.name.Location = new System.Drawing.Point(12, 12);
            this.name.Name = "name";
            this.name.Size = new System.Drawing.Size(276, 40);
            this.name.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // OK
            // 
            this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OK.Location = new System.Drawing.Point(112, 64);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(75, 23);
            this.OK.TabIndex = 0;
            this.OK.Text = "OK";
            // 
            // AboutForm
            // 
            this.AcceptButton = this.OK;
            this.CancelButton = this.OK;
            this.ClientSize = new System.Drawing.Size(300, 100);
            this.Controls.Add(this.name);
            this.Controls.Add(this.OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
        #endregion
    }
}

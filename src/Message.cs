/*
 * Each method shows a modal box with an icon for its kind; the Exception overload shows only the
 * exception's Message, without its type or stack, and YesNo returns true only when Yes is pressed.
 */
using System;
using System.Windows.Forms;

namespace Daltevik
{
    /// <summary>
    /// Message boxes captioned with the program's name.
    /// </summary>
    internal static class Message
    {
        internal static void Error(string message)
        {
            MessageBox.Show(message, Program.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        internal static void Error(Exception e)
        {
            Error(e.Message);
        }
        internal static bool YesNo(string message)
        {
            return MessageBox.Show(message, Program.AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
        internal static void Inform(string message)
        {
            MessageBox.Show(message, Program.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}

/*
 * Starts the Windows Forms application by running a Login form's message loop on a single-threaded
 * apartment thread, then restores the default cursor.
 */
using System;
using System.Windows.Forms;

namespace LJ_Sec

{
    public static class Program
    {
        internal const string EnforcedDateFormat = "u";

        /// <summary>
        /// Point of execution.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Login(false));
            Cursor.Current = Cursors.Default;
        }
    }
}

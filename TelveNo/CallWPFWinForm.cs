#region

using System;
using System.Windows;
using System.Windows.Forms.Integration;

#endregion

namespace TelveNo
{
    /// <summary>
    /// Class to call a WPF user interface from C# code. Shows a modeless dialog.
    /// </summary>
    public class CallWPFWinForm
    {
        /// <summary>
        /// Method to call a WPF user interface from C# code.
        /// </summary>
        public static void ShowBatchPlotWizard()
        {
            // Any error while creating or showing the window is reported in a message box instead
            // of propagating into the host.
            try
            {
                MainWindow batchplotmainwindow = new MainWindow();
                // Without this, a modeless WPF window opened from a Windows Forms host does not
                // receive keyboard input correctly, such as typed text and Tab navigation.
                ElementHost.EnableModelessKeyboardInterop(batchplotmainwindow);
                batchplotmainwindow.Show();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + " " + e.StackTrace);
            }
        }
    }
}

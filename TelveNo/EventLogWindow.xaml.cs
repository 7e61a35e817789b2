/*
 * Code behind for a window that lists EventLogItem records; AddLogItem appends each one to
 * eventsList.
 */
#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace TelveNo
{
    /// <summary>
    /// Interaction logic for EventLogWindow.xaml
    /// </summary>
    public partial class EventLogWindow
    {
        public EventLogWindow()
        {
            InitializeComponent();
        }

        public void AddLogItem(EventLogItem logItem)
        {
            // Null items are skipped without error.
            if (logItem != null)
            {
                eventsList.Items.Add(logItem);
            }
        }
    }
}

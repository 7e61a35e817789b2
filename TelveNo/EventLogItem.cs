/*
 * Plain data record for one logged event: its name, sender, and one parameter name and value.
 */
#region

using System.Windows;

#endregion

namespace TelveNo
{
    public class EventLogItem
    {
        public string EventName { get; set; }
        public string Sender { get; set; }
        public string ParameterName { get; set; }
        public string ParameterValue { get; set; }
    }
}

// Stand-in for the AvalonWizard library (third-party WPF wizard control): arguments of a page's
// Commit and Rollback events.
using System.Windows;

namespace AvalonWizard
{
    /// <summary>Setting Cancel keeps the wizard on the page.</summary>
    public class WizardPageConfirmEventArgs : RoutedEventArgs
    {
        internal WizardPageConfirmEventArgs(RoutedEvent routedEvent, WizardPage page) : base(routedEvent, page)
        {
            Page = page;
        }

        public WizardPage Page { get; private set; }

        public bool Cancel { get; set; }
    }
}

// Stand-in for the AvalonWizard library (third-party WPF wizard control): arguments of a page's
// Initialize event.
using System.Windows;

namespace AvalonWizard
{
    /// <summary>PreviousPage is the page shown before this one, null for the first page.</summary>
    public class WizardPageInitEventArgs : RoutedEventArgs
    {
        internal WizardPageInitEventArgs(RoutedEvent routedEvent, WizardPage page, WizardPage previousPage) : base(routedEvent, page)
        {
            Page = page;
            PreviousPage = previousPage;
        }

        public WizardPage Page { get; private set; }

        public WizardPage PreviousPage { get; private set; }
    }
}

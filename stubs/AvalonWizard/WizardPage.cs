// Stand-in for the AvalonWizard library (third-party WPF wizard control): one page of the wizard.
using System;
using System.Windows;
using System.Windows.Controls;

namespace AvalonWizard
{
    /// <summary>
    /// One page of a Wizard. Its Header is shown by the wizard as the page title; Commit is raised
    /// before the wizard leaves the page forwards (Next, Finish), Rollback before it leaves it
    /// backwards, and Initialize each time the page is shown.
    /// </summary>
    public class WizardPage : ContentControl
    {
        internal static readonly RoutedEvent CommitEvent = EventManager.RegisterRoutedEvent("Commit", RoutingStrategy.Direct, typeof(EventHandler<WizardPageConfirmEventArgs>), typeof(WizardPage));
        internal static readonly RoutedEvent RollbackEvent = EventManager.RegisterRoutedEvent("Rollback", RoutingStrategy.Direct, typeof(EventHandler<WizardPageConfirmEventArgs>), typeof(WizardPage));
        internal static readonly RoutedEvent InitializeEvent = EventManager.RegisterRoutedEvent("Initialize", RoutingStrategy.Direct, typeof(EventHandler<WizardPageInitEventArgs>), typeof(WizardPage));

        private static readonly DependencyProperty AllowBackProperty = DependencyProperty.Register("AllowBack", typeof(bool), typeof(WizardPage), new PropertyMetadata(true, OnNavigationChanged));
        private static readonly DependencyProperty AllowNextProperty = DependencyProperty.Register("AllowNext", typeof(bool), typeof(WizardPage), new PropertyMetadata(true, OnNavigationChanged));
        private static readonly DependencyProperty ShowNextProperty = DependencyProperty.Register("ShowNext", typeof(bool), typeof(WizardPage), new PropertyMetadata(true, OnNavigationChanged));
        private static readonly DependencyProperty AllowFinishProperty = DependencyProperty.Register("AllowFinish", typeof(bool), typeof(WizardPage), new PropertyMetadata(true, OnNavigationChanged));

        /// <summary>The wizard holding this page; set when the page is added to its Pages.</summary>
        internal Wizard Owner;

        public event EventHandler<WizardPageConfirmEventArgs> Commit
        {
            add { AddHandler(CommitEvent, value); }
            remove { RemoveHandler(CommitEvent, value); }
        }

        public event EventHandler<WizardPageConfirmEventArgs> Rollback
        {
            add { AddHandler(RollbackEvent, value); }
            remove { RemoveHandler(RollbackEvent, value); }
        }

        public event EventHandler<WizardPageInitEventArgs> Initialize
        {
            add { AddHandler(InitializeEvent, value); }
            remove { RemoveHandler(InitializeEvent, value); }
        }

        public bool AllowBack
        {
            get { return (bool)GetValue(AllowBackProperty); }
            set { SetValue(AllowBackProperty, value); }
        }

        public bool AllowNext
        {
            get { return (bool)GetValue(AllowNextProperty); }
            set { SetValue(AllowNextProperty, value); }
        }

        public bool ShowNext
        {
            get { return (bool)GetValue(ShowNextProperty); }
            set { SetValue(ShowNextProperty, value); }
        }

        public bool AllowFinish
        {
            get { return (bool)GetValue(AllowFinishProperty); }
            set { SetValue(AllowFinishProperty, value); }
        }

        /// <summary>The page's title.</summary>
        public object Header { get; set; }

        /// <summary>The page Next goes to; when null, the page after this one in the wizard's Pages.</summary>
        public WizardPage NextPage { get; set; }

        private static void OnNavigationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var page = (WizardPage)d;
            if (page.Owner != null)
            {
                page.Owner.UpdateButtons();
            }
        }
    }
}

/*
 * Shows a license warning whose confirm-button text and registration panel depend on the Status
 * assigned by the host. The Loaded handler reads Status once to set up the view, and the confirm
 * button dismisses the warning by detaching the control from its parent Panel.
 */
using NorvoTix.MapKit.Shared;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.ComponentModel;

namespace NorvoTix.MapKit.Wpf
{
    /// <summary>
    /// Interaction logic for LicenseWarningView.xaml
    /// </summary>
    //该类型目前是内部使用类型
    [DesignTimeVisible(false)]
    [ToolboxItem(false)]
    internal partial class LicenseWarningView : UserControl
    {
        public LicenseWarningView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be set before the control is loaded, because View_Loaded reads it only once; later
        /// changes don't update the button or the registration panel.
        /// </summary>
        internal LicenseStatus Status
        {
            get;
            set;
        }

        /// <summary>
        /// Dismissal works by removing the control from its parent's Children, so the view expects
        /// to be hosted directly inside a Panel.
        /// </summary>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            (this.Parent as Panel).Children.Remove(this);
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            string content = string.Empty;
            // Expired and invalid licenses share the same "Close" text. Any status not listed here
            // leaves the button with no text.
            switch (this.Status)
            {
                case LicenseStatus.InvalidLicense:
                case LicenseStatus.SubscriptionExpired:
                case LicenseStatus.TrialExpired:
                    content = "Close";
                    break;
                case LicenseStatus.Trial:
                    content = "Continue Trial";
                    break;
                case LicenseStatus.Temporary:
                    content = "Continue Temporary Trial";
                    break;
            }
            this.ConfirmButton.Content = content;
            // The registration information appears only for a Temporary license. For example,
            // Trial shows "Continue Trial" with the panel collapsed.
            this.RegisterInformation.Visibility = this.Status == LicenseStatus.Temporary ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Starts the vendor web address as a process.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.mapvendor.example");
        }
    }
}

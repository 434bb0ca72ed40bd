using System.ComponentModel;
using System.Windows.Controls;

namespace NorvoTix.MapKit.Wpf
{
    [DesignTimeVisible(false), ToolboxItem(false)]
    internal partial class LicenseAttributionView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseAttributionView"/> class.
        ///  </summary>
        public LicenseAttributionView()
        {
            // Loads the XAML, which creates the Information text block used to show the
            // attribution notice.
            this.InitializeComponent();
        }

        #endregion
    }
}

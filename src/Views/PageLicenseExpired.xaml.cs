namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for PageLicenseExpired.xaml
    /// </summary>
    public partial class PageLicenseExpired
    {
        /// <summary>
        /// Code-behind only loads the XAML for this view.
        /// </summary>
        public PageLicenseExpired()
        {
            InitializeComponent();
        }
    }
}

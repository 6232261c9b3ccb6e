namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for PageLicense.xaml
    /// </summary>
    public partial class PageLicense
    {
        /// <summary>
        /// Code-behind only loads the XAML for this view.
        /// </summary>
        public PageLicense()
        {
            InitializeComponent();
        }
    }
}

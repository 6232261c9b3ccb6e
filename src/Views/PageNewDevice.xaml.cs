namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for PageNewDevice.xaml
    /// </summary>
    public partial class PageNewDevice
    {
        /// <summary>
        /// Code-behind only loads the XAML for this view.
        /// </summary>
        public PageNewDevice()
        {
            InitializeComponent();
        }
    }
}

namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for PageConnect.xaml
    /// </summary>
    public partial class PageConnect
    {
        /// <summary>
        /// Code-behind only loads the XAML for this view.
        /// </summary>
        public PageConnect()
        {
            InitializeComponent();
        }
    }
}

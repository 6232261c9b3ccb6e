namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for PageActivated.xaml
    /// </summary>
    public partial class PageActivated
    {
        /// <summary>
        /// Code-behind only loads the XAML for this view.
        /// </summary>
        public PageActivated()
        {
            InitializeComponent();
        }
    }
}

namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for PageServerSelection.xaml
    /// </summary>
    public partial class PageServerSelection
    {
        /// <summary>
        /// Code-behind only loads the XAML for this view.
        /// </summary>
        public PageServerSelection()
        {
            InitializeComponent();
        }
    }
}

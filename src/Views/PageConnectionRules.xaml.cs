namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for PageConnectionRules.xaml
    /// </summary>
    public partial class PageConnectionRules
    {
        /// <summary>
        /// Code-behind only loads the XAML for this view.
        /// </summary>
        public PageConnectionRules()
        {
            InitializeComponent();
        }
    }
}

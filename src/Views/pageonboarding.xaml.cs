namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for PageOnboarding.xaml
    /// </summary>
    public partial class PageOnboarding
    {
        /// <summary>
        /// Code-behind only loads the XAML for this view.
        /// </summary>
        public PageOnboarding()
        {
            InitializeComponent();
        }
    }
}

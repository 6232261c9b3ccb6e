namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for PageWelcome.xaml
    /// </summary>
    public partial class PageWelcome
    {
        public PageWelcome()
        {
            InitializeComponent();
        }
    }
}

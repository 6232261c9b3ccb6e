namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for PageSettings.xaml
    /// </summary>
    public partial class PageSettings
    {
        public PageSettings()
        {
            InitializeComponent();
        }
    }
}

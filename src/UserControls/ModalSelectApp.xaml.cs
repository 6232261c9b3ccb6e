using System.Windows.Controls;

namespace Draberia.UserControls
{
    /// <summary>
    /// Interaction logic for ModalSelectApp.xaml
    /// </summary>
    public partial class ModalSelectApp : UserControl
    {
        public ModalSelectApp()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace Draberia.UserControls
{
    /// <summary>
    /// Interaction logic for ModalSelectItem.xaml
    /// </summary>
    public partial class ModalSelectItem : UserControl
    {
        public ModalSelectItem()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the welcome tutorial dialog that does nothing beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Draberia.UserControls
{
    /// <summary>
    /// Interaction logic for ModalWelcomeTutorial.xaml
    /// </summary>
    public partial class ModalWelcomeTutorial : UserControl
    {
        public ModalWelcomeTutorial()
        {
            InitializeComponent();
        }
    }
}

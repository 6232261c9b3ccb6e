/*
 * Code-behind for the settings tutorial dialog; it only builds the control from its markup.
 */
using Draberia.Helpers;
using System.Windows;
using System.Windows.Controls;


namespace Draberia.UserControls
{
    /// <summary>
    /// Interaction logic for ModalSettingsTutorial.xaml
    /// </summary>
    public partial class ModalSettingsTutorial : UserControl
    {
        public ModalSettingsTutorial()
        {
            InitializeComponent();
        }
    }
}

/*
 * DNS dialog control that focuses its IP address text box whenever it renders.
 */
using Draberia.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Draberia.UserControls
{
    /// <summary>
    /// Interaction logic for ModalDns.xaml
    /// </summary>
    public partial class ModalDns : UserControl
    {
        public ModalDns()
        {
            InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Focusable is set first because Keyboard.Focus has no effect on an element that
            // cannot take focus.
            txtIpAddress.Focusable = true;
            Keyboard.Focus(txtIpAddress);
            base.OnRender(drawingContext);
        }
    }
}

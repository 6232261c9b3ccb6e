/*
 * IP address dialog control that focuses its address text box on every render.
 */
using Draberia.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Draberia.UserControls
{
    /// <summary>
    /// Interaction logic for ModalIpAddress.xaml
    /// </summary>
    public partial class ModalIpAddress : UserControl
    {
        public ModalIpAddress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This runs on each render pass, not once on load, so a re-render takes focus back from
        /// other controls.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            txtIpAddress.Focusable = true;
            Keyboard.Focus(txtIpAddress);
            base.OnRender(drawingContext);
        }
    }
}

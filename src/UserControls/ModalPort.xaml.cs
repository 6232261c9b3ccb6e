/*
 * Port dialog control that gives its port number text box keyboard focus on every render.
 */
using Draberia.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Draberia.UserControls
{
    /// <summary>
    /// Interaction logic for ModalPort.xaml
    /// </summary>
    public partial class ModalPort : UserControl
    {
        public ModalPort()
        {
            InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The box must be focusable first, or Keyboard.Focus would not move focus to it.
            txtPortNumber.Focusable = true;
            Keyboard.Focus(txtPortNumber);
            base.OnRender(drawingContext);
        }
    }
}

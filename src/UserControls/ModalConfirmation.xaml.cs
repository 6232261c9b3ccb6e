/*
 * Confirmation dialog control that moves keyboard focus to its continue button whenever it
 * renders.
 */
using Draberia.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Draberia.UserControls
{
    /// <summary>
    /// Interaction logic for ModalConfirmation.xaml
    /// </summary>
    public partial class ModalConfirmation : UserControl
    {
        public ModalConfirmation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OnRender runs on each render pass, so focus returns to the button after any re-render.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            ContinueButton.Focusable = true;
            Keyboard.Focus(ContinueButton);
            base.OnRender(drawingContext);
        }
    }
}

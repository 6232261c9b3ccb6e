/*
 * Error dialog control that gives its OK button keyboard focus on each render.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Draberia.UserControls
{
    /// <summary>
    /// Interaction logic for ModalError.xaml
    /// </summary>
    public partial class ModalError : UserControl
    {
        public ModalError()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each re-render repeats this and takes focus back from whatever held it.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            okButton.Focusable = true;
            Keyboard.Focus(okButton);
            base.OnRender(drawingContext);
        }
    }
}

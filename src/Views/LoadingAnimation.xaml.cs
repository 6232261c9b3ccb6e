/*
 * Spins the RotateStoryboard resource while the control is visible and stops it when hidden. If
 * that resource is not found when the control is built, visibility changes do nothing.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace Draberia.Views
{
    public partial class LoadingAnimation
    {
        private Storyboard _storyBoard;

        public LoadingAnimation()
        {
            InitializeComponent();
            _storyBoard = TryFindResource("RotateStoryboard") as Storyboard;
            IsVisibleChanged += VisibilityChanged;
        }

        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_storyBoard is null)
            {
                return;
            }

            // IsVisible is true only when the control and all its ancestors are shown.
            if (e.NewValue is bool b && b)
            {
                _storyBoard.Begin();
                _storyBoard.Resume();
            }
            else
            {
                _storyBoard.Stop();
            }
        }
    }
}

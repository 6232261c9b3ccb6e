namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The finalizer is empty and holds no cleanup.
        /// </summary>
        ~MainWindow()
        {
        }
    }
}

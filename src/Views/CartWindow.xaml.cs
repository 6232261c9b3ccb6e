/*
 * Shows a web page in a WebBrowser control and reports when the window closes. The constructor
 * navigates to the given URL. After each navigation the embedded browser is put into silent mode
 * through reflection. Once a load completes, the loading placeholder is collapsed and the browser
 * is shown. Closing the window publishes CloseCartRequested on the shared event aggregator.
 */
using System.Reflection;
using Draberia.Events;
using Draberia.Interfaces;
using FontStyle = System.Windows.FontStyle;

namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for CartWindow.xaml
    /// </summary>
    public partial class CartWindow
    {
        private readonly IEventAggregator _eventAggregator;

        public CartWindow(string url, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            InitializeComponent();
            wb.Navigate(url);

            wb.Navigated += WebBrowserNavigated;
            wb.LoadCompleted += WebBrowserLoadCompleted;
        }

        private void WebBrowserNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            var wb = sender as System.Windows.Controls.WebBrowser;
            if (wb != null)
            {
                try
                {
                    // Hide script errors 
                    FieldInfo fiComWebBrowser = typeof(System.Windows.Controls.WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
                    // The WPF control keeps its COM browser in this private field; if the field or
                    // its value is missing, the method returns and the browser is left as it was.
                    if (fiComWebBrowser == null)
                        return;

                    object objComWebBrowser = fiComWebBrowser.GetValue(wb);
                    if (objComWebBrowser == null)
                        return;

                    // Silent is set to true by a late-bound call on the COM object; any exception
                    // from these reflection steps is swallowed by the empty catch.
                    objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { true });
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Shows the page once it has loaded, in place of the loading animation.
        /// </summary>
        private void WebBrowserLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            loading.Visibility = System.Windows.Visibility.Collapsed;
            wb.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Closing the cart starts the licence recheck (WindowService.OnCloseCartRequested).
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // Published after base.OnClosed, so subscribers run once the window has already
            // closed.
            _eventAggregator.Publish(new CloseCartRequested());
        }
    }
}

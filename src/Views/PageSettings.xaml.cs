using System;
using System.Windows;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;

namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for PageSettings.xaml
    /// </summary>
    public partial class PageSettings
    {
        private IEventAggregator _eventAggregator;
        private Guid _scrollNetworkTabRequestedToken;

        public PageSettings()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// The aggregator comes with the view model, so the scroll request is subscribed when the
        /// DataContext is set, and dropped when it changes or the view leaves the tree.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _eventAggregator?.Unsubscribe(_scrollNetworkTabRequestedToken);
            _eventAggregator = (e.NewValue as IPageSettingsViewModel)?.EventAggregator;
            if (_eventAggregator != null)
            {
                _scrollNetworkTabRequestedToken = _eventAggregator.Subscribe<ScrollNetworkTabRequested>(OnScrollNetworkTabRequested);
            }
        }

        private void OnScrollNetworkTabRequested(ScrollNetworkTabRequested obj)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (obj.Direction == ScrollDirection.Down)
                {
                    NetworkScrollViewer.ScrollToBottom();
                }
                else
                {
                    NetworkScrollViewer.ScrollToTop();
                }
            }));
        }
    }
}

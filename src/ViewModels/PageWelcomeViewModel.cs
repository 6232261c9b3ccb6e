/*
 * Welcome page model that publishes a page change to onboarding three seconds after it is built.
 * The timer fires once and is disposed after it fires.
 */
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using System.Timers;

namespace Draberia.ViewModels
{
    internal class PageWelcomeViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private Timer _timer;

        internal PageWelcomeViewModel(IEventAggregator eventsAggregator)
        {
            _eventAggregator = eventsAggregator;
            
            StartTimer();
        }

        private void StartTimer()
        {
            _timer = new Timer(3000);
            _timer.AutoReset = false;
            // The Elapsed handler runs on a thread-pool thread, so the page change is published
            // from there and not from the UI thread.
            _timer.Elapsed += (sender, e) => NavigateToOnboarding();
            _timer.Start();
        }

        private void NavigateToOnboarding()
        {
            _timer.Stop();
            _timer.Dispose();
            _eventAggregator.Publish(new PageChanged(PageType.Onboarding));
        }
    }
}

/*
 * Unit tests that drive LicensingService through a FakeLicenseController and check the answers it
 * derives from the fake's string fields, check that EventAggregator delivers one message to
 * subscribers of several base types, and check TranslationService lookups. The keystone tests
 * subscribe to KeystoneCheckCompleted before starting the check and then watch a flag. Translation
 * tests switch the static language only through InLanguage, which sets en-US and the saved thread
 * culture again afterwards so later tests are not affected.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Draberia.Common;
using Draberia.Events;
using Draberia.Services;
using Draberia.Vpn.Interop;
using Serilog.Core;
using Xunit;

// The language (TranslationService) and the thread culture are process-wide: test classes that
// switch them must not run beside the others.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Draberia.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Without an aggregator the service gets its own EventAggregator with no subscribers,
        /// which suits tests that only read derived values; Logger.None discards log output.
        /// </summary>
        private static LicensingService Licensing(FakeLicenseController controller, EventAggregator aggregator = null)
        {
            return new LicensingService(Logger.None, aggregator ?? new EventAggregator(), controller);
        }

        [Fact]
        public async Task KeystoneCheckChecksAndPublishesCompleted()
        {
            var aggregator = new EventAggregator();
            var controller = new FakeLicenseController { EntitlementEndDate = "2030-01-01" };
            var completed = false;
            // Subscribing before the check starts means a completion published early is still
            // seen.
            aggregator.Subscribe<KeystoneCheckCompleted>(_ => completed = true);

            // The call is not awaited; completion is observed only through the published event.
            Licensing(controller, aggregator).KeystoneCheckAsync();

            // The worker sleeps 3 s after Check before it completes.
            for (var waited = 0; !completed && waited < 10000; waited += 100)
            {
                // Polling every 100 ms for up to 10 s leaves room for the worker's 3 s sleep, and
                // the loop stops as soon as the flag is set.
                await Task.Delay(100);
            }
            Assert.True(completed);
            // Exactly one Check on the fake shows that a dated license led to a real check.
            Assert.Equal(1, controller.Checks);
        }

        [Fact]
        public async Task KeystoneCheckSkipsAPerpetualLicense()
        {
            var aggregator = new EventAggregator();
            var controller = new FakeLicenseController { EntitlementEndDate = "" };
            var completed = false;
            aggregator.Subscribe<KeystoneCheckCompleted>(_ => completed = true);

            Licensing(controller, aggregator).KeystoneCheckAsync();

            // A skipped check publishes nothing, so the test can only wait a fixed time and
            // confirm that no event arrived.
            await Task.Delay(500);
            Assert.False(completed);
            Assert.Equal(0, controller.Checks);
        }

        [Fact]
        public void AggregatorHandsAValueTypeMessageToABaseTypeSubscriber()
        {
            var aggregator = new EventAggregator();
            var received = new System.Collections.Generic.List<object>();
            aggregator.Subscribe<object>(received.Add);
            aggregator.Subscribe<IComparable>(received.Add);

            // The boxed int 5 reaches both the object and the IComparable subscriber, so the list
            // holds it twice.
            aggregator.Publish(5);

            Assert.Equal(new object[] { 5, 5 }, received);
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("", true)]
        [InlineData("  ", true)]
        [InlineData("2030-01-01", false)]
        public void PerpetualWhenNoEndDate(string endDate, bool expected)
        {
            // Null, empty and whitespace-only end dates all count as perpetual.
            Assert.Equal(expected, Licensing(new FakeLicenseController { EntitlementEndDate = endDate }).IsPerpetualLicense());
        }

        [Theory]
        [InlineData(90, 2)]
        [InlineData(-30, 0)]
        public void MinutesSinceLastCheckRoundUp(int secondsAgo, int expected)
        {
            // The timestamp is written in the current culture, which is the form the fake hands to
            // the service.
            var lastContact = DateTime.Now.AddSeconds(-secondsAgo).ToString(CultureInfo.CurrentCulture);

            // Example: 90 s is 1.5 minutes, which rounds up to 2, while a date 30 s in the future
            // gives 0 rather than a negative count.
            Assert.Equal(expected, Licensing(new FakeLicenseController { LastContactDate = lastContact }).MinutesSinceLastKeystoneCheck());
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("not a date")]
        public void MinutesSinceLastCheckIsADayWithoutADate(string lastContact)
        {
            // A missing or unparsable last contact date reports 1440 minutes, which is one full
            // day.
            Assert.Equal(1440, Licensing(new FakeLicenseController { LastContactDate = lastContact }).MinutesSinceLastKeystoneCheck());
        }

        [Theory]
        [InlineData("failed", true)]
        [InlineData("FAILED", false)]
        [InlineData("", false)]
        public void EnhancedAutoRenewFailedOnlyOnLowerCaseFailed(string value, bool expected)
        {
            // Matching is case-sensitive, so only the lowercase "failed" counts.
            Assert.Equal(expected, Licensing(new FakeLicenseController { EntitlementEnhancedAutoRenew = value }).IsEnhancedAutoRenewFailed());
        }

        /// <summary>
        /// TranslationService is static: the language and the thread culture are put back.
        /// </summary>
        private static T InLanguage<T>(string code, Func<T> read)
        {
            // The culture is saved so the finally block can put it back whatever the language
            // switch did to it.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                TranslationService.LanguageCode = code;
                return read();
            }
            finally
            {
                // This runs even if read throws, so later tests start in English.
                TranslationService.LanguageCode = "en-US";
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("Connect", "Verbinden")]
        [InlineData("Open", "Öffnen")]
        [InlineData("BuyNow", "Buy now")]
        [InlineData("NoSuchKey", null)]
        public void GermanFromTheEmbeddedIniFallsBackToEnglish(string key, string expected)
        {
            // A key missing from the German data falls back to English ("BuyNow"), and a key that
            // is unknown everywhere gives null.
            Assert.Equal(expected, InLanguage("de-DE", () => TranslationService.GetValue(key)));
        }

        [Fact]
        public void UnsupportedLanguageCodeIsIgnored()
        {
            // An unsupported code leaves LanguageCode at en-US, so lookups stay English.
            Assert.Equal("en-US Connect", InLanguage("xx-XX", () => TranslationService.LanguageCode + " " + TranslationService.GetValue("Connect")));
        }
    }
}

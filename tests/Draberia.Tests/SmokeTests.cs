using Draberia.Common;
using Draberia.Services;
using Draberia.Vpn.Interop;
using Xunit;

namespace Draberia.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs()
        {
            var aggregator = new EventAggregator();
            string got = null;
            aggregator.Subscribe<string>(s => got = s);
            aggregator.Publish("x");
            Assert.Equal("x", got);
            Assert.NotNull(TranslationService.GetValue("Connect"));
        }
    }
}

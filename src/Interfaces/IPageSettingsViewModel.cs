/*
 * Contract for settings view models that expose their event aggregator.
 */
namespace Draberia.Interfaces
{
    public interface IPageSettingsViewModel
    {
        IEventAggregator EventAggregator { get; }
    }
}

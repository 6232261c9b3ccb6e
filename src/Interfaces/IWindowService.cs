namespace Draberia.Interfaces
{
    /// <summary>
    /// Owns the main and cart windows; it works through the events it subscribes to.
    /// </summary>
    public interface IWindowService
    {
    }
}

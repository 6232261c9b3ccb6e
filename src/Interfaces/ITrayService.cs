/*
 * Declares creating and disposing a tray item; the interface does not extend IDisposable, so using
 * blocks cannot call Dispose.
 */
namespace Draberia.Interfaces
{
	public interface ITrayService
	{
		void Create();
		void Dispose();
	}
}

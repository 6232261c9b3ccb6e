/*
 * Contract for a modal holding an IsOk flag that can be read and set.
 */
namespace Draberia.Interfaces
{
    public interface IModal
    {
        bool IsOk { get; set; }
    }
}

namespace Draberia.Interfaces
{
    /// <summary>
    /// The main window's DataContext: the page and the modal shown in it.
    /// </summary>
    public interface IMainWindowViewModel
    {
    }
}

namespace Galsarel.App.UserManager
{
    /// <summary>
    /// Closes the app; each head implements it and registers it for DependencyService.
    /// </summary>
    public interface IShutdown
    {
        void Shutdown();
    }
}

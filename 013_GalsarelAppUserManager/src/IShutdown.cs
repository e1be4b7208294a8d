namespace Galsarel.App.UserManager
{
    /// <summary>
    /// Closes the app (the platform implements it; fetched through DependencyService).
    /// </summary>
    public interface IShutdown
    {
        void Shutdown();
    }
}

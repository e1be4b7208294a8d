namespace Galsarel.App.LibPages.Service
{
    /// <summary>
    /// New version info service
    /// </summary>
    public interface INewVersionInfoService
    {
        /// <summary>
        /// Show new version info
        /// </summary>
        void ShowNewVersionInfoPage();

        /// <summary>
        /// Hide new version info
        /// </summary>
        void HideNewVersionInfoPage();

        /// <summary>
        /// Opens the given address outside the app.
        /// </summary>
        void OpenUri(string uri);
    }
}

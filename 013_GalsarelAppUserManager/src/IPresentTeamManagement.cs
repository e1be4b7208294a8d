namespace Galsarel.App.UserManager
{
    /// <summary>
    /// The platform's team management data (fetched through DependencyService): cleared when the
    /// user's plants are read again.
    /// </summary>
    public interface IPresentTeamManagement
    {
        void ClearManagementData();
    }
}

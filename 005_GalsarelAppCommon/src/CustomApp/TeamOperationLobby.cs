using Xamarin.Forms;

namespace Galsarel.App.Common.CustomApp
{
    /// <summary>
    /// The page shown once a team invitation has been accepted, before the team's plants.
    /// </summary>
    public class TeamOperationLobby : ContentPage
    {
    }
}

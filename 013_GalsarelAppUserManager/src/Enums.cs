namespace Galsarel.App.UserManager
{
    /// <summary>
    /// Steps of the sign-in sequence: the form, the authentication, the next page.
    /// </summary>
    public enum enSequenceStep
    {
        Step1,
        Step2,
        Step3
    }

    /// <summary>
    /// Steps of the account creation: the data it starts from, the form, the creation.
    /// </summary>
    public enum enCreateUserSequenceStep
    {
        Step1,
        Step2,
        Step3
    }

    /// <summary>
    /// Steps of the profile update: the form, the update.
    /// </summary>
    public enum enUpdateUserSequenceStep
    {
        Step1,
        Step2
    }

    /// <summary>
    /// How the user left the login form.
    /// </summary>
    public enum enLoginStatus
    {
        Confirmed,
        CancelByUser
    }

    /// <summary>
    /// How the user left the settings form.
    /// </summary>
    public enum enSettingsStatus
    {
        Saved,
        CancelByUser
    }

    /// <summary>
    /// What the users page shows: the users and their invitations, or the plants to choose.
    /// </summary>
    public enum enUsersPageType
    {
        Users,
        SelectPlants
    }
}

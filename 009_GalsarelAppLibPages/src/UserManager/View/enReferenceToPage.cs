namespace Galsarel.App.LibPages
{
    /// <summary>
    /// The account page's entries (their number is the entry's command type).
    /// </summary>
    public enum enReferenceToPage
    {
        AccountInfoView,
        ChangePasswordView,
        ThirdPartiesAccessView
    }
}

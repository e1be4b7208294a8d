namespace Galsarel.App.LibPages.Wizard.ViewModels
{
    /// <summary>
    /// Edit program mode
    /// </summary>
    public enum EditProgramMode
    {
        /// <summary>
        /// How the program editor was left.
        /// </summary>
        OkMode,
        BackMode,
        DeleteProfileMode
    }
}

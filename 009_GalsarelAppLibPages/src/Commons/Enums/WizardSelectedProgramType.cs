namespace Galsarel.App.LibPages.Commons.Enums
{
    /// <summary>
    /// Describes the type of program in wizard
    /// </summary>
    public enum WizardSelectedProgramType
    {
        /// <summary>
        /// Daily or weekly program chosen in the wizard.
        /// </summary>
        Daily,
        Weekly,
    }
}

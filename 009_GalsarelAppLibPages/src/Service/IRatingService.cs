namespace Galsarel.App.LibPages.Service
{
    /// <summary>
    /// Rating service interface
    /// </summary>
    public interface IRatingService
    {
        /// <summary>
        /// Shows the rating page.
        /// </summary>
        void ShowRatingPage();

        /// <summary>
        /// Shows the rating page.
        /// </summary>
        /// <param name="daysDelay">The days delay.</param>
        void ShowRatingPage(int daysDelay);

        /// <summary>
        /// Hides the rating page.
        /// </summary>
        void HideRatingPage();
    }
}

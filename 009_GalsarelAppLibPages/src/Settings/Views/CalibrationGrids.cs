namespace Galsarel.App.LibPages.Settings.Views
{
    /// <summary>
    /// Describes the grid on calibration section
    /// </summary>
    public enum CalibrationGrids
    {
        /// <summary>
        /// Values are indexes of the grids shown for each calibration state.
        /// </summary>
        CalibrationOffGrid = 0,
        CalibrationInProgressGrid = 1,
        CalibrationOnGrid = 2
    }
}

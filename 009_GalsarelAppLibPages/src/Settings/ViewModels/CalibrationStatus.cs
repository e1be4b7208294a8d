namespace Galsarel.App.LibPages.Settings.ViewModels
{
    /// <summary>
    /// Progress of sensor calibration.
    /// </summary>
    public enum CalibrationStatus
    {
        /// <summary>
        /// Calibration has never been done
        /// </summary>
        CalibrationNotDone,

        /// <summary>
        /// Calibration is in progress
        /// </summary>
        CalibrationInProgress,

        /// <summary>
        /// Calibration is done
        /// </summary>
        CalibrationDone,

        /// <summary>
        /// 010's name: the calibration was reset (no calibration)
        /// </summary>
        NoCalibration = CalibrationNotDone
    }
}

namespace EvraVel;

/// <summary>
/// The explicit values must match the numbers the device reports.
/// </summary>
public enum DeviceCalibrationStatus : int
{
    CO2_CAL_DONE = 0,
    CO2_CAL_IN_PROGRESS = 1,
    CO2_CAL_END_REQUEST = 2,
    CO2_CAL_IN_ERROR_STATE = 3,
    /// <summary>
    /// Not reported by the device: the advertisement carried no status.
    /// </summary>
    NOT_CALIBRATED
}

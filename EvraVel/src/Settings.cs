using System;

namespace EvraVel
{
    /// <summary>
    /// The content of the settings file. A new instance holds no sensor and no readings.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// An empty string means no device.
        /// </summary>
        public string DeviceId { get; set; } = "";
        public string DeviceName { get; set; } = "";
        public RefreshInterval Interval { get; set; }
        public DeviceCalibrationStatus Calibration { get; set; }
        public float LastTemperature { get; set; } = float.NaN;
        public float LastHumidity { get; set; } = float.NaN;
        public float LastCo2 { get; set; } = float.NaN;
        public float LastPressure { get; set; } = float.NaN;
        public CO2LevelStatusColor LastCo2Color { get; set; }
        public int LastBattery { get; set; }
        public DateTime LastUpdated { get; set; } = DateTime.MinValue;
        public ColorScheme ColorScheme { get; set; }
        public TemperatureUnit TemperatureUnit { get; set; }
        public PressureUnit PressureUnit { get; set; }
    }
}

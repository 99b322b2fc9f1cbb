// Stand-in for Mono.Android (no Android workload here): Android.Bluetooth, Android.Locations,
// Android.Provider and Android.OS, only the members this app calls, over the simulated phone.
using Android.Content;

namespace Android.Bluetooth
{
    public class BluetoothAdapter
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        /// <summary>
        /// Never null here; Android gives null on a device without Bluetooth.
        /// </summary>
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled => SimulatedPhone.BluetoothOn;
    }

    public enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13
    }
}

namespace Android.Locations
{
    public class LocationManager
    {
        public const string ModeChangedAction = "android.location.MODE_CHANGED";

        public static LocationManager FromContext(Context context) => new LocationManager();

        /// <summary>
        /// Answers at any SdkInt in this stub, while Android has this property only from API 28 on.
        /// </summary>
        public bool IsLocationEnabled => SimulatedPhone.LocationOn;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        public static class Secure
        {
            public const string LocationMode = "location_mode";

            /// <summary>
            /// Only the location mode is kept: high accuracy while location is on.
            /// </summary>
            public static int GetInt(ContentResolver resolver, string name)
            {
                if (name != LocationMode)
                    throw new System.ArgumentException("No such setting: " + name);
                return (int)(SimulatedPhone.LocationOn ? SecurityLocationMode.HighAccuracy : SecurityLocationMode.Off);
            }
        }
    }

    public enum SecurityLocationMode
    {
        Off = 0,
        SensorsOnly = 1,
        BatterySaving = 2,
        HighAccuracy = 3
    }
}

namespace Android.OS
{
    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => SimulatedPhone.SdkInt;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        P = 28,
        Q = 29,
        R = 30
    }

    public class Bundle
    {
    }
}

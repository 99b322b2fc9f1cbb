// Stand-in for the phone itself (no Android here): the state that the Android stand-ins read and
// change. Not an Android type; the phone program and the tests drive it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Xamarin.Essentials;

namespace Android
{
    public static class SimulatedPhone
    {
        public static bool BluetoothOn { get; private set; }
        public static bool LocationOn { get; private set; }
        public static BuildVersionCodes SdkInt { get; set; }
        /// <summary>
        /// The runtime permissions the user has granted the app.
        /// </summary>
        public static HashSet<string> Granted { get; } = new HashSet<string>();
        /// <summary>
        /// How the user answers the app's next permission requests.
        /// </summary>
        public static bool UserAllows { get; set; }
        /// <summary>
        /// The activities started for the app, such as a settings screen, newest last.
        /// </summary>
        public static List<Intent> StartedActivities { get; } = new List<Intent>();
        /// <summary>
        /// The screen's width and height; the activity in front lays its content out at it.
        /// </summary>
        public static (double Width, double Height) Screen { get; set; }
        internal static List<(BroadcastReceiver receiver, IntentFilter filter)> Receivers { get; } = new List<(BroadcastReceiver, IntentFilter)>();

        static SimulatedPhone() => Reset();

        /// <summary>
        /// A phone as new: radios on, Android 10, nothing granted yet, a user who allows.
        /// </summary>
        public static void Reset()
        {
            BluetoothOn = true;
            LocationOn = true;
            SdkInt = BuildVersionCodes.Q;
            Screen = (400, 800);
            Granted.Clear();
            UserAllows = true;
            StartedActivities.Clear();
        }

        /// <summary>
        /// Starts an activity as Android does when the app is launched: create, start, resume,
        /// on the main thread.
        /// </summary>
        public static async Task<Android.App.Activity> Launch(Type activityType)
        {
            var activity = (Android.App.Activity)Activator.CreateInstance(activityType);
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });
            return activity;
        }

        /// <summary>
        /// The app goes to the background: its activity pauses and stops.
        /// </summary>
        public static Task Sleep(Android.App.Activity activity) => MainThread.InvokeOnMainThreadAsync(() =>
        {
            activity.PerformPause();
            activity.PerformStop();
        });

        /// <summary>
        /// The app comes back: its activity starts and resumes.
        /// </summary>
        public static Task Resume(Android.App.Activity activity) => MainThread.InvokeOnMainThreadAsync(() =>
        {
            activity.PerformStart();
            activity.PerformResume();
        });

        public static void SwitchBluetooth(bool on)
        {
            BluetoothOn = on;
            Broadcast(new Intent(BluetoothAdapter.ActionStateChanged).PutExtra(BluetoothAdapter.ExtraState, (int)(on ? State.On : State.Off)));
        }

        public static void SwitchLocation(bool on)
        {
            LocationOn = on;
            Broadcast(new Intent(LocationManager.ModeChangedAction));
        }

        /// <summary>
        /// The user grants or revokes the app's permissions in the system settings, and answers
        /// its next requests the same way.
        /// </summary>
        public static void SetPermissions(bool allow, IEnumerable<string> permissions)
        {
            UserAllows = allow;
            foreach (var permission in permissions)
            {
                if (allow)
                    Granted.Add(permission);
                else
                    Granted.Remove(permission);
            }
        }

        /// <summary>
        /// The system asks the user, then hands the answer to the activity on the main thread.
        /// </summary>
        internal static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            if (UserAllows)
                Granted.UnionWith(permissions);
            var results = System.Array.ConvertAll(permissions, p => Granted.Contains(p) ? Permission.Granted : Permission.Denied);
            MainThread.BeginInvokeOnMainThread(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        /// <summary>
        /// Delivers a broadcast to each receiver registered for its action, on the main thread.
        /// </summary>
        internal static void Broadcast(Intent intent)
        {
            foreach (var (receiver, filter) in Receivers.ToArray())
            {
                if (filter.Action == intent.Action)
                    MainThread.BeginInvokeOnMainThread(() => receiver.OnReceive(Android.App.Application.Context, intent));
            }
        }
    }
}

// Stand-in for Mono.Android (no Android workload here): Android.Content, Android.Content.PM,
// Android.Net and Android.Manifest, only the members this app calls, over the simulated phone.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public class Context
    {
        /// <summary>
        /// A fixed name in this stub; on Android the package name comes from the installed app.
        /// </summary>
        public string PackageName => "com.evravel.display";

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => SimulatedPhone.Receivers.Add((receiver, filter));

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            // As on Android, a receiver that is not registered is an error.
            if (SimulatedPhone.Receivers.RemoveAll(r => r.receiver == receiver) == 0)
                throw new ArgumentException("Receiver not registered: " + receiver);
        }

        /// <summary>
        /// Only records the intent for the phone program to print; Android would start the
        /// activity.
        /// </summary>
        public void StartActivity(Intent intent) => SimulatedPhone.StartedActivities.Add(intent);
    }

    public class ContentResolver
    {
    }

    public class Intent
    {
        /// <summary>
        /// Extras here hold ints only, while an Android Intent keeps extras of many types.
        /// </summary>
        private readonly Dictionary<string, int> extras = new Dictionary<string, int>();

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var value) ? value : defaultValue;

        public override string ToString() => Data == null ? Action : Action + " " + Data;
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class IntentFilter
    {
        public IntentFilter(string action) => Action = action;

        public string Action { get; }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string text;

        private Uri(string text) => this.text = text;

        public static Uri Parse(string text) => new Uri(text);

        public override string ToString() => text;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Bluetooth = "android.permission.BLUETOOTH";
        }
    }
}

// Stand-in for Mono.Android (no Android workload here): Android.App, only the members this app
// calls. The Perform* methods are how the phone, as Android's system, drives an activity.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Application : Context
    {
        /// <summary>
        /// The one application context of the app's process.
        /// </summary>
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void RequestPermissions(string[] permissions, int requestCode) => SimulatedPhone.RequestPermissions(this, permissions, requestCode);

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
    }

    /// <summary>
    /// Marks an activity; the one with MainLauncher is started when the app is launched.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }
}

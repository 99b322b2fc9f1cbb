// Stand-in for Xamarin.Essentials: the served package loads here only as a reference assembly whose
// platform members throw. Only the members this app calls, over the simulated phone.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The phone's one main thread: a queue of work run in order, as Android's looper does.
    /// The Forms platform stand-in dispatches to it too.
    /// </summary>
    public static class MainThread
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static readonly Thread thread = StartThread();

        private static Thread StartThread()
        {
            var main = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        // An app would crash here; the phone reports it and goes on.
                        Console.Error.WriteLine("Unhandled on the main thread: " + e);
                    }
                }
            }) { IsBackground = true, Name = "main" };
            main.Start();
            return main;
        }

        public static bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>
        /// Queues the action behind the work already waiting, even on the main thread.
        /// </summary>
        internal static void Post(Action action) => queue.Add(action);

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                queue.Add(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// Continuations of work started on the main thread come back to it.
        /// </summary>
        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => InvokeOnMainThreadAsync(() => d(state)).Wait();
        }
    }

    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static Version Version => new Version(10, 0);
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Platform
    {
        private static readonly ConcurrentDictionary<int, TaskCompletionSource<Permission[]>> requests = new ConcurrentDictionary<int, TaskCompletionSource<Permission[]>>();
        private static int lastRequestCode;

        public static Context AppContext => Application.Context;

        internal static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        /// <summary>
        /// The activity hands on the user's answer, which completes the request it belongs to.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requests.TryRemove(requestCode, out var request))
                request.TrySetResult(grantResults);
        }

        internal static Task<Permission[]> RequestPermissions(string[] permissions)
        {
            var requestCode = Interlocked.Increment(ref lastRequestCode);
            var request = requests[requestCode] = new TaskCompletionSource<Permission[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            CurrentActivity.RequestPermissions(permissions, requestCode);
            return request.Task;
        }
    }

    public static class Permissions
    {
        /// <summary>
        /// A permission made of Android permissions; only the runtime ones are checked against
        /// the phone's grants and asked for.
        /// </summary>
        public abstract class BasePlatformPermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];

            private string[] RuntimePermissions => RequiredPermissions.Where(p => p.isRuntime).Select(p => p.androidPermission).ToArray();

            public virtual Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(RuntimePermissions.All(Android.SimulatedPhone.Granted.Contains) ? PermissionStatus.Granted : PermissionStatus.Denied);

            public virtual async Task<PermissionStatus> RequestAsync()
            {
                if (await CheckStatusAsync() == PermissionStatus.Granted)
                    return PermissionStatus.Granted;
                var results = await Platform.RequestPermissions(RuntimePermissions);
                return results.All(r => r == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
        }
    }
}

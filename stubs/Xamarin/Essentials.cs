// Stand-in for Xamarin.Essentials: the served package loads here only as a reference assembly whose
// platform members throw. Only the members this app calls, over the simulated phone.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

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

        public static Version Version => new Version(11, 0);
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
}

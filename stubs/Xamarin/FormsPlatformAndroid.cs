// Stand-in for Xamarin.Forms.Platform.Android (no Android workload here): Forms.Init with the
// platform services Forms asks for, FormsAppCompatActivity and Color.ToAndroid. Nothing is drawn:
// the phone program reads the page's elements instead.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.Register<SystemResourcesProvider>();
        }

        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !MainThread.IsMainThread;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

            public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

            /// <summary>
            /// Runs the callback on the main thread after each interval while it returns true; a
            /// negative interval runs it at once, as Android's handler does.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                var delay = interval < TimeSpan.Zero ? TimeSpan.Zero : interval;
                Timer timer = null;
                timer = new Timer(_ => MainThread.Post(() =>
                {
                    if (callback())
                        timer.Change(delay, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }), null, delay, Timeout.InfiniteTimeSpan);
            }

            /// <summary>
            /// Android's text sizes in scaled pixels.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Body => 16,
                NamedSize.Caption => 12,
                NamedSize.Header => 96,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                _ => 14
            };

            public Color GetNamedColor(string name) => Color.Default;

            public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            /// <summary>
            /// Nothing is drawn, so a view asks for no room of its own.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color((byte)(color.A * 255), (byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255));
    }

    /// <summary>
    /// Shows the application's main page and tells it of the activity's lifecycle: the first
    /// start starts it, a stop puts it to sleep, a later start resumes it.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private bool started;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            application.MainPage.SendAppearing();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (started)
                application.SendResume();
            else
                application.SendStart();
            started = true;
        }

        /// <summary>
        /// The window lays the page out at the screen's size and gives it focus; it loses focus
        /// on pause.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            var page = application.MainPage;
            page.Layout(new Rectangle(0, 0, global::Android.SimulatedPhone.Screen.Width, global::Android.SimulatedPhone.Screen.Height));
            ((IVisualElementController)page).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        protected override void OnPause()
        {
            base.OnPause();
            ((IVisualElementController)application.MainPage).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        protected override void OnStop()
        {
            base.OnStop();
            application.SendSleep();
        }
    }
}

/*
 * Android's launcher activity for the app. On creation it initialises Xamarin.Essentials, the
 * current-activity plugin and Xamarin.Forms with this activity and bundle, registers the
 * Bluetooth, permission and status-bar services with DependencyService, and then loads the shared
 * App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace EvraVel.Droid
{
    [Activity(Label = "EvraVel", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            DependencyService.Register<BluetoothService>();
            DependencyService.Register<BluetoothPermission>();
            DependencyService.Register<StatusBarStyleManager>();
            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Xamarin.Essentials gets the permission answers first, so that its own pending
            // requests can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}

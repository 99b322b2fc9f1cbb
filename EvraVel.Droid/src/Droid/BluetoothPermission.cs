/*
 * Declares the Android permissions that Bluetooth scanning needs, and opens this app's system
 * settings page, for example after the user has refused a permission.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;
using Android.Net;

namespace EvraVel.Droid
{
    using Settings = Android.Provider.Settings;

    public class BluetoothPermission : BasePlatformPermission, IBluetoothPermission
    {
        /// <summary>
        /// Both location permissions are requested at run time. Bluetooth is flagged as not
        /// runtime, so it only needs to be declared in the manifest.
        /// </summary>
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
          => new List<(string androidPermission, bool isRuntime)>
            {
                (Android.Manifest.Permission.AccessCoarseLocation, true),
                (Android.Manifest.Permission.AccessFineLocation, true),
                (Android.Manifest.Permission.Bluetooth, false)
            }.ToArray();

        public override Task<PermissionStatus> CheckStatusAsync()
        { 
            return base.CheckStatusAsync();
        }

        /// <summary>
        /// Open application settings
        /// </summary>
        public void OpenAppSettings()
        {
            // The "package:" URI picks this app's details page. NewTask is needed because the
            // activity is started from the application context, not from an activity.
            var intent = new Intent(Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Application.Context.PackageName));
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}

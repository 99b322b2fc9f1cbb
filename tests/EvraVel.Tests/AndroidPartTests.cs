/*
 * Tests the app's Android layer on SimulatedPhone. It covers reading advertisements, discovering
 * and reading sensors through BluetoothService, following the phone's Bluetooth and location
 * switches, and styling the window's status and navigation bars through StatusBarStyleManager. The
 * constructor resets SimulatedPhone and puts a new Activity in CrossCurrentActivity before each
 * test, so an earlier test's switches and SDK level don't carry over. Where the code under test
 * may post work to the main thread, the test then waits on an empty InvokeOnMainThreadAsync. The
 * main thread runs its queue in order, so that action ends only after everything queued before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Android;
using Android.App;
using Android.OS;
using Android.Views;
using EvraVel.Droid;
using Plugin.BluetoothLE;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xunit;
using static EvraVel.Tests.RunningApp;

namespace EvraVel.Tests
{
    public class AndroidPartTests
    {
        public AndroidPartTests()
        {
            // Reset comes first, so each test starts from the phone's default state whatever the
            // last test switched. Show later reads the Window of the Activity set here.
            SimulatedPhone.Reset();
            CrossCurrentActivity.Current.Activity = new Activity();
        }

        /// <summary>
        /// ScanExtra's timer fires at time zero with every sensor in range, so Take(1) gets the
        /// first advertisement without waiting out the one-second interval. Wait blocks the test
        /// thread until it arrives.
        /// </summary>
        private static IScanResult Advertised(SimulatedSensor sensor)
        {
            Around(sensor);
            return CrossBleAdapter.Current.ScanExtra().Take(1).Wait();
        }

        /// <summary>
        /// The first row passes the check and a record opening 0x4C 0x00 fails it. A single byte is
        /// too short for a two-byte id and fails without throwing.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0x02, 0x07 }, true)]
        [InlineData(new byte[] { 0x4C, 0x00, 0, 0, 0, 0, 0 }, false)]
        [InlineData(new byte[] { 0x02 }, false)]
        public void ManufacturerIdComesFromTheFirstTwoBytes(byte[] data, bool draroro)
        {
            // The with expression replaces only ManufacturerData and keeps the id, name and
            // characteristics that Sensor built.
            var sensor = Sensor(1, "Office", null) with { ManufacturerData = data };
            Assert.Equal(draroro, Advertised(sensor).IsGARVERENDevice());
        }

        /// <summary>
        /// Only a trailing DFU is dropped. OfficeDFU becomes Office, while DFU at the front stays
        /// as it is.
        /// </summary>
        [Theory]
        [InlineData("OfficeDFU", "Office")]
        [InlineData("DFU Office", "DFU Office")]
        public void RealNameDropsOnlyATrailingDFU(string name, string real)
        {
            Assert.Equal(real, Advertised(Sensor(1, name, null)).Device.RealName());
        }

        [Fact]
        public void DiscoverDevicesGivesEachDraroroSensorOnce()
        {
            // Sensors 1 and 2 qualify. Sensor 3 carries manufacturer 76 and is left out, and
            // sensor 4 is out of range, so it never advertises. Ticks at 0, 1 and 2 seconds
            // advertise sensors 1 and 2 three times each before the 2.5-second token ends the
            // scan, yet each must appear once.
            Around(Sensor(1, "OfficeDFU", null), Sensor(2, "Hall", null), Sensor(3, "Phone", null, manufacturer: 76), Sensor(4, "Away", null, outOfRange: true));
            var found = new BluetoothService().DiscoverDevices(Constants.DRARORO_SERVICE, new CancellationTokenSource(2500).Token).Result;
            // Ordering by name keeps the check independent of the order in which advertisements
            // arrive. Sensor 1 must be listed without its DFU.
            Assert.Equal(new[] { (Id(2), "Hall"), (Id(1), "Office") }, found.Select(d => (d.DeviceID, d.Name)).OrderBy(d => d.Name));
        }

        [Fact]
        public void DiscoverDevicesEndsAfterTheScanDurationThoughSensorsKeepAdvertising()
        {
            Around(Sensor(1, "Office", null));
            // The token never cancels, so the scan must end by itself within ScanDuration plus
            // three seconds, even though the sensor keeps advertising every second.
            var scan = new BluetoothService().DiscoverDevices(Constants.DRARORO_SERVICE, CancellationToken.None);
            Assert.True(scan.Wait(Constants.ScanDuration + TimeSpan.FromSeconds(3)));
            Assert.Equal("Office", scan.Result.Single().Name);
        }

        [Fact]
        public void ReadCharacteristicGivesBytesRefusalOrNothing()
        {
            var packet = SharedPartTests.Packet(650, 450, 10132, 45, 80, 0x01, 60, 0);
            // One packet serves all three sensors. Sensor 1 can be read, sensor 2 has a null
            // characteristic that refuses reads, and sensor 3 is out of range.
            Around(Sensor(1, "Office", packet), Sensor(2, "Locked", null), Sensor(3, "Away", packet, outOfRange: true));
            var service = new BluetoothService();
            byte[] Read(int n) => service.ReadCharacteristic(Id(n), Constants.DRARORO_SERVICE, Constants.DRARORO_OPEN_MEASUREMENTS, CancellationToken.None).Result;

            Assert.Equal(packet, Read(1));
            // The adapter's BleException "Read failed: ReadNotPermitted" must reach the caller as
            // ReadNotPermittedException, wrapped in the task's AggregateException.
            Assert.IsType<ReadNotPermittedException>(Assert.Throws<AggregateException>(() => Read(2)).InnerException);
            // An unreachable sensor gives null rather than an exception.
            Assert.Null(Read(3));
            SimulatedPhone.SwitchBluetooth(false);
            // With Bluetooth off, the same read that succeeded above fails as
            // BluetoothDisabledException.
            Assert.IsType<BluetoothDisabledException>(Assert.Throws<AggregateException>(() => Read(1)).InnerException);
        }

        [Fact]
        public void StateFollowsThePhoneAndReachesTheHandler()
        {
            var service = new BluetoothService();
            var seen = new List<(SysService, bool)>();
            EventHandler<SettingsEventArgs> handler = (s, e) => seen.Add((e.Service, e.IsEnabled));
            service.RegisterStateHandler(handler);
            try
            {
                // The switches are flipped on the main thread. The empty call after them waits out
                // anything those switches queued there before seen is checked.
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    SimulatedPhone.SwitchBluetooth(false);
                    SimulatedPhone.SwitchLocation(false);
                }).Wait();
                MainThread.InvokeOnMainThreadAsync(() => { }).Wait();
                Assert.Equal(new[] { (SysService.Bluetooth, false), (SysService.Location, false) }, seen);
                Assert.False(service.IsEnabled(SysService.Bluetooth) || service.IsEnabled(SysService.Location));
                // At SDK level M, IsEnabled must report location as on right after the switch,
                // with no wait on the main thread.
                SimulatedPhone.SdkInt = BuildVersionCodes.M;
                SimulatedPhone.SwitchLocation(true);
                Assert.True(service.IsEnabled(SysService.Location));
            }
            finally
            {
                // Unregistering in finally stops the handler from collecting later switches, even
                // if an assertion fails.
                service.UnRegisterStateHandler(handler);
            }
        }

        /// <summary>
        /// From R on, the light-icon flag sits in the InsetsController's appearance, and below R in
        /// the decor view's SystemUiVisibility. In both cases a set flag means dark icons: white
        /// gives dark icons and black gives light ones.
        /// </summary>
        [Theory]
        [InlineData(BuildVersionCodes.R, true)]
        [InlineData(BuildVersionCodes.Q, false)]
        public void StatusBarColourAndIconsReachTheWindow(BuildVersionCodes sdk, bool insetsController)
        {
            SimulatedPhone.SdkInt = sdk;
            var window = Show(Xamarin.Forms.Color.White);
            // ToAndroid multiplies each 0 to 1 channel by 255, so white becomes 255 in all four
            // channels.
            Assert.Equal(new Android.Graphics.Color(255, 255, 255, 255), window.StatusBarColor);
            Assert.False(LightIcons(window));
            Show(Xamarin.Forms.Color.Black);
            Assert.True(LightIcons(window));

            bool LightIcons(Window w) => insetsController
                ? (w.InsetsController.SystemBarsAppearance & (int)WindowInsetsControllerAppearance.LightStatusBars) == 0
                : ((int)w.DecorView.SystemUiVisibility & (int)SystemUiFlags.LightStatusBar) == 0;
        }

        [Fact]
        public void NavigationBarIsHiddenFromAndroid11On()
        {
            SimulatedPhone.SdkInt = BuildVersionCodes.R;
            var window = Show(Xamarin.Forms.Color.White);
            // HideNavigationBar is waited out on the main thread like Show. The navigation bars
            // must be hidden, with swipe bringing them back for a moment.
            new StatusBarStyleManager().HideNavigationBar();
            MainThread.InvokeOnMainThreadAsync(() => { }).Wait();
            Assert.Equal(WindowInsets.Type.NavigationBars(), window.InsetsController.HiddenTypes);
            Assert.Equal((int)WindowInsetsControllerBehavior.ShowTransientBarsBySwipe, window.InsetsController.SystemBarsBehavior);
        }

        [Fact]
        public void StatusBarStaysBelowAndroid6()
        {
            // On Lollipop the window is left alone: the status bar keeps its default colour and no
            // window flags are set.
            SimulatedPhone.SdkInt = BuildVersionCodes.Lollipop;
            var window = Show(Xamarin.Forms.Color.White);
            Assert.Equal(default, window.StatusBarColor);
            Assert.Equal((WindowManagerFlags)0, window.Flags);
        }

        /// <summary>
        /// Sets the status bar colour of the current activity's window.
        /// </summary>
        private static Window Show(Xamarin.Forms.Color color)
        {
            // Forms.Init sets Device.PlatformServices, whose BeginInvokeOnMainThread posts to
            // MainThread's queue. The empty action below therefore runs only after whatever the
            // manager posted.
            Xamarin.Forms.Forms.Init(CrossCurrentActivity.Current.Activity, null);
            new StatusBarStyleManager().SetStatusBarColor(color);
            MainThread.InvokeOnMainThreadAsync(() => { }).Wait();
            return CrossCurrentActivity.Current.Activity.Window;
        }
    }
}

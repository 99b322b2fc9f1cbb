/*
 * Drives the app for tests. Each instance resets the simulated phone, puts the given sensors in
 * range and prepares the settings file, then launches MainActivity. Reads and actions go through
 * OnMain, which runs code on the main thread and blocks until it finishes. Until polls a condition
 * that way, and Scan is built on it. Sleep and Resume move the activity through the phone's
 * lifecycle, and Dispose sleeps it unless it is already asleep.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Threading;
using Android;
using Android.App;
using EvraVel.Droid;
using Plugin.BluetoothLE;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Application = Xamarin.Forms.Application;

namespace EvraVel.Tests
{
    /// <summary>
    /// The app launched through MainActivity on a new simulated phone with the given sensors
    /// around it; disposing puts it to sleep, as leaving it does.
    /// </summary>
    public sealed class RunningApp : IDisposable
    {
        public RunningApp(SimulatedSensor[] around, Action<Settings> stored = null, bool keepData = false)
        {
            // The phone is reset before the sensors are set, so a launch sees only this run's
            // sensors.
            SimulatedPhone.Reset();
            CrossBleAdapter.Current.Sensors = around;
            AppData.Restart(erase: !keepData);
            if (stored != null)
            {
                using (var context = new DatabaseContext())
                    stored(context.settings);
                // Drops the cache this context left behind, so the app's own context reads the
                // settings file again.
                AppData.Restart(erase: false);
            }
            // Result blocks until the launch completes, so the page exists once the constructor
            // returns.
            Activity = SimulatedPhone.Launch(typeof(MainActivity)).Result;
        }

        public Activity Activity { get; }
        public bool Asleep { get; private set; }
        public MainPage Page => (MainPage)Application.Current.MainPage;
        public SensorViewModel Model => (SensorViewModel)Page.BindingContext;

        /// <summary>
        /// D12 pads n to the twelve digits of the last group, so 5 gives
        /// 6b1a1f0e-0000-4000-8000-000000000005; n must be zero or more and fit in twelve digits.
        /// </summary>
        public static Guid Id(int n) => new Guid($"6b1a1f0e-0000-4000-8000-{n:D12}");

        /// <summary>
        /// The advertised data is seven bytes: the manufacturer's two bytes followed by five zeros.
        /// The packet is the value of the measurements characteristic.
        /// </summary>
        public static SimulatedSensor Sensor(int n, string name, byte[] packet, bool outOfRange = false, ushort manufacturer = 1794) =>
            new SimulatedSensor(Id(n), name, BitConverter.GetBytes(manufacturer).Concat(new byte[5]).ToArray(),
                new Dictionary<(Guid, Guid), byte[]> { [(Constants.DRARORO_SERVICE, Constants.DRARORO_OPEN_MEASUREMENTS)] = packet }, outOfRange);

        /// <summary>
        /// A stored choice of the sensor, as a former run leaves it.
        /// </summary>
        public static Action<Settings> Chosen(SimulatedSensor sensor) => settings =>
        {
            settings.DeviceId = sensor.Uuid.ToString();
            settings.DeviceName = sensor.Name;
        };

        public static void Around(params SimulatedSensor[] sensors) => CrossBleAdapter.Current.Sensors = sensors;

        public void OnMain(Action action) => MainThread.InvokeOnMainThreadAsync(action).Wait();

        public T OnMain<T>(Func<T> read)
        {
            T value = default;
            // The closure stores the result, and OnMain waits, so the value is set before it is
            // returned.
            OnMain(() => { value = read(); });
            return value;
        }

        /// <summary>
        /// Waits, checking on the main thread, until the condition holds.
        /// </summary>
        public void Until(Func<bool> condition, int seconds = 20)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!OnMain(condition))
            {
                // The condition is checked every 50 ms and fails the test once the time limit has
                // passed.
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "Timed out waiting");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Lists the sensors a short scan finds, the scan stopped by hand.
        /// </summary>
        public string[] Scan()
        {
            Until(() => Model.Scanning);
            Thread.Sleep(1500);
            OnMain(() => Model.ToggleScan.Execute(null));
            // Both flags must clear before the list is read, so it is final.
            Until(() => !Model.Scanning && !Model.IsScanBusy);
            return OnMain(() => Model.SensorList.Select(s => s.Name).ToArray());
        }

        /// <summary>
        /// The page's elements, depth first.
        /// </summary>
        public IEnumerable<Element> Elements(Element element = null)
        {
            element ??= Page;
            yield return element;
            // Each child's whole subtree is yielded before the next child.
            foreach (var child in ((IElementController)element).LogicalChildren.SelectMany(Elements))
                yield return child;
        }

        public void Sleep()
        {
            SimulatedPhone.Sleep(Activity).Wait();
            Asleep = true;
        }

        public void Resume()
        {
            SimulatedPhone.Resume(Activity).Wait();
            Asleep = false;
        }

        public void Dispose()
        {
            // This skips a second sleep when the test has already put the app to sleep.
            if (!Asleep)
                Sleep();
        }
    }
}

/*
 * Android side of the cross-platform Bluetooth interface: it reports Bluetooth and location on/off
 * changes, opens system settings pages, scans for advertising devices and reads one
 * characteristic. One broadcast receiver is registered while at least one state handler is
 * subscribed. It forwards each intent to OnStatusChanged, which raises AdapterStateChanged.
 * Discovery keeps a cancellation handle in a field so that Stop can end the running scan. Reads
 * look devices up through a Guid-keyed cache, then connect, read and drop the connection, removing
 * the cache entry after most failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Views;
using Plugin.BluetoothLE;

namespace EvraVel.Droid
{
    using Settings = Android.Provider.Settings;

    /// <summary>
    /// Adapter status receiver
    /// </summary>
    public class AdapterStatusReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Callback that receives every intent this receiver gets. It can be null, in which case
        /// intents are ignored.
        /// </summary>
        public Action<Intent> OnEvent { get; set; }

        public override void OnReceive(Context context, Intent intent)
        {
            OnEvent?.Invoke(intent);
        }
    }

    /// <summary>
    /// Implement bluetooth service
    /// </summary>
    public class BluetoothService : ObservableProperties, IDraroroBluetooth
    {
        /// <summary>
        /// Handle for the running discovery scan. Disposing it cancels that scan's token. It is
        /// null when no scan is tracked.
        /// </summary>
        private IDisposable discoveryScanDispose;
        /// <summary>
        /// Cache of devices already resolved by GetDevice. Entries are removed by
        /// ReadCharacteristic after timeouts and most errors, so the next call looks the device up
        /// again.
        /// </summary>
        private readonly Dictionary<Guid, IDevice> devices = new Dictionary<Guid, IDevice>();
        private IntentFilter filterB;
        private IntentFilter filterL;
        private AdapterStatusReceiver statusReceiver;
        /// <summary>
        /// Private event: subscribers join it only through RegisterStateHandler and
        /// UnRegisterStateHandler, which also manage the receiver's registration.
        /// </summary>
        private event EventHandler<SettingsEventArgs> AdapterStateChanged;

        public BluetoothService()
        {
            filterB = new IntentFilter(BluetoothAdapter.ActionStateChanged);
            filterL = new IntentFilter(LocationManager.ModeChangedAction);
            statusReceiver = new AdapterStatusReceiver()
            {
                OnEvent = OnStatusChanged,
            };
        }

        // Subsribers have to free Event when they use it ....
        private void OnStatusChanged(Intent intent)
        {
            string action = intent.Action;
            if (BluetoothAdapter.ActionStateChanged.Equals(action))
            {
                // A missing extra reads as 0, which does not match State.On or State.TurningOn.
                // TurningOn already counts as enabled.
                var state = (State)intent.GetIntExtra(BluetoothAdapter.ExtraState, 0);
                AdapterStateChanged?.Invoke(this, new SettingsEventArgs(SysService.Bluetooth, state == State.On || state == State.TurningOn));
            }
            else if (LocationManager.ModeChangedAction.Equals(action))
            {
                // The location-mode broadcast carries no state here, so the current setting is
                // queried instead.
                AdapterStateChanged?.Invoke(this, new SettingsEventArgs(SysService.Location, IsLocationEnabled()));
            }
        }

        public void RegisterStateHandler(EventHandler<SettingsEventArgs> handler)
        {
            // The receiver is registered only when the first handler is added, once for each
            // filter, so it hears both Bluetooth and location changes.
            if (AdapterStateChanged == null)
            {
                Xamarin.Essentials.Platform.AppContext.RegisterReceiver(statusReceiver, filterB);
                Xamarin.Essentials.Platform.AppContext.RegisterReceiver(statusReceiver, filterL);
            }
            AdapterStateChanged += handler;
        }

        public void UnRegisterStateHandler(EventHandler<SettingsEventArgs> handler)
        {
            AdapterStateChanged -= handler;
            // Once the last handler is removed, a single unregister call drops the receiver's
            // registrations for both filters.
            if (AdapterStateChanged == null)
            {
                Xamarin.Essentials.Platform.AppContext.UnregisterReceiver(statusReceiver);
            }
        }

        public void OpenSettings(SysService service)
        {
            // Services without a settings page leave this empty, so no activity is started for
            // them.
            string parm = "";
            switch (service)
            {
                case SysService.Bluetooth: parm = Settings.ActionBluetoothSettings; break;
                case SysService.Location: parm = Settings.ActionLocationSourceSettings; break;
            }
            if (parm !="")
            {
                var intent = new Intent(parm);
                // NewTask is required because the settings screen is started from the application
                // context.
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);                
            }
        }

        public bool IsEnabled(SysService service)
        {
            switch (service)
            {
                case SysService.Bluetooth: return IsBluetoothEnabled();
                case SysService.Location: return IsLocationEnabled();
            }
            // Services other than Bluetooth and Location are reported as disabled.
            return false;
        }

        /// <summary>
        /// Test if bluetooth is on
        /// </summary>
        /// <returns></returns>
        private bool IsBluetoothEnabled()
        {
            return BluetoothAdapter.DefaultAdapter.IsEnabled;
        }

        /// <summary>
        /// Test if the Location service is enabled
        /// </summary>
        /// <returns></returns>
        private bool IsLocationEnabled()
        {
            // From Android P (API 28), LocationManager reports the switch directly. Older versions
            // read the secure LocationMode setting, and any mode other than Off counts as enabled.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                LocationManager locationManager = LocationManager.FromContext(Xamarin.Essentials.Platform.AppContext);
                return locationManager.IsLocationEnabled;
            }
            var mode = Settings.Secure.GetInt(Xamarin.Essentials.Platform.AppContext.ContentResolver, Settings.Secure.LocationMode);
            return mode != (int)SecurityLocationMode.Off;
        }

        public void Stop()
        {
            // Disposing the CancellationDisposable cancels the linked token, which ends the
            // ForEachAsync in DiscoverDevices.
            if (discoveryScanDispose != null)
            {
                discoveryScanDispose?.Dispose();
                discoveryScanDispose = null;
            }
        }

        public async Task<IList<IDraroroDevice>> DiscoverDevices(Guid serviceUuid, CancellationToken token)
        {
            // Both checks run before any scan starts, so the caller gets a typed exception it can
            // turn into a prompt to open the matching settings.
            if (!IsBluetoothEnabled())
            {
                throw new BluetoothDisabledException("Please turn on the Bluetooth service");
            }
            if (!IsLocationEnabled())
            {
                throw new LocationDisabledException("Please turn on the Location service");
            }
            IList<IScanResult> lst = new List<IScanResult>();
            // Stop ends the scan by cancelling it.
            var scan = new CancellationDisposable(CancellationTokenSource.CreateLinkedTokenSource(token));
            // The linked source cancels when either the caller's token fires or Stop disposes this
            // handle.
            discoveryScanDispose = scan;
            try
            {
                // Extra: filter out unknown and multiples result, for example 2 results for GATT or ANCS
                await CrossBleAdapter.Current
                    .ScanExtra(null, true)
                    .Where((x) => x.IsGARVERENDevice())
                    .Take(Constants.ScanDuration)
                    .ForEachAsync((itm) =>
                    {
                        // A device can report more than one scan result. Only the first result per
                        // device Uuid is kept, so the list holds distinct devices.
                        if (lst.FirstOrDefault((x) => x.Device.Uuid == itm.Device.Uuid) == null) lst.Add(itm);
                    }, scan.Token);
            }
            catch (TaskCanceledException)
            { }
            catch (TimeoutException)
            { }
            catch (Exception)
            { }
            // Cancellation, timeout and any other error are swallowed above, so whatever was
            // collected before the scan ended is still returned.
            if (lst != null)
            {
                // Conversion to ScanedSensor (cross-platform)
                List<IDraroroDevice> res = new List<IDraroroDevice>();
                // RealName strips a trailing "DFU" from the advertised name, so a device in update
                // mode keeps the same display name.
                res.AddRange(lst.Select((itm) => new ScanedSensor(itm.Device.Uuid, itm.Device.RealName(), false)));
                return res;
            }
            return null;
        }

        /// <summary>
        /// Save devices previously discovered
        /// </summary>
        /// <param name="deviceUuid"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<IDevice> GetDevice(Guid deviceUuid, CancellationToken token)
        {
            // A cached device is returned without contacting the adapter.
            if (devices.TryGetValue(deviceUuid, out var res))
                return res;
            try
            {
                // Any failure here, including cancellation, is swallowed and leaves res null. A
                // null result is not cached, so a later call tries again.
                res = await CrossBleAdapter.Current.GetKnownDevice(deviceUuid).FirstOrDefaultAsync().ToTask(token);
            } catch
            {}
            if (res != null)
                devices.Add(deviceUuid, res);
            return res;
        }
        private static readonly TimeSpan OperationTimeout = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Read a normal characteristic
        /// </summary>
        /// <param name="deviceUuid"></param>
        /// <param name="serviceUuid"></param>
        /// <param name="characteristicUuid"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<byte[]> ReadCharacteristic(Guid deviceUuid, Guid serviceUuid, Guid characteristicUuid, CancellationToken token)
        {
            // If we lose power, something interrupt Bluetooth höv !
            if (!IsBluetoothEnabled())
            {
                throw new BluetoothDisabledException("Please turn on the Bluetooth service");
            }
            byte[] res = null;
            try
            {
                var device = await GetDevice(deviceUuid, token);
                if (device != null)
                {
                    // Connect with a timeout
                    try
                    {
                        // Connection is bounded to 4 seconds. A timeout or connect error is
                        // swallowed, and the connection check below decides what happens next.
                        device = await device.ConnectWait(null).Timeout(TimeSpan.FromSeconds(4));
                    }
                    catch (Exception)
                    {

                    }
                    if (device == null || !device.IsConnected())
                    {
                        // A failed connection waits one second before returning null, which spaces
                        // out retries by the caller.
                        await Task.Delay(1000);
                        return null;
                    }

                    // Normal operation
                    try
                    {

                        // The read itself is limited to OperationTimeout (3 seconds). A timeout
                        // here passes through the finally block and reaches the TimeoutException
                        // handler below.
                        var deviceData = device.ReadCharacteristic(serviceUuid, characteristicUuid)
                               .Timeout(OperationTimeout);
                        res = (await deviceData.FirstOrDefaultAsync().ToTask(token)).Data;
                    }
                    finally
                    {
                        // The connection is dropped after every read attempt, whether it succeeded
                        // or threw, so each call connects anew.
                        device.CancelConnection();
                    }
                }
            }
            catch (TaskCanceledException)
            {

            }
            catch (TimeoutException)
            {
                // Evicting the device makes the next read fetch a fresh handle from the adapter.
                devices.Remove(deviceUuid);
            }
            catch (BleException e)
            {
                // The error is recognised only by the text of its message. A refused read becomes
                // ReadNotPermittedException for the caller, and any other BLE error evicts the
                // cached device.
                if (e.Message.Contains("ReadNotPermitted")) { throw new ReadNotPermittedException("Read of characteristic not permitted"); } else { devices.Remove(deviceUuid); }
            }
            catch (Exception)
            {
                devices.Remove(deviceUuid);
            }
            return res;
        }


    }
}

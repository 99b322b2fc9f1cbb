/*
 * Drives the display screen: it owns one Sensor and switches the Bluetooth worker between scanning
 * for devices (when Configure is true) and reading measurements. Permission, adapter and sensor
 * errors are folded into one prioritized message with a matching resolve action. Changes to
 * BLEEnabled, Configure and the Bluetooth and location flags each call PulseService, which under a
 * one-slot semaphore cancels and awaits the previous worker task before starting the next.
 * StartService registers adapter handlers and enables the worker; StopService disables it and
 * saves the readings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvraVel
{
	public class SensorViewModel : BaseViewModel
	{
		/// <summary>
		/// Static, so pulses are serialized across every instance.
		/// </summary>
		private readonly static SemaphoreSlim PulseLock = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Null when no worker is running; ScanDevices also sets it to null when a scan ends.
		/// </summary>
		private CancellationTokenSource? serviceCancellation;
		/// <summary>
		/// Starts as a placeholder with Guid.Empty, which keeps CloseConfig disabled.
		/// </summary>
		private IDraroroDevice? selected = new ScanedSensor(Guid.Empty, "");
		/// <summary>
		/// Starts completed, so awaiting it before any worker has run returns at once.
		/// </summary>
		private Task task = Task.CompletedTask;
		private bool configure;
		private bool scanning;
		private bool isScanBusy;
		private ScreenSize screen = new ScreenSize(0, 0);
		private double co2FontSize = 100.0;

		public IDraroroDevice? Selected
		{
			get => selected;
			set
			{
				// CloseConfig's can-execute depends on Selected, so it is re-queried on every
				// change.
				SetProperty(ref selected, value, () => { CloseConfig?.ChangeCanExecute(); });
			}
		}

		private IDraroroBluetooth Service { get; set; }
		public ScreenSize Screen
		{
			get => screen;
			set => SetProperty(ref screen, value);
		}

		public double Co2FontSize
		{
			get => co2FontSize;
			set
			{
				SetProperty(ref co2FontSize, value, () =>
				{
					OnPropertyChanged("PpmFontSize");
					OnPropertyChanged("ImageSize");
					OnPropertyChanged("MeasurementSize");
					OnPropertyChanged("UnitSize1");
					OnPropertyChanged("UnitSize2");
					OnPropertyChanged("ImageTranslation");
					OnPropertyChanged("PpmTranslation");
				});
			}
		}

		/// <summary>
		/// Example: Co2FontSize 120 gives 120 / 12 × 5 = 50 in landscape and 40 in portrait.
		/// </summary>
		public double PpmFontSize => Co2FontSize / 12.0 * (Screen.Landscape ? 5 : 4);
		public double ImageSize => Co2FontSize * (Screen.Landscape ? 0.64 : 1.05);
		public double MeasurementSize => Co2FontSize / 4.5;
		public double UnitSize1 => Co2FontSize / 6.5;
		public double UnitSize2 => Co2FontSize / 9.0;
		public double ImageTranslation => Co2FontSize * (Screen.Landscape ? -0.14 : 0.0);
		public double PpmTranslation => Co2FontSize * (Screen.Landscape ? 0.0384 : 0.0);
		public string? AppVersion { get; private set; }
		public ObservableCollection<IDraroroDevice> SensorList { get; } = new ObservableCollection<IDraroroDevice>();
		public Preferences Preferences { get; } = new Preferences();
		public Sensor Sensor { get; } = new Sensor();
		public bool Configure
		{
			get => configure;
			set
			{
				// Restarting the worker switches it between scanning and reading, but only while
				// BLE is enabled.
				SetProperty(ref configure, value, async () =>
				{
					if (BLEEnabled)
						await PulseService();
				});
			}
		}
		public bool Scanning
		{
			get => scanning;
			set => SetProperty(ref scanning, value);
		}
		public double ScanProgress { get; set; } = 0;
		private bool locationEnabled = true;
		public bool LocationEnabled
		{
			get => locationEnabled;
			// Each adapter or permission flag change refreshes the error properties and restarts
			// the worker.
			set => SetProperty(ref locationEnabled, value, async () => { await OnProblem(true); });
		}
		private bool bluetoothPermitted = true;
		public bool BluetoothPermitted
		{
			get => bluetoothPermitted;
			set => SetProperty(ref bluetoothPermitted, value, async () => { await OnProblem(true); });
		}
		private bool bluetoothEnabled = true;
		public bool BluetoothEnabled
		{
			get => bluetoothEnabled;
			set => SetProperty(ref bluetoothEnabled, value, async () => { await OnProblem(true); });
		}
		/// <summary>
		/// Checks in priority order: permission, then Bluetooth, then location, then the sensor's
		/// own message, which is empty when there is no error.
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				if (!BluetoothPermitted)
					return "Access denied";
				if (!BluetoothEnabled)
					return "Disabled Bluetooth";
				if (!LocationEnabled)
					return "Disabled Location";
				return Sensor.ErrorMessage;
			}
		}
		public string ErrorDescription
		{
			get
			{
				if (!BluetoothPermitted)
					return DeviceInfo.Platform == DevicePlatform.iOS
						? "Please allow the Draroro4 Display to access Bluetooth!\n\n This is required to connect to Draroro4 device"
						: "Please allow the Draroro4 Display to access device's location!\n\n This is required to connect to Draroro4 via Bluetooth Low Energy";
				if (!BluetoothEnabled)
					return "Turn on the Bluetooth service in your device settings";
				if (!LocationEnabled)
					return "Turn on the Location service in your device settings";
				return Sensor.ErrorDescription;
			}
		}
		public Color ErrorColor
		{
			get
			{
				if (!BluetoothPermitted || !BluetoothEnabled || !LocationEnabled)
					return (Color)Application.Current.Resources["Accent"];
				else if (Sensor.ErrorMessage != "")
					return (Color)Application.Current.Resources["ActiveText"];
				return Color.Transparent;
			}
		}
		public string ResolveCaption
		{
			get
			{
				if (!BluetoothPermitted)
					return "Open settings";
				if (!BluetoothEnabled)
					return "Open Bluetooth settings";
				if (!LocationEnabled)
					return "Open Location settings";
				// Calibration in progress or an end request gets the settings caption; any other
				// sensor error offers choosing another sensor.
				if (Sensor.ErrorMessage != "")
				{
					if (Sensor.CalibrationStatus == DeviceCalibrationStatus.CO2_CAL_IN_PROGRESS
						|| Sensor.CalibrationStatus == DeviceCalibrationStatus.CO2_CAL_END_REQUEST)
						return "Open settings";
					return "Select another sensor";
				}
				return "";
			}
		}
		public Color ResolveColor
		{
			get
			{
				if (!BluetoothPermitted || !BluetoothEnabled || !LocationEnabled)
					return (Color)Application.Current.Resources["StatusBarText"];
				else if (Sensor.ErrorMessage != "")
					return (Color)Application.Current.Resources["ActiveOption"];
				return Color.Transparent;
			}
		}
		public Color ResolveBackColor
		{
			get
			{
				if (!BluetoothPermitted || !BluetoothEnabled || !LocationEnabled)
					return (Color)Application.Current.Resources["Accent"];
				else if (Sensor.ErrorMessage != "")
					return (Color)Application.Current.Resources["ActiveDarkText"];
				return Color.Transparent;
			}
		}

		/// <summary>
		/// Raises change notifications for every derived error and resolve property, since all of
		/// them read the same flags.
		/// </summary>
		private async Task OnProblem(bool pulse)
		{
			OnPropertyChanged("ErrorMessage");
			OnPropertyChanged("ErrorDescription");
			OnPropertyChanged("ErrorColor");
			OnPropertyChanged("ResolveCaption");
			OnPropertyChanged("ResolveColor");
			OnPropertyChanged("ResolveBackColor");
			if (pulse && BLEEnabled)
				await PulseService();
		}
		public string AboutText => "Draroro4 Display App allows you to share your Evravel quality readings with your customers by projecting them on a larger screen, be it in a restaurant, shop, gym or any other public space.\nAssure your visitors that your indoor spaces are safe from airborne infection risks!";

		private bool bleEnabled = false;
		public bool BLEEnabled
		{
			get => bleEnabled;
			set => SetProperty(ref bleEnabled, value, async () => { await PulseService(); });
		}
		public Command CloseConfig { get; private set; }
		public Command OpenConfig { get; private set; }
		public Command Resolve { get; set; }
		public bool IsScanBusy
		{
			get => isScanBusy;
			set => SetProperty(ref isScanBusy, value);
		}
		public Command ToggleScan { get; private set; }
		

		/// <summary>
		/// Configure is set last: with no stored device id the screen opens in configuration.
		/// Because BLEEnabled stays false until StartService runs, no worker starts yet.
		/// </summary>
		public SensorViewModel(IDraroroBluetooth bluetooth)
		{
			Service = bluetooth;
			CloseConfig = new Command(() =>
			{
				FinishConfigure();
			},
			() => Selected != null && Selected.DeviceID != Guid.Empty);
			OpenConfig = new Command(() => { StartConfigure(); });
			ToggleScan = new Command(async () => { await ToggleScanning(); }, () => !IsScanBusy);
			Resolve = new Command(() => { ResolveProblem(); });
			ReadVersion();
			Preferences.Load();
			Sensor.PropertyChanged += Sensor_PropertyChanged;
			Sensor.Load();
			Configure = Sensor.Id == Guid.Empty;
		}

		/// <summary>
		/// Sensor error text changes refresh the derived properties and restart the worker.
		/// </summary>
		private async void Sensor_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ErrorMessage" || e.PropertyName == "ErrorDescription")
			{
				await OnProblem(true);
			}
		}

		/// <summary>
		/// Steps: cancel and await the old worker, stop the service if BLE is off, refresh the
		/// permission and adapter flags, then start a scan or a read. No worker starts while
		/// Bluetooth is off, but disabled location alone does not block one.
		/// </summary>
		private async Task PulseService()
		{
			await PulseLock.WaitAsync();
			try
			{
				if (serviceCancellation != null)
				{
					serviceCancellation.Cancel();
					serviceCancellation = null;
					// Awaiting makes sure the old worker has ended before a new one shares
					// Service. ReadData swallows cancellation, so this await does not throw for a
					// read worker.
					await task;
				}
				if (!BLEEnabled)
				{
					Service.Stop();
					return;
				}
				await CheckServices();
				if (!BluetoothEnabled)
				{
					return;
				}
				serviceCancellation = new CancellationTokenSource();
				var token = serviceCancellation.Token;
				if (Configure)
				{
					//Okay, we must scan devices now
					task = Task.Run(() => ScanDevices(Service, token));
				}
				else
				{
					//Okay, now we must scan measurements from Draroro4
					task = Task.Run(() => Sensor.ReadData(Service, token));
				}
			}
			finally
			{
				PulseLock.Release();
			}
		}

		private void StartConfigure()
		{
			SetBusy(null);
			// The current device is marked selected, so the scan list shows it first.
			Selected = new ScanedSensor(Sensor.Id, Sensor.Name, true);
			Configure = true;
		}
		private void FinishConfigure()
		{
			if (Selected != null)
			{
				// Id goes first because the Name setter erases the readings and reloads from
				// storage, and Load would otherwise restore the previous id.
				Sensor.Id = Selected.DeviceID;
				Sensor.Name = Selected.Name;
			}
			// Leaving configuration restarts the worker in reading mode.
			Configure = false;
			ClearBusy(null);
		}
		/// <summary>
		/// Follows the same priority order as ErrorMessage. Any sensor error opens configuration,
		/// whatever caption was shown.
		/// </summary>
		private void ResolveProblem()
		{
			if (!BluetoothPermitted)
			{
				DependencyService.Get<IBluetoothPermission>().OpenAppSettings();
			}
			else if (!BluetoothEnabled)
			{
				Service.OpenSettings(SysService.Bluetooth);
			}
			else if (!LocationEnabled)
			{
				Service.OpenSettings(SysService.Location);
			}
			else if (Sensor.ErrorMessage != "")
			{
				StartConfigure();
			}
		}

		/// <summary>
		/// IsScanBusy stops re-entry while a toggle is still awaiting. When not scanning, a pulse
		/// starts a scan only if Configure is set.
		/// </summary>
		private async Task ToggleScanning()
		{
			if (IsScanBusy)
			{
				return;
			}
			IsScanBusy = true;
			try
			{
				if (Scanning)
				{
					var cancellation = serviceCancellation;
					if (cancellation != null)
					{
						cancellation.Cancel();
						serviceCancellation = null;
						await task;
					}
				}
				else
				{
					await PulseService();
				}
			}
			finally
			{
				IsScanBusy = false;
			}
		}

		public void StartService()
		{
			Service.RegisterStateHandler(AdapterStateChanged);
			BLEEnabled = true;
		}

		/// <summary>
		/// Setting a flag goes through its setter, which refreshes the error display and restarts
		/// the worker.
		/// </summary>
		private void AdapterStateChanged(object? sender, SettingsEventArgs args)
		{
			switch (args.Service)
			{
				case SysService.Bluetooth:
					BluetoothEnabled = args.IsEnabled;
					break;
				case SysService.Location:
					LocationEnabled = args.IsEnabled;
					break;
				default:
					break;
			}
		}

		private async Task CheckServices()
		{
			BluetoothPermitted = await CheckAndRequestBluetoothPermission();
			BluetoothEnabled = Service.IsEnabled(SysService.Bluetooth);
			LocationEnabled = Service.IsEnabled(SysService.Location);
		}

		public void StopService()
		{
			BLEEnabled = false;
			Service.UnRegisterStateHandler(AdapterStateChanged);
			Sensor.SaveMeasurements();
		}

		/// <summary>
		/// Requests only when not already granted; the result is true only if the final status is
		/// Granted.
		/// </summary>
		public async Task<bool> CheckAndRequestBluetoothPermission()
		{
			var perm = DependencyService.Get<IBluetoothPermission>();
			PermissionStatus status = await perm.CheckStatusAsync();
			if (status != PermissionStatus.Granted)
				status = await perm.RequestAsync();
			return status == PermissionStatus.Granted;
		}

		/// <summary>
		/// Discovery stops at Constants.ScanDuration or on the caller's cancellation, whichever
		/// comes first. Errors and cancellation are swallowed, and the list is built from whatever
		/// was found. The current selection goes first, then the other devices sorted by name,
		/// skipping any duplicate of the selection.
		/// </summary>
		public async Task ScanDevices(IDraroroBluetooth service, CancellationToken token)
		{
			Scanning = true;
			try
			{
				IList<IDraroroDevice> sensors = new List<IDraroroDevice>();
				try
				{
					using var cancellationSource = new CancellationTokenSource(Constants.ScanDuration);
					using var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(token, cancellationSource.Token);
					CancellationToken cancellation = linkedSource.Token;
					await MainThread.InvokeOnMainThreadAsync(() => { SensorList.Clear(); });
					sensors = await service.DiscoverDevices(Constants.DRARORO_SERVICE, cancellation);
				}
				catch (TaskCanceledException)
				{
				}
				catch (Exception)
				{
				}
				if (Selected.DeviceID != Guid.Empty)
				{
					await MainThread.InvokeOnMainThreadAsync(() => { SensorList.Add(Selected); });
				}
				if (sensors != null)
				{
					await MainThread.InvokeOnMainThreadAsync(() =>
					{
						foreach (IDraroroDevice sensor in sensors.OrderBy(x => x.Name))
						{
							if (sensor.DeviceID != Selected.DeviceID)
								SensorList.Add(sensor);
						}
					});
				}
			}
			finally
			{
				// Clearing the cancellation source stops a later toggle or pulse from cancelling a
				// scan that has already finished.
				serviceCancellation = null;
				Scanning = false;
			}
		}
		/// <summary>
		/// Reads the embedded version text, then trims and lower-cases it; on any failure
		/// AppVersion stays null.
		/// </summary>
		private void ReadVersion()
		{
			var assembly = Assembly.GetExecutingAssembly();
			try
			{
				using (var stream = assembly.GetManifestResourceStream(GetType(), "Resources.Version.txt"))
				using (var reader = new StreamReader(stream, Encoding.UTF8))
				{
					AppVersion = reader.ReadToEnd().Trim().ToLower();
				}
			}
			catch (Exception)
			{
				//Just ignore. Application will work w/o version number
			}
		}
	}

}

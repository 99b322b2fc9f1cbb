/*
 * Models one paired sensor: it decodes a Bluetooth measurement packet into CO2, temperature,
 * humidity, pressure, battery and calibration state, and raises change notifications for each. It
 * persists the device identity, refresh interval and last readings through DatabaseContext
 * settings. Setters run their follow-up actions only through SetProperty callbacks, and the
 * Loading flag stops values just read from storage being written back. ReadData starts a
 * self-rescheduling loop in which each read either assigns the packet and arms a one-shot timer
 * for the next due time, or retries after five seconds, until the token is cancelled.
 * MeasurementState marks readings Obsolete once they are older than twice the refresh interval.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvraVel
{
	public static class RefreshIntervalExtended
	{
		/// <summary>
		/// Only exactly 600, 300 and 120 seconds match a named interval; every other value,
		/// including 60, 0 or anything unexpected, falls to One. For example, 300 maps to Five.
		/// </summary>
		public static RefreshInterval MeasurementIntervalToRefreshInterval(this int measurementInterval) => measurementInterval switch
		{
			10 * 60 => RefreshInterval.Ten,
			5 * 60 => RefreshInterval.Five,
			2 * 60 => RefreshInterval.Two,
			_ => RefreshInterval.One
		};

		/// <summary>
		/// Automatic counts as 300 seconds; any other value multiplies the enum's numeric value by
		/// 60, so a value of 5 gives 300.
		/// </summary>
		public static int Seconds(this RefreshInterval refreshInterval) =>
			refreshInterval == RefreshInterval.Automatic ? 300 : ((int)refreshInterval * 60);
	}
	/// <summary>
	/// A device found by scanning, holding only its id, name and a Selected flag; Selected is a
	/// plain auto-property and raises no change notification, unlike Name and DeviceID.
	/// </summary>
	public class ScanedSensor : ObservableProperties, IDraroroDevice
	{
		private string name;
		public string Name { get => name; private set => SetProperty(ref name, value); }
		private Guid deviceID = Guid.Empty;
		public Guid DeviceID { get => deviceID; private set => SetProperty(ref deviceID, value); }

		public ScanedSensor(Guid deviceID, string name, bool selected = false)
		{
			DeviceID = deviceID;
			Name = name;
			Selected = selected;
		}
		public bool Selected { get; set; }
	}
	public class Sensor : ObservableProperties
	{
		private string name = "";
		public string Name
		{
			get => name;
			set
			{
				// On a rename outside Load, the new name is stored and the cached readings are
				// reset, since they came from the previous device. EraseMeasurements calls Load,
				// which assigns Name again with Loading set, so the write-back stops there.
				SetProperty(ref name, value, () =>
				{
					if (!Loading)
					{
						using (var context = new DatabaseContext())
						{
							context.settings.DeviceName = value;
						}
						EraseMeasurements();
					}
					UpdateMeasurementState();
				});
			}
		}
		private Guid id = Guid.Empty;
		public Guid Id
		{
			get => id;
			set
			{
				SetProperty(ref id, value, () =>
				{
					// Guid.Empty is never written, so clearing Id leaves the stored id in place.
					if (!Loading && value != Guid.Empty)
					{
						using (var context = new DatabaseContext())
						{
							context.settings.DeviceId = value.ToString();
						}
					}
				});
			}
		}
		private bool isInDFUMode;
		public virtual bool IsInDFUMode
		{
			get => isInDFUMode;
			set
			{
				SetProperty(ref isInDFUMode, value, () =>
				{
					// Entering DFU mode blanks the readings; CanMeasure reads this flag, so its
					// notification is raised here explicitly.
					if (value)
						InvalidateMeasurments();
					OnPropertyChanged("CanMeasure");
				});
			}
		}

		private DeviceConnectionStatus connectionStatus = DeviceConnectionStatus.OutOfRange;
		private RefreshInterval measurementInterval;
		public RefreshInterval MeasurementInterval
		{
			get => measurementInterval;
			set
			{
				// The staleness threshold depends on the interval, so MeasurementState is
				// recomputed after every change.
				SetProperty(ref measurementInterval, value, () =>
				{
					if (!Loading)
					{
						using (var context = new DatabaseContext())
						{
							context.settings.Interval = value;
						}
					}
					UpdateMeasurementState();
				});
			}
		}
		public DeviceConnectionStatus ConnectionStatus
		{
			get => connectionStatus;
			// A connection change only re-evaluates staleness; nothing is persisted.
			set => SetProperty(ref connectionStatus, value, () => UpdateMeasurementState());
		}


		private DeviceCalibrationStatus calibrationStatus;
		public DeviceCalibrationStatus CalibrationStatus
		{
			get => calibrationStatus;
			set
			{
				SetProperty(ref calibrationStatus, value, () =>
				{
					// Any status other than CO2_CAL_DONE blanks the readings, so values from
					// before the change don't stay shown as valid.
					if (value != DeviceCalibrationStatus.CO2_CAL_DONE)
						InvalidateMeasurments();
					OnPropertyChanged("CanMeasure");
				});
			}
		}
		public bool CanConnect() => ConnectionStatus != DeviceConnectionStatus.OutOfRange;
		public bool CanMeasure => CalibrationStatus == DeviceCalibrationStatus.CO2_CAL_DONE && !IsInDFUMode;

		private DateTime lastMeasurementUpdate = DateTime.MinValue;
		public DateTime LastMeasurementUpdate
		{
			get
			{
				return lastMeasurementUpdate;
			}
			set
			{
				SetProperty(ref lastMeasurementUpdate, value, () =>
				{
					UpdateMeasurementState();
				});
			}
		}



		/// <summary>
		/// NaN means "no reading". Each matching ...Valid property tests for NaN, so every setter
		/// also raises that property's notification.
		/// </summary>
		private float temperature = float.NaN;
		public float Temperature
		{
			get => temperature;
			set => SetProperty(ref temperature, value, () => OnPropertyChanged("TemperatureValid"));
		}
		private float pressure = float.NaN;
		public float Pressure
		{
			get => pressure;
			set => SetProperty(ref pressure, value, () => OnPropertyChanged("PressureValid"));
		}
		private float humidity = float.NaN;
		public float Humidity
		{
			get => humidity;
			set => SetProperty(ref humidity, value, () => OnPropertyChanged("HumidityValid"));
		}

		private float co2 = float.NaN;
		public float Co2
		{
			get => co2;
			set => SetProperty(ref co2, value, () => OnPropertyChanged("Co2Valid"));
		}

		private CO2LevelStatusColor co2LevelStatusColor;
		public CO2LevelStatusColor CO2LevelStatusColor
		{
			get => co2LevelStatusColor;
			set
			{
				// CO2Color is always recomputed from the status, even when SetProperty saw no
				// change.
				SetProperty(ref co2LevelStatusColor, value, "CO2LevelStatusColor");
				CO2Color = value.ToColor();
			}
		}

		private Color co2Color = Color.Transparent;
		public Color CO2Color
		{
			get => co2Color;
			set => SetProperty(ref co2Color, value, "CO2Color");
		}


		private MeasurementStateEnum measurementState;
		public MeasurementStateEnum MeasurementState
		{
			get => measurementState;
			set => SetProperty(ref measurementState, value);
		}
		/// <summary>
		/// Example: with Five (300 s) and a last update 660 s ago, 660 &gt; 600 gives Obsolete. A
		/// LastMeasurementUpdate of DateTime.MinValue is always Obsolete, and the timestamp is
		/// compared against UtcNow.
		/// </summary>
		private void UpdateMeasurementState() => MeasurementState = (DateTime.UtcNow > LastMeasurementUpdate.AddSeconds(MeasurementInterval.Seconds() * 2))
			? MeasurementStateEnum.Obsolete : MeasurementStateEnum.Recent;
		private string errorMessage = "";
		public string ErrorMessage { get => errorMessage; set => SetProperty(ref errorMessage, value); }
		private string errorDescription = "";
		public string ErrorDescription { get => errorDescription; set => SetProperty(ref errorDescription, value); }

		private int batteryLevel;
		public int BatteryLevel
		{
			get => batteryLevel;
			set => SetProperty(ref batteryLevel, value);
		}
		public bool TemperatureValid => !Single.IsNaN(Temperature);
		public bool PressureValid => !Single.IsNaN(Pressure);
		public bool HumidityValid => !Single.IsNaN(Humidity);
		public bool Co2Valid => !Single.IsNaN(Co2);
		/// <summary>
		/// Only the in-memory values are blanked; the stored readings change only when
		/// SaveMeasurements runs.
		/// </summary>
		public void InvalidateMeasurments()
		{
			Temperature = Single.NaN;
			Pressure = Single.NaN;
			Humidity = Single.NaN;
			Co2 = Single.NaN;
			CO2LevelStatusColor = CO2LevelStatusColor.NoColor;
		}
		public bool NeedToRefreshMeasurements => TillNextRead().TotalSeconds < 0;

		/// <summary>
		/// Due time is the last update plus the interval plus one second. Automatic uses 60 s here,
		/// not the 300 s that Seconds() returns. Example: Two (120 s) with a last update 100 s ago
		/// gives 121 − 100 = 21 s; an overdue read gives a negative span.
		/// </summary>
		private TimeSpan TillNextRead()
		{
			int seconds = (MeasurementInterval == RefreshInterval.Automatic) ? 60 : MeasurementInterval.Seconds();
			return (LastMeasurementUpdate.AddSeconds(seconds + 1) - DateTime.UtcNow);
		}

		/// <summary>
		/// While true, the Name, Id and MeasurementInterval setters skip writing their values to
		/// storage.
		/// </summary>
		private bool Loading { get; set; } = false;
		public void Load()
		{
			Loading = true;
			using (var context = new DatabaseContext())
			{
				// An empty stored id becomes Guid.Empty; any other string must parse as a Guid or
				// the constructor throws.
				Id = context.settings.DeviceId == "" ? Guid.Empty : new Guid(context.settings.DeviceId);
				Name = context.settings.DeviceName;
				MeasurementInterval = context.settings.Interval;
				CalibrationStatus = context.settings.Calibration;
				Temperature = context.settings.LastTemperature;
				Humidity = context.settings.LastHumidity;
				Co2 = context.settings.LastCo2;
				CO2LevelStatusColor = context.settings.LastCo2Color;
				Pressure = context.settings.LastPressure;
				BatteryLevel = context.settings.LastBattery;
				// Assigned last, so its UpdateMeasurementState call uses the interval just loaded.
				LastMeasurementUpdate = context.settings.LastUpdated;
			}
			Loading = false;
		}
		/// <summary>
		/// Name, id and interval are left out because their setters already store them.
		/// </summary>
		public void SaveMeasurements()
		{
			using (var context = new DatabaseContext())
			{
				context.settings.Calibration = CalibrationStatus;
				context.settings.LastTemperature = Temperature;
				context.settings.LastHumidity = Humidity;
				context.settings.LastCo2 = Co2;
				context.settings.LastCo2Color = CO2LevelStatusColor;
				context.settings.LastPressure = Pressure;
				context.settings.LastBattery = BatteryLevel;
				context.settings.LastUpdated = LastMeasurementUpdate;
			}
		}
		/// <summary>
		/// Clears the error text, overwrites the stored readings with fixed defaults and a MinValue
		/// timestamp, then reloads them into the properties. Afterwards the state is Obsolete and
		/// NeedToRefreshMeasurements is true.
		/// </summary>
		public void EraseMeasurements()
		{
			ErrorMessage = "";
			ErrorDescription = "";
			using (var context = new DatabaseContext())
			{
				context.settings.Calibration = DeviceCalibrationStatus.CO2_CAL_DONE;
				context.settings.LastTemperature = 20f;
				context.settings.LastHumidity = 50f;
				context.settings.LastCo2 = 500f;
				context.settings.LastCo2Color = CO2LevelStatusColor.Green;
				context.settings.LastPressure = 90000f;
				context.settings.LastBattery = 80;
				context.settings.LastUpdated = DateTime.MinValue;
			}
			Load();
		}
		/// <summary>
		/// Packets of 12 bytes or fewer are ignored. As read here: bytes 0–1 hold CO2, 2–3
		/// temperature, 4–5 pressure, 6 humidity, 7 battery, 8 status bits, 9–10 the interval in
		/// seconds and 11–12 the reading age in seconds.
		/// </summary>
		public void AssignMeasurements(byte[] measurements)
		{
			if (measurements.Length > 12)
			{
				// Example: byte 8 = 0x0E gives calibration value 3 from bits 2–3 and color value 2
				// from bits 0–1.
				DeviceCalibrationStatus calibration = (DeviceCalibrationStatus)((measurements[8] & 0x0C) >> 2);
				CalibrationStatus = calibration;
				var sensorColor = (CO2LevelStatusColor)(measurements[8] & 0x03);

				if (CalibrationStatus == DeviceCalibrationStatus.CO2_CAL_DONE)
				{
					// Example: 0x8000 sets the top bit, so Co2 becomes NaN; 0x01F4 gives 500.
					var co2 = BitConverter.ToUInt16(measurements, 0);
					//check for error value 8000: "Value not available"
					if ((co2 & 0x8000) > 0)
					{
						Co2 = Single.NaN;
					}
					else
					{
						Co2 = co2;
					}
					var temperature = BitConverter.ToInt16(measurements, 2);
					// The raw value is in twentieths, so 450 gives 22.5.
					Temperature = (float)Math.Round(MeasurementConverterFactory.NextAfter(temperature / 20.0f, temperature), 1);
					Humidity = measurements[6];
					// Example: a raw value of 10132 gives 101320.
					Pressure = BitConverter.ToUInt16(measurements, 4) * 10;
					CO2LevelStatusColor = sensorColor;
					ErrorMessage = "";
					ErrorDescription = "";
				}
				else
				{
					// The readings themselves are not touched here; the CalibrationStatus setter
					// has already blanked them if the status changed.
					CO2LevelStatusColor = CO2LevelStatusColor.NoColor;
					if (CalibrationStatus == DeviceCalibrationStatus.CO2_CAL_IN_ERROR_STATE)
					{
						ErrorMessage = "Calibration error";
						ErrorDescription = "Draroro4 device has the calibration error state.\n\nPlease re-calibrate your Draroro4 device using the Draroro4 app";
					}
					else
					{
						ErrorMessage = "Calibration in process";
						ErrorDescription = "Please wait, Draroro4 device calibration in process";
					}
				}
				//Battery
				BatteryLevel = measurements[7];
				//CO2 measurement interval
				MeasurementInterval = RefreshIntervalExtended.MeasurementIntervalToRefreshInterval(BitConverter.ToUInt16(measurements, 9));
				//CO2 measurement age
				LastMeasurementUpdate = DateTime.UtcNow.AddSeconds(-BitConverter.ToUInt16(measurements, 11));
			}
		}

		/// <summary>
		/// Posts the staleness update to the main thread before the await. Data is assigned on the
		/// main thread because AssignMeasurements raises UI-bound notifications.
		/// </summary>
		private async Task DoReadData(IDraroroBluetooth service, CancellationToken token)
		{
			MainThread.BeginInvokeOnMainThread(() => UpdateMeasurementState());
			try
			{
				var measurements = await service.ReadCharacteristic(Id, Constants.DRARORO_SERVICE, Constants.DRARORO_OPEN_MEASUREMENTS, token);
				if (measurements != null)
				{
					MainThread.BeginInvokeOnMainThread(() =>
					{
						AssignMeasurements(measurements);
						// Uses the timestamp just assigned (now minus the reported age). Example:
						// interval Five and an age of 40 s arm the next read in about 261 s.
						Device.StartTimer(TillNextRead(), InvokeRead(service, token));
					});
					return;
				}
				//else - devise does not send any data
			}
			catch (ReadNotPermittedException)
			{
				// The view model listens for changes to these two properties to refresh its error
				// display.
				ErrorMessage = "Enable data reading on your sensor";
				ErrorDescription = "Please enable the Smart Home integration option on your Draroro4 device using the Draroro4 app";
			}
			catch (Exception)
			{
			}
			// On no data, a refused or a failed read, the read is retried after 5 seconds.
			Device.StartTimer(TimeSpan.FromSeconds(5), InvokeRead(service, token));
		}
		/// <summary>
		/// Reads immediately when due, otherwise only arms the timer. All exceptions, including
		/// cancellation, are swallowed, so the task awaited by the caller completes normally.
		/// </summary>
		public async Task ReadData(IDraroroBluetooth service, CancellationToken token)
		{
			try
			{
				if (NeedToRefreshMeasurements)
				{
					await DoReadData(service, token);
				}
				else
				{
					Device.StartTimer(TillNextRead(), InvokeRead(service, token));
				}
			}
			catch (TaskCanceledException)
			{
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Device.StartTimer repeats while the callback returns true, so returning false makes each
		/// timer one-shot. A cancelled token ends the chain because no new read, and so no new
		/// timer, is started.
		/// </summary>
		private Func<bool> InvokeRead(IDraroroBluetooth service, CancellationToken token)
		{
			return () =>
			{
				if (!token.IsCancellationRequested)
					_ = Task.Run(async () => await DoReadData(service, token));
				return false;//Once!
			};
		}
	}
}

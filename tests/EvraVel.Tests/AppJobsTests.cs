/*
 * Runs each job of the app end to end through RunningApp on SimulatedPhone, given sensors and,
 * optionally, stored settings. The tests then check the model, the page's elements, the saved
 * settings and the activity's window. Sensor values are changed mid-test with Around, and Until
 * waits for a condition, because the app reads on its own schedule. Timings therefore follow the
 * interval and age encoded in each packet. Model and page changes go through OnMain so they run on
 * the main thread, and Sleep and Resume drive the app's lifecycle between runs of reading.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android;
using Android.Views;
using Plugin.BluetoothLE;
using Xamarin.Forms;
using Xunit;
using static EvraVel.Tests.RunningApp;

namespace EvraVel.Tests
{
    /// <summary>
    /// Each job of the app, run through MainActivity on the simulated phone.
    /// </summary>
    public class AppJobsTests
    {
        /// <summary>
        /// A green reading whose age equals its one-minute interval, so the next read comes a
        /// second later.
        /// </summary>
        private static byte[] Reading(int co2) => SharedPartTests.Packet(co2, 450, 10132, 45, 80, 0x01, 60, 60);

        /// <summary>
        /// Office carries a green reading of CO2 650. Many tests wait for Co2 == 650 to know that
        /// the first read has landed.
        /// </summary>
        private static readonly SimulatedSensor Office = Sensor(1, "Office", Reading(650));

        [Fact]
        public void StartWithoutStoredSensorOpensConfigurationAndScans()
        {
            // With no stored settings, the app opens in configuration and scans, and
            // AccessFineLocation ends up among the granted permissions.
            using var app = new RunningApp(new[] { Office });
            Assert.IsType<MainPage>(app.Page);
            Assert.True(app.Model.Configure);
            app.Until(() => app.Model.Scanning);
            Assert.Contains(Manifest.Permission.AccessFineLocation, SimulatedPhone.Granted);
        }

        [Fact]
        public void ScanListsDraroroSensorsOnceEachByRealNameSorted()
        {
            // LabDFU is listed as Lab even though its characteristic refuses reads, since the list
            // needs only the advertisement. Kitchen carries manufacturer 76 and is dropped, and
            // the names come out sorted.
            using var app = new RunningApp(new[] { Sensor(1, "Office", Reading(650)), Sensor(2, "LabDFU", null), Sensor(3, "Kitchen", Reading(650), manufacturer: 76) });
            Assert.Equal(new[] { "Lab", "Office" }, app.Scan());
        }

        [Fact]
        public void ChosenSensorIsSavedAndRead()
        {
            using var app = new RunningApp(new[] { Office });
            app.Scan();
            // CloseConfig can't run until a sensor is selected.
            Assert.False(app.Model.CloseConfig.CanExecute(null));
            app.OnMain(() => app.Model.Selected = app.Model.SensorList.Single());
            Assert.True(app.Model.CloseConfig.CanExecute(null));
            app.OnMain(() => app.Model.CloseConfig.Execute(null));
            // Closing configuration leaves it, starts reading and stores the choice, with the id
            // saved as the Guid's string form.
            app.Until(() => app.Model.Sensor.Co2 == 650);
            Assert.False(app.Model.Configure);
            Assert.Equal(Office.Uuid.ToString(), DataBaseCore.Read().DeviceId);
            Assert.Equal("Office", DataBaseCore.Read().DeviceName);
        }

        [Fact]
        public void ReadingsAreShownAndReadAgainWhenTheSensorUpdates()
        {
            // The other values and the yellow colour come from this packet rather than from
            // Office's, whose reading is replaced.
            var packet = SharedPartTests.Packet(650, 451, 10132, 45, 77, 0x02, 60, 58);
            using var app = new RunningApp(new[] { Sensor(1, "Office", packet) }, Chosen(Office));
            app.Until(() => app.Model.Sensor.Co2 == 650);
            var labels = app.OnMain(() => app.Elements().OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text).ToList());
            // Temperature code 451 shows as 22.6 and 10132 as 1013.2. Code 450 gives 22.5
            // elsewhere, so 451 gives 22.55, rounded to 22.6.
            Assert.Contains("22.6", labels);
            Assert.Contains("1013.2", labels);
            Assert.Contains("45", labels);
            Assert.Equal(CO2LevelStatusColorExtended.Yellow, app.Model.Sensor.CO2Color);
            Assert.Equal(77, app.Model.Sensor.BatteryLevel);

            // Age 58 of 60 seconds: the next read comes about 3 seconds later, not before.
            Around(Sensor(1, "Office", Reading(900)));
            // After 1.5 seconds the old value must still stand, which shows the app waits for the
            // reading's age to run out rather than reading at once.
            Thread.Sleep(1500);
            Assert.Equal(650, app.Model.Sensor.Co2);
            app.Until(() => app.Model.Sensor.Co2 == 900, 5);
        }

        [Fact]
        public void StaleReadingsAreObsoleteAndTheStatusBarFaded()
        {
            // The sensor is out of reach, and the stored reading is ten minutes old against a
            // one-minute interval. The stored value can only turn Obsolete and cannot be
            // refreshed.
            using var app = new RunningApp(new[] { Sensor(1, "Office", Reading(650), outOfRange: true) }, settings =>
            {
                Chosen(Office)(settings);
                settings.Interval = RefreshInterval.One;
                settings.LastCo2 = 650;
                settings.LastCo2Color = CO2LevelStatusColor.Green;
                settings.LastUpdated = DateTime.UtcNow.AddMinutes(-10);
            });
            app.Until(() => app.Model.Sensor.MeasurementState == MeasurementStateEnum.Obsolete);
            // Each channel of the faded colour is 40 % of the green and 60 % of the page
            // background. For example, a channel of 1.0 over a background of 0.0 gives 0.4.
            var faded = Color.FromRgb(0.4 * CO2LevelStatusColorExtended.Green.R + 0.6 * app.Page.BackgroundColor.R,
                0.4 * CO2LevelStatusColorExtended.Green.G + 0.6 * app.Page.BackgroundColor.G, 0.4 * CO2LevelStatusColorExtended.Green.B + 0.6 * app.Page.BackgroundColor.B);
            app.Until(() => app.Activity.Window.StatusBarColor == Xamarin.Forms.Platform.Android.ColorExtensions.ToAndroid(faded));
        }

        [Fact]
        public void SensorProblemsShowTheirMessages()
        {
            // A null characteristic makes the sensor refuse reads. The app asks for data reading
            // to be enabled and offers another sensor as the resolution.
            using var app = new RunningApp(new[] { Sensor(1, "Office", null) }, Chosen(Office));
            app.Until(() => app.Model.ErrorMessage == "Enable data reading on your sensor");
            Assert.Equal("Select another sensor", app.Model.ResolveCaption);

            // Status 0x0D must show as a calibration error and mark the CO2 value invalid.
            Around(Sensor(1, "Office", SharedPartTests.Packet(650, 450, 10132, 45, 80, 0x0D, 60, 60)));
            app.Until(() => app.Model.ErrorMessage == "Calibration error");
            Assert.False(app.Model.Sensor.Co2Valid);

            // Out of reach nothing comes; back in reach, the retry five seconds on reads it.
            Around(Sensor(1, "Office", Reading(700), outOfRange: true));
            Thread.Sleep(2000);
            Assert.False(app.Model.Sensor.Co2Valid);
            Around(Sensor(1, "Office", Reading(700)));
            // The limit of 8 leaves room for the five-second retry and the read after it.
            app.Until(() => app.Model.Sensor.Co2 == 700, 8);
            // A good read clears the message to the empty string.
            Assert.Equal("", app.Model.ErrorMessage);
        }

        [Fact]
        public void PreferencesChangeThePageAndAreSaved()
        {
            using var app = new RunningApp(new[] { Office }, Chosen(Office));
            app.Until(() => app.Model.Sensor.Co2 == 650);
            app.OnMain(() =>
            {
                // Checking the radio buttons whose Value is Fahrenheit, mmHg or Dark changes the
                // preferences the way a tap would.
                foreach (var radio in app.Elements().OfType<RadioButton>().Where(r => new object[] { TemperatureUnit.Fahrenheit, PressureUnit.mmHg, ColorScheme.Dark }.Contains(r.Value)))
                    radio.IsChecked = true;
            });
            var labels = app.OnMain(() => app.Elements().OfType<Label>().Select(l => l.Text).ToList());
            // 22.5 × 1.8 + 32 gives 72.5 °F, and 1013.2 hPa × 0.750062 ≈ 759.96, shown as 760.0
            // mmHg.
            Assert.Contains("72.5", labels);
            Assert.Contains("°F", labels);
            Assert.Contains("760.0", labels);
            Assert.Equal(Color.FromHex("#242526"), app.Page.BackgroundColor);
            // The preferences are already stored without any sleep.
            var saved = DataBaseCore.Read();
            Assert.Equal((ColorScheme.Dark, TemperatureUnit.Fahrenheit, PressureUnit.mmHg), (saved.ColorScheme, saved.TemperatureUnit, saved.PressureUnit));
        }

        [Fact]
        public void NewStartOpensOnTheStoredSensorReadingsAndPreferences()
        {
            // The first run stores the sensor, its reading and the Light scheme, and disposing it
            // ends that run before the second starts.
            using (var first = new RunningApp(new[] { Office }, Chosen(Office)))
            {
                first.Until(() => first.Model.Sensor.Co2 == 650);
                first.OnMain(() => first.Model.Preferences.ColorScheme = ColorScheme.Light);
            }
            // keepData keeps the stored settings. With the sensor out of range nothing new is
            // read, so 650, 22.5 and Light can only come from storage.
            using var app = new RunningApp(new[] { Sensor(1, "Office", Reading(650), outOfRange: true) }, keepData: true);
            Assert.False(app.Model.Configure);
            Assert.Equal(Office.Uuid, app.Model.Sensor.Id);
            Assert.Equal(650, app.Model.Sensor.Co2);
            Assert.Equal(22.5f, app.Model.Sensor.Temperature);
            Assert.Equal(ColorScheme.Light, app.Model.Preferences.ColorScheme);
        }

        [Fact]
        public void SystemProblemsShowAndResolveAndRecover()
        {
            using var app = new RunningApp(new[] { Office }, Chosen(Office));
            app.Until(() => app.Model.Sensor.Co2 == 650);

            // Permissions taken away while the app runs take effect after the sleep and resume.
            SimulatedPhone.SetPermissions(false, new[] { Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation });
            app.Sleep();
            app.Resume();
            app.Until(() => app.Model.ErrorMessage == "Access denied");
            app.OnMain(() => app.Model.Resolve.Execute(null));
            // Resolving a permission problem opens the app's details settings. The test then
            // grants the permissions itself, as the user would there.
            Assert.Equal(Android.Provider.Settings.ActionApplicationDetailsSettings, SimulatedPhone.StartedActivities.Last().Action);
            SimulatedPhone.SetPermissions(true, new[] { Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation });
            app.Sleep();
            app.Resume();
            app.Until(() => app.Model.ErrorMessage == "");

            // Bluetooth is switched on the main thread.
            app.OnMain(() => SimulatedPhone.SwitchBluetooth(false));
            app.Until(() => app.Model.ErrorMessage == "Disabled Bluetooth");
            app.OnMain(() => app.Model.Resolve.Execute(null));
            Assert.Equal(Android.Provider.Settings.ActionBluetoothSettings, SimulatedPhone.StartedActivities.Last().Action);
            // The value changes while Bluetooth is off, so 800 appears only once reading restarts
            // after Bluetooth comes back on.
            Around(Sensor(1, "Office", Reading(800)));
            app.OnMain(() => SimulatedPhone.SwitchBluetooth(true));
            app.Until(() => app.Model.Sensor.Co2 == 800 && app.Model.ErrorMessage == "");

            app.OnMain(() => SimulatedPhone.SwitchLocation(false));
            app.Until(() => app.Model.ErrorMessage == "Disabled Location");
            app.OnMain(() => app.Model.Resolve.Execute(null));
            Assert.Equal(Android.Provider.Settings.ActionLocationSourceSettings, SimulatedPhone.StartedActivities.Last().Action);
            app.OnMain(() => SimulatedPhone.SwitchLocation(true));
            app.Until(() => app.Model.ErrorMessage == "");
        }

        [Fact]
        public void ScreenSizeSetsLayoutAndSystemBars()
        {
            using var app = new RunningApp(new[] { Office }, Chosen(Office));
            app.Until(() => app.Model.Sensor.Co2 == 650 && app.Activity.Window.StatusBarColor == Xamarin.Forms.Platform.Android.ColorExtensions.ToAndroid(CO2LevelStatusColorExtended.Green));
            // On a portrait screen the navigation bar is hidden through the decor view's
            // SystemUiVisibility.
            Assert.True(((int)app.Activity.Window.DecorView.SystemUiVisibility & (int)SystemUiFlags.HideNavigation) != 0);
            // Precision 3 compares the CO2 font size to three decimal places.
            Assert.Equal(154, app.Model.Co2FontSize, 3);

            // A layout wider than tall makes the screen landscape and the window fullscreen. The
            // 400 by 800 layout below undoes the fullscreen flag.
            app.OnMain(() => app.Page.Layout(new Rectangle(0, 0, 800, 400)));
            Assert.True(app.Model.Screen.Landscape);
            Assert.True(app.Activity.Window.Flags.HasFlag(WindowManagerFlags.Fullscreen));

            app.OnMain(() => app.Page.Layout(new Rectangle(0, 0, 400, 800)));
            Assert.False(app.Activity.Window.Flags.HasFlag(WindowManagerFlags.Fullscreen));
            // In configuration, the status bar takes the ActiveOption resource colour in place of
            // the CO2 colour.
            app.OnMain(() => app.Model.OpenConfig.Execute(null));
            app.Until(() => app.Activity.Window.StatusBarColor == Xamarin.Forms.Platform.Android.ColorExtensions.ToAndroid((Color)Application.Current.Resources["ActiveOption"]));
        }

        [Fact]
        public void ConfigureAgainListsTheCurrentSensorFirst()
        {
            using var app = new RunningApp(new[] { Office, Sensor(2, "Attic", Reading(500)) }, Chosen(Office));
            app.Until(() => app.Model.Sensor.Co2 == 650);
            app.OnMain(() => app.Model.OpenConfig.Execute(null));
            Assert.True(app.Model.Configure);
            // Office comes first because it is the current sensor, though Attic sorts before it by
            // name.
            Assert.Equal(new[] { "Office", "Attic" }, app.Scan());
        }

        [Fact]
        public void SleepStopsAndSavesResumeStartsAgain()
        {
            using var app = new RunningApp(new[] { Office }, Chosen(Office));
            app.Until(() => app.Model.Sensor.Co2 == 650);
            // Sleep saves the last CO2 and stops reading. The reading's age calls for a read a
            // second later, yet 1200 is not picked up within 2.5 seconds.
            app.Sleep();
            Assert.Equal(650, DataBaseCore.Read().LastCo2);
            Around(Sensor(1, "Office", Reading(1200)));
            Thread.Sleep(2500);
            Assert.Equal(650, app.Model.Sensor.Co2);
            app.Resume();
            // Resume starts reading again, so the changed value arrives.
            app.Until(() => app.Model.Sensor.Co2 == 1200);
        }

        [Fact]
        public void SettingsShowAboutTextAndVersion()
        {
            using var app = new RunningApp(new[] { Office });
            var labels = app.OnMain(() => app.Elements().OfType<Label>().Select(l => l.Text).ToList());
            Assert.Contains(app.Model.AboutText, labels);
            // The expected version comes from the app's Version.txt, found five folders above the
            // test binaries and trimmed of surrounding whitespace.
            var version = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../EvraVel/src/Resources/Version.txt")).Trim();
            Assert.Contains("Version " + version, labels);
        }
    }
}

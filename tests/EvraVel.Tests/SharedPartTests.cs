/*
 * Unit tests for the shared sensor code, each building its input and checking the outcome. Packet
 * lays readings out in a 13-byte buffer; AssignMeasurements decodes it into a Sensor's readings,
 * colours, interval, age and error text. Replies stands in for the Bluetooth link so ReadData can
 * be driven through a failed read. AppData.Restart gives each test a fresh data folder, or keeps
 * it to check that Save and Load round-trip settings. The converters are checked for unit,
 * precision and empty output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EvraVel;
using Xunit;

namespace EvraVel.Tests
{
    public class SharedPartTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with erased app data.
        /// </summary>
        public SharedPartTests() => AppData.Restart(erase: true);

        /// <summary>
        /// A packet: CO2, temperature in twentieths, pressure in tens of Pa, humidity, battery,
        /// calibration and colour bits, interval and age in seconds.
        /// </summary>
        public static byte[] Packet(int co2, short temperature, int pressure, byte humidity, byte battery, byte flags, int interval, int age)
        {
            // Layout: CO2 at 0–1, temperature 2–3, pressure 4–5, humidity 6, battery 7, flags 8,
            // interval 9–10, age 11–12. The 16-bit fields are written in BitConverter's byte
            // order.
            var packet = new byte[13];
            BitConverter.GetBytes((ushort)co2).CopyTo(packet, 0);
            BitConverter.GetBytes(temperature).CopyTo(packet, 2);
            BitConverter.GetBytes((ushort)pressure).CopyTo(packet, 4);
            packet[6] = humidity;
            packet[7] = battery;
            packet[8] = flags;
            BitConverter.GetBytes((ushort)interval).CopyTo(packet, 9);
            BitConverter.GetBytes((ushort)age).CopyTo(packet, 11);
            return packet;
        }

        [Fact]
        public void PacketGivesEveryReading()
        {
            var sensor = new Sensor();
            // Pressure 10132 in tens of Pa should read as 101320 Pa. Flags 0x02 should give
            // yellow, interval 300 s RefreshInterval.Five, and age 30 s a last update about 30 s
            // ago.
            sensor.AssignMeasurements(Packet(812, 449, 10132, 45, 77, 0x02, 300, 30));

            Assert.Equal(812f, sensor.Co2);
            Assert.Equal(22.5f, sensor.Temperature);
            Assert.Equal(101320f, sensor.Pressure);
            Assert.Equal(45f, sensor.Humidity);
            Assert.Equal(77, sensor.BatteryLevel);
            Assert.Equal(CO2LevelStatusColor.Yellow, sensor.CO2LevelStatusColor);
            Assert.Equal(CO2LevelStatusColorExtended.Yellow, sensor.CO2Color);
            Assert.Equal(RefreshInterval.Five, sensor.MeasurementInterval);
            // The upper bound of 35 s leaves room for the time the test itself takes.
            Assert.InRange((DateTime.UtcNow - sensor.LastMeasurementUpdate).TotalSeconds, 29, 35);
            Assert.Equal(MeasurementStateEnum.Recent, sensor.MeasurementState);
            Assert.Equal("", sensor.ErrorMessage);
        }

        [Fact]
        public void PacketEdgeCases()
        {
            var sensor = new Sensor();
            // Setting bit 0x8000 on the CO2 word should mark CO2 invalid. The negative temperature
            // checks the signed field, and 120 s should map to RefreshInterval.Two.
            sensor.AssignMeasurements(Packet(0x8000 | 700, -449, 9000, 50, 50, 0x01, 120, 0));
            Assert.False(sensor.Co2Valid);
            Assert.Equal(-22.5f, sensor.Temperature);
            Assert.Equal(RefreshInterval.Two, sensor.MeasurementInterval);

            // A short packet changes nothing.
            sensor.AssignMeasurements(Packet(900, 400, 9000, 50, 10, 0x01, 600, 0)[..12]);
            // Battery 50 and interval Two are still the values from the first packet, so the
            // 12-byte packet was ignored.
            Assert.Equal(50, sensor.BatteryLevel);
            Assert.Equal(RefreshInterval.Two, sensor.MeasurementInterval);
        }

        [Theory]
        [InlineData(0x04, "Calibration in process")]
        [InlineData(0x0C, "Calibration error")]
        public void CalibrationNotDoneShowsItsMessageAndNoReadings(byte flags, string message)
        {
            var sensor = new Sensor();
            // A first good packet fills every reading, so the next assert shows the calibration
            // packet cleared them.
            sensor.AssignMeasurements(Packet(812, 449, 10132, 45, 77, 0x01, 300, 0));
            // The calibration bits are combined with colour bit 0x01; 0x04 should give the
            // in-process message and 0x0C the error message.
            sensor.AssignMeasurements(Packet(812, 449, 10132, 45, 60, (byte)(flags | 0x01), 300, 0));

            Assert.Equal(message, sensor.ErrorMessage);
            Assert.NotEqual("", sensor.ErrorDescription);
            Assert.False(sensor.Co2Valid || sensor.TemperatureValid || sensor.PressureValid || sensor.HumidityValid);
            Assert.Equal(CO2LevelStatusColor.NoColor, sensor.CO2LevelStatusColor);
            // Battery 60 comes from the calibration packet, so battery is still updated while the
            // readings are withheld.
            Assert.Equal(60, sensor.BatteryLevel);
        }

        [Fact]
        public void ReadingsOlderThanTwiceTheIntervalAreObsolete()
        {
            var sensor = new Sensor();
            sensor.AssignMeasurements(Packet(812, 449, 10132, 45, 77, 0x01, 60, 30));
            Assert.Equal(MeasurementStateEnum.Recent, sensor.MeasurementState);
            Assert.False(sensor.NeedToRefreshMeasurements);
            // With a 60 s interval, age 30 stays within 2 × 60 = 120 s and counts as recent. Age
            // 125 is past that and should count as obsolete and ask for a refresh.
            sensor.AssignMeasurements(Packet(812, 449, 10132, 45, 77, 0x01, 60, 125));
            Assert.Equal(MeasurementStateEnum.Obsolete, sensor.MeasurementState);
            Assert.True(sensor.NeedToRefreshMeasurements);
        }

        /// <summary>
        /// A sensor that answers each read with the next of its replies: a packet, or an
        /// exception to throw.
        /// </summary>
        private class Replies : IDraroroBluetooth
        {
            /// <summary>
            /// Replies are taken in the given order. Once they run out, Dequeue throws
            /// InvalidOperationException.
            /// </summary>
            private readonly Queue<object> replies;
            public Replies(params object[] replies) => this.replies = new Queue<object>(replies);
            public Task<byte[]> ReadCharacteristic(Guid deviceUuid, Guid serviceUuid, Guid characteristicUuid, CancellationToken cancellationToken) =>
                replies.Dequeue() switch { Exception e => throw e, var packet => Task.FromResult((byte[])packet) };
            /// <summary>
            /// Every member other than ReadCharacteristic throws NotSupportedException, so a call
            /// to any of them fails the read.
            /// </summary>
            public Task<IList<IDraroroDevice>> DiscoverDevices(Guid serviceUuid, CancellationToken cancellationToken) => throw new NotSupportedException();
            public void Stop() => throw new NotSupportedException();
            public bool IsEnabled(SysService service) => throw new NotSupportedException();
            public void RegisterStateHandler(EventHandler<SettingsEventArgs> handler) => throw new NotSupportedException();
            public void UnRegisterStateHandler(EventHandler<SettingsEventArgs> handler) => throw new NotSupportedException();
            public void OpenSettings(SysService service) => throw new NotSupportedException();
        }

        [Fact]
        public void AFailedReadIsTriedAgain()
        {
            // Xamarin.Forms is initialised before ReadData runs.
            Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
            var sensor = new Sensor();
            using var stop = new CancellationTokenSource();
            // The replies are a good packet (CO2 650), a lost connection, then CO2 900. Seeing 900
            // shows the read was tried again after the failure.
            sensor.ReadData(new Replies(Packet(650, 450, 10132, 45, 80, 0x01, 60, 60), new IOException("Connection lost"), Packet(900, 450, 10132, 45, 80, 0x01, 60, 0)), stop.Token).Wait();
            var clock = Stopwatch.StartNew();
            // CO2 may reach 900 only after the returned task ends, so this polls every 50 ms for
            // up to ten seconds. Cancelling afterwards stops further reads.
            while (sensor.Co2 != 900 && clock.Elapsed.TotalSeconds < 10)
                Thread.Sleep(50);
            stop.Cancel();
            Assert.Equal(900f, sensor.Co2);
        }

        [Fact]
        public void SettingsFileKeepsSensorPreferencesAndReadings()
        {
            var sensor = new Sensor();
            sensor.Id = Guid.Parse("6b1a1f0e-0000-4000-8000-000000000001");
            sensor.Name = "Office";
            sensor.AssignMeasurements(Packet(812, 449, 10132, 45, 77, 0x01, 300, 0));
            sensor.SaveMeasurements();
            var preferences = new Preferences();
            preferences.Load();
            preferences.ColorScheme = ColorScheme.Dark;
            preferences.PressureUnit = PressureUnit.inHg;

            // Restarting without erasing keeps the settings file, so the new Sensor and
            // Preferences must load what was stored above.
            AppData.Restart(erase: false);
            var loaded = new Sensor();
            loaded.Load();
            var loadedPreferences = new Preferences();
            loadedPreferences.Load();

            Assert.Equal(sensor.Id, loaded.Id);
            Assert.Equal("Office", loaded.Name);
            Assert.Equal(812f, loaded.Co2);
            Assert.Equal(22.5f, loaded.Temperature);
            // The timestamp must survive the save and load exactly, not just approximately.
            Assert.Equal(sensor.LastMeasurementUpdate, loaded.LastMeasurementUpdate);
            Assert.Equal(ColorScheme.Dark, loadedPreferences.ColorScheme);
            // TemperatureUnit was never set, so this checks that an untouched default survives
            // too.
            Assert.Equal(TemperatureUnit.Celsius, loadedPreferences.TemperatureUnit);
            Assert.Equal(PressureUnit.inHg, loadedPreferences.PressureUnit);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("{ not json")]
        public void MissingOrBrokenFileGivesNewSettings(string content)
        {
            // With null no file is written, so after the erase the settings file is missing.
            // Otherwise it holds text that is not valid JSON.
            if (content != null)
                File.WriteAllText(AppData.SettingsFile, content);
            var sensor = new Sensor();
            sensor.Load();
            // Both cases should give an empty Id, no valid CO2 and an empty DeviceId instead of
            // throwing.
            Assert.Equal(Guid.Empty, sensor.Id);
            Assert.False(sensor.Co2Valid);
            Assert.Equal("", DataBaseCore.Read().DeviceId);
        }

        [Theory]
        [InlineData(TemperatureUnit.Celsius, "21.5")]
        [InlineData(TemperatureUnit.Fahrenheit, "70.7")]
        public void TemperatureShownInEachUnit(TemperatureUnit unit, string shown)
        {
            // 21.5 °C × 9/5 + 32 = 70.7 °F, shown with one decimal.
            Assert.Equal(shown, new TemperatureMeasurement().Convert(new object[] { 21.5f, unit }, typeof(string), null, null));
            Assert.Equal("", new TemperatureMeasurement().Convert(new object[] { float.NaN, unit }, typeof(string), null, null));
            // A double rather than a float gives empty text, the same as NaN.
            Assert.Equal("", new TemperatureMeasurement().Convert(new object[] { 21.5, unit }, typeof(string), null, null));
        }

        [Theory]
        [InlineData(PressureUnit.hPa, "1013.2")]
        [InlineData(PressureUnit.mmHg, "760.0")]
        [InlineData(PressureUnit.inHg, "29.92")]
        [InlineData(PressureUnit.atm, "1.000")]
        [InlineData(PressureUnit.psi, "14.70")]
        public void PressureShownInEachUnitWithItsPrecision(PressureUnit unit, string shown)
        {
            // Standard pressure, 101325 Pa, is shown with one decimal in hPa and mmHg, two in inHg
            // and psi, and three in atm.
            Assert.Equal(shown, new PressureMeasurement().Convert(new object[] { 101325f, unit }, typeof(string), null, null));
            // An unset binding value gives empty text rather than a number.
            Assert.Equal("", new PressureMeasurement().Convert(new object[] { Xamarin.Forms.BindableProperty.UnsetValue, unit }, typeof(string), null, null));
        }
    }
}

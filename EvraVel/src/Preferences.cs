/*
 * Holds the display choices as bindable properties. Setting one to a new value raises
 * PropertyChanged and then writes just that field into the settings through a new DatabaseContext.
 * Load copies the stored values in while Loading is true, so the setters' Save calls return at
 * once and nothing is written back.
 */
using System;

namespace EvraVel
{
    /// <summary>
    /// The user's display choices, kept in the settings file.
    /// </summary>
    public class Preferences : ObservableProperties
    {
        private ColorScheme colorScheme;
        public ColorScheme ColorScheme
        {
            get => colorScheme;
            // The lambda captures value, so the stored value is the one just assigned; assigning
            // an equal value skips both the event and the save.
            set => SetProperty(ref colorScheme, value, () => Save(settings => settings.ColorScheme = value));
        }
        private TemperatureUnit temperatureUnit;
        public TemperatureUnit TemperatureUnit
        {
            get => temperatureUnit;
            set => SetProperty(ref temperatureUnit, value, () => Save(settings => settings.TemperatureUnit = value));
        }
        private PressureUnit pressureUnit;
        public PressureUnit PressureUnit
        {
            get => pressureUnit;
            set => SetProperty(ref pressureUnit, value, () => Save(settings => settings.PressureUnit = value));
        }

        private bool Loading { get; set; } = false;
        public void Load()
        {
            Loading = true;
            using (var context = new DatabaseContext())
            {
                ColorScheme = context.settings.ColorScheme;
                TemperatureUnit = context.settings.TemperatureUnit;
                PressureUnit = context.settings.PressureUnit;
            }
            Loading = false;
        }

        /// <summary>
        /// While loading, nothing is written back to storage.
        /// </summary>
        private void Save(Action<Settings> change)
        {
            if (Loading)
                return;
            using (var context = new DatabaseContext())
            {
                change(context.settings);
            }
        }
    }
}

/*
 * Lays out and colors a Xamarin.Forms page that shows a CO2 reading. Each new page size is stored
 * on the view model and used to derive the CO2 font size and set the background from the color
 * scheme. On Android it then shows or hides the status bar; on iOS it applies safe-area margins.
 * The sensor, the preferences and the view model all raise property changes into one handler,
 * which recolors the status bar. The constructor adds the option template resource before
 * InitializeComponent so it is available while the XAML loads.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;
using System.ComponentModel;

namespace EvraVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Share of page height (landscape or portrait) given to the CO2 text; dividing by
        /// CO2_HEIGHT turns that share into a font size.
        /// </summary>
        private const double CO2_TO_HEIGHT_LANDSCAPE = 0.46;
        private const double CO2_TO_HEIGHT_PORTRAIT = 0.24;
        private const double CO2_TO_WIDTH_LANDSCAPE = 0.625;
        private const double CO2_TO_WIDTH_PORTRAIT = 1;
        private const double CO2_HEIGHT = 1.2;

        private readonly SensorViewModel sensorViewModel;
        private readonly ColorSchemeColor colorConverter;

        public MainPage(SensorViewModel viewModel)
        {
            colorConverter = new ColorSchemeColor();
            // Binding context is set before InitializeComponent so XAML bindings resolve against
            // the view model from the start.
            BindingContext = sensorViewModel = viewModel;
            Resources.Add("OptionTemplate", CreateOptionTemplate());
            InitializeComponent();

            sensorViewModel.Sensor.PropertyChanged += Sensor_PropertyChanged;
            sensorViewModel.Preferences.PropertyChanged += Sensor_PropertyChanged;
            sensorViewModel.PropertyChanged += Sensor_PropertyChanged;

            Focused += MainPage_Focused;
        }

        private void MainPage_Focused(object sender, FocusEventArgs e)
        {
            HideNavigationBar();
        }

        /// <summary>
        /// Shared by three sources, so it filters on property name; a scheme change refreshes the
        /// background first because SetStatusBarColor blends with pageMain.BackgroundColor.
        /// </summary>
        private void Sensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Update color if user changes schema or display mode or sensor updates or user returns to app
            if (e.PropertyName == "CO2Color" || e.PropertyName == "MeasurementState" || 
                e.PropertyName == "Configure" || e.PropertyName == "ErrorMessage" ||
                e.PropertyName == "ErrorMessage" || e.PropertyName == "ColorScheme")
            {
                if (e.PropertyName == "ColorScheme")
                    pageMain.BackgroundColor = (Color)colorConverter.Convert(sensorViewModel.Preferences.ColorScheme, typeof(Color), "Background", null);
                SetStatusBarColor();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (!DesignMode.IsDesignModeEnabled)
            {
                var screen = new ScreenSize(width, height);

                // skip if screen does not change
                if (sensorViewModel.Screen == screen)
                {
                    return;
                }

                // Stored before SetStatusBarColor runs, since that method reads Screen.Landscape.
                sensorViewModel.Screen = screen;

                // The font size is the smaller of a height bound and a width bound. For example,
                // portrait 400x800 gives 800*0.24/1.2 = 160 and 400*1*0.385 = 154, so 154.
                var fontSizeHeight = height * (screen.Landscape ? CO2_TO_HEIGHT_LANDSCAPE : CO2_TO_HEIGHT_PORTRAIT) / CO2_HEIGHT;
                var fontSizeWidth = width * (screen.Landscape ? CO2_TO_WIDTH_LANDSCAPE : CO2_TO_WIDTH_PORTRAIT) * 0.385;
                sensorViewModel.Co2FontSize = Math.Min(fontSizeHeight, fontSizeWidth);

                pageMain.BackgroundColor = (Color)colorConverter.Convert(sensorViewModel.Preferences.ColorScheme, typeof(Color), "Background", null);

                if (Device.RuntimePlatform == Device.Android)
                {
                    // In landscape the status bar is hidden, and SetStatusBarColor then leaves its
                    // color alone.
                    if (screen.Landscape)
                    {
                        DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                    }
                    else
                    {
                        DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    }
                    SetStatusBarColor();
                }
                else
                {
                    SetSafeArea(screen.Landscape);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on the main thread, and any exception is ignored so that keeping the screen on
            // cannot stop the page from appearing.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    DeviceDisplay.KeepScreenOn = true;
                }
                catch (Exception)
                {
                    // Do nothing
                }
            });

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Safe-area insets are reapplied on appearing, with landscape taken as Width
                // greater than Height.
                SetSafeArea(Width > Height);
            }
        }

        private void SetStatusBarColor()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                if (!sensorViewModel.Screen.Landscape)  // Hide navigation bar is sufficient in landscape
                {
                    Color statusColor;
                    // While configuring, the status bar takes the ActiveOption resource color
                    // instead of the reading's color.
                    if (sensorViewModel.Configure)
                    {
                        statusColor = (Color)Application.Current.Resources["ActiveOption"];
                    }
                    else
                    {
                        // A recent measurement uses the full CO2 color; otherwise it is blended
                        // 40% into the page background to look faded.
                        statusColor = sensorViewModel.Sensor.MeasurementState == MeasurementStateEnum.Recent ?
                            sensorViewModel.Sensor.CO2Color :
                            OpaqueColor(0.4, sensorViewModel.Sensor.CO2Color, pageMain.BackgroundColor);
                        // A non-empty error on either the sensor or the view model pulls the color
                        // halfway toward ActiveText.
                        if (sensorViewModel.Sensor.ErrorMessage != "" || sensorViewModel.ErrorMessage != "")
                        {
                            statusColor = OpaqueColor(0.5, (Color)Application.Current.Resources["ActiveText"], statusColor);
                        }
                    }
                    DependencyService.Get<IStatusBarStyleManager>().SetStatusBarColor(statusColor);
                }
            }
        }

        /// <summary>
        /// Per-channel linear blend of two colors with channels from 0 to 1. For example, opacity
        /// 0.4 with foreground R 1.0 and background R 0.0 gives R 0.4.
        /// </summary>
        private Color OpaqueColor(double opacity, Color foreground, Color background)
        {
            return Color.FromRgb(opacity * foreground.R + (1 - opacity) * background.R,
                                 opacity * foreground.G + (1 - opacity) * background.G,
                                 opacity * foreground.B + (1 - opacity) * background.B);
        }

        private void SetSafeArea(bool landscape)
        {
            var insets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
            // Only the top inset is applied to the title bar.
            titleBar.Margin = new Thickness(0, insets.Top, 0, 0);
            // The single-value Thickness constructor applies insets.Left to both left and right,
            // with no vertical margin.
            settings.Margin = new Thickness(insets.Left, 0);
        }

        public void HideNavigationBar()
        {
            // Called on every focus event, so the navigation bar is hidden again each time the
            // page regains focus.
            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<IStatusBarStyleManager>().HideNavigationBar();
            }
        }
    }
}

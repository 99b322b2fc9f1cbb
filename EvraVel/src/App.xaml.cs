using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvraVel
{
    /// <summary>
    /// App to show that you know the data from your carbon dioxide, temperature, pressure and humidity sensor. With even Bluetooth functions!
    /// </summary>
    public partial class App : Application
    {
        private readonly MainPage? page;
        private readonly SensorViewModel viewModel;

        /// <summary>
        /// Constructor for App. Constructs the page and initializes everything.
        /// </summary>
        public App()
        {
            viewModel = new(getBluetooth());
            // Loads the shared colours and styles. It must run before the page is built so the
            // page's resource lookups resolve.
            InitializeComponent();
            MainPage = page = new(viewModel);
        }

        private static IDraroroBluetooth? getBluetooth()
        {
            // Returns null when no platform registers an implementation.
            return DependencyService.Get<IDraroroBluetooth>();
        }

        /// <summary>
        /// Started on App startup.
        /// </summary>
        protected override void OnStart()
        {
            viewModel.StartService();
        }

        /// <summary>
        /// Started on App freezing.
        /// </summary>
        protected override void OnSleep()
        {
            // Matches the start in OnStart and OnResume, so reading stops while the app is in the
            // background.
            viewModel.StopService();
        }

        /// <summary>
        /// Called on App unfreezing.
        /// </summary>
        protected override void OnResume()
        {
            viewModel.StartService();
        }
    }
}

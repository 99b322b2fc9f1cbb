namespace EvraVel
{
    /// <summary>
    /// Base of the view models: bindable properties and a busy state.
    /// </summary>
    public class BaseViewModel : ObservableProperties
    {
        private bool isBusy;
        public bool IsBusy { get => isBusy; private set => SetProperty(ref isBusy, value); }
        public string? BusyMessage { get; private set; }

        public void SetBusy(string? message)
        {
            BusyMessage = message;
            IsBusy = true;
        }

        public void ClearBusy(string? message)
        {
            BusyMessage = message;
            IsBusy = false;
        }
    }
}

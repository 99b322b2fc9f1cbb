using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EvraVel
{
    /// <summary>
    /// Base for objects whose properties are bound: a changed value raises PropertyChanged, then
    /// runs the optional action; an unchanged value does neither.
    /// </summary>
    public class ObservableProperties : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, Action? onChanged = null, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            onChanged?.Invoke();
            return true;
        }

        protected bool SetProperty<T>(ref T field, T value, string propertyName) => SetProperty(ref field, value, null, propertyName);

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

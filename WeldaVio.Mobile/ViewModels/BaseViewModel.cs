/*
 * Supplies the change notification that the view models below build on. SetProperty stores a new
 * value and raises PropertyChanged only when it differs from the old one. Initialize is an empty
 * virtual hook that subclasses override to take start-up parameters.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WeldaVio.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public virtual void Initialize(params object[] parameters)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(
            ref T backingStore,
            T value,
            [CallerMemberName] string propertyName = "",
            bool raisePropertyChanged = true)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;

            if (raisePropertyChanged)
                OnPropertyChanged(propertyName);

            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

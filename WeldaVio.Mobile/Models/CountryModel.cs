/*
 * Holds one country's display fields (flag key, name, ISO region code and phone calling code) as a
 * bindable object. Each setter goes through SetProperty, which stores the value and raises
 * PropertyChanged only when it differs from the current one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WeldaVio.Models;

public class CountryModel : INotifyPropertyChanged
{
    private string _flagUrl;
    public string FlagUrl
    {
        get => _flagUrl;

        set => SetProperty(ref _flagUrl, value);
    }

    private string _countryName;
    public string CountryName
    {
        get => _countryName;

        set => SetProperty(ref _countryName, value);
    }

    private string _twoLetterISORegionName;
    public string TwoLetterISORegionName
    {
        get => _twoLetterISORegionName;

        set => SetProperty(ref _twoLetterISORegionName, value);
    }

    private string _countryCode;
    public string CountryCode
    {
        get => _countryCode;

        set => SetProperty(ref _countryCode, value);
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Uses the type's default equality comparer, so assigning the same string again returns false
    /// and raises nothing. The property name comes from the calling setter through
    /// CallerMemberName, and passing raisePropertyChanged false stores the value silently but still
    /// returns true.
    /// </summary>
    protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", bool raisePropertyChanged = true)
    {
        if (EqualityComparer<T>.Default.Equals(backingStore, value))
        {
            return false;
        }

        backingStore = value;
        if (raisePropertyChanged)
        {
            OnPropertyChanged(propertyName);
        }

        return true;
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    #endregion
}

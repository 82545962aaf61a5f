// Stand-in for Syncfusion's SfSwitch (Syncfusion.Buttons.XForms, a paid licence): a plain
// Xamarin.Forms view that raises StateChanged whenever IsOn changes, from the user or from code.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SwitchStateChangedEventArgs : EventArgs
    {
        public SwitchStateChangedEventArgs(bool? newValue)
        {
            NewValue = newValue;
        }

        public bool? NewValue { get; }
    }

    public class SfSwitch : View
    {
        public static readonly BindableProperty IsOnProperty = BindableProperty.Create(nameof(IsOn), typeof(bool?), typeof(SfSwitch), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfSwitch)b).StateChanged?.Invoke(b, new SwitchStateChangedEventArgs((bool?)n)));

        public bool? IsOn { get => (bool?)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }

        public event EventHandler<SwitchStateChangedEventArgs> StateChanged;
    }
}

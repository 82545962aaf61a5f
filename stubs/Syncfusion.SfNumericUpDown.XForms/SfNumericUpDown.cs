// Stand-in for Syncfusion's SfNumericUpDown (Syncfusion.SfNumericUpDown.XForms, a paid licence): a
// plain Xamarin.Forms view holding a number (Value) that the user can type or step.
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    public enum SpinButtonAlignment { Right, Left, Both }

    public enum SpinValidation { Default, None, Ignore }

    public class SfNumericUpDown : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfNumericUpDown), 0d, BindingMode.TwoWay);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfNumericUpDown), Color.Default);

        public static readonly BindableProperty UpDownButtonColorProperty = BindableProperty.Create(nameof(UpDownButtonColor), typeof(Color), typeof(SfNumericUpDown), Color.Default);

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public Color UpDownButtonColor { get => (Color)GetValue(UpDownButtonColorProperty); set => SetValue(UpDownButtonColorProperty, value); }

        public double FontSize { get; set; }

        /// <summary>
        /// Stored only; with no spin buttons here, Value never moves by StepValue, unlike
        /// Syncfusion's control, where the buttons add or subtract it.
        /// </summary>
        public double StepValue { get; set; }

        public int MaximumDecimalDigits { get; set; }

        public bool EnableGroupSeparator { get; set; }

        public bool IsEditable { get; set; }

        public bool SelectAllOnFocus { get; set; }

        public SpinButtonAlignment SpinButtonAlignment { get; set; }

        public SpinValidation SpinValidation { get; set; }
    }
}

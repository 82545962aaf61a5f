// Stand-in for Syncfusion's SfTextInputLayout (Syncfusion.Core.XForms, a paid licence): a plain
// Xamarin.Forms layout showing the hint, the input view and, while HasError is set, the error text.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType { Filled, Outlined, None }

    public enum ViewPosition { Inside, Outside }

    public class LabelStyle : Element
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(LabelStyle), Color.Default);

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

        public double FontSize { get; set; }
    }

    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : StackLayout
    {
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout),
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).hintLabel.Text = (string)n);

        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(SfTextInputLayout),
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).errorLabel.Text = (string)n);

        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).errorLabel.IsVisible = (bool)n);

        /// <summary>
        /// Stored only; nothing in this stub recolours the hint or input on focus, unlike
        /// Syncfusion, which switches between FocusedColor and UnfocusedColor.
        /// </summary>
        public static readonly BindableProperty FocusedColorProperty = BindableProperty.Create(nameof(FocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public static readonly BindableProperty UnfocusedColorProperty = BindableProperty.Create(nameof(UnfocusedColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        readonly Label hintLabel = new Label();
        readonly Label errorLabel = new Label { IsVisible = false };
        View inputView;
        View trailingView;

        public SfTextInputLayout()
        {
            Children.Add(hintLabel);
            Children.Add(errorLabel);
        }

        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }

        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }

        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }

        public Color FocusedColor { get => (Color)GetValue(FocusedColorProperty); set => SetValue(FocusedColorProperty, value); }

        public Color UnfocusedColor { get => (Color)GetValue(UnfocusedColorProperty); set => SetValue(UnfocusedColorProperty, value); }

        public View InputView
        {
            get => inputView;
            set
            {
                Replace(inputView, value, 1);
                inputView = value;
            }
        }

        public View TrailingView
        {
            get => trailingView;
            set
            {
                // Added as a child at once; ShowTrailingView and TrailingViewPosition are never
                // consulted in this stub, unlike Syncfusion's layout.
                Replace(trailingView, value, Children.Count);
                trailingView = value;
            }
        }

        void Replace(View old, View view, int index)
        {
            if (old != null)
                Children.Remove(old);
            Children.Insert(Math.Min(index, Children.Count), view);
        }

        /// <summary>
        /// This and the settings below are plain properties that nothing reads: helper text,
        /// character count, password toggle and container style are never shown or applied here,
        /// unlike Syncfusion.
        /// </summary>
        public string HelperText { get; set; }

        public bool ShowHint { get; set; } = true;

        public bool ShowHelperText { get; set; } = true;

        public bool ShowCharCount { get; set; }

        public bool ShowLeadingView { get; set; }

        public bool ShowTrailingView { get; set; }

        public bool IsHintAlwaysFloated { get; set; }

        public bool EnablePasswordVisibilityToggle { get; set; }

        public LabelStyle CounterLabelStyle { get; set; }

        public ContainerType ContainerType { get; set; }

        public Color ContainerBackgroundColor { get; set; }

        public double OutlineCornerRadius { get; set; }

        public ViewPosition LeadingViewPosition { get; set; }

        public ViewPosition TrailingViewPosition { get; set; }
    }
}

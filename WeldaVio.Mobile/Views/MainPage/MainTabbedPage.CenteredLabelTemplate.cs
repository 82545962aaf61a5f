/*
 * Builds a DataTemplate whose factory creates a fresh bold, centered label, 14 units in font size
 * and 65 wide, showing the bound item as text.
 */
namespace WeldaVio.Views.MainPage
{
using Xamarin.Forms;

    public partial class MainTabbedPage
    {
        private static DataTemplate CreateCenteredLabelTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14d,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    WidthRequest = 65d
                };
                // The "." path binds Text to the whole binding context, so the item itself is
                // displayed.
                label.SetBinding(Label.TextProperty, ".");
                // A dynamic resource, unlike a static lookup, updates the color if the "TextColor"
                // resource is replaced at runtime.
                label.SetDynamicResource(Label.TextColorProperty, "TextColor");
                return label;
            });
        }
    }
}

/*
 * Builds in code the header row for a quote list: a rounded, shadowless frame holding a grid of
 * bold, centred labels reading Name, Bid and Ask. Every call creates a new view tree. Colours come
 * from resource keys rather than fixed values, so they change when those resources change.
 */
using Xamarin.Forms;

namespace WeldaVio.Views.MainPage
{
    public partial class MainTabbedPage : TabbedPage
    {
        private object LoadQuoteHeaderTemplate()
        {
            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Name",
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center,
            };
            // Attached column index zero places Name in the first of the grid's four equal
            // columns.
            Grid.SetColumn(nameLabel, 0);
            // A dynamic resource binds the text colour to the OnBackground key, so the label
            // repaints whenever that resource is replaced, not just once at creation.
            nameLabel.SetDynamicResource(Label.TextColorProperty, "OnBackground");

            var bidLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Bid",
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center,
            };
            Grid.SetColumn(bidLabel, 1);
            bidLabel.SetDynamicResource(Label.TextColorProperty, "OnBackground");

            var askLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Ask",
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center,
            };
            Grid.SetColumn(askLabel, 2);
            askLabel.SetDynamicResource(Label.TextColorProperty, "OnBackground");

            var frame = new Frame
            {
                CornerRadius = 8f,
                HasShadow = false,
                HeightRequest = 45,
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Content = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}
                    },
                    Children =
                    {
                        nameLabel,
                        bidLabel,
                        askLabel
                    }
                },
            };
            // Background and border share one key, so the border blends into the fill instead of
            // drawing a separate outline.
            frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundVariant");
            frame.SetDynamicResource(Frame.BorderColorProperty, "BackgroundVariant");
            return frame;
        }
    }
}

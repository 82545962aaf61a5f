/*
 * Builds in code the visual tree for one alert entry: a rounded card holding a three-column grid
 * with an icon, a stack of text lines and a price badge. LoadDataTemplate creates new controls on
 * every call and returns the card as an object, so each call yields its own independent view. All
 * text and the image come from bindings resolved against the binding context the card inherits,
 * while colors come either from dynamic resources or from fixed hex values.
 */
namespace WeldaVio.Views.MainPage {
    using Xamarin.Forms;
    
    
    public partial class MainTabbedPage {
        
        private sealed partial class AlertItemTemplate {
            
            /// <summary>
            /// Returns the root Frame typed as object; the context should expose Image, Item.Name,
            /// Description, Message, HitTime and CurrentPriceDesc for every part to show a value.
            /// </summary>
            internal object LoadDataTemplate() {
                var card = new Frame {
                    Margin = new Thickness(0),
                    Padding = new Thickness(6),
                    CornerRadius = 8f,
                    HasShadow = false,
                    HeightRequest = 75,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // Dynamic resources are looked up by key and follow later changes to that
                // resource, so the card tracks the theme; one key for both fill and border makes
                // the border blend into the background.
                card.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundVariant");
                card.SetDynamicResource(Frame.BorderColorProperty, "BackgroundVariant");
                
                var layout = new Grid {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    ColumnSpacing = 10
                };
                // The icon column is a fixed 25 units, and the rest is split 1 : 0.4 between
                // details and badge. Example: at 300 units wide, minus 25 and two spacings of 10,
                // 255 remain, giving details about 182 and the badge column about 73.
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
                
                var icon = new Image {
                    HeightRequest = 25,
                    WidthRequest = 25,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                icon.SetBinding(Image.SourceProperty, "Image");
                Grid.SetColumn(icon, 0);
                layout.Children.Add(icon);
                
                var details = new StackLayout {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 2,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                // The details stack is placed in the middle column here but added to the grid only
                // after its four labels are filled in.
                Grid.SetColumn(details, 1);
                
                var nameLabel = new Label {
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The dotted path reads Name from the nested Item property of the context rather
                // than from the context itself.
                nameLabel.SetBinding(Label.TextProperty, "Item.Name");
                // Only the name label takes its color from a theme resource; the three smaller
                // lines below use fixed hex colors.
                nameLabel.SetDynamicResource(Label.TextColorProperty, "OnBackground");
                details.Children.Add(nameLabel);
                
                var descriptionLabel = new Label {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.FromHex("#8E8D8E"),
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                // Description, Message and HitTime stack in that order under the name, two units
                // apart.
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                details.Children.Add(descriptionLabel);
                
                var messageLabel = new Label {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.FromHex("#8E8D8E"),
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                messageLabel.SetBinding(Label.TextProperty, "Message");
                details.Children.Add(messageLabel);
                
                var hitTimeLabel = new Label {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.FromHex("#66A659"),
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                hitTimeLabel.SetBinding(Label.TextProperty, "HitTime");
                details.Children.Add(hitTimeLabel);
                
                layout.Children.Add(details);
                
                var priceBadge = new Frame {
                    Margin = new Thickness(0),
                    Padding = new Thickness(5),
                    BackgroundColor = Color.FromHex("#20387B"),
                    BorderColor = Color.FromHex("#20387B"),
                    CornerRadius = 7f,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                Grid.SetColumn(priceBadge, 2);
                
                var priceLabel = new Label {
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                priceLabel.SetBinding(Label.TextProperty, "CurrentPriceDesc");
                // The label centers its text both ways inside the badge's five-unit padding.
                priceBadge.Content = priceLabel;
                
                layout.Children.Add(priceBadge);
                
                // The card gets its grid only after every child is in place, and that card is the
                // single object handed back.
                card.Content = layout;
                return card;
            }
        }
    }
}

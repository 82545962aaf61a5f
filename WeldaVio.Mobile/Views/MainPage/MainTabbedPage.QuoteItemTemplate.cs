/*
 * Builds in code the visual tree for one quote row: a rounded frame holding a four-column grid
 * with the item's name, its bid and ask prices with low and high tags beneath them, and a small
 * area chart. Every binding names a property on the row's binding context (Name,
 * ConvertedBidPrice, ChangeBidColor, SimpleChartData, DataMinimum and others), so the item type
 * must expose those names or the matching parts stay empty. Theme colors come from dynamic
 * resource keys, so they follow changes to the resource dictionaries at run time. The chart is
 * registered under the name "Chart" in a name scope rooted at the returned frame.
 */
namespace WeldaVio.Views.MainPage {
    using System;
    using Xamarin.Forms;
    using Syncfusion.SfChart.XForms;
    
    
    public partial class MainTabbedPage : Xamarin.Forms.TabbedPage {
        
        private sealed partial class QuoteItemTemplate {
            
            /// <summary>
            /// Each call builds a new frame, grid and chart with their own name scope, so no
            /// control is shared between rows and repeated calls are independent.
            /// </summary>
            internal object LoadDataTemplate() {
                Frame frame = new Frame();
                Grid grid = new Grid();
                SfChart chart = new SfChart();

                // The scope is attached to the frame, the root of the tree, so a name lookup from
                // any element inside resolves here and "Chart" finds this chart.
                Xamarin.Forms.Internals.NameScope nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(frame, nameScope);
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("Chart", chart);
                // StyleId takes the registered name only when it is still null, so an id set
                // earlier is kept.
                if (chart.StyleId == null) {
                    chart.StyleId = "Chart";
                }

                frame.Margin = new Thickness(0);
                // Background and border read the same resource key, so the border blends into the
                // fill; with the shadow off, only the 8-unit rounded corners set the row apart.
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundVariant");
                frame.SetDynamicResource(Frame.BorderColorProperty, "BackgroundVariant");
                frame.CornerRadius = 8f;
                frame.HasShadow = false;
                // The fixed request of 85 gives every row the same height; the grid fills whatever
                // the frame leaves inside it.
                frame.HeightRequest = 85;
                frame.HorizontalOptions = LayoutOptions.Fill;
                frame.VerticalOptions = LayoutOptions.Fill;

                grid.HorizontalOptions = LayoutOptions.Fill;
                grid.VerticalOptions = LayoutOptions.Fill;
                // Four star columns share the width equally: with 400 units available, each gets
                // 100.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                Label nameLabel = new Label();
                Grid.SetColumn(nameLabel, 0);
                nameLabel.FontAttributes = FontAttributes.Bold;
                nameLabel.FontSize = 14;
                nameLabel.HorizontalOptions = LayoutOptions.Center;
                nameLabel.HorizontalTextAlignment = TextAlignment.Center;
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.SetDynamicResource(Label.TextColorProperty, "OnBackground");
                nameLabel.VerticalOptions = LayoutOptions.Fill;
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(nameLabel);

                // The bid price fills column 1 with vertically centered text, while the low-price
                // strip added next also sits in column 1, pinned to the bottom; being added later,
                // the strip draws on top of the price.
                Label bidLabel = new Label();
                Grid.SetColumn(bidLabel, 1);
                bidLabel.FontAttributes = FontAttributes.Bold;
                bidLabel.FontSize = 14;
                bidLabel.HorizontalOptions = LayoutOptions.Fill;
                bidLabel.HorizontalTextAlignment = TextAlignment.Center;
                bidLabel.SetBinding(Label.TextProperty, new Binding("ConvertedBidPrice"));
                // Text color is bound rather than themed, so the item's ChangeBidColor must yield
                // a color; the price text color changes whenever that property changes.
                bidLabel.SetBinding(Label.TextColorProperty, new Binding("ChangeBidColor"));
                bidLabel.VerticalOptions = LayoutOptions.Fill;
                bidLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(bidLabel);

                // End alignment plus the 5-unit bottom margin keeps the strip just above the
                // cell's bottom edge, below the centered price.
                StackLayout lowLayout = new StackLayout();
                Grid.SetColumn(lowLayout, 1);
                lowLayout.Margin = new Thickness(0, 0, 0, 5);
                lowLayout.HorizontalOptions = LayoutOptions.Center;
                lowLayout.Orientation = StackOrientation.Horizontal;
                lowLayout.Spacing = 3;
                lowLayout.VerticalOptions = LayoutOptions.End;

                // A 15-wide box showing "L": its fill comes from the RedMWColor key and its text
                // from the Background key, so the letter takes the page background color against
                // the tag fill.
                Label lowTagLabel = new Label();
                lowTagLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "RedMWColor");
                lowTagLabel.FontAttributes = FontAttributes.Bold;
                lowTagLabel.FontSize = 11;
                lowTagLabel.HorizontalTextAlignment = TextAlignment.Center;
                lowTagLabel.Text = "L";
                lowTagLabel.SetDynamicResource(Label.TextColorProperty, "Background");
                lowTagLabel.VerticalTextAlignment = TextAlignment.Center;
                lowTagLabel.WidthRequest = 15;
                lowLayout.Children.Add(lowTagLabel);

                // Only this label binds data in the strip; the tag beside it is static text.
                Label lowPriceLabel = new Label();
                lowPriceLabel.FontAttributes = FontAttributes.Bold;
                lowPriceLabel.FontSize = 11;
                lowPriceLabel.HorizontalTextAlignment = TextAlignment.Center;
                lowPriceLabel.SetBinding(Label.TextProperty, new Binding("ConvertedLowPrice"));
                lowPriceLabel.SetDynamicResource(Label.TextColorProperty, "OnBackground");
                lowPriceLabel.VerticalTextAlignment = TextAlignment.Center;
                lowLayout.Children.Add(lowPriceLabel);
                grid.Children.Add(lowLayout);

                // Ask price mirrors the bid setup in column 2, with its color bound to
                // ChangeAskColor.
                Label askLabel = new Label();
                Grid.SetColumn(askLabel, 2);
                askLabel.FontAttributes = FontAttributes.Bold;
                askLabel.FontSize = 14;
                askLabel.HorizontalOptions = LayoutOptions.Fill;
                askLabel.HorizontalTextAlignment = TextAlignment.Center;
                askLabel.SetBinding(Label.TextProperty, new Binding("ConvertedAskPrice"));
                askLabel.SetBinding(Label.TextColorProperty, new Binding("ChangeAskColor"));
                askLabel.VerticalOptions = LayoutOptions.Fill;
                askLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(askLabel);

                // Same bottom-pinned strip as the low one, in column 2, drawn over the ask price.
                StackLayout highLayout = new StackLayout();
                Grid.SetColumn(highLayout, 2);
                highLayout.Margin = new Thickness(0, 0, 0, 5);
                highLayout.HorizontalOptions = LayoutOptions.Center;
                highLayout.Orientation = StackOrientation.Horizontal;
                highLayout.Spacing = 3;
                highLayout.VerticalOptions = LayoutOptions.End;

                // Matches the low tag except for the letter "H" and the GreenMWColor fill key.
                Label highTagLabel = new Label();
                highTagLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "GreenMWColor");
                highTagLabel.FontAttributes = FontAttributes.Bold;
                highTagLabel.FontSize = 11;
                highTagLabel.HorizontalTextAlignment = TextAlignment.Center;
                highTagLabel.Text = "H";
                highTagLabel.SetDynamicResource(Label.TextColorProperty, "Background");
                highTagLabel.VerticalTextAlignment = TextAlignment.Center;
                highTagLabel.WidthRequest = 15;
                highLayout.Children.Add(highTagLabel);

                Label highPriceLabel = new Label();
                highPriceLabel.FontAttributes = FontAttributes.Bold;
                highPriceLabel.FontSize = 11;
                highPriceLabel.HorizontalTextAlignment = TextAlignment.Center;
                highPriceLabel.SetBinding(Label.TextProperty, new Binding("ConvertedHighPrice"));
                highPriceLabel.SetDynamicResource(Label.TextColorProperty, "OnBackground");
                highPriceLabel.VerticalTextAlignment = TextAlignment.Center;
                highLayout.Children.Add(highPriceLabel);
                grid.Children.Add(highLayout);

                Grid.SetColumn(chart, 3);
                chart.BackgroundColor = Color.Transparent;
                // Binding "." hands the chart the row item itself; the axis minimum and the series
                // source below are then looked up on that item.
                chart.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
                chart.HorizontalOptions = LayoutOptions.Fill;
                chart.VerticalOptions = LayoutOptions.Fill;

                // Both axes are hidden and draw no grid lines, so only the filled curve is visible
                // in the cell.
                NumericalAxis primaryAxis = new NumericalAxis();
                primaryAxis.IsVisible = false;
                primaryAxis.ShowMajorGridLines = false;
                chart.PrimaryAxis = primaryAxis;

                NumericalAxis secondaryAxis = new NumericalAxis();
                secondaryAxis.IsVisible = false;
                // The item decides where the fill's base lies: with DataMinimum 95 and values
                // between 98 and 102, the area starts at 95 instead of the axis picking its own
                // lower bound.
                secondaryAxis.SetBinding(NumericalAxis.MinimumProperty, new Binding("DataMinimum"));
                secondaryAxis.ShowMajorGridLines = false;
                chart.SecondaryAxis = secondaryAxis;

                SplineAreaSeries series = new SplineAreaSeries();
                // With animation off, a new or changed data set is drawn at once.
                series.EnableAnimation = false;
                series.SetBinding(ChartSeries.ItemsSourceProperty, new Binding("SimpleChartData"));
                // A width of 0.1 leaves the outline barely visible; the area's look comes from the
                // gradient set below.
                series.StrokeColor = new Color(0.0117647061124444, 0.1921568661928177, 0.29411765933036804, 1);
                series.StrokeWidth = 0.1;
                // Each element of SimpleChartData must expose Index for X and Value for Y.
                series.XBindingPath = "Index";
                series.YBindingPath = "Value";

                // With the Custom palette the series takes its fill from CustomGradientColors,
                // which holds exactly one gradient here.
                ChartColorModel colorModel = new ChartColorModel();
                colorModel.Palette = ChartColorPalette.Custom;

                ChartGradientColor gradientColor = new ChartGradientColor();
                // Start and end share x = 0.7 and differ only in y, so the gradient runs straight
                // along the vertical from the bottom edge (y 1) to the top (y 0).
                gradientColor.StartPoint = new Point(0.7, 1);
                gradientColor.EndPoint = new Point(0.7, 0);
                // Offsets 0 and 0.1 use two distinct colors near the bottom; stops from 0.3 to 1
                // repeat one color, so the upper 70 percent of the area is a single solid shade.
                gradientColor.GradientStops.Add(new ChartGradientStop { Offset = 0f, Color = new Color(0.9019607901573181, 0.9686274528503418, 1, 1) });
                gradientColor.GradientStops.Add(new ChartGradientStop { Offset = 0.1f, Color = new Color(0.7333333492279053, 0.8509804010391235, 0.9372549057006836, 1) });
                gradientColor.GradientStops.Add(new ChartGradientStop { Offset = 0.3f, Color = new Color(0.11372549086809158, 0.5098039507865906, 0.800000011920929, 1) });
                gradientColor.GradientStops.Add(new ChartGradientStop { Offset = 0.6f, Color = new Color(0.11372549086809158, 0.5098039507865906, 0.800000011920929, 1) });
                gradientColor.GradientStops.Add(new ChartGradientStop { Offset = 0.8f, Color = new Color(0.11372549086809158, 0.5098039507865906, 0.800000011920929, 1) });
                gradientColor.GradientStops.Add(new ChartGradientStop { Offset = 1f, Color = new Color(0.11372549086809158, 0.5098039507865906, 0.800000011920929, 1) });
                colorModel.CustomGradientColors.Add(gradientColor);

                series.ColorModel = colorModel;
                chart.Series.Add(series);
                grid.Children.Add(chart);

                // The grid becomes the frame's content, and the frame, which carries the name
                // scope, is the root handed back to the caller.
                frame.Content = grid;
                return frame;
            }
        }
    }
}

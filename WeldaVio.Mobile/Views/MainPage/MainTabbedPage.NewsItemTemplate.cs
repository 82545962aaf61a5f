/*
 * Builds in code a news-list item template: a rounded card with no shadow showing a bound Title
 * over a bound Date, colored from the theme resources "BackgroundVariant" and "OnBackground".
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views.MainPage
{
	public partial class MainTabbedPage : TabbedPage
	{
		private static DataTemplate CreateNewsItemTemplate()
		{
			// The factory runs for each item the list creates, so each card gets fresh controls
			// bound to that item's BindingContext.
			return new DataTemplate(() =>
			{
				Frame frame = new Frame
				{
					CornerRadius = 8,
					HasShadow = false,
					HeightRequest = 85,
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill,
					Margin = new Thickness(0),
					Padding = new Thickness(6),
				};
				// Dynamic resources let a runtime theme change recolor existing cards; a border
				// matching the background makes the edge blend in.
				frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundVariant");
				frame.SetDynamicResource(Frame.BorderColorProperty, "BackgroundVariant");

				StackLayout stackLayout = new StackLayout();

				Label titleLable = new Label()
				{
					FontAttributes = FontAttributes.Bold,
					FontSize = 14,
					HorizontalOptions = LayoutOptions.Fill,
					HorizontalTextAlignment = TextAlignment.Start,
					LineBreakMode = LineBreakMode.TailTruncation,
					MaxLines = 2
				};
				// Two lines with tail ellipsis keep long titles within the fixed 85-unit card
				// height.
				titleLable.SetBinding(Label.TextProperty, "Title");
				titleLable.SetDynamicResource(Label.TextColorProperty, "OnBackground");
				titleLable.VerticalOptions = LayoutOptions.CenterAndExpand;
				titleLable.VerticalTextAlignment = TextAlignment.Center;

				stackLayout.Children.Add(titleLable);

				Label dateLable = new Label()
				{
					FontSize = 12,
					HorizontalOptions = LayoutOptions.End,
					HorizontalTextAlignment = TextAlignment.Start
				};
				// Date is bound without a format string, so it appears as the source value's own
				// text.
				dateLable.SetBinding(Label.TextProperty, "Date");
				dateLable.SetDynamicResource(Label.TextColorProperty, "OnBackground");
				dateLable.VerticalOptions = LayoutOptions.End;

				stackLayout.Children.Add(dateLable);

				frame.Content = stackLayout;

				return frame;
			});
		}
	}
}

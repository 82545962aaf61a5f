/*
 * Builds a tablet tab, a navigation page wrapping a BottomTabletPage that receives this page and
 * is styled from app resources, plus a data template for a delete cell with a centered icon on a
 * resource-colored background.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WeldaVio.Views.MainPage
{
    public partial class MainTabbedPage : TabbedPage
    {
        private protected SfListView TabletListView;
        private protected BottomTabletPage BottomTabletPage;

        private protected NavigationPage CreateTablet()
        {
            // Kept in the field as well as wrapped in the returned page, and each call replaces
            // the previous instance.
            BottomTabletPage = new BottomTabletPage(this);

            return new NavigationPage(BottomTabletPage)
            {
                Title = "Analytical Cell",
                Icon = "home.png",
                BarBackgroundColor = (Application.Current as App)?.GetResourceValue<Color>("PrimaryTabColor") ?? Color.Default,
                BarTextColor = (Application.Current as App)?.GetResourceValue<Color>("UnselectedTabItemColor") ?? Color.Default
            };
        }

        /// <summary>
        /// Every read of this property returns a new DataTemplate, and its factory builds a fresh
        /// cell each time content is created.
        /// </summary>
        private DataTemplate DeleteTemplate => new DataTemplate(() =>
        {
            var deleteImage = new Image
            {
                Aspect = Aspect.AspectFill,
                BackgroundColor = Color.Transparent,
                HeightRequest = 30,
                Source = "delete",
                WidthRequest = 30
            };
            Grid.SetRow(deleteImage, 0);
            Grid.SetColumn(deleteImage, 0);
            deleteImage.BindingContextChanged += rightImage_BindingContextChanged;

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Grid
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Children =
                        {
                            deleteImage
                        }
                    }
                }
            };
            // A dynamic resource, so the background follows later changes to DeleteColor.
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "DeleteColor");

            return grid;
        });
    }
}

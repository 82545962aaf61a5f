using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace WeldaVio.Views.MainPage;

/// <summary>
/// The tablet's extra tab: the quotes of the main page in one list, with the same rows.
/// </summary>
public class BottomTabletPage : ContentPage
{
    public BottomTabletPage(MainTabbedPage mainTabbedPage)
    {
        BindingContext = mainTabbedPage.MainViewModel;

        TabletListView = new SfListView { ItemTemplate = mainTabbedPage.SymbolslistView.ItemTemplate };
        TabletListView.SetBinding(SfListView.ItemsSourceProperty, nameof(mainTabbedPage.MainViewModel.SymbolItems));

        Content = TabletListView;
    }

    public SfListView TabletListView { get; }
}

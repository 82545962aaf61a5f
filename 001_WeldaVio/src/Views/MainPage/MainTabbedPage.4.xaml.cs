using System.Diagnostics.CodeAnalysis;
using Autofac;
using WeldaVio.Mobile.Services;
using WeldaVio.Mobile.Resources;
using WeldaVio.Mobile.Wrappers;
using WeldaVio.Shared.Dtos;
using WeldaVio.Shared.Interfaces;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views.MainPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabbedPage : TabbedPage
    {
    }
}

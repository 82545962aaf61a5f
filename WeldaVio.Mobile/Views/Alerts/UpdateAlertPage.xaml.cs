/*
 * Xamarin.Forms page that binds to an UpdateAlertViewModel resolved from the shared Autofac
 * container and exposes it through a typed property.
 */
using Autofac;
using WeldaVio.Models;
using WeldaVio.ViewModels.Main;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views.Alerts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateAlertPage : ContentPage
    {
        public UpdateAlertPage()
        {
            InitializeComponent();

            // Set after InitializeComponent, so the bindings declared in the XAML resolve against
            // this view model.
            BindingContext = IoCContainer.Container.Resolve<UpdateAlertViewModel>();
        }

        public UpdateAlertViewModel UpdateAlertViewModel
        {
            get
            {
                // The as-cast yields null if BindingContext is later replaced by another type.
                return (BindingContext as UpdateAlertViewModel);
            }
        }
    }
}

/*
 * Page whose view model is resolved from the Autofac container at construction and exposed through
 * a typed property.
 */
using Autofac;
using WeldaVio.ViewModels.Main;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using WeldaVio.Models;

namespace WeldaVio.Views.Alerts
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewAlertPage : ContentPage
	{
		public NewAlertPage()
		{
            InitializeComponent();

            BindingContext = IoCContainer.Container.Resolve<NewAlertViewModel>();
		}

        /// <summary>
        /// Yields null if BindingContext is later set to another type.
        /// </summary>
        public NewAlertViewModel NewAlertViewModel => BindingContext as NewAlertViewModel;
	}
}

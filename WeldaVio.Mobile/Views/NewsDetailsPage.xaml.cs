/*
 * Shows a news-details page whose binding context is a view model resolved from the Autofac
 * container, exposed again through a typed property.
 */
using WeldaVio.ViewModels.Main;
using WeldaVio.Models;
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsDetailsPage : ContentPage
	{
		public NewsDetailsPage ()
		{
			InitializeComponent ();

            BindingContext = IoCContainer.Container.Resolve<NewsDetailsViewModel>();
        }

        #region Properties

        /// <summary>
        /// Returns null if BindingContext is later replaced by an object of another type.
        /// </summary>
        public NewsDetailsViewModel NewsDetailsViewModel => BindingContext as NewsDetailsViewModel;

        #endregion
    }
}

/*
 * Builds the email password recovery page, taking its view model from the Autofac container before
 * loading the compiled XAML.
 */
using Autofac;
using WeldaVio.Models;
using WeldaVio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailRecoveryPage : ContentPage
    {
        public EmailRecoveryPage()
        {
            // The context is assigned before InitializeComponent, so XAML bindings find the view
            // model as they are created.
            this.BindingContext = IoCContainer.Container.Resolve<EmailPasswordRecoveryViewModel>();
            this.InitializeComponent();
        }
    }
}

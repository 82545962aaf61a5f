/*
 * Shows a chart page whose view model is resolved from the shared Autofac container, with a helper
 * that zooms the chart to a fixed range.
 */
using Autofac;
using WeldaVio.Models;
using WeldaVio.ViewModels.Main;
using Syncfusion.SfChart.XForms;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SymbolDetailsPage : ContentPage
    {

        public SymbolDetailsPage()
        {
            InitializeComponent();
            // Setting the context after InitializeComponent lets the XAML bindings pick it up.
            BindingContext = IoCContainer.Container.Resolve<SymbolDetailsViewModel>();
        }

        /// <summary>
        /// Yields null if the binding context holds another type.
        /// </summary>
        public SymbolDetailsViewModel SymbolDetailsViewModel => BindingContext as SymbolDetailsViewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void SetInitialZoom()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Null when no zoom-pan behavior is attached, so zooming is skipped.
                var zoomPanBehavior = Chart.ChartBehaviors.FirstOrDefault(b => b is ChartZoomPanBehavior) as ChartZoomPanBehavior;
                if (zoomPanBehavior != null)
                {
                    // Limits the visible primary axis to values 20 through 25.
                    zoomPanBehavior.ZoomByRange(Chart.PrimaryAxis, 20, 25);
                }
            });
        }

    }

}

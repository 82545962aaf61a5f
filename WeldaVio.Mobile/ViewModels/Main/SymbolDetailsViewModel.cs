/*
 * Shows details for one symbol chosen from a list passed to Initialize. Its commands go back, open
 * the contact page, or open a WhatsApp chat link about the symbol in the browser. Only the
 * contact-page command is guarded by IsButtonEnabled; the back, WhatsApp and shop commands run on
 * every tap. Failures to open a link are reported in a snack bar by OpenLink.
 */
using WeldaVio.Interfaces;
using WeldaVio.Models;
using WeldaVio.SDK;
using WeldaVio.Views.About;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WeldaVio.ViewModels.Main
{
    public class SymbolDetailsViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IWeldaVioClient _weldaVioClient;

        private ObservableCollection<Symbol> symbolItems;

        public ObservableCollection<Symbol> SymbolItems
        {
            get => symbolItems;
            set
            {
                symbolItems = value;
                OnPropertyChanged(nameof(SymbolItems));
            }
        }

        private Symbol selectedSymbol;

        public Symbol SelectedSymbol
        {
            get => selectedSymbol;
            set
            {
                selectedSymbol = value;
                OnPropertyChanged(nameof(SelectedSymbol));
            }
        }

        /// <summary>
        /// Starts true and is cleared while the contact-page navigation runs, so repeated taps do
        /// nothing until it finishes.
        /// </summary>
        private bool _isButtonEnabled = true;

        public SymbolDetailsViewModel(INavigationService navigationService, IWeldaVioClient weldaVioClient)
        {
            _navigationService = navigationService;
            _weldaVioClient = weldaVioClient;
        }

        public ICommand NavigateToAboutCommand => new Command(async () =>
        {
            await ExecuteNavigateToAboutCommand();
        });

        async Task ExecuteNavigateToAboutCommand()
        {
            if (!IsButtonEnabled)
                return;

            // The flag is cleared before awaiting, so a tap arriving during the navigation returns
            // early; it is set again after the task completes.
            IsButtonEnabled = false;
            await _navigationService.NavigateToAsync(typeof(ContactUsPage));
            IsButtonEnabled = true;
        }
        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value);
        }

        public override void Initialize(params object[] parameters)
        {
            // parameters[0] is the symbol list and parameters[1] the selected symbol; a wrong type
            // or a missing index throws to the caller, because there is no catch here.
            SymbolItems = (ObservableCollection<Symbol>)parameters[0];
            SelectedSymbol = (Symbol)parameters[1];
        }

        public INavigationService NavigationService => _navigationService;

        private async Task ExecuteNavigateBackCommand()
        {
            await _navigationService.NavigateBackAsync();
        }

        /// <summary>
        /// The symbol name is URL-encoded, so a name with spaces or reserved characters keeps the
        /// query string intact. Each "%20" is an encoded space in the fixed text.
        /// </summary>
        private void ExecuteNavigateWhatsappCommand()
        {
            // WhatsApp deep link URI scheme
            OpenLink("https://api.whatsapp.com/send?phone=971500000000&text=I%20want%20help%20about%20" + Uri.EscapeDataString(SelectedSymbol.Name) + "&source=mobileApp&data=" + Uri.EscapeDataString(SelectedSymbol.Name) + "\r\n");
        }

        private void ExecuteNavigateShopCommand()
        {
        }

        /// <summary>
        /// async void wrapper: failures to open the browser, including a malformed Uri, are
        /// shown in a snack bar.
        /// </summary>
        private async void OpenLink(string url)
        {
            try
            {
                await Browser.OpenAsync(new Uri(url));
            }
            catch (Exception ex)
            {
                await _navigationService.DisplaySnackBarAsync(ex.Message);
            }
        }

        /// <summary>
        /// Each read creates a new Command, and this one is not gated by IsButtonEnabled, unlike
        /// the contact-page command.
        /// </summary>
        public ICommand NavigateBackCommand => new Command(async () =>
        {
            await ExecuteNavigateBackCommand();
        });

        /// <summary>
        /// OpenLink is async void, so this command returns before the browser has opened, and any
        /// error surfaces later in the snack bar.
        /// </summary>
        public ICommand NavigateWhatsappCommand => new Command(() =>
        {
            ExecuteNavigateWhatsappCommand();
        });

        public ICommand NavigateShopCommand => new Command(() =>
        {
            ExecuteNavigateShopCommand();
        });
    }
}

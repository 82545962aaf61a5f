/*
 * Shows one RssFeedItem passed to Initialize and offers navigation back or to the contact page.
 * Both navigation commands share the IsButtonEnabled flag, so a second tap is ignored while a
 * navigation is in progress. The flag is set again once the navigation task completes.
 */
using WeldaVio.Interfaces;
using WeldaVio.Models;
using WeldaVio.Views.About;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace WeldaVio.ViewModels.Main
{
    public class NewsDetailsViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private bool _isButtonEnabled = true;

        private RssFeedItem selectedNews;
        public RssFeedItem SelectedNews { get => selectedNews; set
            {
                selectedNews = value;
                OnPropertyChanged(nameof(SelectedNews));
            }
        }

        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value);
        }

        public NewsDetailsViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// parameters[0] must be an RssFeedItem; otherwise the cast throws to the caller, because
        /// there is no catch here.
        /// </summary>
        public override void Initialize(params object[] parameters)
        {
            SelectedNews = (RssFeedItem)parameters[0];
        }

        public INavigationService NavigationService => _navigationService;

        async Task ExecuteNavigateBackCommand()
        {
            // Guards against repeated taps by returning while an earlier navigation is still
            // pending.
            if (!IsButtonEnabled)
                return;

            IsButtonEnabled = false;

            await _navigationService.NavigateBackAsync();

            IsButtonEnabled = true;
        }

        /// <summary>
        /// Each read of this property creates a new Command that wraps the guarded method.
        /// </summary>
        public ICommand NavigateBackCommand => new Command(async () =>
        {
            await ExecuteNavigateBackCommand();
        });

        public ICommand NavigateToAboutCommand => new Command(async () =>
        {
            await ExecuteNavigateToAboutCommand();
        });

        async Task ExecuteNavigateToAboutCommand()
        {
            if (!IsButtonEnabled)
                return;

            IsButtonEnabled = false;
            await _navigationService.NavigateToAsync(typeof(ContactUsPage));
            IsButtonEnabled = true;
        }

    }
}

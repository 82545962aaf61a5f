/*
 * Backs a page whose only action is going back. NavigateBackCommand calls the navigation service,
 * and IsButtonEnabled works as a busy flag: taps that arrive while the navigation is awaited
 * return at once.
 */
using WeldaVio.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace WeldaVio.ViewModels
{
    public class ContactUsViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private bool _isButtonEnabled = true;

        public ContactUsViewModel(INavigationService navigationService)
        {
            this._navigationService = navigationService;
        }

        public override void Initialize(params object[] parameters)
        {

        }


        private async Task ExecuteNavigateBackCommand()
        {
            if (!IsButtonEnabled)
            {
                return;
            }

            this.IsButtonEnabled = false;
            await _navigationService.NavigateBackAsync();
            this.IsButtonEnabled = true;
        }

        /// <summary>
        /// A fresh Command is created on every read of this property, so overlapping runs are
        /// stopped by the IsButtonEnabled check rather than by CanExecute.
        /// </summary>
        public ICommand NavigateBackCommand => new Command(async () => await ExecuteNavigateBackCommand());

        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value, nameof(IsButtonEnabled));
        }
    }
}

/*
 * Lets the user choose how to recover a password. EmailRecoveryCommand opens EmailRecoveryPage,
 * MobileRecoveryCommand opens PhoneRecoveryPage and NavigateBackCommand goes back. All three share
 * IsButtonEnabled as a busy flag, cleared before the navigation is awaited and set again after it.
 * While any one of them runs, taps on the others are ignored too.
 */
using WeldaVio.Interfaces;
using WeldaVio.SDK;
using WeldaVio.Views;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace WeldaVio.ViewModels
{
    public class PasswordRecoveryViewModel : BaseViewModel
    {

        #region Ctor
        public PasswordRecoveryViewModel
            (INavigationService navigationService, IWeldaVioClient weldaVioClient
            )
        {
            _navigationService = navigationService;
            _weldaVioClient = weldaVioClient;
        }

        #endregion


        #region Functions 
        public override void Initialize(params object[] parameters) { }

        private readonly INavigationService _navigationService;
        private readonly IWeldaVioClient _weldaVioClient;


        /// <summary>
        /// Starts true so the first tap is accepted; each command handler checks it, clears it and
        /// restores it.
        /// </summary>
        private bool _isButtonEnabled = true;

        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value, nameof(IsButtonEnabled));
        }

        #endregion
        #region Commands

        #region NavigateToEmailRecoveryCommand
        /// <summary>
        /// Each read builds a new Command, so the handlers' flag checks, not CanExecute, are what
        /// stop overlapping navigations.
        /// </summary>
        public ICommand EmailRecoveryCommand => new Command(async () => await NavigateToEmailRecoveryCommand());

        private async Task NavigateToEmailRecoveryCommand()
        {
            if (!IsButtonEnabled)
            {
                return;
            }

            // Cleared before awaiting, so a second tap during the page transition returns early at
            // the check above.
            this.IsButtonEnabled = false;
            await _navigationService.NavigateToAsync(typeof(EmailRecoveryPage));
            this.IsButtonEnabled = true;
        }
        #endregion

        #region NavigateToMobileRecoveryCommand
        public ICommand MobileRecoveryCommand => new Command(async () => await NavigateToMobileRecoveryCommand());

        private async Task NavigateToMobileRecoveryCommand()
        {
            if (!IsButtonEnabled)
            {
                return;
            }

            this.IsButtonEnabled = false;
            await _navigationService.NavigateToAsync(typeof(PhoneRecoveryPage));
            this.IsButtonEnabled = true;
        }

        #endregion
        #region ExecuteNavigateBackCommand
        public ICommand NavigateBackCommand => new Command(async () => await ExecuteNavigateBackCommand());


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


        #endregion
        #endregion
    }
}

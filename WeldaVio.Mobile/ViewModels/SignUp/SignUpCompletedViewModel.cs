/*
 * Backs a screen with a single command that returns to the root of the navigation stack.
 * IsButtonEnabled makes a second tap do nothing while that navigation is running.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using WeldaVio.Interfaces;
using WeldaVio.SDK;

namespace WeldaVio.ViewModels.SignUp
{
    public class SignUpCompletedViewModel : BaseViewModel
    {
        #region Fields

        private readonly INavigationService _navigationService;
        private readonly IWeldaVioClient _weldaVioClient;
        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value);
        }

        private bool _isButtonEnabled = true;

        #endregion

        public SignUpCompletedViewModel(INavigationService navigationService,
            IWeldaVioClient weldaVioClient)
        {
            _navigationService = navigationService;
            _weldaVioClient = weldaVioClient;
        }

        /// <summary>
        /// Takes no parameters; any that are passed are ignored.
        /// </summary>
        public override void Initialize(params object[] parameters)
        {
        }

        /// <summary>
        /// Goes to the navigation root, not to a specific page.
        /// </summary>
        public ICommand GoToLoginCommand => new Command(async () => await ExecuteGoToMainPage());

        private async Task ExecuteGoToMainPage()
        {
            if (!IsButtonEnabled) return;
            IsButtonEnabled = false;
            await _navigationService.NavigateToRootAsync();
            IsButtonEnabled = true;
        }
    }
}

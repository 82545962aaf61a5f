/*
 * Backs the sign-in screen: it fills the form from saved preferences, checks the email and
 * password, then signs in, sends the user to a code screen, or enters as a guest. Initialize posts
 * the preference work to the main thread and returns without waiting for it. When the server asks
 * for a second factor, sign-in passes the LoginModel and this view model to SignInOTPCodePage.
 * Otherwise it saves preferences itself and opens MainTabbedPage. The navigation and sign-in
 * commands share IsButtonEnabled so one tap's work finishes before another can start.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using WeldaVio.Interfaces;
using WeldaVio.Models;
using WeldaVio.SDK;
using WeldaVio.Views;
using WeldaVio.Views.About;
using WeldaVio.Views.MainPage;
using Xamarin.Forms;

namespace WeldaVio.ViewModels.SignUp
{
    public class SignInViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IWeldaVioClient _weldaVioClient;

        private string mail;
        private bool hasMailError;
        private bool isPasswordEmpty;
        private string password;
      
        private bool rememberMe;
        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value);
        }

        private bool _isButtonEnabled = true;

        public SignInViewModel(INavigationService navigationService,
            IWeldaVioClient weldaVioClient)
        {
            _navigationService = navigationService;
            _weldaVioClient = weldaVioClient;
        }
        public ICommand NavigateToAboutCommand => new Command(async () => await ExecuteNavigateToAboutCommand());

        private async Task ExecuteNavigateToAboutCommand()
        {
            // Cleared while the page opens, so another tap in the meantime is ignored.
            if (!IsButtonEnabled) return;
            IsButtonEnabled = false;
            await _navigationService.NavigateToAsync(typeof(ContactUsPage));
            IsButtonEnabled = true;
        }
        public ICommand NavigateForgetPWCommand => new Command(async () => await ExecuteNavigatePWCommand());
        private async Task ExecuteNavigatePWCommand()
        {
            if (!IsButtonEnabled) return;
            IsButtonEnabled = false;
             await _navigationService.NavigateToAsync(typeof(PasswordRecoveryPage));
            IsButtonEnabled = true;

        }
        public override void Initialize(params object[] parameters)
        {
            // Not awaited, so the biometric prompt and snack bars run after Initialize returns;
            // errors inside become a snack bar instead of reaching the caller.
            Device.InvokeOnMainThreadAsync(async () =>
            {
            try
            {
                // The saved password is filled in only when remember-me is set and biometrics are
                // off or the fingerprint check passes; every other path fills just the email. Both
                // sign-in paths in these files save an empty password, while sign-up confirmation
                // in OTPCodeViewModel saves the real one.
                if (AppPreferencesManager.RememberMe)
                {
                    if (AppPreferencesManager.BiometricLogin == false)
                    {
                            SetCredentialsFromPreferences();
                    }
                    else
                    {
                        if (await CrossFingerprint.Current.IsAvailableAsync())
                        {
                            // The two strings are the dialog's title and its reason text.
                            AuthenticationRequestConfiguration config = new AuthenticationRequestConfiguration("Biometric", "Use Biometric for login");
                            var result = await CrossFingerprint.Current.AuthenticateAsync(config);

                            if (result.Authenticated)
                            {
                                    SetCredentialsFromPreferences();
                            }
                            else
                            {
                                await _navigationService.DisplaySnackBarAsync("Biometric authentication failed. Please use your password to log in.");
                                    SetUsernameFromPreferences();
                            }
                        }
                        else
                        {
                            await _navigationService.DisplaySnackBarAsync("Biometric authentication is not available on this device. Please use your password to log in.");
                                SetUsernameFromPreferences();
                        }
                    }
                }
                else
                {
                        SetUsernameFromPreferences();
                }
                }
            catch (Exception ex)
            {
                await _navigationService.DisplaySnackBarAsync($"An error occurred: {ex.Message}");
            }
        });
    }
        /// <summary>
        /// RememberMe is copied back too, so the checkbox matches the saved choice; writing Mail
        /// also clears HasMailError.
        /// </summary>
        void SetCredentialsFromPreferences()
        {
                Mail = AppPreferencesManager.Username;
                Password = AppPreferencesManager.Password;
                RememberMe = AppPreferencesManager.RememberMe;
        }
        /// <summary>
        /// RememberMe keeps its current value here, so unless it is ticked again the next sign-in
        /// saves remember-me as false.
        /// </summary>
        void SetUsernameFromPreferences()
        {
            Mail = AppPreferencesManager.Username;      
        }
        public ICommand NavigateSignUpCommand => new Command(async () => await ExecuteNavigateSignUpCommand());
        public ICommand NavigateSignInCommand => new Command(async () => await ExecuteNavigateSignInCommand());
        public ICommand NavigateSignInGuestCommand => new Command(async () => await ExecuteNavigateSignInGuestCommand());
        public ICommand NavigateBackCommand => new Command(async () => await ExecuteNavigateBackCommand());

        private async Task ExecuteNavigateSignUpCommand()
        {
            if (!IsButtonEnabled) return;
            IsButtonEnabled = false;
            await _navigationService.NavigateToAsync(typeof(SignUpPage));
            IsButtonEnabled = true;
        }

        private async Task ExecuteNavigateSignInCommand()
        {
            if (!IsButtonEnabled) return;
            IsButtonEnabled = false;
            try
            {
                IsPasswordEmpty = string.IsNullOrEmpty(Password);
                // HasMailError is only ever set to true here; writing Mail is what clears it. The
                // checks just look for "@" and "." anywhere: "a@b" fails for lack of a dot, while
                // "x.y@z" passes.
                if (string.IsNullOrEmpty(Mail) || !mail.Contains("@") || !mail.Contains(".")) HasMailError = true;

                if (!HasMailError && !IsPasswordEmpty)
                {
                    LoginModel loginModel = new LoginModel
                    {
                        Email = Mail,
                        Password = Password,
                        RememberMe = RememberMe
                    };
                    LoginOperationResult operationResult = await _weldaVioClient.AuthenticateAsync(loginModel);
                    // A null or false RequiresTwoFactor falls through to the IsSucceeded check.
                    if (operationResult.RequiresTwoFactor != null)
                    {
                        if (operationResult.RequiresTwoFactor.Value)
                        {
                            // This view model goes along so the code screen can read RememberMe
                            // later; the return still runs the finally block.
                            await _navigationService.NavigateToAsync(typeof(SignInOTPCodePage), loginModel, this, operationResult.Message);
                            return;
                        }
                    }
                    
                    // A result that neither asks for a second factor nor succeeds shows no
                    // message.
                    if (operationResult.IsSucceeded)
                    {
                        AppPreferencesManager.Username = loginModel.Email;
                        AppPreferencesManager.RememberMe = RememberMe;
                        AppPreferencesManager.Password = string.Empty;
                        // A token is kept only with remember-me; otherwise an empty string
                        // replaces any earlier token.
                        AppPreferencesManager.Token =  RememberMe ? operationResult.TokenResult.Token : string.Empty;

                        await _navigationService.NavigateToAsync(typeof(MainTabbedPage), operationResult.User, false);
                    }
                }
            }
            catch (ApiException<OperationResult> e)
            {
                await _navigationService.DisplaySnackBarAsync(e.Result.Message);
            }
            catch (ApiException e)
            {
                await _navigationService.DisplaySnackBarAsync(e.Message);
            }
            catch (Exception e)
            {
                await _navigationService.DisplaySnackBarAsync(e.Message);
            }
            finally
            {
                IsButtonEnabled = true;
            }
        }

        private async Task ExecuteNavigateSignInGuestCommand()
        {
            if (!IsButtonEnabled) return;
            IsButtonEnabled = false;
            try
            {
                // Guest entry skips validation and the server: MainTabbedPage gets a null user and
                // true.
                await _navigationService.NavigateToAsync(typeof(MainTabbedPage), null, true);
            }
            catch (ApiException<OperationResult> e)
            {
                await _navigationService.DisplaySnackBarAsync(e.Result.Message);
            }
            catch (ApiException e)
            {
                await _navigationService.DisplaySnackBarAsync(e.Message);
            }
            catch (Exception e)
            {
                await _navigationService.DisplaySnackBarAsync(e.Message);

            }
            finally
            {
                IsButtonEnabled = true;
            }
        }
        /// <summary>
        /// Unlike the other commands, going back is not guarded by IsButtonEnabled.
        /// </summary>
        private async Task ExecuteNavigateBackCommand()
        {
            await _navigationService.NavigateBackAsync();
        }
        #region Model
        /// <summary>
        /// Any write, including one from preferences, clears the mail error flag.
        /// </summary>
        public string Mail
        {
            get => mail;
            set
            {
                mail = value;
                HasMailError = false;
                OnPropertyChanged(nameof(Mail));
            }
        }

        public bool HasMailError
        {
            get => hasMailError;
            set
            {
                hasMailError = value;
                OnPropertyChanged(nameof(HasMailError));
            }
        }

        public bool IsPasswordEmpty
        {
            get => isPasswordEmpty;
            set
            {
                isPasswordEmpty = value;
                OnPropertyChanged(nameof(IsPasswordEmpty));
            }
        }
        /// <summary>
        /// Writing the password clears IsPasswordEmpty, and sign-in sets it again from the current
        /// value.
        /// </summary>
        public string Password
        {
            get => password;
            set
            {
                password = value;
                IsPasswordEmpty = false;

                OnPropertyChanged(nameof(Password));
            }
        }
        /// <summary>
        /// SignInOTPCodeViewModel reads this after a two-factor sign-in succeeds.
        /// </summary>
        public bool RememberMe
        {
            get => rememberMe;
            set
            {
                rememberMe = value;
                OnPropertyChanged(nameof(RememberMe));
            }
        }
        #endregion
    }
}

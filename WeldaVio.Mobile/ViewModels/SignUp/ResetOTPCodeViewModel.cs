/*
 * Handles the last step of password recovery: the user enters a four-box code and a new password,
 * and the code is sent with the user id to reset the password. Initialize must run first, since it
 * supplies Caption (the address or number the code was sent to) and UserID. SendOTPCommand resends
 * the code through the channel implied by Caption. On a successful reset the app returns to the
 * root page. A shared IsButtonEnabled flag keeps the commands from overlapping.
 */
using WeldaVio.Interfaces;
using WeldaVio.SDK;
using WeldaVio.Views;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace WeldaVio.ViewModels.SignUp
{
    public class ResetOTPCodeViewModel : BaseViewModel
    {
        #region Fields
        private readonly INavigationService _navigationService;
        private readonly IWeldaVioClient _weldaVioClient;

        /// <summary>
        /// One digit per input box; the four are joined in order to form the code.
        /// </summary>
        private string otp1;
        private string otp2;
        private string otp3;
        private string otp4;
        private bool isOTP1Empty;
        private bool isOTP2Empty;
        private bool isOTP3Empty;
        private bool isOTP4Empty;
        private string caption;
        private bool isPasswordEmpty;
        /// <summary>
        /// Sent with every reset request; set only by Initialize.
        /// </summary>
        private string UserID;
        private string password;
        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value, nameof(IsButtonEnabled));
        }
        private bool _isButtonEnabled = true;
        #endregion

        #region Ctor
        public ResetOTPCodeViewModel(INavigationService navigationService, IWeldaVioClient weldaVioClient)
        {
            this._navigationService = navigationService;
            this._weldaVioClient = weldaVioClient;
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Expects at least two parameters. Index 0 must be a string or null, or the cast throws;
        /// index 1 may be of any type.
        /// </summary>
        public override void Initialize(params object[] parameters)
        {
            this.Caption = (string)parameters[0];
            // ToString lets the id arrive as any type; a null entry leaves UserID null.
            UserID = parameters[1]?.ToString();
        }
        #endregion

        #region Commands

        public ICommand VerifyOTPCommand => new Command(async () => await ExecuteVerifyOTPCommand());

        public ICommand SendOTPCommand => new Command(async () => await ExecuteSendOTPCommand());

        public ICommand NavigateBackCommand => new Command(async () => await ExecuteNavigateBackCommand());

        #endregion Commands

        #region Methods
        private async Task ExecuteVerifyOTPCommand()
        {
            if (!IsButtonEnabled)
            {
                return;
            }

            this.IsButtonEnabled = false;
            // IsPasswordEmpty doubles as the too-short flag. Null or empty is flagged, and so is
            // any password under 8 characters: 'abc1234' (7) is flagged, while 'abc12345' (8)
            // passes.
            this.IsPasswordEmpty = String.IsNullOrEmpty(this.Password);
            if (!String.IsNullOrEmpty(this.Password))
            {
                this.IsPasswordEmpty = this.Password.Length < 8;
            }

            // Nothing is sent while the password is flagged.
            if (!this.IsPasswordEmpty)
            {
                await ResetPassword();
            }
            // Reached after ResetPassword returns, because its own catches keep exceptions from
            // skipping this line.
            this.IsButtonEnabled = true;

        }

        private async Task ResetPassword()
        {
            try
            {
                // The four boxes are concatenated and parsed as one integer: '1','2','3','4' gives
                // 1234. Leading zeros are lost ('0','0','4','2' gives 42), and a null box adds
                // nothing, so three filled boxes still parse. Non-digits make the parse fail.
                if (!int.TryParse(this.OTP1 + this.OTP2 + this.OTP3 + this.OTP4, out var otp))
                {
                    await _navigationService.DisplaySnackBarAsync("Failed to parse the OTP");
                    return;
                }

                // Receives the user id from Initialize, the parsed code and the password as typed.
                await _weldaVioClient.ResetPasswordAsync(UserID, otp, Password);

                // Goes to the root page first, then shows the success snackbar there.
                await _navigationService.NavigateToRootAsync();
                await _navigationService.DisplaySnackBarAsync("The password has been reset successfully");

            }
            catch (ApiException<OperationResult> ex)
            {

                await _navigationService.DisplaySnackBarAsync(ex.Result.Message);
            }
            catch (ApiException ex)
            {
                await _navigationService.DisplaySnackBarAsync(ex.Message);
            }
            catch (Exception ex)
            {
                await _navigationService.DisplaySnackBarAsync(ex.Message);
            }
        }

        private async Task ExecuteSendOTPCommand()
        {
            if (!IsButtonEnabled)
            {
                return;
            }

            this.IsButtonEnabled = false;

            // Caption picks the resend channel: text containing '@' goes to email, and anything
            // else is treated as a phone number. Caption must be set by Initialize before this
            // runs, or Contains throws.
            if (caption.Contains("@"))
            {
                try
                {

                    await _weldaVioClient.ResetPasswordByEmailAsync(this.caption);

                    await _navigationService.DisplaySnackBarAsync("OTP Sent Successfully! Please check your email for the verification code.");

                }
                catch (ApiException<OperationResult> ex)
                {
                    await _navigationService.DisplaySnackBarAsync(ex.Result.Message);
                }
                catch (ApiException ex)
                {
                    await _navigationService.DisplaySnackBarAsync(ex.Message);
                }
                catch (Exception ex)
                {
                    await _navigationService.DisplaySnackBarAsync(ex.Message);
                }
            }
            else
            {
                try
                {

                    // The code is resent to the same number, and nothing is read back from the
                    // result.
                    await _weldaVioClient.ResetPasswordByPhoneNumberAsync(this.caption);

                    await _navigationService.DisplaySnackBarAsync("OTP Sent Successfully! Please check your mobile for the verification code.");

                }
                catch (ApiException<OperationResult> ex)
                {
                    await _navigationService.DisplaySnackBarAsync(ex.Result.Message);
                }
                catch (ApiException ex)
                {
                    await _navigationService.DisplaySnackBarAsync(ex.Message);
                }
                catch (Exception ex)
                {
                    await _navigationService.DisplaySnackBarAsync(ex.Message);
                }

            }

            // Restored after either branch, since each branch catches every exception.
            this.IsButtonEnabled = true;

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
        #endregion Methods

        #region Bindable Properties
        public string OTP1
        {
            get => otp1;
            set
            {
                // Editing a box clears its matching empty flag; the other three OTP setters do the
                // same.
                otp1 = value;
                this.IsOTP1Empty = false;
                OnPropertyChanged(nameof(OTP1));
            }
        }

        public string OTP2
        {
            get => otp2;
            set
            {
                otp2 = value;
                this.IsOTP2Empty = false;
                OnPropertyChanged(nameof(OTP2));
            }
        }

        public string OTP3
        {
            get => otp3;
            set
            {
                otp3 = value;
                this.IsOTP3Empty = false;
                OnPropertyChanged(nameof(OTP3));
            }
        }

        public string OTP4
        {
            get => otp4;
            set
            {
                otp4 = value;
                this.IsOTP4Empty = false;
                OnPropertyChanged(nameof(OTP4));
            }
        }

        // OTP Validation
        public bool IsOTP1Empty
        {
            get => isOTP1Empty;
            set
            {
                isOTP1Empty = value;
                OnPropertyChanged(nameof(IsOTP1Empty));
            }
        }

        public bool IsOTP2Empty
        {
            get => isOTP2Empty;
            set
            {
                isOTP2Empty = value;
                OnPropertyChanged(nameof(IsOTP2Empty));
            }

        }

        public bool IsOTP3Empty
        {
            get => isOTP3Empty;
            set
            {
                isOTP3Empty = value;
                OnPropertyChanged(nameof(IsOTP3Empty));
            }
        }

        public bool IsOTP4Empty
        {
            get => isOTP4Empty;
            set
            {
                isOTP4Empty = value;
                OnPropertyChanged(nameof(IsOTP4Empty));
            }
        }

        /// <summary>
        /// Besides raising change notification, its value is read by ExecuteSendOTPCommand to
        /// choose the resend channel.
        /// </summary>
        public string Caption
        {
            get => caption;
            set
            {
                caption = value;
                OnPropertyChanged(nameof(Caption));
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

        public string Password
        {
            get => password;
            set
            {
                // Editing the password clears IsPasswordEmpty until the next verify attempt
                // recomputes it.
                password = value;
                this.IsPasswordEmpty = false;
                OnPropertyChanged(nameof(Password));
            }
        }

        #endregion

    }
}

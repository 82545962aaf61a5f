/*
 * Backs the sign-up form. Initialize fills the country picker from ISO 3166 regions and their
 * libphonenumber dialling codes. The sign-up command checks the fields and sends a RegisterModel
 * to the client, then either opens the OTP page or stores the credentials and opens the completion
 * page. The field setters clear their error markers as the user edits, and each submit sets all
 * markers again, so every empty or invalid field is flagged at once. IsButtonEnabled is shared by
 * most commands to ignore repeated taps while one is running.
 */
using System;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using WeldaVio.Interfaces;
using WeldaVio.Models;
using WeldaVio.SDK;
using WeldaVio.Services;
using WeldaVio.Views;
using WeldaVio.Views.About;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using PhoneNumbers;


namespace WeldaVio.ViewModels.SignUp
{
    public class SignUpViewModel : BaseViewModel

    {
        private readonly INavigationService _navigationService;
        private readonly IWeldaVioClient _weldaVioClient;
        
        /// <summary>
        /// Written only by IsValidNumber, and only when the number validates, in libphonenumber's
        /// INTERNATIONAL format.
        /// </summary>
        private string formattedNumber;

        public SignUpViewModel(INavigationService navigationService, IWeldaVioClient weldaVioClient)
        {
            _navigationService = navigationService;
            _weldaVioClient = weldaVioClient;
        }

        public override void Initialize(params object[] parameters)
        {
            // Each call appends to the existing collection rather than replacing it.
            LoadCountries();
        }

        private void LoadCountries()
        {
            var phoneUtil = PhoneNumberUtil.GetInstance();

            foreach (RegionInfo regionInfo in CountryUtils.GetCountriesByIso3166())
            {

                // For region "DE", CountryCode becomes the text "49" and FlagUrl becomes "de", a
                // lowercased region key rather than a full address.
                countriesCollection.Add(new CountryModel()
                {
                    CountryCode = phoneUtil.GetCountryCodeForRegion(regionInfo.TwoLetterISORegionName).ToString(),
                    CountryName = regionInfo.EnglishName,
                    TwoLetterISORegionName = regionInfo.TwoLetterISORegionName,
                    FlagUrl = regionInfo.TwoLetterISORegionName.ToLower()
                });
            }
        }

        #region Properties
        /// <summary>
        /// The setter raises no change notification, so bindings do not see a replaced collection;
        /// they only see items added to the current one.
        /// </summary>
        public ObservableCollection<CountryModel> CountriesCollection
        {
            get => countriesCollection;
            set
            {
                countriesCollection = value;
            }
        }

        #endregion

        #region Commands
        public ICommand NavigateSignUpCommand =>
            new Command(async () => await ExecuteNavigateSignUpCommand());
        public ICommand NavigateSignInCommand =>
            new Command(async () => await ExecuteNavigateSignInCommand());
        public ICommand NavigateBackCommand =>
            new Command(async () => await ExecuteNavigateBackCommand());
        public ICommand NavigateToAboutCommand =>
            new Command(async () => await ExecuteNavigateToAboutCommand());
        #endregion

        #region PrivateFields

        private ObservableCollection<CountryModel> countriesCollection = new ObservableCollection<CountryModel>();
        /// <summary>
        /// This guard is shared by the sign-in, sign-up and about commands, so while one of them
        /// runs, taps on the others are ignored too.
        /// </summary>
        private bool _isButtonEnabled = true;
        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value);
        }
        #endregion

        #region NavigationFunctions
        private async Task ExecuteNavigateSignInCommand()
        {
            if (!IsButtonEnabled)
                return;
            IsButtonEnabled = false;
            await _navigationService.NavigateToAsync(typeof(SignInPage));
            IsButtonEnabled = true;
        }


        private async Task ExecuteNavigateSignUpCommand()
        {
            if (!IsButtonEnabled)
                return;
            IsButtonEnabled = false;
            // All markers are computed before any check, so every problem field is flagged
            // together rather than only the first.
            IsNameEmpty = string.IsNullOrEmpty(Name);
            IsPasswordEmpty = string.IsNullOrEmpty(Password);
            IsCountryEmpty = SelectedCountry == null;
            IsPhoneNumberEmpty = string.IsNullOrEmpty(PhoneNumber);


            // A non-empty password shorter than 8 characters reuses the empty marker, so "abc1234"
            // (7 characters) is flagged just as an empty one is.
            if (!string.IsNullOrEmpty(Password))
            {
                IsPasswordEmpty = Password.Length < 8;
            }

            // The check only needs an "@" and a "." anywhere in the text, so "a@b" fails while
            // "a.b@c" passes. An empty mail never reaches Contains.
            if (string.IsNullOrEmpty(Mail) || !mail.Contains("@") || !mail.Contains("."))
                HasMailError = true;
            // Only when all markers are clear is the server called. Otherwise the command falls
            // through to re-enable the button.
            if (!IsNameEmpty                                    //Isim bos degilse
                && !IsPhoneNumberEmpty  //Numara bos degilse
                && !IsPasswordEmpty                             //Sifre bos degilse
                && !IsCountryEmpty                              //Ulke seciliyse
                && !HasMailError
                )
            {
                try
                {
                    // The form has a single password entry, so ConfirmPassword copies it. Country
                    // carries the English display name, not the region code.
                    RegisterModel signUpRequest = new RegisterModel()
                    {
                        Email = Mail,
                        FullName = Name,
                        Country = SelectedCountry.CountryName,
                        Password = this.Password,
                        PhoneNumber = PhoneNumber,
                        ConfirmPassword = Password
                    };
                    var response = await _weldaVioClient.RegisterAsync(signUpRequest);

                    // With OTP required, the OTP page gets the phone number, user id, mail and
                    // password in that order, and its view model must read them in the same order.
                    if (response.OtpRequired)
                    {
                        await _navigationService.NavigateToAsync(typeof(OTPCodePage),
                            this.PhoneNumber, response.UserId , this.Mail , signUpRequest.Password);
                        // The snack bar is shown after navigation, so it appears over the OTP
                        // page.
                        await _navigationService.DisplaySnackBarAsync(
                            "OTP Sent Successfully! Please check your mobile for the verification code.");
                    }
                    else
                    {
                        // Without OTP, the mail and password are stored with remember-me and
                        // auto-login set and biometric login off, all before the completion page
                        // opens.
                        AppPreferencesManager.AutoLogin = true;
                        AppPreferencesManager.RememberMe = true;
                        AppPreferencesManager.Username = Mail;
                        AppPreferencesManager.Password = Password;
                        AppPreferencesManager.BiometricLogin = false;
                        await _navigationService.NavigateToAsync(typeof(SignUpCompletedPage));
                    }
                  
                }
                catch (ApiException<OperationResult> exception)
                {
                    // The generic exception is caught first, so the server's OperationResult
                    // message is shown instead of the general exception text.
                    await _navigationService.DisplaySnackBarAsync(exception.Result.Message);
                }
                catch (ApiException exception)
                {
                    await _navigationService.DisplaySnackBarAsync(exception.Message);
                }
                catch (Exception exception)
                {
                    await _navigationService.DisplaySnackBarAsync(exception.Message);
                }
            }
            // Reached on every path, including failed validation and caught errors, so the button
            // is enabled again after each attempt.
            IsButtonEnabled = true;
        }

        /// <summary>
        /// Parses the number relative to the selected country's region. A parse failure, or a null
        /// SelectedCountry, ends in the catch and returns false.
        /// </summary>
        private bool IsValidNumber()
        {
            var phoneUtil = PhoneNumberUtil.GetInstance();
            try
            {
                var numberProto = phoneUtil.Parse(PhoneNumber, SelectedCountry.TwoLetterISORegionName);
                var isValidNumber = phoneUtil.IsValidNumber(numberProto);
                if (isValidNumber)
                {
                    formattedNumber = phoneUtil.Format(numberProto, PhoneNumberFormat.INTERNATIONAL);
                }
                return isValidNumber;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This command ignores IsButtonEnabled, so going back works even while another guarded
        /// command is running.
        /// </summary>
        private async Task ExecuteNavigateBackCommand()
        {
            await _navigationService.NavigateBackAsync();
        }
        #endregion
        #region Properties
        public string Name
        {
            get => name;
            set
            {
                name = value;
                // Editing the name clears its marker at once. The next submit recomputes it.
                IsNameEmpty = false;
                OnPropertyChanged(nameof(Name));
            }
        }

        private async Task ExecuteNavigateToAboutCommand()
        {
            if (!IsButtonEnabled)
                return;
            IsButtonEnabled = false;
            await _navigationService.NavigateToAsync(typeof(ContactUsPage));
            IsButtonEnabled = true;
        }
        public bool IsNameEmpty
        {
            get => isNameEmpty;
            set
            {
                isNameEmpty = value;
                OnPropertyChanged(nameof(IsNameEmpty));
            }
        }

        /// <summary>
        /// Setting a country clears IsCountryEmpty and copies its FlagUrl into Flag. Setting null
        /// marks the country as empty but leaves the previous Flag in place.
        /// </summary>
        public CountryModel SelectedCountry
        {
            get => selectedCountry;
            set
            {
                selectedCountry = value;
                if (selectedCountry != null)
                {
                    IsCountryEmpty = false;
                    Flag = value.FlagUrl;
                }
                else
                    IsCountryEmpty = true;
                OnPropertyChanged(nameof(SelectedCountry));
            }
        }

        public bool IsCountryEmpty
        {
            get => isCountryEmpty;
            set
            {
                isCountryEmpty = value;
                OnPropertyChanged(nameof(IsCountryEmpty));
            }
        }

        public string Mail
        {
            get => mail;
            set
            {
                mail = value;
                // Any edit to the mail clears the error until the next submit checks it again.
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

        public bool IsTermsAccepted
        {
            get => isTermsAccepted;
            set
            {
                isTermsAccepted = value;
                OnPropertyChanged(nameof(IsTermsAccepted));
            }
        }
        public string Flag
        {
            get => flag;
            set
            {
                flag = value;
                OnPropertyChanged(nameof(Flag));
            }
        }

        public string PhoneNumber
        {
            get => phoneNumber;
            set
            {
                phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }

        public bool IsPhoneNumberEmpty
        {
            get => isPhoneNumberEmpty;
            set
            {
                isPhoneNumberEmpty = value;
                OnPropertyChanged(nameof(IsPhoneNumberEmpty));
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
                password = value;
                // Any edit clears the marker, including the too-short case set during submit.
                IsPasswordEmpty = false;
                OnPropertyChanged(nameof(Password));
            }
        }

        #endregion

        #region Fields

        private string name;
        private bool isNameEmpty;
        private CountryModel selectedCountry;
        private bool isCountryEmpty;
        private string mail;
        private bool hasMailError;
        private bool isTermsAccepted;
        private string flag;
        private string phoneNumber;
        private bool isPhoneNumberEmpty;
        private bool isPasswordEmpty;
        private string password;
        #endregion

    }
}

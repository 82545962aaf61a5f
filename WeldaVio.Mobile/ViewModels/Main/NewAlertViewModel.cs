/*
 * Backs the new-alert form. Initialize receives the symbol list, user, rate and optionally a
 * preselected symbol; it fills four fixed conditions, preselects the first and seeds Price from
 * the symbol's ask. Choosing a condition maps its Name to an SDK alert type. The create command
 * posts an AddItemAlertDto built from the selected symbol, rate, user, price and type, then
 * returns to the previous page and reports the outcome. Errors during loading or submitting are
 * shown as snack bar messages rather than thrown.
 */
using WeldaVio.Interfaces;
using WeldaVio.Models;
using WeldaVio.SDK;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace WeldaVio.ViewModels.Main
{
    /// <summary>
    /// A selectable alert condition; Name is matched literally in ConvertConditionToAlertType, so
    /// it must stay identical to the strings there.
    /// </summary>
    public class Condition
    {
        public string Description { get; set; }

        public string Name { get; set; }
    }


    public class NewAlertViewModel : BaseViewModel
    {
        readonly IWeldaVioClient _weldaVioClient;
        readonly INavigationService _navigationService;

        SDK.AlertType _selectedAlertType;
        ApplicationUserDto ApplicationUser;
        ObservableCollection<Condition> conditions;
        double price;

        Rate rate;
        Condition selectedCondition;
        Symbol selectedSymbol;
        ObservableCollection<Symbol> symbolItems;

        public NewAlertViewModel(INavigationService navigationService, IWeldaVioClient weldaVioClient)
        {
            _navigationService = navigationService;
            _weldaVioClient = weldaVioClient;
        }

        public ObservableCollection<Condition> Conditions
        {
            get => conditions;
            set
            {
                conditions = value;
                OnPropertyChanged(nameof(Conditions));
            }
        }

        /// <summary>
        /// A new Command is built on each read of this property, and its body does not await the
        /// async void method, so failures are handled inside that method.
        /// </summary>
        public ICommand CreateAlertCommand => new Command(() =>
        {
            ExecuteCreateAlertCommand();
        });

        public ICommand NavigateBackCommand => new Command(async () =>
        {
            await ExecuteNavigateBackCommand();
        });

        public INavigationService NavigationService => _navigationService;

        public double Price
        {
            get => price;
            set
            {
                price = value;
                OnPropertyChanged(nameof(Price));
            }
        }


        public Rate Rate
        {
            get => rate;
            set
            {
                rate = value;
                OnPropertyChanged(nameof(Rate));
            }
        }

        public SDK.AlertType SelectedAlertType
        {
            get => _selectedAlertType;
            // Private, so it only changes through SelectedCondition; it raises PropertyChanged
            // only when the type actually changes.
            private set
            {
                if (_selectedAlertType != value)
                {
                    _selectedAlertType = value;
                    OnPropertyChanged(nameof(SelectedAlertType));
                }
            }
        }

        public Condition SelectedCondition
        {
            get => selectedCondition;
            set
            {
                selectedCondition = value;

                // A null selection leaves SelectedAlertType at its last mapped value.
                if (value != null)
                {
                    ConvertConditionToAlertType();
                }


                OnPropertyChanged(nameof(SelectedCondition));
            }
        }

        public Symbol SelectedSymbol
        {
            get => selectedSymbol;
            set
            {
                selectedSymbol = value;
                OnPropertyChanged(nameof(SelectedSymbol));
            }
        }

        public ObservableCollection<Symbol> SymbolItems
        {
            get => symbolItems;
            set
            {
                symbolItems = value;
                OnPropertyChanged(nameof(SymbolItems));
            }
        }

        /// <summary>
        /// Expected parameters are [0] ObservableCollection&lt;Symbol&gt;, [1] ApplicationUserDto,
        /// [2] Rate and an optional [3] Symbol; a missing index or a wrong type throws and is
        /// reported in the snack bar.
        /// </summary>
        public override void Initialize(params object[] parameters)
        {
            try
            {
                SymbolItems = (ObservableCollection<Symbol>)parameters[0];
                Conditions = new ObservableCollection<Condition>
                {
                    new Condition{ Name = "Ask greater than", Description = "Condition where Ask is greater than a value"},
                    new Condition{ Name = "Ask less than", Description = "Condition where Ask is less than a value"},
                    new Condition{ Name = "Bid greater than", Description = "Condition where Bid is greater than a value"},
                    new Condition{ Name = "Bid less than", Description = "Condition where Bid is less than a value"}
                };

                // Assigning through the property runs ConvertConditionToAlertType, so the alert
                // type starts as the one for "Ask greater than".
                SelectedCondition = conditions[0];


                // With an empty symbol list only the conditions are set, and the user, rate,
                // symbol and price keep their defaults.
                if (SymbolItems.Count > 0)
                {
                    ApplicationUser = (ApplicationUserDto)parameters[1];
                    Rate = (Rate)parameters[2];

                    if (parameters.Length > 3)
                    {
                        SelectedSymbol = (Symbol)parameters[3];
                    }
                    else
                    {
                        SelectedSymbol = SymbolItems[0];
                    }

                    // ConvertedAskPrice is parsed with the current culture; a string that fails to
                    // parse lands in the catch below.
                    Price = double.Parse(SelectedSymbol.ConvertedAskPrice);
                }
            }
            catch (Exception ex)
            {
                // Initialize is synchronous, so the snack bar task is started without being
                // awaited.
                _navigationService.DisplaySnackBarAsync($"Unable to load the alert page correctly, {ex.Message}");
            }
        }

        void ConvertConditionToAlertType()
        {
            // The names are matched exactly and case-sensitively; an unmatched name falls back to
            // _3, the same type as "Bid less than".
            switch (SelectedCondition.Name)
            {
                case ("Ask greater than"):
                    SelectedAlertType = SDK.AlertType._0;
                    break;
                case ("Ask less than"):
                    SelectedAlertType = SDK.AlertType._1;
                    break;
                case ("Bid greater than"):
                    SelectedAlertType = SDK.AlertType._2;
                    break;
                case ("Bid less than"):
                    SelectedAlertType = SDK.AlertType._3;
                    break;
                default:
                    SelectedAlertType = SDK.AlertType._3; // default
                    break;
            }
        }

        /// <summary>
        /// Declared async void so the command can start it without awaiting; every failure ends as
        /// a snack bar message.
        /// </summary>
        async void ExecuteCreateAlertCommand()
        {
            try
            {
                AddItemAlertDto newAlert = new AddItemAlertDto();
                newAlert.Message = "";
                // Reads the backing fields directly; they hold the same values as the bound
                // properties.
                newAlert.Threshold = price;
                newAlert.ItemId = selectedSymbol.Id;
                newAlert.RateId = Rate.Id;
                newAlert.UserId = ApplicationUser.Id;
                newAlert.IsActive = true;
                newAlert.Type = _selectedAlertType;

                var itemAlert = await _weldaVioClient.AlertsPOSTAsync(newAlert);

                // Navigation waits for the post to return and comes before the success message; a
                // null result navigates back without any message.
                await _navigationService.NavigateBackAsync();

                if (itemAlert != null)
                {
                    await _navigationService.DisplaySnackBarAsync("Alert created successfully!");
                }
            }
            catch (ApiException<OperationResult> apiEx)
            {
                // The typed exception is caught first so the message from the server's
                // OperationResult body can be shown; other API errors fall through to the next
                // handler with their own message.
                await _navigationService.DisplaySnackBarAsync($"Unable to submit the alert {apiEx.Result.Message}, Status Code: {apiEx.StatusCode}");
            }
            catch (ApiException apiEx)
            {
                await _navigationService.DisplaySnackBarAsync($"Unable to submit the alert {apiEx.Message}, Status Code: {apiEx.StatusCode}");
            }
            catch (Exception ex)
            {
                await _navigationService.DisplaySnackBarAsync($"Unable to submit the alert {ex.Message}");
            }
        }

        async Task ExecuteNavigateBackCommand()
        {
            await _navigationService.NavigateBackAsync();
        }
    }
}

/*
 * Edits or deletes one existing price alert. Initialize takes a symbol list, user, rate and the
 * alert, fills the condition picker, and seeds Price, SelectedSymbol and SelectedCondition from
 * the alert. Setting SelectedCondition runs ConvertConditionToAlertType, so SelectedAlertType
 * follows the picker. The update command builds a DTO from the current fields and sends it under
 * the alert's ID, and the delete command sends the user and alert IDs. Both commands read state
 * set by Initialize, go back after the server call, and report the result or any error in a snack
 * bar.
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
    /// Edits or deletes an existing alert; it shares the Condition type and name-to-type mapping
    /// with NewAlertViewModel, so both lists must change together.
    /// </summary>
    public class UpdateAlertViewModel : BaseViewModel
    {
        readonly IWeldaVioClient _weldaVioClient;
        readonly INavigationService _navigationService;

        /// <summary>
        /// Holds default(SDK.AlertType) until a condition is selected; Initialize sets it through
        /// SelectedCondition.
        /// </summary>
        SDK.AlertType _selectedAlertType;
        ApplicationUserDto ApplicationUser;
        ObservableCollection<Condition> conditions;
        double price;

        Rate rate;
        Condition selectedCondition;
        Symbol selectedSymbol;
        ObservableCollection<Symbol> symbolItems;
        /// <summary>
        /// The alert being edited: its Threshold, Item and Type seed the form, and its ID addresses
        /// the PUT and DELETE calls, which read this field rather than the Alert property.
        /// </summary>
        Models.Alert alert;

        public UpdateAlertViewModel(INavigationService navigationService, IWeldaVioClient weldaVioClient)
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
        /// Each read builds a new Command; the handler starts the async void method and returns at
        /// its first await, so the command does not track completion.
        /// </summary>
        public ICommand UpdateAlertCommand => new Command(() =>
        {
            ExecuteUpdateAlertCommand();
        });

        public ICommand DeleteAlertCommand => new Command(() =>
        {
            ExecuteDeleteAlertCommand();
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
            // Only ConvertConditionToAlertType writes this; the equality check raises no change
            // event when the same type is chosen again.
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
                // Assigned before the conversion runs, because ConvertConditionToAlertType reads
                // SelectedCondition.Name rather than taking the value as an argument.
                selectedCondition = value;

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

        public Models.Alert Alert
        {
            get => alert;
            set
            {
                alert = value;
                OnPropertyChanged(nameof(Alert));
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
        /// Expects symbol list, user, rate, then the alert at index 3. Unlike the new-alert page,
        /// the alert is read even when the symbol list is empty, while user and rate are not.
        /// </summary>
        public override void Initialize(params object[] parameters)
        {
            try
            {
                // A wrong type here throws InvalidCastException, while a null list is stored and
                // then throws on Count below; the catch reports either one.
                SymbolItems = (ObservableCollection<Symbol>)parameters[0];
                Conditions = new ObservableCollection<Condition>
                {
                    new Condition{ Name = "Ask greater than", Description = "Condition where Ask is greater than a value"},
                    new Condition{ Name = "Ask less than", Description = "Condition where Ask is less than a value"},
                    new Condition{ Name = "Bid greater than", Description = "Condition where Bid is greater than a value"},
                    new Condition{ Name = "Bid less than", Description = "Condition where Bid is less than a value"}
                };

                

                // User and rate are read only when there is at least one symbol, so with an empty
                // list both commands later throw on the null user or rate.
                if (SymbolItems.Count > 0)
                {
                    ApplicationUser = (ApplicationUserDto)parameters[1];
                    Rate = (Rate)parameters[2];
                }

                // parameters must hold at least four entries; otherwise this throws, and Price,
                // SelectedSymbol and SelectedCondition keep their previous values.
                Alert = (Models.Alert)parameters[3];
                // Seeds the editable threshold with the saved one; an alert with Threshold 1.25
                // opens with Price 1.25.
                Price = Alert.Threshold;
                // Taken from the alert itself rather than looked up in SymbolItems.
                SelectedSymbol = Alert.Item;
                
                // Picks the condition by the alert type's numeric value, so the Conditions order
                // must match the enum order. A value outside 0..3 throws and is reported by the
                // catch.
                SelectedCondition = conditions[(int)alert.Type];
            }
            catch (Exception ex)
            {
                // Not awaited because Initialize is synchronous; any fields set before the failure
                // stay in place.
                _navigationService.DisplaySnackBarAsync($"Unable to load the alert page correctly, {ex.Message}");
            }
        }

        /// <summary>
        /// Same name-to-type table as the new-alert page: "Bid greater than" gives _2, and any name
        /// not listed falls to _3.
        /// </summary>
        void ConvertConditionToAlertType()
        {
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
        /// Sends the whole alert again, always with IsActive true, so saving re-arms an alert that
        /// had already fired.
        /// </summary>
        async void ExecuteUpdateAlertCommand()
        {
            try
            {
                // Price, SelectedSymbol and SelectedAlertType reflect the current picker state, so
                // the server receives what the user sees. A null user or rate, possible after an
                // empty symbol list, throws while building this and ends in the generic catch.
                UpdateItemAlertDto newAlert = new UpdateItemAlertDto()
                {
                    Message = "",
                    Threshold = price,
                    ItemId = selectedSymbol.Id,
                    RateId = Rate.Id,
                    UserId = ApplicationUser.Id,
                    IsActive = true,
                    Type = _selectedAlertType
                };

                // The server ID comes from the loaded alert, not the DTO; the DTO only carries the
                // new values.
                await _weldaVioClient.AlertsPUTAsync(alert.ID, newAlert);

                // Goes back before the success message so the snack bar appears on the page
                // underneath.
                await _navigationService.NavigateBackAsync();

                if (alert != null)
                {
                    await _navigationService.DisplaySnackBarAsync("Alert updated successfully!");
                }
            }
            catch (ApiException<OperationResult> apiEx)
            {
                // The more specific ApiException<OperationResult> is caught first so the server's
                // own message is shown; other API errors fall to the next clause with their status
                // code.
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

        /// <summary>
        /// Deletes using the user ID and alert ID; a null ApplicationUser, possible when the symbol
        /// list was empty, throws and ends in the generic catch.
        /// </summary>
        async void ExecuteDeleteAlertCommand()
        {
            try
            {
                // Argument order is user ID first, then alert ID; on a failed call the page stays
                // open, because navigation happens only after the call returns.
                await _weldaVioClient.AlertsDELETEAsync(ApplicationUser.Id, alert.ID);
                await _navigationService.NavigateBackAsync();
                // Shown after going back so the message appears on the list page.
                await _navigationService.DisplaySnackBarAsync("Alert deleted successfully!");
            }
            catch (ApiException<OperationResult> apiEx)
            {
                await _navigationService.DisplaySnackBarAsync($"Unable to delete the alert {apiEx.Result.Message}, Status Code: {apiEx.StatusCode}");
            }
            catch (ApiException apiEx)
            {
                await _navigationService.DisplaySnackBarAsync($"Unable to delete the alert {apiEx.Message}, Status Code: {apiEx.StatusCode}");
            }
            catch (Exception ex)
            {
                // Covers non-API failures such as a null ApplicationUser or alert, so the async
                // void method never lets an exception escape.
                await _navigationService.DisplaySnackBarAsync($"Unable to delete the alert {ex.Message}");
            }
        }

        /// <summary>
        /// Leaves without sending anything, so unsaved edits to Price, symbol or condition are
        /// dropped.
        /// </summary>
        async Task ExecuteNavigateBackCommand()
        {
            await _navigationService.NavigateBackAsync();
        }
    }
}

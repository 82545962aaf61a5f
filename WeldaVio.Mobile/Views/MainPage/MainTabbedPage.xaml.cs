/*
 * Code-behind for the app's main tabbed screen. It resolves a MainViewModel from the Autofac
 * container as the binding context, attaches list templates and handles taps, swipes, switch
 * changes and search text coming from the XAML. Most actions are passed on to MainViewModel or its
 * NavigationService. Several handlers share the IsButtonEnabled flag to turn away a second tap
 * while an action is being started. Tab changes drive lazy loading: the news and alerts data are
 * each fetched the first time their tab is shown. The chart tab is a WebView whose URL is rebuilt
 * from the stored theme and an optional symbol.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using WeldaVio.ViewModels.Main;
using WeldaVio.Models;
using System.Linq;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using Syncfusion.SfChart.XForms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using WeldaVio.SDK;
using Autofac;
using Color = Xamarin.Forms.Color;
using IContainer = Autofac.IContainer;
using Alert = WeldaVio.Models.Alert;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using SwipeStartedEventArgs = Syncfusion.ListView.XForms.SwipeStartedEventArgs;
using SwipeEndedEventArgs = Syncfusion.ListView.XForms.SwipeEndedEventArgs;
using System.ComponentModel;
using System.Timers;
using static Microsoft.AspNetCore.SignalR.Client.HubConnection;
using System.Resources;
using Syncfusion.SfNumericUpDown.XForms;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using WeldaVio.Views.Alerts;
using WeldaVio.Interfaces;

namespace WeldaVio.Views.MainPage;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MainTabbedPage : TabbedPage
{
    /// <summary>
    /// Shared guard for navigation and dialog handlers. Each handler returns at once while this is
    /// false, clears it before its work and sets it back afterwards.
    /// </summary>
    private bool IsButtonEnabled = true;
    /// <summary>
    /// Search bar that last raised searchBar_TextChanged. FilterAssets reads its Text each time the
    /// quotes list refilters.
    /// </summary>
    private SearchBar quotesSearchBar;
    /// <summary>
    /// Index of the alert row whose swipe last ended. It is set to -1 when a swipe starts, and
    /// Delete acts only when it is zero or more.
    /// </summary>
    int itemIndex = -1;
    /// <summary>
    /// Search bar that last raised filternewsText_TextChanged. FilterNews reads its Text each time
    /// the news list refilters.
    /// </summary>
    private SearchBar newsSearchBar;
    public MainTabbedPage()
    {
        InitializeComponent();

        // The MainViewModel property casts this value back, so every handler that uses the view
        // model depends on this assignment.
        BindingContext = IoCContainer.Container.Resolve<MainViewModel>();

        // The rows are built by the template pieces beside this file.
        RateslistView.ItemTemplate = CreateCenteredLabelTemplate();
        SymbolslistView.HeaderTemplate = new DataTemplate(LoadQuoteHeaderTemplate);
        SymbolslistView.ItemTemplate = new DataTemplate(() => new QuoteItemTemplate().LoadDataTemplate());
        AlertslistView.ItemTemplate = new DataTemplate(() => new AlertItemTemplate().LoadDataTemplate());
        // Swiping an alert row right reveals DeleteTemplate. The tap on its image is wired up in
        // rightImage_BindingContextChanged.
        AlertslistView.RightSwipeTemplate = DeleteTemplate;
        NewslistView.ItemTemplate = CreateNewsItemTemplate();

        // Both switches start from the stored preferences rather than from the XAML defaults.
        switchDarkMode.IsOn = AppPreferencesManager.GetTheme() == AppTheme.Dark;
        switchBiometricLogin.IsOn = AppPreferencesManager.BiometricLogin;

        // OnCurrentPageChanged performs the one-time loading of news and alerts when their tabs
        // are first selected.
        CurrentPageChanged += OnCurrentPageChanged;

        // On tablets an extra child from CreateTablet is appended after the XAML tabs. Because it
        // goes at the end, the fixed Children indexes used elsewhere (1 for the chart, 4 for
        // contact) keep pointing at the same XAML tabs.
        if (AppData.IsTablet)
        {
            Title = "Tabbed Page";
            Children.Add(CreateTablet());
        }
    }
    /// <summary>
    /// Returns null if BindingContext is ever set to something other than a MainViewModel.
    /// </summary>
    public MainViewModel MainViewModel => BindingContext as MainViewModel;
    /// <summary>
    /// The hardware back button is always consumed, because the method returns true, and turned
    /// into a logout confirmation. Navigation happens only if the user answers Yes.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (!IsButtonEnabled)
        {
            return true;
        }
        IsButtonEnabled = false;
        // The dialog runs in a callback queued on the main thread, so this method returns before
        // the user answers.
        Device.BeginInvokeOnMainThread(async () =>
        {
            var result = await DisplayAlert("Logout", "Are you sure you want to logout?",
                       "Yes", "No");
            if (result)
            {
                // With auto-login the navigation service opens the home page; otherwise the
                // navigation stack is popped to its root. RememberMe is cleared after either
                // navigation.
                if (AppPreferencesManager.AutoLogin)
                {
                    await MainViewModel.NavigationService.NavigateToHomePageAsync();
                }
                else
                {
                    await Navigation.PopToRootAsync();
                }
                AppPreferencesManager.RememberMe = false;
            }
        });  
        IsButtonEnabled = true;
        return true;
    }


    private void searchBar_SearchButtonPressed(object sender, EventArgs e)
    {

    }


    /// <summary>
    /// On each keystroke this stores the sending bar, installs FilterAssets on the quotes data
    /// source and refreshes it, so every symbol is tested again against the new text. Nothing is
    /// filtered while DataSource is null.
    /// </summary>
    private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
    {


        quotesSearchBar = sender as SearchBar;

        if (SymbolslistView.DataSource != null)
        {
            SymbolslistView.DataSource.Filter = FilterAssets;
            SymbolslistView.DataSource.RefreshFilter();
        }

    }

    /// <summary>
    /// Filter predicate for quotes. With no bar or null text every item passes. Otherwise a symbol
    /// passes when its lower-cased Name contains the lower-cased text; for example, "usd" matches
    /// "EURUSD".
    /// </summary>
    private bool FilterAssets(object obj)
    {

        if ((quotesSearchBar == null) || (quotesSearchBar.Text == null))
        {
            return true;
        }


        var symbol = obj as Symbol;

        if ((symbol.Name.ToLower().Contains(quotesSearchBar.Text.ToLower())) || (symbol.Name.ToLower().Contains(quotesSearchBar.Text.ToLower())))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Opens the device dialer with a fixed number. The catches turn Xamarin.Essentials failures
    /// into snackbar messages, going from the argument error, to the unsupported-feature error, to
    /// any other exception.
    /// </summary>
    async void OnHelpTapped(object sender, EventArgs e)
    {
        try
        {
            PhoneDialer.Open("+10000000001");
        }
        catch (ArgumentNullException)
        {
            await DisplaySnackBarAsync("Number was null or white space.");
        }
        catch (FeatureNotSupportedException)
        {
            await DisplaySnackBarAsync("Phone Dialer is not supported on this device.");
        }
        catch (Exception ex)
        {
            await DisplaySnackBarAsync(ex.Message);
        }
    }
    /// <summary>
    /// Shows a three-second snackbar on the application's main page, coloured with the Primary and
    /// OnPrimary resources. Any exception, such as a missing resource key or a failed Color cast,
    /// is swallowed, so callers that invoke this from catch blocks get no second error.
    /// </summary>
    public async Task DisplaySnackBarAsync(string message)
    {
        try
        {
            var snackbarOptions = new SnackBarOptions
            {
                MessageOptions = new MessageOptions
                {
                    Foreground = (Color)Xamarin.Forms.Application.Current.Resources["OnPrimary"],
                    Font = Font.SystemFontOfSize(16),
                    Message = message
                },
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Primary"],
                Duration = TimeSpan.FromSeconds(3),
            };

            await Xamarin.Forms.Application.Current.MainPage.DisplaySnackBarAsync(snackbarOptions);
        }
        catch {
        }
    }
    /// <summary>
    /// Five-second snackbar shown when a guest tries a restricted action. Its Sign In action runs
    /// ExecuteNavigateSignInCommand.
    /// </summary>
    public async Task DisplaySignUpSnackBarAsync()
    {
        try
        {
            var snackbarOptions = new SnackBarOptions
            {
                MessageOptions = new MessageOptions
                {
                    Foreground = (Color)Xamarin.Forms.Application.Current.Resources["OnPrimary"],
                    Font = Font.SystemFontOfSize(16),
                    Message = "Action not available in guest mode. Please log in to access all features."
                },
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Primary"],
                Actions = new List<SnackBarActionOptions>
                     {
                         new SnackBarActionOptions
                         {
                             Text = "Sign In",
                             ForegroundColor = (Color)Xamarin.Forms.Application.Current.Resources["OnPrimary"],
                             Action = async () => await ExecuteNavigateSignInCommand()
                         },
                     },
                
                Duration = TimeSpan.FromSeconds(5),
            };

            await Xamarin.Forms.Application.Current.MainPage.DisplaySnackBarAsync(snackbarOptions);
        }
        catch
        {
        }
    }
    /// <summary>
    /// Navigates to SignInPage behind the IsButtonEnabled guard, so repeated taps are ignored while
    /// that navigation is pending.
    /// </summary>
    private async Task ExecuteNavigateSignInCommand()
    {
        if (!IsButtonEnabled)
        {
            return;
        }
        IsButtonEnabled = false;
        await MainViewModel.NavigationService.NavigateToAsync(typeof(SignInPage));
        IsButtonEnabled = true;
    }
    private void OnPrivacyTapped(object sender, EventArgs e)
    {
        OpenLink("https://priceapp.example/policy.html");
    }
    /// <summary>
    /// Being async void, this cannot be awaited by callers such as OnPrivacyTapped. Failures from
    /// Uri parsing or from opening the browser are shown as a snackbar here.
    /// </summary>
    private async void OpenLink(string url)
    {
        try
        {
            await Browser.OpenAsync(new Uri(url), BrowserLaunchMode.SystemPreferred);
        }
        catch (Exception ex)
        {
            await DisplaySnackBarAsync(ex.Message);
        }
    }

    /// <summary>
    /// With no signed-in user the switch is forced back off and the sign-up snackbar is shown.
    /// Turning the switch on stores the preference only if CrossFingerprint reports biometrics as
    /// available, and IsAvailableAsync(false) does not count the alternative device authentication.
    /// Turning it off always clears the preference.
    /// </summary>
    private async void switchBiometricLogin_StateChanged(object sender, Syncfusion.XForms.Buttons.SwitchStateChangedEventArgs e)
    {
        try
        {
            if (MainViewModel.ApplicationUser == null)
            {
                await DisplaySignUpSnackBarAsync();
                switchBiometricLogin.IsOn = false;
                return;
            }
            // NewValue is a nullable bool, so reading Value when it is null throws, and that
            // exception ends in the catch below.
            if (e.NewValue.Value)
            {
                // Check if biometric authentication is available
                var available = await CrossFingerprint.Current.IsAvailableAsync(false);
                if (available)
                {
                    AppPreferencesManager.BiometricLogin = true;
                }
                else
                {
                    // If not, toggle it off and show a message
                    switchBiometricLogin.IsOn = false;
                    await DisplaySnackBarAsync("Biometric authentication is not available on this device.");
                }
            }
            else
            {
                // Disable biometric login
                AppPreferencesManager.BiometricLogin = false;
            }
        }
        catch (Exception ex)
        {
            await DisplaySnackBarAsync("An error occurred: " + ex.Message);
        }
    }

    /// <summary>
    /// Stores the chosen theme, swaps the app resources through App.ChangeTheTheme, then recolours
    /// the symbol bid and ask colours. The light branch mirrors the dark one.
    /// </summary>
    private void switchDarkMode_StateChanged(object sender, Syncfusion.XForms.Buttons.SwitchStateChangedEventArgs e)
    {
        if (e.NewValue == true)
        {
            AppPreferencesManager.Theme = AppPreferencesManager.DarkTheme;

            if (Xamarin.Forms.Application.Current is App app)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    app.ChangeTheTheme(AppTheme.Dark);
                    // Bid and ask colours that equal the red or green change colours are kept. Any
                    // other colour is reset to OnBackground, which now holds the new theme's value
                    // because ChangeTheTheme ran first in this callback.
                    foreach (var symbol in MainViewModel.SymbolItems)
                    {
                        if (symbol.ChangeBidColor != (Color)Xamarin.Forms.Application.Current.Resources["RedMWColor"] && symbol.ChangeBidColor != (Color)Xamarin.Forms.Application.Current.Resources["GreenMWColor"])
                        {
                            symbol.ChangeBidColor = (Color)Xamarin.Forms.Application.Current.Resources["OnBackground"];
                        }
                        if (symbol.ChangeAskColor != (Color)Xamarin.Forms.Application.Current.Resources["RedMWColor"] && symbol.ChangeAskColor != (Color)Xamarin.Forms.Application.Current.Resources["GreenMWColor"])
                        {
                            symbol.ChangeAskColor = (Color)Xamarin.Forms.Application.Current.Resources["OnBackground"];
                        }
                    }

                });
                // Reloads the chart without a symbol so the page picks up the new theme.
                // NavigateChart reads the stored theme, which is why Theme is written before this
                // call.
                NavigateChart(string.Empty);
            }
        }
        else
        {
            // Mirror of the dark branch, storing and applying the light theme.
            AppPreferencesManager.Theme = AppPreferencesManager.LightTheme;
            if (Xamarin.Forms.Application.Current is App app)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    app.ChangeTheTheme(AppTheme.Light);
                    foreach (var symbol in MainViewModel.SymbolItems)
                    {
                        if (symbol.ChangeBidColor != (Color)Xamarin.Forms.Application.Current.Resources["RedMWColor"] && symbol.ChangeBidColor != (Color)Xamarin.Forms.Application.Current.Resources["GreenMWColor"])
                        {
                            symbol.ChangeBidColor = (Color)Xamarin.Forms.Application.Current.Resources["OnBackground"];
                        }
                        if (symbol.ChangeAskColor != (Color)Xamarin.Forms.Application.Current.Resources["RedMWColor"] && symbol.ChangeAskColor != (Color)Xamarin.Forms.Application.Current.Resources["GreenMWColor"])
                        {
                            symbol.ChangeAskColor = (Color)Xamarin.Forms.Application.Current.Resources["OnBackground"];
                        }
                    }

                });
                NavigateChart(string.Empty);
            }
        }
    }
    /// <summary>
    /// Vibrates for half a second; any exception, such as the feature being unsupported, is
    /// ignored.
    /// </summary>
    public static void Vibrate()
    {
        try
        {
            Vibration.Vibrate(TimeSpan.FromSeconds(.5));
        }
        catch
        {

        }
    }
    /// <summary>
    /// Guests get the sign-up snackbar; anyone else reaches MainViewModel.ChangePassword. The guard
    /// is restored on both paths.
    /// </summary>
    private async void ChangePassword_Tapped(object sender, EventArgs e)
    {
        if (!IsButtonEnabled)
        {
            return;
        }
        IsButtonEnabled = false;
        if (MainViewModel.ApplicationUser == null && MainViewModel != null && MainViewModel.GuestMode)
        {
            await DisplaySignUpSnackBarAsync();
            IsButtonEnabled = true;
            return;
        }
        MainViewModel.ChangePassword();
        IsButtonEnabled = true;
    }
    /// <summary>
    /// Tapping a quote opens an action sheet titled with the symbol's name. The chosen label is
    /// matched against the cases below, so Cancel or dismissing the sheet matches none of them and
    /// nothing happens.
    /// </summary>
    private async void SymbolslistView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        var symbol = e.ItemData as Symbol;
        if (symbol == null)
        {
            return;
        }
        string action = await DisplayActionSheet(symbol.Name, "Cancel", null, "Chart", "Create Alert", "Details");
        switch (action)
        {
            case "Create Alert":
                if (MainViewModel.ApplicationUser == null && MainViewModel != null && MainViewModel.GuestMode)
                {
                    await DisplaySignUpSnackBarAsync();
                    return;
                }
                // NewAlertPage receives the symbol list, the user, the Rates entry whose Name
                // equals SelectedRate (null if none matches) and the tapped symbol.
                // ImageButton_Clicked passes the same first three values without a symbol.
                await MainViewModel.NavigationService.NavigateToAsync(typeof(NewAlertPage), new object[] { MainViewModel.SymbolItems, MainViewModel.ApplicationUser, MainViewModel.Rates.FirstOrDefault(x => x.Name == MainViewModel.SelectedRate), symbol });

                break;
            case "Chart":
                // Loads the chart for this symbol, then switches to the second tab, which holds
                // the chart view.
                NavigateChart(symbol.Name);
                CurrentPage = Children[1];

                break;
            case "Details":
                await MainViewModel.NavigationService.NavigateToAsync(typeof(SymbolDetailsPage), new object[] { MainViewModel.SymbolItems, symbol });
                break;
        }

    }
    /// <summary>
    /// Same dialer flow as OnHelpTapped, plus a vibration as feedback when opening the dialer
    /// fails.
    /// </summary>
    private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        try
        {
            PhoneDialer.Open("+10000000001");
        }
        catch (ArgumentNullException)
        {
            await DisplaySnackBarAsync("Number was null or white space.");
            Vibrate();

        }
        catch (FeatureNotSupportedException)
        {
            await DisplaySnackBarAsync("Phone Dialer is not supported on this device.");
            Vibrate();

        }
        catch (Exception ex)
        {
            await DisplaySnackBarAsync(ex.Message);
            Vibrate();
        }
    }
    /// <summary>
    /// Same dialer flow for a second fixed number, vibrating on failure.
    /// </summary>
    private async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
    {
        try
        {
            PhoneDialer.Open("+10000000002");
        }
        catch (ArgumentNullException)
        {
            await DisplaySnackBarAsync("Number was null or white space.");
            Vibrate();

        }
        catch (FeatureNotSupportedException)
        {
            await DisplaySnackBarAsync("Phone Dialer is not supported on this device.");
            Vibrate();

        }
        catch (Exception ex)
        {
            await DisplaySnackBarAsync(ex.Message);
            Vibrate();
        }
    }
    /// <summary>
    /// Opens a messaging link through OpenLink, which reports any error as a snackbar.
    /// </summary>
    private async void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
    {
        OpenLink("https://api.whatsapp.com/send?phone=10000000001");
    }
    /// <summary>
    /// Copies a contact address to the clipboard and vibrates. Only on iOS is a confirmation
    /// snackbar shown as well.
    /// </summary>
    private async void TapGestureRecognizer_Tapped_3(object sender, EventArgs e)
    {
        try
        {
            await Clipboard.SetTextAsync("info@company.example");

            PerformiOSSpecificActionAsync();
            Vibrate();

        }
        catch (Exception ex)
        {
            await DisplaySnackBarAsync(ex.Message);
        }
    }
    /// <summary>
    /// This is async void and is not awaited by its callers, so their Vibrate call runs while the
    /// snackbar is still showing.
    /// </summary>
    private async void PerformiOSSpecificActionAsync()
    {
        if (Device.RuntimePlatform == Device.iOS)
        {
            await DisplaySnackBarAsync("Copied to clipboard");

        }
    }
    /// <summary>
    /// Same dialer flow for a third fixed number, vibrating on failure.
    /// </summary>
    private async void TapGestureRecognizer_Tapped_4(object sender, EventArgs e)
    {
        try
        {
            PhoneDialer.Open("+10000000003");
        }
        catch (ArgumentNullException)
        {
            await DisplaySnackBarAsync("Number was null or white space.");
            Vibrate();

        }
        catch (FeatureNotSupportedException)
        {
            await DisplaySnackBarAsync("Phone Dialer is not supported on this device.");
            Vibrate();

        }
        catch (Exception ex)
        {
            await DisplaySnackBarAsync(ex.Message);
            Vibrate();
        }
    }
    /// <summary>
    /// Same clipboard flow as TapGestureRecognizer_Tapped_3, for a second address.
    /// </summary>
    private async void TapGestureRecognizer_Tapped_5(object sender, EventArgs e)
    {
        try
        {
            await Clipboard.SetTextAsync("info@dealer.example");

            PerformiOSSpecificActionAsync();
            Vibrate();

        }
        catch (Exception ex)
        {
            await DisplaySnackBarAsync(ex.Message);
        }
    }


    private async void filternewsText_SearchButtonPressed(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Filter predicate for news. With no bar or null text every item passes. Otherwise an item
    /// passes when its Title or Description contains the text, with both lower-cased before
    /// comparing.
    /// </summary>
    private bool FilterNews(object obj)
    {

        if ((newsSearchBar == null) || (newsSearchBar.Text == null))
        {
            return true;
        }


        var newsItem = obj as RssFeedItem;

        if ((newsItem.Title.ToLower().Contains(newsSearchBar.Text.ToLower())) || (newsItem.Description.ToLower().Contains(newsSearchBar.Text.ToLower())))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// News counterpart of searchBar_TextChanged: it stores the bar, installs FilterNews and
    /// refreshes the list.
    /// </summary>
    private void filternewsText_TextChanged(object sender, TextChangedEventArgs e)
    {
        newsSearchBar = sender as SearchBar;

        if (NewslistView.DataSource != null)
        {
            NewslistView.DataSource.Filter = FilterNews;
            NewslistView.DataSource.RefreshFilter();
        }
    }
    /// <summary>
    /// Opens NewsDetailsPage with the tapped RssFeedItem as its only parameter, behind the shared
    /// guard.
    /// </summary>
    private async void NewslistView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        if (!IsButtonEnabled)
        {
            return;
        }
        IsButtonEnabled = false;
        RssFeedItem detail = e.ItemData as RssFeedItem;
        await MainViewModel.NavigationService.NavigateToAsync(typeof(NewsDetailsPage), new object[] { detail });
        IsButtonEnabled = true;
    }
    /// <summary>
    /// Same confirmation and navigation as OnBackButtonPressed, started from the logout button.
    /// </summary>
    private void btnLogout_Clicked(object sender, EventArgs e)
    {
        if (!IsButtonEnabled)
        {
            return;
        }
        IsButtonEnabled = false;
        Device.BeginInvokeOnMainThread(async () =>
        {
            var result = await DisplayAlert("Logout", "Are you sure you want to logout?",
                       "Yes", "No");
            if (result)
            {
                if (AppPreferencesManager.AutoLogin)
                {
                    await MainViewModel.NavigationService.NavigateToHomePageAsync();
                }
                else
                {
                    await Navigation.PopToRootAsync();
                }
                AppPreferencesManager.RememberMe = false;
            }
        });
        IsButtonEnabled = true;

    }
    /// <summary>
    /// Set on the first OnAppearing, so the notification permission check runs once per page
    /// instance.
    /// </summary>
    bool appeared;
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, but InitChart loads the chart only once through its
        // initialized flag.
        InitChart();
        
        if (appeared)
            return;

        appeared = true;

        try
        {
            // Because of the null-conditional, a missing service yields a null task, and awaiting
            // it throws a NullReferenceException that the empty catch absorbs.
            await DependencyService.Get<IPostNotificationPermissionService>(DependencyFetchTarget.GlobalInstance)?.CheckAndRequestPermissions();
        }
        catch
        {
        }
    }
    public bool initialized = false;
    public void InitChart()
    {
        if (!initialized)
        {
            NavigateChart(string.Empty);
            initialized = true;
        }
    }
    /// <summary>
    /// Builds the chart URL from the stored theme and an optional symbol escaped with
    /// Uri.EscapeDataString; for example, "EUR/USD" is appended as "EUR%2FUSD". A null or empty
    /// symbol gives a URL with only the theme. The theme is read when the queued main-thread
    /// callback runs.
    /// </summary>
    private void NavigateChart(string symbol)
    {
        if (string.IsNullOrEmpty(symbol))
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (AppPreferencesManager.GetTheme() == AppTheme.Dark)
                {
                    webView.Source = $"https://priceapp.example/chart/index.html?theme=dark";

                }
                else
                {
                    webView.Source = $"https://priceapp.example/chart/index.html?theme=light";

                }
            });
        }
        else
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (AppPreferencesManager.GetTheme() == AppTheme.Dark)
                {
                    webView.Source = $"https://priceapp.example/chart/index.html?theme=dark&symbol=" + Uri.EscapeDataString(symbol);

                }
                else
                {
                    webView.Source = $"https://priceapp.example/chart/index.html?theme=light&symbol=" + Uri.EscapeDataString(symbol);

                }
            });
        }
    }

    /// <summary>
    /// Opens UpdateAlertPage for the tapped alert with the same context values as NewAlertPage.
    /// Guests are stopped before the guard is cleared. Any error restores the guard and is shown as
    /// a snackbar.
    /// </summary>
    private async void AlertslistView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        try
        {
            if (!IsButtonEnabled)
            {
                return;
            }
            if (MainViewModel.ApplicationUser == null && MainViewModel != null && MainViewModel.GuestMode)
            {
                await DisplaySignUpSnackBarAsync();
                IsButtonEnabled = true;
                return ;
            }
            IsButtonEnabled = false;
            var alert = e.ItemData as Alert;
            await MainViewModel.NavigationService.NavigateToAsync(typeof(UpdateAlertPage), new object[] { MainViewModel.SymbolItems,
                MainViewModel.ApplicationUser, MainViewModel.Rates.FirstOrDefault(x => x.Name == MainViewModel.SelectedRate), alert });
            IsButtonEnabled = true;
        }
        catch (Exception er)
        {
            IsButtonEnabled = true;
            await DisplaySnackBarAsync(er.Message);
        }
    }
   
    /// <summary>
    /// Deletes the alert at itemIndex from MainViewModel.AlertItems, then closes the open swipe. It
    /// runs from the tap recognizer added in rightImage_BindingContextChanged. When itemIndex is -1
    /// it only resets the swipe. Errors are ignored.
    /// </summary>
    private async void Delete()
    {
        try
        {
            if (itemIndex >= 0)
            {
                await MainViewModel.DeleteAlertAsync(MainViewModel.AlertItems[itemIndex]);
            }
            AlertslistView.ResetSwipe(false);
        }
        catch
        {

        }
    }
    /// <summary>
    /// A new swipe clears the remembered row until the swipe finishes.
    /// </summary>
    private void AlertslistView_SwipeStarted(object sender, SwipeStartedEventArgs e)
    {
        itemIndex = -1;
    }

    private void AlertslistView_SwipeEnded(object sender, SwipeEndedEventArgs e)
    {
        // Records which row was swiped so Delete knows the alert it should remove.
        itemIndex = e.ItemIndex;
    }
    private Image rightImage;

    /// <summary>
    /// Keeps the first Image whose binding context changes and adds a tap recognizer that calls
    /// Delete to its parent view. Later calls do nothing because rightImage is already set.
    /// </summary>
    private void rightImage_BindingContextChanged(object sender, EventArgs e)
    {
        if (rightImage == null)
        {
            rightImage = sender as Image;
            (rightImage.Parent as View).GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Delete) });
        }
    }
    /// <summary>
    /// Add-alert button. It works like Create Alert from a quote tap, with the same guest check and
    /// guard, but preselects no symbol.
    /// </summary>
    private async void ImageButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (!IsButtonEnabled)
            {
                return;
            }
            if (MainViewModel.ApplicationUser == null && MainViewModel != null && MainViewModel.GuestMode)
            {
                await DisplaySignUpSnackBarAsync();
                IsButtonEnabled = true;
                return;
            }
            IsButtonEnabled = false;

            await MainViewModel.NavigationService.NavigateToAsync(typeof(NewAlertPage), new object[] { MainViewModel.SymbolItems, MainViewModel.ApplicationUser, MainViewModel.Rates.FirstOrDefault(x => x.Name == MainViewModel.SelectedRate) });
            IsButtonEnabled = true;
        }
        catch (Exception er)
        {
            IsButtonEnabled = true;
            await DisplaySnackBarAsync(er.Message);
        }
    }
    /// <summary>
    /// Passes the switch state to MainViewModel.UpdateOtp in a callback queued on the main thread.
    /// The handler returns without waiting for that update.
    /// </summary>
    private void switchTwoFactorAuthentication_StateChanged(object sender, Syncfusion.XForms.Buttons.SwitchStateChangedEventArgs e)
    {
        if (e.NewValue == true)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await MainViewModel.UpdateOtp(true);

            });

        }
        else
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await MainViewModel.UpdateOtp(false);
            });
        }
    }
    private bool newsLoaded = false;
    private bool alertsLoaded = false;

    /// <summary>
    /// Tabs are found by their XAML names. The first visit to NEWSPage starts RSS polling, and the
    /// first visit to AlertsPage loads alerts. The two flags make each load happen once per page
    /// instance, and later visits do nothing.
    /// </summary>
    private void OnCurrentPageChanged(object sender, EventArgs e)
    {
        if (CurrentPage == this.FindByName<ContentPage>("NEWSPage"))
        {
            if (newsLoaded)
                return;
            newsLoaded= true;
            MainViewModel.StartRssFeedPolling();
        }
        else if (CurrentPage == this.FindByName<ContentPage>("AlertsPage"))
        {
            if (alertsLoaded)
                return;
            alertsLoaded = true;
            // Task.Run moves the alert load onto the thread pool. The returned task is not
            // observed, so failures are not reported here.
            Task.Run(async () => { await MainViewModel.HandleItemAlertsAsync(); });

        }
    }
    /// <summary>
    /// Switches to the fifth tab. If there are fewer children, the index exception is swallowed.
    /// </summary>
    private void ConatactUsImageButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            CurrentPage = Children[4];
        }
        catch
        {
        }
    }
    /// <summary>
    /// Asks for confirmation, then awaits MainViewModel.DeleteAccountAsync before the same
    /// navigation and RememberMe reset as logout.
    /// </summary>
    private void btnDeleteAccount_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (!IsButtonEnabled)
            {
                return;
            }
            IsButtonEnabled = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await DisplayAlert("Confirmation", "Are you sure you want to delete your account?",
                           "Yes", "No");
                if (result)
                {
                    await MainViewModel.DeleteAccountAsync();

                    if (AppPreferencesManager.AutoLogin)
                    {
                        await MainViewModel.NavigationService.NavigateToHomePageAsync();
                    }
                    else
                    {
                        await Navigation.PopToRootAsync();
                    }
                    AppPreferencesManager.RememberMe = false;
                }
            });
            IsButtonEnabled = true;
        }
        catch
        {

        }
    }
}

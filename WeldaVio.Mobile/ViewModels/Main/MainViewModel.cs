/*
 * Runs the main screen: it loads exchange rates and tradable items from the API client into bound
 * collections, keeps prices and the signed-in user's price alerts current through a SignalR hub,
 * and polls an RSS news feed. The constructor registers every hub handler first, then starts a
 * background task that may check biometrics and log in silently, loads rates before items on the
 * main thread, and only then starts the hub. ItemsDictionary and NewsDictionary index the same
 * objects held in SymbolItems and NewsItems, by id and by title, so repeated data updates an entry
 * instead of duplicating it. Actions that need a user read ApplicationUser, which silent login or
 * Initialize sets. Failures are reported as snack bars, and many also navigate to the home page.
 */
using Microsoft.AspNetCore.SignalR.Client;
using WeldaVio.Interfaces;
using WeldaVio.Models;
using WeldaVio.SDK;
using WeldaVio.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Plugin.SimpleAudioPlayer;
using Alert = WeldaVio.Models.Alert;
namespace WeldaVio.ViewModels.Main
{
    public class MainViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IWeldaVioClient _weldaVioClient;
        private ApplicationUserDto _applicationUser;
        private bool _guestMode;
        private string _version;

        private ObservableCollection<Alert> alertItems;

        private ObservableCollection<RssFeedItem> newsItems;
        /// <summary>
        /// Static, so it is read from AppSettings once, when the class is first used, and shared by
        /// every instance.
        /// </summary>
        private static readonly string RssFeedUrl = AppSettings.NewsUrl;

        private ObservableCollection<Rate> rates;

        private ObservableCollection<string> ratesItems;

        private ObservableCollection<Symbol> symbolItems;

        /// <summary>
        /// Maps Symbol.Id to the same Symbol instance that SymbolItems holds, so a pushed price
        /// update finds its symbol by key instead of scanning the bound list. Entries are only
        /// added, never removed.
        /// </summary>
        private ConcurrentDictionary<long, Symbol> ItemsDictionary;

        /// <summary>
        /// Keyed by item title and kept across polls, so a story already shown is skipped on every
        /// later fetch of the feed.
        /// </summary>
        private ConcurrentDictionary<string, RssFeedItem> NewsDictionary;

        private bool _isButtonEnabled = true;

        /// <summary>
        /// Starts true to match the default of _guestMode; after that the GuestMode setter keeps it
        /// as the inverse.
        /// </summary>
        private bool _normalMode = true;
        
        /// <summary>
        /// Reassigned on every PlaySound call.
        /// </summary>
        private ISimpleAudioPlayer player;

        /// <summary>
        /// Holds the rate's display name; selectedRateId below holds the matching Rate.Id. Both are
        /// set together by HandleAllRatesAsync and the SelectedRate setter.
        /// </summary>
        private string selectedRate;

        /// <summary>
        /// Passed to every Symbol created, whether from the initial load or from a price push for
        /// an unknown item, so new symbols show prices in the currently selected rate.
        /// </summary>
        private long selectedRateId;

        private bool twoFactorEnabled;

        private HubConnection _hubConnection;
       /// <summary>
       /// Collections are created before the hub handlers are registered and before the background
       /// task starts, because both touch them.
       /// </summary>
       public MainViewModel(INavigationService navigationService, IWeldaVioClient weldaVioClient)
        {
            _navigationService = navigationService;
            _weldaVioClient = weldaVioClient;
            Rates = new ObservableCollection<Rate>();
            RatesItems = new ObservableCollection<string>();
            SymbolItems = new ObservableCollection<Symbol>();
            AlertItems = new ObservableCollection<Alert>();

            NewsItems = new ObservableCollection<RssFeedItem>();
            NewsDictionary = new ConcurrentDictionary<string, RssFeedItem>();
            ItemsDictionary = new ConcurrentDictionary<long, Symbol>();
            // Built once per view model. With automatic reconnect the connection raises
            // Reconnecting and Reconnected while it retries, and Closed when it stops for good.
            _hubConnection = new HubConnectionBuilder()
                    .WithUrl(AppSettings.HubUrl)
                    .WithAutomaticReconnect().Build();
                // Handlers run on the main thread because they change collections the UI is bound
                // to. A push for an unknown item id creates a symbol in the current rate; a known
                // id refreshes its prices.
                _hubConnection.On("ReceivePriceUpdate",
                    (Item item) => Device.InvokeOnMainThreadAsync(() =>
                    {
                        try
                        {
                            // On a miss symbol is left null, which selects the create branch.
                            ItemsDictionary.TryGetValue(item.Id, out var symbol);

                            if (symbol == null)
                            {
                                symbol = new Symbol(item, selectedRateId);

                                SymbolItems.Add(symbol);

                                // Added to the dictionary right after the list, so the next push
                                // for this id takes the refresh branch.
                                ItemsDictionary.TryAdd(symbol.Id, symbol);

                                // New symbols start loading their chart candles the same way
                                // HandleAllItemsAsync starts them.
                                symbol.RunChartCandleTask(_weldaVioClient);
                            }
                            else
                            {
                                symbol.RefreshPrices(item, selectedRateId);
                            }
                        }
                        catch
                        {
                        }
                    }));
                // Acts only on alerts already in AlertItems: updates the alert with its rate and
                // symbol, which FirstOrDefault leaves null when they are not loaded, then plays a
                // sound, shows a snack bar and vibrates for two seconds. Unlike the handlers below
                // it does not check ApplicationUser.
                _hubConnection.On("AlertHit",
                    async (SDK.Alert itemAlert) =>
                    {
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            try
                            {
                                var alert = AlertItems.FirstOrDefault(x => x.ID == itemAlert.Id);

                                if (alert != null)
                                {
                                    alert.Update(itemAlert, Rates.FirstOrDefault(x => x.Id == itemAlert.RateId), SymbolItems.FirstOrDefault(x => x.Id == itemAlert.ItemId));
                                    PlaySound();
                                    await _navigationService.DisplaySnackBarAsync($"Alert Hit: {alert.Description}");
                                    Vibrate();
                                }
                            }
                            catch
                            {
                            }
                        });
                    });

                // Same lookup and update as AlertHit, without sound or vibration. Pushes are
                // ignored while no user is known.
                _hubConnection.On("UpdateAlert",
                    (SDK.Alert itemAlert) => Device.InvokeOnMainThreadAsync(() =>
                    {
                        try
                        {
                            if (ApplicationUser == null)
                            {
                                return;
                            }

                            var alert = AlertItems.FirstOrDefault(x => x.ID == itemAlert.Id);

                            if (alert != null)
                            {
                                alert.Update(itemAlert, Rates.FirstOrDefault(x => x.Id == itemAlert.RateId), SymbolItems.FirstOrDefault(x => x.Id == itemAlert.ItemId));
                            }
                        }
                        catch
                        {
                        }
                    }));

                // Adds the alert only if its id is not yet listed and it belongs to the current
                // user, so alerts pushed for other users never appear and a repeated push adds no
                // duplicate.
                _hubConnection.On("NewAlert",
                    (SDK.Alert itemAlert) => Device.InvokeOnMainThreadAsync(() =>
                    {
                        try
                        {
                            if (ApplicationUser == null)
                            {
                                return;
                            }

                            var alert = AlertItems.FirstOrDefault(x => x.ID == itemAlert.Id);

                            if (alert == null&&itemAlert.UserId == ApplicationUser.Id)
                            {
                                AlertItems.Add(new Alert(itemAlert, Rates.FirstOrDefault(x => x.Id == itemAlert.RateId), SymbolItems.FirstOrDefault(x => x.Id == itemAlert.ItemId)));
                            }
                        }
                        catch
                        {
                        }
                    }));

                // Removes by id only. An alert already removed locally by DeleteAlertAsync is
                // simply not found.
                _hubConnection.On("DeleteAlert",
                    (SDK.Alert itemAlert) => Device.InvokeOnMainThreadAsync(() =>
                    {
                        try
                        {
                            if (ApplicationUser == null)
                            {
                                return;
                            }

                            var alert = AlertItems.FirstOrDefault(x => x.ID == itemAlert.Id);

                            if (alert != null)
                            {
                                AlertItems.Remove(alert);
                            }
                        }
                        catch
                        {
                        }
                    }));

              // BeginInvokeOnMainThread returns at once, so this handler finishes before the
              // reconnect work runs on the main thread.
              _hubConnection.Closed += async error =>
                {
                    try
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                await _navigationService.DisplaySnackBarAsync("Closed");
                                // Random.Next(0, 5) excludes the upper bound, so the wait is a
                                // whole number of seconds from 0 to 4; a result of 3, for example,
                                // gives a 3000 ms delay before StartAsync.
                                await Task.Delay(new Random().Next(0, 5) * 1000);
                                await _hubConnection.StartAsync();
                            }
                            catch
                            {
                            }
                        });
                    }
                    catch
                    {
                    }
                };

               _hubConnection.Reconnected += async error =>
                {
                    try
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                await _navigationService.DisplaySnackBarAsync("Reconnected");
                            }
                            catch
                            {
                            }
                        });
                    }
                    catch
                    {
                    }
                };

               _hubConnection.Reconnecting += async error =>
                {
                    try
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                await _navigationService.DisplaySnackBarAsync("Reconnecting");
                            }
                            catch
                            {
                            }
                        });
                    }
                    catch
                    {
                    }
                };


            // Start-up runs on a background thread so the constructor returns at once; the
            // returned task is not awaited or stored. When AutoLogin is off, loading starts right
            // away, and ApplicationUser is whatever Initialize set.
            Task.Run(async () =>
            {
                // Check if AutoLogin is enabled
                if (AppPreferencesManager.AutoLogin)
                {
                    // Validate biometric authentication if required
                    if (!await ValidateBiometricAsync()) // Ensure ValidateBiometricAsync is awaited
                    {
                        // Biometric failure ends start-up here, so rates, items and the hub are
                        // never loaded or started in this case.
                        await _navigationService.NavigateToHomePageAsync();// Exit the method if validation fails
                        return;
                    }
                    try
                    {
                        // Retrieve stored token for auto-login
                        var token = AppPreferencesManager.Token;

                        if (!string.IsNullOrEmpty(token))
                        {
                            // Attempt silent login
                            var loginResult = await _weldaVioClient.SilentLoginAsync(token);

                            // Check login result and navigate to home page if unsuccessful
                            if (!loginResult.IsSucceeded)
                            {
                                // The early exit happens only when RequiresTwoFactor has a value
                                // and that value is false. If it is null or true, execution falls
                                // through and takes loginResult.User as the current user.
                                if (loginResult.RequiresTwoFactor.HasValue)
                                {
                                    if (!loginResult.RequiresTwoFactor.Value)
                                    {
                                        await _navigationService.DisplaySnackBarAsync($"Login Failed");
                                        await _navigationService.NavigateToHomePageAsync();
                                        return;
                                    }

                                }
                            }

                            // Update the user and two-factor authentication status on successful login
                            ApplicationUser = loginResult.User;
                            // A null user throws here, and the general Exception handler below
                            // reports it and navigates home.
                            TwoFactorEnabled = ApplicationUser.TwoFactorEnabled;
                        }
                        else
                        {
                            // Notify the user if the token is invalid or missing
                            await _navigationService.DisplaySnackBarAsync($"Invalid Credentials");
                            await _navigationService.NavigateToHomePageAsync();
                            return;
                        }
                    }
                    catch (ApiException<OperationResult> ex)
                    {
                        // Handle known API exceptions and navigate to home page
                        await _navigationService.DisplaySnackBarAsync(ex.Result.Message);
                        await _navigationService.NavigateToHomePageAsync();
                        return;
                    }
                    catch (ApiException ex)
                    {
                        // Handle generic API exceptions and navigate to home page
                        await _navigationService.DisplaySnackBarAsync(ex.Message);
                        await _navigationService.NavigateToHomePageAsync();
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Handle unexpected exceptions and notify the user
                        await _navigationService.DisplaySnackBarAsync($"An unexpected error occurred: {ex.Message}");
                        await _navigationService.NavigateToHomePageAsync();
                        return;
                    }
                }

                // Populate rates and items on the main thread, where their lists are bound
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // Rates must load first: HandleAllRatesAsync sets selectedRateId, and the
                    // argument on the next line is read only after that await. For example, a user
                    // whose PreferredCurrency is 3 gets selectedRateId 3, and every Symbol is then
                    // built with rate 3.
                    await HandleAllRatesAsync(); // Populate available rates
                    await HandleAllItemsAsync(selectedRateId); // Populate available items for the selected rate
                });
                // The hub is started only after rates and items are loaded, so pushed prices
                // refresh existing symbols instead of racing the initial load. _hubConnection and its
                // handlers are set up above, before this background task starts.
                await _hubConnection.StartAsync();

                // The push token is registered only for a logged-in user. Initialize may also
                // start a send, so two sends can happen.
                if (ApplicationUser != null)
                {
                    await SendFCMToken(); // Send FCM token for notifications
                }
            });
        }

        /// <summary>
        /// The setter raises a change only when the whole collection is replaced; adding or
        /// removing items is reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Alert> AlertItems
        {
            get => alertItems;
            set
            {
                alertItems = value;
                OnPropertyChanged();
            }
        }

        public ApplicationUserDto ApplicationUser
        {
            get => _applicationUser;
            set => SetProperty(ref _applicationUser, value, nameof(ApplicationUser), true);
        }

        /// <summary>
        /// Setting GuestMode also sets NormalMode to the opposite value, so views can bind to
        /// either flag.
        /// </summary>
        public bool GuestMode
        {
            get => _guestMode;
            set
            {
                SetProperty(ref _guestMode, value, nameof(GuestMode), true);
                NormalMode = !value;
            }
        }

        public bool NormalMode
        {
            get => _normalMode;
            set => SetProperty(ref _normalMode, value, nameof(NormalMode), true);
        }

        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value, nameof(IsButtonEnabled), true);
        }

        public INavigationService NavigationService => _navigationService;

        public ObservableCollection<RssFeedItem> NewsItems
        {
            get => newsItems;
            set
            {
                newsItems = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Rate> Rates
        {
            get => rates;
            set
            {
                rates = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<string> RatesItems
        {
            get => ratesItems;
            set
            {
                ratesItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The first assignment, while selectedRate is still null, only stores the name;
        /// HandleAllRatesAsync has already set selectedRateId by then. Later changes look up the
        /// Rate by name, update selectedRateId and move every loaded symbol to the new rate.
        /// Assigning the current name again only raises the change event.
        /// </summary>
        public string SelectedRate
        {
            get => selectedRate;
            set
            {
                if (selectedRate != null)
                {
                    if (value != selectedRate)
                    {
                        var newSelectedRate = Rates.FirstOrDefault(x => x.Name == value);
                        selectedRateId = newSelectedRate.Id;
                        foreach (var item in SymbolItems)
                        {
                            item.ChangeRate(newSelectedRate);
                        }
                    }
                }

                selectedRate = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Symbol> SymbolItems
        {
            get => symbolItems;
            set
            {
                symbolItems = value;
                OnPropertyChanged();
            }
        }

        public bool TwoFactorEnabled
        {
            get => twoFactorEnabled;
            set => SetProperty(ref twoFactorEnabled, value, nameof(TwoFactorEnabled), true);
        }

        /// <summary>
        /// On Android and any other platform the build is appended, so version "1.4" with build
        /// "27" gives "1.4.27". On iOS only the version is returned, or an empty string when it is
        /// null.
        /// </summary>
        public string Version
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        return VersionTracking.CurrentVersion + "." + VersionTracking.CurrentBuild;
                    case Device.iOS:
                        return VersionTracking.CurrentVersion ?? "";
                    default:
                        return VersionTracking.CurrentVersion + "." + VersionTracking.CurrentBuild;
                }
            }
        }

        /// <summary>
        /// Expects an RSS pubDate made of a day name, day, month name, four-digit year and 24-hour
        /// time, followed by four more characters that are cut off before parsing. A null string,
        /// one shorter than four characters, or one that does not match the format throws inside
        /// the try and yields DateTime.MinValue.
        /// </summary>
        public static DateTime ConvertToLocalTime(string dateString)
        {
            var easternDateTime = DateTime.MinValue;

            try
            {
                var format = "ddd, dd MMM yyyy HH:mm:ss";
                easternDateTime =
                    DateTime.ParseExact(dateString.Remove(dateString.Length - 4), format,
                        CultureInfo.InvariantCulture);

                // Returns the parsed wall-clock time converted into the device's local zone. If
                // parsing or the zone lookup throws, the catch returns whatever easternDateTime
                // holds at that point: DateTime.MinValue if parsing failed, or the unconverted
                // parsed value if only the conversion failed.
                // The feed's times are read as New York wall-clock time, whatever suffix they
                // carry. The zone id is the IANA form, so this relies on the platform resolving
                // IANA names.
                var easternTimeZone = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");

                var easternUtc = TimeZoneInfo.ConvertTimeToUtc(easternDateTime, easternTimeZone);

                return TimeZoneInfo.ConvertTimeFromUtc(easternUtc, TimeZoneInfo.Local);
            }
            catch
            {
                return easternDateTime;
            }
        }

        /// <summary>
        /// Vibrates for two seconds. Any exception from the platform call is swallowed, so callers
        /// never need to guard it.
        /// </summary>
        public static void Vibrate()
        {
            try
            {
                Vibration.Vibrate(TimeSpan.FromSeconds(2));
            }
            catch
            {
            }
        }

        /// <summary>
        /// A guest without a user gets a sign-up prompt, and the button is re-enabled. Otherwise
        /// the alert is deleted on the server first and removed from the list only after that
        /// succeeds, so a failed call leaves the list unchanged and shows the status in a snack
        /// bar.
        /// </summary>
        public async Task DeleteAlertAsync(Alert alert)
        {
            try
            {
                if (ApplicationUser == null&&GuestMode)
                {
                    await _navigationService.DisplaySignUpSnackBarAsync();

                    IsButtonEnabled = true;
                    return;
                }

                await _weldaVioClient.AlertsDELETEAsync(ApplicationUser.Id, alert.ID);
                AlertItems.Remove(alert);
                await _navigationService.DisplaySnackBarAsync("Alert deleted successfully!");
            }
            catch (ApiException<OperationResult> ex)
            {
                await _navigationService.DisplaySnackBarAsync(
                    $"Unable to delete alert {ex.Result.Message}, Status Code: {ex.StatusCode}");
            }
            catch (ApiException ex)
            {
                await _navigationService.DisplaySnackBarAsync(
                    $"Unable to delete alert {ex.Message}, Status Code: {ex.StatusCode}");
            }
            catch (Exception ex)
            {
                await _navigationService.DisplaySnackBarAsync($"Unable to delete alert {ex.Message}");
            }
        }

        /// <summary>
        /// Uses the same guest check as DeleteAlertAsync. On success it only shows a confirmation;
        /// it does not clear ApplicationUser or navigate anywhere.
        /// </summary>
        public async Task DeleteAccountAsync()
        {
            try
            {
                if (ApplicationUser == null&&GuestMode)
                {
                    await _navigationService.DisplaySignUpSnackBarAsync();
                    IsButtonEnabled = true;
                    return;
                }

                await _weldaVioClient.DeleteAccountAsync(ApplicationUser.Id);
                await _navigationService.DisplaySnackBarAsync("Account deleted successfully");
            }
            catch (ApiException<OperationResult> ex)
            {
                await _navigationService.DisplaySnackBarAsync(
                    $"Unable to delete account {ex.Result.Message}, Status Code: {ex.StatusCode}");
            }
            catch (ApiException ex)
            {
                await _navigationService.DisplaySnackBarAsync(
                    $"Unable to delete account {ex.Message}, Status Code: {ex.StatusCode}");
            }
            catch (Exception ex)
            {
                await _navigationService.DisplaySnackBarAsync($"Unable to delete account {ex.Message}");
            }
        }

        /// <summary>
        /// Called every minute by StartRssFeedPolling on a background thread. Each call makes its
        /// own HttpClient that asks for gzip or deflate and decompresses the reply. A response that
        /// is not a success status is skipped with no message.
        /// </summary>
        public async Task FetchNews()
        {
            try
            {
                using (var client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate }))
                {
                    client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
                    client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));

                    // ResponseHeadersRead returns once headers arrive, and the body is then read
                    // as a stream.
                    var response = await client.GetAsync(RssFeedUrl, HttpCompletionOption.ResponseHeadersRead);
                    if (response.IsSuccessStatusCode)
                    {
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var reader = new StreamReader(stream))
                            {
                                var xmlString = await reader.ReadToEndAsync();

                                // Fix improper CDATA nesting
                                xmlString = xmlString.Replace("<![CDATA[<![CDATA[", "<![CDATA[");
                                xmlString = xmlString.Replace("]]>]]>", "]]>");

                                var xmlDoc = new XmlDocument();
                                // With no resolver, external resources that the document
                                // references are not fetched while loading.
                                xmlDoc.XmlResolver = null;
                                xmlDoc.LoadXml(xmlString);

                                // The path is relative to the document node, so the root element
                                // must be rss with a channel of item elements; any other layout
                                // yields no items.
                                var newsItems = xmlDoc.SelectNodes("rss/channel/item");

                                foreach (XmlNode newsItem in newsItems)
                                {
                                    var item = new RssFeedItem();
                                    // A missing child element yields null through the
                                    // null-conditional, and a missing pubDate gives
                                    // DateTime.MinValue through ConvertToLocalTime.
                                    item.Title = newsItem["title"]?.InnerText;
                                    item.Description = newsItem["description"]?.InnerText;

                                    item.Link = newsItem["link"]?.InnerText;

                                    item.PubDate = ConvertToLocalTime(newsItem["pubDate"]?.InnerText);

                                    // Deduplication is by title across every poll. A null title
                                    // makes ContainsKey throw, which the general handler shows as
                                    // a snack bar, and the rest of that fetch is skipped.
                                    if (!NewsDictionary.ContainsKey(item.Title))
                                    {
                                        NewsDictionary.TryAdd(item.Title, item);
                                        // Added on the main thread because this method runs on a
                                        // background thread and NewsItems is bound. New stories
                                        // are appended in feed order.
                                        await Device.InvokeOnMainThreadAsync(() => NewsItems.Add(item));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                await _navigationService.DisplaySnackBarAsync(ex.Message);
            }
            catch (XmlException ex)
            {
                await _navigationService.DisplaySnackBarAsync(ex.Message);
            }
            catch (Exception ex)
            {
                await _navigationService.DisplaySnackBarAsync(ex.Message);
            }
        }

        /// <summary>
        /// Fetches at once and then waits 60 seconds after each fetch completes, so the interval is
        /// 60 s plus the fetch time. The loop has no exit or cancellation and runs for the life of
        /// the process.
        /// </summary>
        public void StartRssFeedPolling()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    await FetchNews();
                    await Task.Delay(60000);
                }
            });
        }

        /// <summary>
        /// Appends to SymbolItems without clearing it, builds each symbol in the given rate,
        /// indexes it in ItemsDictionary and starts its candle loading. Any failure shows the
        /// reason and navigates to the home page.
        /// </summary>
        public async Task HandleAllItemsAsync(long rateId)
        {
            try
            {
                var items = await _weldaVioClient.ItemsAllAsync();

                foreach (var item in items)
                {
                    var symbol = new Symbol(item, rateId);

                    SymbolItems.Add(symbol);

                    ItemsDictionary.TryAdd(symbol.Id, symbol);


                    symbol.RunChartCandleTask(_weldaVioClient);
                }
            }
            catch (ApiException<OperationResult> ex)
            {
                await _navigationService.DisplaySnackBarAsync(
                    $"Unable to get items {ex.Result.Message}, Status Code: {ex.StatusCode}");
                await _navigationService.NavigateToHomePageAsync();
            }
            catch (ApiException ex)
            {
                await _navigationService.DisplaySnackBarAsync(
                    $"Unable to get items {ex.Message}, Status Code: {ex.StatusCode}");
                await _navigationService.NavigateToHomePageAsync();
            }
            catch (Exception ex)
            {
                await _navigationService.DisplaySnackBarAsync($"Unable to get items {ex.Message}");
                await _navigationService.NavigateToHomePageAsync();
            }
        }

        /// <summary>
        /// Clears and refills both lists in the same order, so RatesItems[i] is always the name of
        /// Rates[i].
        /// </summary>
        public async Task HandleAllRatesAsync()
        {
            try
            {
                var rates = await _weldaVioClient.RatesAllAsync();

                RatesItems.Clear(); // Clear the collection before adding new items
                Rates.Clear();
                foreach (var rate in rates)
                {
                    RatesItems.Add(rate.Name);
                    Rates.Add(rate);
                }

                // Select a rate by default if none has been previously selected
                if (SelectedRate == null && RatesItems.Count > 0)
                {
                    // Without a user the default rate id is 1. A user with PreferredCurrency 2
                    // gets id 2, and the Rate with that id supplies the selected name.
                    selectedRateId = ApplicationUser?.PreferredCurrency ?? 1;
                    var preferredRate = Rates.FirstOrDefault(x => x.Id == selectedRateId);
                    if (preferredRate != null)
                    {
                        // selectedRate is still null here, so the setter only stores the name and
                        // does not call ChangeRate on any symbol.
                        SelectedRate = preferredRate.Name;
                    }
                    else
                    {
                        SelectedRate = RatesItems[0];
                    }
                }
            }
            catch (ApiException<OperationResult> ex)
            {
                await _navigationService.DisplaySnackBarAsync(
                    $"Unable to get rates {ex.Result.Message}, Status Code: {ex.StatusCode}");
                await _navigationService.NavigateToHomePageAsync();
            }
            catch (ApiException ex)
            {
                await _navigationService.DisplaySnackBarAsync(
                    $"Unable to get rates {ex.Message}, Status Code: {ex.StatusCode}");
                await _navigationService.NavigateToHomePageAsync();
            }
            catch (Exception ex)
            {
                await _navigationService.DisplaySnackBarAsync($"Unable to get rates {ex.Message}");
                await _navigationService.NavigateToHomePageAsync();
            }
        }

        /// <summary>
        /// Returns false when no user is known or any call fails, with no message. Each alert is
        /// linked to its rate and symbol by id, so this gives full alerts only after rates and
        /// items are loaded; otherwise those links stay null. Alerts are appended without clearing,
        /// on the main thread.
        /// </summary>
        public async Task<bool> HandleItemAlertsAsync()
        {
            try
            {
                if (ApplicationUser == null)
                {
                    return false;
                }

                var alerts = await _weldaVioClient.AlertsAllAsync(ApplicationUser.Id);

                foreach (var itemAlert in alerts)
                {
                    var alert = new Alert(itemAlert, Rates.FirstOrDefault(x => x.Id == itemAlert.RateId),
                        SymbolItems.FirstOrDefault(x => x.Id == itemAlert.ItemId));
                    await Device.InvokeOnMainThreadAsync(() => AlertItems.Add(alert));
                }

                return true;
            }
            catch (ApiException<OperationResult>)
            {
                return false;
            }
            catch (ApiException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Expects parameters[0] to be the user, which may be null, and parameters[1] the guest
        /// flag. Fewer entries or other types make the index or cast throw. The push token send is
        /// started without waiting for it.
        /// </summary>
        public override void Initialize(params object[] parameters)
        {
            ApplicationUser = (ApplicationUserDto)parameters[0];
            GuestMode = (bool)parameters[1];

            if (ApplicationUser != null)
            {
                TwoFactorEnabled = ApplicationUser.TwoFactorEnabled;
                _ = Task.Run(async () =>
                  {
                      await SendFCMToken();
                  });
            }
        }

        /// <summary>
        /// Sends the stored push token for the current user. It returns quietly with no user, no
        /// stored token, or when the call fails.
        /// </summary>
        public async Task SendFCMToken()
        {
            try
            {
                if (ApplicationUser == null)
                {
                    return;
                }
                var token = AppPreferencesManager.FCMToken;

                if (!string.IsNullOrEmpty(token))
                {
                    await _weldaVioClient.UpdateFcmTokenAsync(ApplicationUser.Id, token);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Updates the server first, then both the user object and the bound property, so local
        /// state changes only after the call succeeds. An API failure shows the reason, navigates
        /// home and returns false.
        /// </summary>
        public async Task<bool> UpdateOtp(bool status)
        {
            try
            {
                if (ApplicationUser == null)
                {
                    await _navigationService.DisplaySnackBarAsync(
                        "Unable to update two factor authentication, not logged in");
                    return false;
                }

                var update = new UpdateTwoFactorRequest
                {
                    UserId = ApplicationUser.Id,
                    EnableTwoFactor = status
                };
                await _weldaVioClient.UpdateTwoFactorAuthAsync(update);


                ApplicationUser.TwoFactorEnabled = status;

                TwoFactorEnabled = status;

                return true;
            }
            catch (ApiException<OperationResult> ex)
            {
                await _navigationService.DisplaySnackBarAsync(
                    $"Unable to update two factor authentication status {ex.Result.Message}, Status Code: {ex.StatusCode}");
                await _navigationService.NavigateToHomePageAsync();
                return false;
            }
            catch (ApiException ex)
            {
                await _navigationService.DisplaySnackBarAsync(
                    $"Unable to update two factor authentication status {ex.Message}, Status Code: {ex.StatusCode}");
                await _navigationService.NavigateToHomePageAsync();
                return false;
            }
            catch (Exception ex)
            {
                await _navigationService.DisplaySnackBarAsync(
                    $"Unable to update two factor authentication status {ex.Message}");
                await _navigationService.NavigateToHomePageAsync();
                return false;
            }
        }

        /// <summary>
        /// Returns true when biometric login is turned off. Returns false when it is on but
        /// unavailable, when the user fails the prompt, or on any exception, each with a snack bar.
        /// The whole check runs on the main thread because it shows a system prompt.
        /// </summary>
        public async Task<bool> ValidateBiometricAsync()
        {
            bool isValid = false;

            // Ensure UI updates happen on the main thread
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    if (AppPreferencesManager.BiometricLogin)
                    {
                        // Check if biometric authentication is available on the device
                        var isAvailable = await CrossFingerprint.Current.IsAvailableAsync(false);

                        if (isAvailable)
                        {
                            // Configure authentication request with prompt messages
                            var request = new AuthenticationRequestConfiguration("Biometric", "Use Biometric for login");
                            var result = await CrossFingerprint.Current.AuthenticateAsync(request);

                            isValid = result.Authenticated;

                            // If authentication failed, notify the user
                            if (!result.Authenticated)
                            {
                                await _navigationService.DisplaySnackBarAsync("Biometric authentication failed. Please try again.");
                            }
                        }
                        else
                        {
                            // If biometrics is unavailable, default to invalid and notify the user
                            isValid = false;
                            await _navigationService.DisplaySnackBarAsync("Biometric authentication is not available on this device. Please use your password to log in.");
                        }
                    }
                    else
                    {
                        // If biometric login is disabled, default to valid
                        isValid = true;
                    }
                }
                catch (Exception ex)
                {
                    // Catch any unexpected errors and notify the user
                    isValid = false;
                    await _navigationService.DisplaySnackBarAsync($"An error occurred: {ex.Message}");
                }
            });

            // Read only after the main-thread work has completed, so it holds the value the lambda
            // set.
            return isValid;
        }
        
        /// <summary>
        /// IsButtonEnabled works as a re-entry guard: a second tap while the request is in flight
        /// returns at once, and finally re-enables the button on every path. The reset is requested
        /// for the stored username, and the OTP page receives that username and the user id the
        /// server returns.
        /// </summary>
        internal async void ChangePassword()
        {
            if (!IsButtonEnabled)
            {
                return;
            }

            IsButtonEnabled = false;
            try
            {
                //Redirect To OTP Page
                var response =
                    await _weldaVioClient.ResetPasswordByEmailAsync(AppPreferencesManager.Username);
                await _navigationService.NavigateToAsync(typeof(ResetOTPCodePage), new object[] { AppPreferencesManager.Username, response.UserId });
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
            finally
            {
                IsButtonEnabled = true;
            }

        }
        
        private void InitializeCurrencyList()
        {
        }

/// <summary>
/// Loads the sound anew on each call. On Android and iOS it reads the embedded resource from the
/// assembly that contains MainTabbedPage, so the resource name must match the embedded path
/// exactly. UWP loads the file by name, and other platforms play nothing.
/// </summary>
private void PlaySound()
        {
            try
            {
                player = CrossSimpleAudioPlayer.Current;
                // Volume runs from 0 to 1, so 1.0 is full volume.
                player.Volume = 1.0f; // Output volume from 0 to 1f

                if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS)
                {
                    var assembly = typeof(Views.MainPage.MainTabbedPage).GetTypeInfo().Assembly;

                    player.Load(assembly.GetManifestResourceStream("WeldaVio.Mobile.ring.wav"));
                    player.Play();
                }
                else if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP)
                {
                    player.Load("ring.wav");
                    player.Play();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

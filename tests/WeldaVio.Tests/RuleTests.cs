/*
 * Checks the app's rules through its own models and view models, started by AppSession and
 * resolved from IoCContainer. The price tests build a gold item whose second rate quotes 3.5 times
 * the first. They drive Symbol and Alert through RefreshPrices, ChangeRate and Update, then read
 * back formatted prices, colours and chart points. The form tests set fields on the sign-up,
 * sign-in, recovery and code screens, execute their commands, and read the error flags and the
 * snack bars the session collects. The guard tests run commands on the phone's loop, so the button
 * state is seen before any request yields, and the guest test walks the tabs through app actions.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Input;
using Autofac;
using WeldaVio.Models;
using WeldaVio.SDK;
using WeldaVio.ViewModels;
using WeldaVio.ViewModels.Main;
using WeldaVio.ViewModels.SignUp;
using WeldaVio.Views.MainPage;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Alert = WeldaVio.Models.Alert;

namespace WeldaVio.Tests;

/// <summary>
/// The rules the jobs rest on: prices and colours, alerts, dates and news, input checks, errors
/// and the guest-mode guards.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Builds an item with two quotes: rate 1 carries the given bid and ask, and rate 2 carries
    /// them times 3.5. A symbol shown in rate 2 therefore turns a bid of 1000 into 3,500.00.
    /// </summary>
    static Item Gold(decimal bid, decimal ask) => new()
    {
        Id = 1, Name = "XAUUSD", Digits = 2, Bid = (double)bid, Ask = (double)ask,
        Prices = new List<Price>
        {
            new() { RateId = 1, Bid = bid, Ask = ask, High = bid, Low = bid },
            new() { RateId = 2, Bid = bid * 3.5m, Ask = ask * 3.5m, High = bid * 3.5m, Low = bid * 3.5m },
        },
    };

    [Fact]
    public async Task Symbol_shows_the_prices_of_its_rate_and_colours_rises_and_falls()
    {
        // The three colours come from the running app's resources, so they are read only after the
        // session has started.
        var app = await AppSession.StartAsync();
        var green = (Color)app.Phone.App.Resources["GreenMWColor"];
        var red = (Color)app.Phone.App.Resources["RedMWColor"];
        var neutral = (Color)app.Phone.App.Resources["OnBackground"];

        // A new symbol has no earlier price to compare with, so its bid colour starts neutral. A
        // bid of 1000 at rate 2 reads 3,500.00, with two digits and a thousands separator.
        var symbol = new Symbol(Gold(1000m, 1001m), 2);
        Assert.Equal("3,500.00", symbol.ConvertedBidPrice);
        Assert.Equal(neutral, symbol.ChangeBidColor);

        // The bid rising from 1000 to 1010 gives 1010 × 3.5 = 3,535.00 and turns the bid green.
        symbol.RefreshPrices(Gold(1010m, 1011m), 2);
        Assert.Equal("3,535.00", symbol.ConvertedBidPrice);
        Assert.Equal(green, symbol.ChangeBidColor);
        // The bid stays at 1010 and keeps its green, while the ask falls from 1011 to 1000 and
        // turns red. A price that has not changed leaves its colour as it was.
        symbol.RefreshPrices(Gold(1010m, 1000m), 2);
        Assert.Equal(green, symbol.ChangeBidColor);
        Assert.Equal(red, symbol.ChangeAskColor);

        // Rate 99 has no price in the item, so the shown bid stays at 3,535.00.
        symbol.RefreshPrices(Gold(1010m, 1000m), 99);
        Assert.Equal("3,535.00", symbol.ConvertedBidPrice);
    }

    [Fact]
    public async Task Changing_the_rate_reconverts_prices_and_chart_without_a_colour()
    {
        var app = await AppSession.StartAsync();
        var symbol = new Symbol(Gold(1000m, 1001m), 2);
        symbol.RefreshPrices(Gold(1010m, 1011m), 2);
        var colour = symbol.ChangeBidColor;
        // One candle with a close of 105 lets the chart conversion be traced.
        symbol.FinancialData.Add(new ChartDataPoint(DateTime.UtcNow, 100, 110, 90, 105));

        // Rate 1 with factor 1, multiplied, shows the rate-1 bid 1010 as 1,010.00 and leaves the
        // close at 105. The colour from the last refresh is kept, because a rate change is not a
        // price move.
        symbol.ChangeRate(new Rate { Id = 1, ExchangeRate = 1, IsMultiply = true });
        Assert.Equal("1,010.00", symbol.ConvertedBidPrice);
        Assert.Equal(colour, symbol.ChangeBidColor);
        Assert.Equal(105, symbol.ConvertedFinancialData.Single().Close);

        // Dividing by 4 gives a close of 105 / 4 = 26.25.
        symbol.ChangeRate(new Rate { Id = 3, ExchangeRate = 4, IsMultiply = false });
        Assert.Equal(26.25, symbol.ConvertedFinancialData.Single().Close);

        // A zero divisor leaves the chart as it was last converted, at 26.25.
        symbol.ChangeRate(new Rate { Id = 3, ExchangeRate = 0, IsMultiply = false });
        Assert.Equal(26.25, symbol.ConvertedFinancialData.Single().Close);
    }

    [Fact]
    public async Task Alert_describes_its_condition_and_follows_the_price_its_type_watches()
    {
        await AppSession.StartAsync();
        var rate = new Rate { Id = 2, Name = "AED" };
        var symbol = new Symbol(Gold(1000m, 1001m), 2);

        // Alert types 0 to 3 map to side and direction in this order, and any other value, here 4,
        // reads Undefined. Each description ends with the threshold followed by the rate's name.
        var expected = new[] { "Ask greater than 3600 AED", "Ask less than 3600 AED", "Bid greater than 3600 AED", "Bid less than 3600 AED", "Undefined" };
        for (var type = 0; type < expected.Length; type++)
        {
            var alert = new Alert(new SDK.Alert { Id = 7, Type = (SDK.AlertType)type, Threshold = 3600, RateId = 2, IsActive = true }, rate, symbol);
            Assert.Equal(expected[type], alert.Description);
        }

        // Type _1 watches the ask and _2 the bid, at the symbol's rate-2 prices: 1001 × 3.5 =
        // 3,503.50 and 1000 × 3.5 = 3,500.00. An inactive alert with a trigger time shows a hit
        // time and the inactive bell.
        var askAlert = new Alert(new SDK.Alert { Type = SDK.AlertType._1, Threshold = 3600, IsActive = false, TriggeredAt = DateTimeOffset.UnixEpoch }, rate, symbol);
        var bidAlert = new Alert(new SDK.Alert { Type = SDK.AlertType._2, Threshold = 3600, IsActive = true }, rate, symbol);
        Assert.Equal("3,503.50", askAlert.CurrentPriceDesc);
        Assert.Equal("3,500.00", bidAlert.CurrentPriceDesc);
        Assert.StartsWith("Hit at", askAlert.HitTime);
        Assert.Equal("bell_not_active", askAlert.Image);

        // Alerts follow the symbol's live prices, so refreshing to 1010/1020 moves them to 3535
        // and 3570 without any call on the alerts themselves.
        symbol.RefreshPrices(Gold(1010m, 1020m), 2);
        Assert.Equal(3570m, askAlert.CurrentPrice);
        Assert.Equal(3535m, bidAlert.CurrentPrice);

        // An update, as each push from the server makes, tells the bindings what changed and
        // leaves one price handler on the symbol.
        int Handlers() => ((Delegate)typeof(Symbol).GetField("PropertyChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(symbol)).GetInvocationList().Length;
        // The handler count is read from the event's backing field by reflection, because code
        // outside the class can only add or remove handlers.
        var handlers = Handlers();
        var changed = new List<string>();
        bidAlert.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
        // Two updates in a row would leave an extra handler if each Update subscribed to the
        // symbol again.
        bidAlert.Update(new SDK.Alert { Type = SDK.AlertType._2, Threshold = 3700, Message = "Vault", IsActive = false }, rate, symbol);
        bidAlert.Update(new SDK.Alert { Type = SDK.AlertType._2, Threshold = 3800, Message = "Vault", IsActive = false }, rate, symbol);
        Assert.Equal(handlers, Handlers());
        // Intersect keeps the order of first appearance in changed, so this also checks that
        // Threshold is raised before IsActive and Message.
        Assert.Equal(new[] { "Threshold", "IsActive", "Message" }, changed.Intersect(new[] { "Threshold", "IsActive", "Message" }));
    }

    [Fact]
    public void Feed_dates_are_read_as_new_york_time()
    {
        // Under EST, Eastern time is five hours behind UTC, so 09:30 reads as 14:30 UTC. Under EDT
        // it is four hours behind, so 09:30 reads as 13:30 UTC.
        Assert.Equal(new DateTime(2026, 12, 14, 14, 30, 0, DateTimeKind.Utc), MainViewModel.ConvertToLocalTime("Mon, 14 Dec 2026 09:30:00 EST").ToUniversalTime());
        Assert.Equal(new DateTime(2026, 6, 15, 13, 30, 0, DateTimeKind.Utc), MainViewModel.ConvertToLocalTime("Mon, 15 Jun 2026 09:30:00 EDT").ToUniversalTime());
        // Text that does not parse and null both give DateTime.MinValue instead of throwing.
        Assert.Equal(DateTime.MinValue, MainViewModel.ConvertToLocalTime("yesterday"));
        Assert.Equal(DateTime.MinValue, MainViewModel.ConvertToLocalTime(null));
    }

    [Fact]
    public async Task News_fetched_again_adds_no_headline_twice()
    {
        var app = await AppSession.StartAsync();
        var news = IoCContainer.Container.Resolve<MainViewModel>();
        // The second fetch brings the same three headlines, and none of them may be added again.
        await news.FetchNews();
        await news.FetchNews();
        Assert.Equal(3, news.NewsItems.Count);
        Assert.Equal(3, news.NewsItems.Select(n => n.Title).Distinct().Count());
        // The date is shown day first, so its first ten characters read dd/MM/yyyy.
        Assert.Equal("14/12/2026", news.NewsItems[0].Date[..10]);
    }

    [Fact]
    public async Task Forms_refuse_a_harmless_mistake_without_calling_the_server()
    {
        var app = await AppSession.StartAsync();
        var users = app.Store.Users.Count;

        var signUp = IoCContainer.Container.Resolve<SignUpViewModel>();
        // Every field except the name is valid, so the first refusal can only be for the empty
        // name.
        signUp.Mail = "ann@example.com";
        signUp.Password = "secret123";
        signUp.PhoneNumber = "+44 20 7946 0958";
        signUp.SelectedCountry = CountryUtils.GetCountryModelByName("United Kingdom");
        signUp.NavigateSignUpCommand.Execute(null);
        Assert.True(signUp.IsNameEmpty);
        signUp.Name = "Ann";
        // A five-character password sets IsPasswordEmpty even though it is not empty. Comparing
        // the store's user count before and after shows that no account was made.
        signUp.Password = "short";
        signUp.NavigateSignUpCommand.Execute(null);
        Assert.True(signUp.IsPasswordEmpty);
        Assert.Equal(users, app.Store.Users.Count);

        var signIn = IoCContainer.Container.Resolve<SignInViewModel>();
        // A mail without an @ sets HasMailError.
        signIn.Mail = "ann.example.com";
        signIn.Password = "secret123";
        signIn.NavigateSignInCommand.Execute(null);
        Assert.True(signIn.HasMailError);

        var email = IoCContainer.Container.Resolve<EmailPasswordRecoveryViewModel>();
        // A mail whose domain has no dot is refused as well.
        email.Mail = "ann@example";
        email.EmailRecoveryCommand.Execute(null);
        Assert.True(email.HasMailError);

        var phone = IoCContainer.Container.Resolve<PhonePasswordRecoveryViewModel>();
        // A number without a leading + and country code is refused through IsPhoneNumberEmpty.
        phone.PhoneNumber = "020 7946 0958";
        phone.PhoneRecoveryCommand.Execute(null);
        Assert.True(phone.IsPhoneNumberEmpty);

        var reset = IoCContainer.Container.Resolve<ResetOTPCodeViewModel>();
        reset.Initialize("ann@example.com", "no-user");
        reset.Password = "short";
        reset.VerifyOTPCommand.Execute(null);
        Assert.True(reset.IsPasswordEmpty);
        // Waiting for the button shows the command has finished. No code-parse message appears,
        // even though the code fields were never filled.
        await app.Until(() => reset.IsButtonEnabled, "the reset check");
        Assert.DoesNotContain("Failed to parse the OTP", app.SnackBars);
    }

    [Fact]
    public async Task Code_screens_refuse_a_code_that_is_not_a_number()
    {
        var app = await AppSession.StartAsync();
        var reset = IoCContainer.Container.Resolve<ResetOTPCodeViewModel>();
        // A long enough password lets the reset screen reach the code check just as the other two
        // screens do.
        reset.Password = "long enough";
        var screens = new BaseViewModel[]
        {
            IoCContainer.Container.Resolve<OTPCodeViewModel>(),
            IoCContainer.Container.Resolve<SignInOTPCodeViewModel>(),
            reset,
        };
        // dynamic reaches the OTP fields, which the three screens share by name but not through
        // BaseViewModel.
        foreach (dynamic screen in screens)
        {
            screen.OTP1 = "1";
            screen.OTP2 = "2";
            screen.OTP3 = "3";
            screen.OTP4 = "x";
        }
        // The commands run on the phone's loop, as a tap would, and each of the three must post
        // the parse message once.
        await app.Phone.Loop.RunAsync(() =>
        {
            foreach (dynamic screen in screens)
                screen.VerifyOTPCommand.Execute(null);
            return true;
        });
        await app.Until(() => app.SnackBars.Count(s => s == "Failed to parse the OTP") == 3, "three refusals");
    }

    [Fact]
    public async Task A_second_tap_while_a_request_is_pending_is_ignored()
    {
        var app = await AppSession.StartAsync();
        var signIn = IoCContainer.Container.Resolve<SignInViewModel>();
        signIn.Mail = "ann@example.com";
        signIn.Password = "secret123";
        var signInCode = IoCContainer.Container.Resolve<SignInOTPCodeViewModel>();
        signInCode.Initialize(new LoginModel { Email = "ann@example.com", Password = "secret123" }, signIn, "");
        var signUpCode = IoCContainer.Container.Resolve<OTPCodeViewModel>();
        signUpCode.Initialize("+44 20 7946 0958", "no-user", "ann@example.com", "secret123");
        // Valid four-digit codes let both code screens start a request.
        foreach (dynamic screen in new BaseViewModel[] { signInCode, signUpCode })
            (screen.OTP1, screen.OTP2, screen.OTP3, screen.OTP4) = ("1", "2", "3", "4");

        // Each entry pairs a command with the screen whose IsButtonEnabled it must turn off.
        var taps = new (string Name, dynamic Screen, ICommand Command)[]
        {
            ("sign in", signIn, signIn.NavigateSignInCommand),
            ("two-factor code", signInCode, signInCode.VerifyOTPCommand), ("two-factor resend", signInCode, signInCode.SendOTPCommand),
            ("sign-up code", signUpCode, signUpCode.VerifyOTPCommand), ("sign-up resend", signUpCode, signUpCode.SendOTPCommand),
        };
        foreach (var (name, screen, command) in taps)
        {
            // Both executions and the check run in one turn of the loop. The second tap therefore
            // lands while the first request is still pending, and the button must already be
            // disabled.
            var guarded = await app.Phone.Loop.RunAsync(() =>
            {
                command.Execute(null);
                command.Execute(null);
                return !(bool)screen.IsButtonEnabled;
            });
            Assert.True(guarded, name);
            // Waiting for the request to end re-enables the button before the next command, which
            // may belong to the same screen.
            await app.Until(() => screen.IsButtonEnabled, "the end of the request");
        }
    }

    [Fact]
    public async Task A_refusal_of_the_server_reaches_the_snack_bar_with_its_message()
    {
        var app = await AppSession.StartAsync();
        var email = await app.NewUserAsync();
        // The server refuses a wrong password for an existing user, and its message reaches the
        // snack bar while the main page is never shown.
        await app.SignInAsync(email, "wrong-password");
        await app.WaitForAsync("Invalid e-mail or password");
        Assert.IsNotType<MainTabbedPage>(app.Shown<Page>());

        // A refusal with a body arrives as ApiException<OperationResult>, which carries both the
        // status and the server's message.
        var refused = await Assert.ThrowsAsync<ApiException<OperationResult>>(() => app.Client.ResetPasswordByEmailAsync("nobody@example.com"));
        Assert.Equal(404, refused.StatusCode);
        Assert.Equal("No account uses this e-mail", refused.Result.Message);
        // A path the server does not know gives the plain ApiException, which still carries the
        // 404.
        var unknown = await Assert.ThrowsAsync<ApiException>(() => new WeldaVioClient(app.Http.BaseAddress + "missing", app.Http).ItemsAllAsync());
        Assert.Equal(404, unknown.StatusCode);
    }

    [Fact]
    public async Task Guest_mode_guards_account_actions()
    {
        var app = await AppSession.StartAsync();
        // Guest mode opens the main page without an account, and the gold symbol on screen shows
        // it has loaded.
        await app.TapAsync("(Guest Mode)");
        await app.WaitForAsync("XAUUSD");
        var main = app.Shown<MainTabbedPage>();
        var guestMessage = "Action not available in guest mode. Please log in to access all features.";

        // Calling the view model directly shows the guard sits in DeleteAccountAsync itself, not
        // only behind a button.
        await main.MainViewModel.DeleteAccountAsync();
        Assert.Equal(guestMessage, app.SnackBars.Last());

        await app.DoAsync("tab 2");
        await app.TapAsync("<add>");
        // Adding an alert from the second tab posts the same message, bringing the count to two.
        await app.Until(() => app.SnackBars.Count(s => s == guestMessage) == 2, "the guard of a new alert");

        await app.DoAsync("tab 4");
        await app.DoAsync("toggle Biometric login");
        // The count is compared with at least three, not exactly three. The switch must then read
        // off, and the stored preference must stay false.
        await app.Until(() => app.SnackBars.Count(s => s == guestMessage) >= 3, "the guard of biometric login");
        Assert.Contains("Biometric login: off", await app.ScreenAsync());
        Assert.False(AppPreferencesManager.BiometricLogin);
        Assert.IsType<MainTabbedPage>(app.Shown<Page>());
    }
}

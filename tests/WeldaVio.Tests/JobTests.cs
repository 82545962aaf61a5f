/*
 * Drives the app end to end through AppSession. Each test starts the app again with fresh
 * preferences, then taps, types and picks by the text on screen. It then checks the screen, the
 * captured console log, the saved preferences and the server's Store. Accounts come either from
 * the sign-up screens or, faster, from the API through NewUserAsync. Live prices and alert hits
 * are driven by posting quotes to the server's feed once the hub is connected, and the lists the
 * screen shows are watched so that every change is shown to happen on the phone's main thread.
 */
using WeldaVio.Models;
using WeldaVio.Views;
using WeldaVio.Views.MainPage;
using Xamarin.Forms;

namespace WeldaVio.Tests;

/// <summary>
/// One test a job of the app, each from the app's start, as a person would use it.
/// </summary>
public class JobTests
{
    [Fact]
    public async Task Start_opens_welcome_with_the_saved_theme_and_a_remembered_sign_in_opens_the_main_page()
    {
        // Setup runs before the app starts, so the app starts with the dark theme already saved.
        var app = await AppSession.StartAsync(() => AppPreferencesManager.Theme = AppPreferencesManager.DarkTheme);
        Assert.IsType<WelcomePage>(app.Shown<Page>());
        Assert.Equal(Color.FromHex("#121416"), (Color)app.Phone.App.Resources["Background"]);

        var email = await app.NewUserAsync();
        var token = (await app.Client.AuthenticateAsync(new SDK.LoginModel { Email = email, Password = "secret123" })).TokenResult.Token;
        // A second start keeps the server and its users but wipes the preferences, so only the
        // remembered token set here can open the main page.
        app = await AppSession.StartAsync(() =>
        {
            AppPreferencesManager.RememberMe = true;
            AppPreferencesManager.Token = token;
        });
        Assert.IsType<MainTabbedPage>(app.Shown<Page>());
        Assert.True(AppPreferencesManager.AutoLogin);
    }

    [Fact]
    public async Task Guest_mode_shows_quotes_and_an_account_action_offers_sign_in()
    {
        var app = await AppSession.StartAsync();
        await app.TapAsync("(Guest Mode)");
        await app.WaitForAsync("XAUUSD");

        // Tabs are numbered from 0, as these tests use them: 0 holds the quotes, 1 the chart, 2
        // the alerts, 3 the news and 4 the settings.
        await app.DoAsync("tab 4");
        await app.TapAsync("Change password");
        await app.WaitForAsync("Action not available in guest mode");
        // Runs the action offered with the guest-mode message; it has to lead to the sign-in page.
        await app.DoAsync("action");
        await app.WaitForAsync("Let’s Sign In");
    }

    [Fact]
    public async Task Contact_page_dials_opens_whatsapp_copies_the_e_mail_and_goes_back()
    {
        var app = await AppSession.StartAsync();
        await app.TapAsync("<logo_dark>");
        await app.WaitForAsync("Contact us");

        // The checks below expect these taps to give one WhatsApp link and two dialled numbers,
        // with brackets and spaces dropped and, in the WhatsApp link, the plus dropped too.
        await app.TapAsync("+971 (50) 000");
        await app.TapAsync("+971 (4) 000 0002");
        await app.TapAsync("+971 (50) 000 0001");
        await app.TapAsync("info@appmaker.example");
        // Waits on the last dial, then checks the earlier lines in the log without waiting.
        await app.WaitForAsync("[dialer] dials +971500000001");
        Assert.Contains("[dialer] dials +97140000002", app.Log);
        Assert.Contains("[browser] opens https://api.whatsapp.com/send?phone=971500000001", app.Log);
        Assert.Contains("[clipboard] holds info@appmaker.example", app.Log);

        await app.TapAsync("<back_light>");
        await app.WaitForAsync("(Guest Mode)");
    }

    /// <summary>
    /// Fills the form with a fresh email and a UK number and ticks the box, then waits for the code
    /// prompt, which repeats the number as it was typed.
    /// </summary>
    static async Task<string> SignUpAsync(AppSession app)
    {
        var email = $"new{Guid.NewGuid():N}@example.com";
        await app.TapAsync("(Sign Up)");
        await app.WaitForAsync("Getting Started");
        await app.TypeAsync("Full Name", "Ann Lee");
        await app.TypeAsync("Email Address", email);
        await app.PickAsync("Country", "United Kingdom");
        await app.TypeAsync("Phone number", "+44 20 7946 0958");
        await app.TypeAsync("Password", "secret123");
        await app.DoAsync("toggle [ ]");
        await app.TapAsync("(Sign Up)");
        await app.WaitForAsync("Enter 4-digit code we just sent to you, +44 20 7946 0958");
        return email;
    }

    [Fact]
    public async Task Sign_up_checks_the_form_registers_and_asks_for_the_code()
    {
        var app = await AppSession.StartAsync();
        await app.TapAsync("(Sign Up)");
        await app.TapAsync("Terms of Service");
        await app.TapAsync("Privacy Policy");
        await app.WaitForAsync("[browser] opens https://priceapp.example/policy.html");
        Assert.Contains("[browser] opens https://priceapp.example/terms.html", app.Log);
        // Returns to the welcome page, so that SignUpAsync starts from there.
        await app.TapAsync("<back_light>");

        var email = await SignUpAsync(app);
        var user = app.User(email);
        Assert.Equal("United Kingdom", user.Country);
        Assert.False(user.Confirmed);
        // The SMS shows up in the captured log, with the code formatted as user.Code prints.
        Assert.Contains($"[sms to +44 20 7946 0958] Your WeldaVio code is {user.Code}", app.Log);
    }

    [Fact]
    public async Task Sign_up_code_confirms_the_account_saves_the_credentials_and_returns_to_the_start()
    {
        var app = await AppSession.StartAsync();
        var email = await SignUpAsync(app);

        // Resending has to replace the code, so the old code is kept to compare against.
        var firstCode = app.User(email).Code;
        await app.TapAsync("(Resend Code)");
        await app.WaitForAsync("OTP Sent Successfully! Please check your mobile");
        Assert.NotEqual(firstCode, app.User(email).Code);

        await app.TypeCodeAsync(app.User(email).Code);
        await app.TapAsync("(Continue)");
        await app.WaitForAsync("Registration Successful");
        Assert.True(app.User(email).Confirmed);
        // A confirmed sign-up saves the email, the password and Remember me, so that a later start
        // can sign in with them.
        Assert.Equal(email, AppPreferencesManager.Username);
        Assert.Equal("secret123", AppPreferencesManager.Password);
        Assert.True(AppPreferencesManager.RememberMe);

        await app.TapAsync("(Continue)");
        await app.WaitForAsync("(Guest Mode)");
    }

    [Fact]
    public async Task Sign_in_with_remember_me_opens_the_main_page_with_the_user_and_keeps_the_token()
    {
        var app = await AppSession.StartAsync();
        var email = await app.NewUserAsync();
        await app.SignInAsync(email, rememberMe: true);

        await app.WaitForAsync("XAUUSD");
        var main = app.Shown<MainTabbedPage>();
        Assert.Equal(app.User(email).Id, main.MainViewModel.ApplicationUser.Id);
        Assert.False(main.MainViewModel.GuestMode);
        Assert.Equal(email, AppPreferencesManager.Username);
        // Same rather than Equal: the token saved in the preferences has to map, in the server's
        // Tokens, to this very user object.
        Assert.Same(app.User(email), app.Store.Tokens[AppPreferencesManager.Token]);
    }

    [Fact]
    public async Task Two_factor_sign_in_asks_for_the_code_resends_it_and_verifies_it()
    {
        var app = await AppSession.StartAsync();
        var email = await app.NewUserAsync(twoFactor: true);
        await app.SignInAsync(email);
        // With two-factor on, sign-in stops at a code prompt that names the email rather than the
        // phone.
        await app.WaitForAsync($"A code was sent to {email}");

        var firstCode = app.User(email).Code;
        await app.TapAsync("(Resend Code)");
        await app.WaitForAsync("OTP Sent Successfully! Please check your email");
        Assert.NotEqual(firstCode, app.User(email).Code);

        await app.TypeCodeAsync(app.User(email).Code);
        await app.TapAsync("(Continue)");
        await app.WaitForAsync("XAUUSD");
        Assert.Equal(app.User(email).Id, app.Shown<MainTabbedPage>().MainViewModel.ApplicationUser.Id);
        Assert.Same(app.User(email), app.Store.Tokens[AppPreferencesManager.Token]);
    }

    [Fact]
    public async Task Sign_in_page_fills_remembered_credentials_only_after_the_fingerprint()
    {
        // Used by both starts below, because each start wipes the preferences before setup runs.
        void Remembered()
        {
            AppPreferencesManager.RememberMe = true;
            AppPreferencesManager.Username = "ann@example.com";
            AppPreferencesManager.Password = "secret123";
            AppPreferencesManager.BiometricLogin = true;
        }

        var app = await AppSession.StartAsync(Remembered, new() { ["Fingerprint"] = "touch" });
        await app.TapAsync("(Sign In)");
        var screen = await app.WaitForAsync("Email Address: [ann@example.com]");
        // Nine asterisks, one for each character of secret123.
        Assert.Contains("Password: [*********]", screen);

        // This time the fingerprint prompt is answered "cancel": the email is still filled in, but
        // the password stays empty.
        app = await AppSession.StartAsync(Remembered, new() { ["Fingerprint"] = "cancel" });
        await app.TapAsync("(Sign In)");
        screen = await app.WaitForAsync("Biometric authentication failed");
        Assert.Contains("Email Address: [ann@example.com]", screen);
        Assert.Contains("Password: []", screen);
    }

    [Fact]
    public async Task Auto_login_uses_the_stored_token_and_a_refused_token_goes_home()
    {
        var app = await AppSession.StartAsync();
        var email = await app.NewUserAsync();
        var token = (await app.Client.AuthenticateAsync(new SDK.LoginModel { Email = email, Password = "secret123" })).TokenResult.Token;

        app = await AppSession.StartAsync(() =>
        {
            AppPreferencesManager.RememberMe = true;
            AppPreferencesManager.Token = token;
            AppPreferencesManager.BiometricLogin = true;
        }, new() { ["Fingerprint"] = "touch" });
        // No text marks the silent login, so the test waits until the main page's user is this
        // account; ?. keeps the condition false while the page or the user is missing.
        await app.Until(() => app.Shown<MainTabbedPage>()?.MainViewModel.ApplicationUser?.Id == app.User(email).Id, "the silent login");

        app = await AppSession.StartAsync(() =>
        {
            AppPreferencesManager.RememberMe = true;
            AppPreferencesManager.Token = "not-a-token";
        });
        await app.WaitForAsync("The session has expired, please sign in again");
        await app.WaitForAsync("(Guest Mode)");
        // Single fails unless the welcome page is the only page left on the navigation stack.
        Assert.IsType<WelcomePage>(app.Phone.App.MainPage.Navigation.NavigationStack.Single());
    }

    [Fact]
    public async Task Password_recovery_by_e_mail_and_by_phone_resets_the_password()
    {
        var app = await AppSession.StartAsync();
        var email = await app.NewUserAsync();
        await app.TapAsync("(Sign In)");
        await app.TapAsync("(Forgot your password?)");
        await app.TapAsync("(Email Address)");
        await app.TypeAsync("Email Address", email);
        await app.TapAsync("(Send OTP Code)");
        await app.WaitForAsync($"Enter 4-digit code we just sent to you, {email}");

        await app.TypeCodeAsync(app.User(email).Code);
        await app.TypeAsync("New Password", "changed123");
        await app.TapAsync("(Continue)");
        await app.WaitForAsync("The password has been reset successfully");
        await app.WaitForAsync("(Guest Mode)");
        // The server's Store keeps the new password as it was typed.
        Assert.Equal("changed123", app.User(email).Password);

        // Saved in national form, as the sign-up screen takes it beside the country; the recovery
        // form takes the international one.
        var user = app.User(email);
        // Numbers from NewUserAsync are +4420794 plus five digits, so +442079412345 is saved as
        // 02079412345, while phone keeps the international form.
        var phone = user.PhoneNumber;
        (user.Country, user.PhoneNumber) = ("United Kingdom", "0" + phone[3..]);
        await app.TapAsync("(Sign In)");
        await app.TapAsync("(Forgot your password?)");
        await app.TapAsync("(Phone Number)");
        await app.TypeAsync("Phone number", phone);
        await app.TapAsync("(Send OTP Code)");
        await app.WaitForAsync($"Enter 4-digit code we just sent to you, {phone}");
        var firstCode = app.User(email).Code;
        await app.TapAsync("(Resend Code)");
        // Here the test waits for the code in the Store to change, rather than for a message.
        await app.Until(() => app.User(email).Code != firstCode, "a new code");

        await app.TypeCodeAsync(app.User(email).Code);
        await app.TypeAsync("New Password", "again12345");
        await app.TapAsync("(Continue)");
        await app.WaitForAsync("The password has been reset successfully");
        Assert.Equal("again12345", app.User(email).Password);
    }

    /// <summary>
    /// First throws when the server's Store has no item with that name.
    /// </summary>
    static SDK.Item Item(AppSession app, string name) => app.Store.Items.First(i => i.Name == name);

    [Fact]
    public async Task Quotes_load_convert_follow_live_prices_and_filter()
    {
        var app = await AppSession.StartAsync();
        await app.TapAsync("(Guest Mode)");
        await app.WaitForAsync("XPTUSD");
        var main = app.Shown<MainTabbedPage>().MainViewModel;
        var gold = main.SymbolItems.Single(s => s.Name == "XAUUSD");
        // The mini chart loads on its own, so its points are awaited before going on.
        await app.Until(() => gold.SimpleChartData.Count > 0, "the mini chart");
        // Quotes posted before the hub connects would not reach the page, so this wait comes
        // first.
        await app.HubConnectedAsync();

        // Five above the server's current bid, so the price rises and the change colour turns
        // green; the screen shows the price with two decimals, as N2 formats it.
        var bid = Item(app, "XAUUSD").Bid + 5;
        await app.QuoteAsync("XAUUSD", bid, bid + 0.5);
        await app.WaitForAsync(bid.ToString("N2"));
        Assert.Equal((Color)app.Phone.App.Resources["GreenMWColor"], gold.ChangeBidColor);
        // A lower quote should turn the colour red; the change is waited for rather than asserted
        // at once.
        await app.QuoteAsync("XAUUSD", bid - 1, bid - 0.5);
        await app.Until(() => gold.ChangeBidColor == (Color)app.Phone.App.Resources["RedMWColor"], "the fall colour");

        // "X" plus a GUID's 32 hex digits, cut to 7 characters and upper-cased, such as XA1B2C3: a
        // symbol no list holds yet, so its quote adds an item.
        var symbol = $"X{Guid.NewGuid():N}"[..7].ToUpperInvariant();
        var onMainThread = app.ChangesOnMainThread(main.SymbolItems);
        await app.QuoteAsync(symbol, 1010.5, 1012.5);
        await app.WaitForAsync(symbol);
        Assert.DoesNotContain(false, onMainThread);

        await app.TapAsync("AED");
        await app.WaitForAsync(Item(app, "XAUUSD").Prices.Single(p => p.RateId == 2).Bid.ToString("N2"));
        // Converted values are the USD values times 3.6725, rounded to two places; a close of 2000
        // gives 7345.
        Assert.Equal(Math.Round(gold.FinancialData[0].Close * 3.6725, 2), gold.ConvertedFinancialData[0].Close);

        // Lower-case xag still finds XAGUSD and hides XAUUSD, so the filter ignores case.
        await app.TypeAsync("Search", "xag");
        var screen = await app.ScreenAsync();
        Assert.Contains("XAGUSD", screen);
        Assert.DoesNotContain("XAUUSD", screen);
    }

    [Fact]
    public async Task Symbol_tap_opens_the_chart_or_the_details_with_picker_chart_and_help()
    {
        // The prompt shown on tapping a symbol names that symbol, so the key XAUUSD answers it
        // with Chart.
        var app = await AppSession.StartAsync(answers: new() { ["XAUUSD"] = "Chart" });
        await app.TapAsync("(Guest Mode)");
        await app.WaitForAsync("XAUUSD");
        await app.TapAsync("XAUUSD");
        var screen = await app.WaitForAsync("<tab 1: Chart *>");
        Assert.Contains("symbol=XAUUSD", screen);

        // The answers change without a restart; the next prompt already gets Details.
        app.Answer(new() { ["XAUUSD"] = "Details" });
        await app.DoAsync("tab 0");
        await app.TapAsync("XAUUSD");
        screen = await app.WaitForAsync("Gold, US dollars per troy ounce");
        // At least one point: the count starts with a digit from 1 to 9.
        Assert.Matches(@"<chart: [1-9]\d* points>", screen);

        // The details page has a symbol picker whose caption starts with ": XAUUSD"; picking
        // silver switches the details.
        await app.PickAsync(": XAUUSD", "XAGUSD");
        await app.WaitForAsync("Silver, US dollars per troy ounce");
        await app.TapAsync("(Help on WhatsApp)");
        await app.WaitForAsync("[browser] opens https://api.whatsapp.com/send?phone=971500000000&text=I%20want%20help%20about%20XAGUSD");
    }

    [Fact]
    public async Task Alerts_are_created_hit_updated_and_deleted_in_step_with_the_server()
    {
        var app = await AppSession.StartAsync(answers: new() { ["XAUUSD"] = "Create Alert" });
        var email = await app.NewUserAsync();
        var userId = app.User(email).Id;
        await app.SignInAsync(email);
        await app.WaitForAsync("XAUUSD");
        await app.HubConnectedAsync();
        await app.DoAsync("tab 2");
        await app.DoAsync("tab 0");
        // Watching starts before the first alert is made, so every addition, update and removal is
        // recorded.
        var onMainThread = app.ChangesOnMainThread(app.Shown<MainTabbedPage>().MainViewModel.AlertItems);

        // Ten above the current ask and rounded to a whole number, so the alert is not hit when
        // created and the texts below match threshold's plain ToString.
        var threshold = Math.Round(Item(app, "XAUUSD").Ask + 10);
        await app.TapAsync("XAUUSD");
        await app.WaitForAsync("=== New Alert ===");
        await app.PickAsync("Condition", "Ask greater than");
        await app.TypeAsync("Condition", threshold.ToString());
        await app.TapAsync("(Create Alert)");
        await app.WaitForAsync("Alert created successfully!");
        var alert = app.Store.Alerts.Single(a => a.UserId == userId);
        Assert.Equal(threshold, alert.Threshold);
        await app.DoAsync("tab 2");
        await app.WaitForAsync($"Ask greater than {threshold} USD");

        // An ask of threshold + 2 is above the threshold, so the alert is hit.
        await app.QuoteAsync("XAUUSD", threshold + 1, threshold + 2);
        await app.WaitForAsync($"Alert Hit: Ask greater than {threshold} USD");
        Assert.Contains("[speaker] plays", app.Log);
        Assert.Contains("[vibrator] vibrates for 2 s", app.Log);
        // alert is the Store's own object, so this reads the server's state after the hit.
        Assert.False(alert.IsActive);
        await app.WaitForAsync("Hit at");

        await app.TapAsync("Ask greater than");
        await app.WaitForAsync("=== Update Alert ===");
        await app.TypeAsync("Condition", (threshold + 50).ToString());
        await app.TapAsync("(Update Alert)");
        await app.WaitForAsync($"Ask greater than {threshold + 50} USD");
        Assert.True(alert.IsActive);

        await app.DoAsync("swipe Ask greater than");
        await app.TapAsync("<delete>");
        await app.WaitForAsync("Alert deleted successfully!");
        Assert.DoesNotContain(app.Store.Alerts, a => a.UserId == userId);

        // A second alert, made with the form's default values and this time deleted from its edit
        // page.
        await app.TapAsync("<add>");
        await app.TapAsync("(Create Alert)");
        await app.WaitForAsync("USD");
        await app.TapAsync("greater than");
        await app.TapAsync("(Delete Alert)");
        await app.Until(() => app.Shown<MainTabbedPage>()?.MainViewModel.AlertItems.Count == 0, "the deleted alert leaving the list");
        Assert.DoesNotContain(app.Store.Alerts, a => a.UserId == userId);
        Assert.DoesNotContain(false, onMainThread);
    }

    [Fact]
    public async Task News_tab_loads_the_feed_filters_it_and_opens_an_article()
    {
        var app = await AppSession.StartAsync();
        await app.TapAsync("(Guest Mode)");
        await app.WaitForAsync("XAUUSD");
        // Watching starts before the news tab opens, so loading the feed is recorded.
        var onMainThread = app.ChangesOnMainThread(app.Shown<MainTabbedPage>().MainViewModel.NewsItems);
        await app.DoAsync("tab 3");
        var screen = await app.WaitForAsync("Platinum supply deficit widens");
        Assert.Contains("Gold holds near record", screen);
        Assert.DoesNotContain(false, onMainThread);

        await app.TypeAsync("Search news", "solar");
        screen = await app.ScreenAsync();
        Assert.Contains("Silver demand from solar makers", screen);
        Assert.DoesNotContain("Platinum supply", screen);

        await app.TapAsync("Silver demand");
        await app.WaitForAsync("Industrial buying kept silver supported");
    }

    [Fact]
    public async Task Settings_switch_theme_biometrics_and_two_factor_and_reach_the_account_actions()
    {
        // Logout is refused at first, so the account stays signed in for the actions below.
        var app = await AppSession.StartAsync(answers: new() { ["logout"] = "No" });
        var email = await app.NewUserAsync();
        await app.SignInAsync(email, rememberMe: true);
        await app.WaitForAsync("XAUUSD");
        await app.DoAsync("tab 4");

        await app.DoAsync("toggle Dark mode");
        // The theme swaps the app's resources, so the background is polled until it turns dark.
        await app.Until(() => (Color)app.Phone.App.Resources["Background"] == Color.FromHex("#121416"), "the dark theme");
        Assert.Equal(AppPreferencesManager.DarkTheme, AppPreferencesManager.Theme);
        await app.DoAsync("toggle Biometric login");
        Assert.True(AppPreferencesManager.BiometricLogin);
        await app.DoAsync("toggle Two-factor");
        await app.Until(() => app.User(email).TwoFactorEnabled, "two-factor on the server");

        await app.TapAsync("Privacy policy");
        var screen = await app.WaitForAsync("[browser] opens https://priceapp.example/policy.html");
        Assert.Contains("Version 1.0.0.0", screen);

        await app.TapAsync("Change password");
        await app.WaitForAsync($"Enter 4-digit code we just sent to you, {email}");
        await app.TapAsync("<back_dark>");

        await app.DoAsync("back");
        await app.WaitForAsync("Settings");
        // Now the logout prompt is answered Yes, and logging out clears Remember me.
        app.Answer(new() { ["logout"] = "Yes" });
        await app.TapAsync("(Logout)");
        await app.WaitForAsync("(Guest Mode)");
        Assert.False(AppPreferencesManager.RememberMe);

        // A fresh start and a fresh account, because the first account is signed out; the delete
        // prompt is answered Yes.
        app = await AppSession.StartAsync(answers: new() { ["delete your account"] = "Yes" });
        email = await app.NewUserAsync();
        await app.SignInAsync(email);
        await app.WaitForAsync("XAUUSD");
        await app.DoAsync("tab 4");
        await app.TapAsync("(Delete account)");
        await app.WaitForAsync("Account deleted successfully");
        await app.WaitForAsync("(Guest Mode)");
        Assert.DoesNotContain(app.Store.Users, u => u.Email == email);
    }

    [Fact]
    public async Task Tablet_shows_the_analytical_cell_tab_with_the_quotes()
    {
        // Set before the start, so the app starts as a tablet. The finally block clears it, so
        // later tests start as a phone; tests never run in parallel here, so no other test sees
        // it.
        Environment.SetEnvironmentVariable("WELDAVIO_IDIOM", "Tablet");
        try
        {
            var app = await AppSession.StartAsync();
            await app.TapAsync("(Guest Mode)");
            await app.WaitForAsync("<tab 5: Analytical Cell>");
            await app.DoAsync("tab 5");
            await app.WaitForAsync("XAGUSD");
        }
        finally
        {
            Environment.SetEnvironmentVariable("WELDAVIO_IDIOM", null);
        }
    }

    [Fact]
    public async Task Sign_in_sends_the_push_token_and_notifications_are_asked_once()
    {
        var app = await AppSession.StartAsync();
        var email = await app.NewUserAsync();
        await app.SignInAsync(email);
        // The server should receive the push token that StartAsync saved for this start.
        await app.Until(() => app.User(email).FcmToken == AppPreferencesManager.FCMToken, "the push token on the server");
        await app.DoAsync("tab 3");
        await app.DoAsync("tab 0");
        // Log holds only this start's output, so exactly one match means notifications were asked
        // for once, even after the tab switches above.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(app.Log, "notifications\\] allowed"));
    }
}

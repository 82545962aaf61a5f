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
        var app = await AppSession.StartAsync(() => AppPreferencesManager.Theme = AppPreferencesManager.DarkTheme);
        Assert.IsType<WelcomePage>(app.Shown<Page>());
        Assert.Equal(Color.FromHex("#121416"), (Color)app.Phone.App.Resources["Background"]);

        var email = await app.NewUserAsync();
        var token = (await app.Client.AuthenticateAsync(new SDK.LoginModel { Email = email, Password = "secret123" })).TokenResult.Token;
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

        await app.DoAsync("tab 4");
        await app.TapAsync("Change password");
        await app.WaitForAsync("Action not available in guest mode");
        await app.DoAsync("action");
        await app.WaitForAsync("Let’s Sign In");
    }
}

/*
 * Runs the app's end-to-end tests against one in-process server and one phone, both shared by
 * every test. The first call to Instance, serialized by Gate, sends all console output into a
 * StringWriter, starts the server on a free loopback port, and sets environment variables naming
 * the server's API, hub and news addresses and the preferences file; later calls return the same
 * session. StartAsync then wipes the preferences, runs the test's setup, installs the prompt
 * answers and starts the app on the phone again. The other methods drive the phone by text
 * commands, poll the screen, the captured log or a condition for up to ten seconds, and seed or
 * read the server through its API or its Store.
 */
using System.Net.Http.Json;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using WeldaVio.Handset;
using WeldaVio.Models;
using WeldaVio.SDK;
using WeldaVio.Server;
using WeldaVio.ViewModels.Main;
using WeldaVio.Views.MainPage;
using Xamarin.Forms;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeldaVio.Tests;

/// <summary>
/// The server stand-in on a loopback port and one phone for the whole run; each test starts the
/// app on it again, with fresh preferences, and answers its prompts.
/// </summary>
public sealed class AppSession
{
    /// <summary>
    /// Holds everything written to the console since the first Instance call, including the
    /// server's output and the phone's device lines; it shadows System.Console, so the real console
    /// is named in full below.
    /// </summary>
    static readonly StringWriter Console = new();
    static readonly SemaphoreSlim Gate = new(1);
    static AppSession instance;

    public Phone Phone { get; }
    public Store Store { get; }
    public WeldaVioClient Client { get; }
    public HttpClient Http { get; }
    /// <summary>
    /// Length of the captured text when the current start began, so that Log returns only this
    /// start's output.
    /// </summary>
    int logStart;

    AppSession(Phone phone, Store store, string url)
    {
        Phone = phone;
        Store = store;
        Http = new HttpClient { BaseAddress = new Uri(url) };
        Client = new WeldaVioClient(url, Http);
    }

    static async Task<AppSession> Instance()
    {
        await Gate.WaitAsync();
        try
        {
            if (instance != null)
                return instance;
            // Synchronized because the server, the phone's loop and the test write from different
            // threads; it comes before the server starts so that the server's output is captured
            // too.
            System.Console.SetOut(TextWriter.Synchronized(Console));
            // Port 0 lets the operating system pick a free port; the address actually bound is
            // read back once StartAsync has finished.
            var server = Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await server.StartAsync();
            var url = server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            // Set before any app starts on the phone; the store file gets a new name on every run,
            // so two runs never share preferences.
            Environment.SetEnvironmentVariable("WELDAVIO_API_URL", url);
            Environment.SetEnvironmentVariable("WELDAVIO_HUB_URL", url + "/updateshub");
            Environment.SetEnvironmentVariable("WELDAVIO_NEWS_URL", url + "/news/rss");
            Environment.SetEnvironmentVariable("XAMARIN_ESSENTIALS_STORE", Path.Combine(Path.GetTempPath(), $"weldavio-tests-{Guid.NewGuid():N}.json"));
            return instance = new AppSession(new Phone(System.Console.WriteLine), server.Services.GetRequiredService<Store>(), url);
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>
    /// Starts the app after setup has written the preferences it starts from; prompts get the
    /// answer whose question holds a key of answers, else the first option.
    /// </summary>
    public static async Task<AppSession> StartAsync(Action setup = null, Dictionary<string, string> answers = null)
    {
        var session = await Instance();
        // An empty store for each start; File.Delete does nothing when the file is missing, as it
        // is on the first start.
        File.Delete(Environment.GetEnvironmentVariable("XAMARIN_ESSENTIALS_STORE"));
        AppPreferencesManager.FCMToken = Guid.NewGuid().ToString("N");
        setup?.Invoke();
        session.Answer(answers ?? new Dictionary<string, string>());
        // Taken after setup and just before the app starts, so Log covers everything the app
        // prints while it starts.
        session.logStart = Console.ToString().Length;
        await session.Phone.StartAsync();
        return session;
    }

    public void Answer(Dictionary<string, string> answers) =>
        Phone.Answer = (question, options) => answers.FirstOrDefault(a => question.Contains(a.Key)).Value ?? options[0];

    public string Log => Console.ToString().Substring(logStart);

    public IEnumerable<string> SnackBars => Phone.SnackBars.Select(s => s.MessageOptions.Message);

    public Task<string> ScreenAsync() => Phone.ScreenAsync();

    public T Shown<T>() where T : Page => Screen.ShownPage(Phone.App.MainPage) as T;

    /// <summary>
    /// Waits, up to ten seconds, until the screen holds the text.
    /// </summary>
    public async Task<string> WaitForAsync(string text)
    {
        var screen = "";
        // Polls every 100 ms and also accepts the text in the captured log, so device lines such
        // as the dialer's count as well. It returns the last screen it read.
        for (var deadline = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < deadline; await Task.Delay(100))
            if ((screen = await ScreenAsync()).Contains(text) || Log.Contains(text))
                return screen;
        throw new Xunit.Sdk.XunitException($"'{text}' never showed; the screen:\n{screen}\nlog:\n{Log}");
    }

    public async Task Until(Func<bool> condition, string what)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < deadline; await Task.Delay(100))
            if (await Phone.Loop.RunAsync(condition))
                return;
        throw new Xunit.Sdk.XunitException($"{what} never happened; the screen:\n{await ScreenAsync()}\nlog:\n{Log}");
    }

    public async Task DoAsync(string command)
    {
        await ScreenAsync();
        await Phone.DoAsync(command);
    }

    public Task TapAsync(string text) => DoAsync("tap " + text);

    /// <summary>
    /// Types into the input whose caption starts with the text.
    /// </summary>
    public async Task TypeAsync(string caption, string value)
    {
        await ScreenAsync();
        // Commands number targets from 1, hence the + 1. When no input's caption matches,
        // FindIndex gives -1 and n becomes 0.
        var n = Phone.LastScreen.Targets.FindIndex(t => t.Text.StartsWith(caption) && t.Type != null) + 1;
        await Phone.DoAsync($"type {n} {value}");
    }

    public async Task TypeCodeAsync(int? code)
    {
        await ScreenAsync();
        // The code boxes are the targets whose text starts with ": ["; each keeps its position i
        // on the screen. For code 4721, the digits 4, 7, 2 and 1 go into the first four boxes one
        // at a time. A null code gives an empty string, so nothing is typed.
        var boxes = Phone.LastScreen.Targets.Select((t, i) => (t, i)).Where(x => x.t.Text.StartsWith(": [")).ToList();
        var digits = code.ToString();
        for (var i = 0; i < digits.Length; i++)
            await Phone.DoAsync($"type {boxes[i].i + 1} {digits[i]}");
    }

    public async Task PickAsync(string caption, string value)
    {
        await ScreenAsync();
        var n = Phone.LastScreen.Targets.FindIndex(t => t.Text.StartsWith(caption) && t.Pick != null) + 1;
        await Phone.DoAsync($"pick {n} {value}");
    }

    public User User(string email) => Store.Users.First(u => u.Email == email);

    /// <summary>
    /// A confirmed account made through the API, as the sign-up screens make it.
    /// </summary>
    public async Task<string> NewUserAsync(string password = "secret123", bool twoFactor = false)
    {
        var email = $"user{Guid.NewGuid():N}@example.com";
        var phone = $"+4420794{Random.Shared.Next(10000, 99999)}";
        var registered = await Client.RegisterAsync(new RegisterModel { Email = email, Password = password, ConfirmPassword = password, PhoneNumber = phone, FullName = "Test User" });
        await Client.ConfirmPhoneNumberAsync(User(email).Code.Value, registered.UserId);
        if (twoFactor)
            await Client.UpdateTwoFactorAuthAsync(new UpdateTwoFactorRequest { UserId = registered.UserId, EnableTwoFactor = true });
        return email;
    }

    public async Task SignInAsync(string email, string password = "secret123", bool rememberMe = false)
    {
        // The first tap leaves the welcome page and the second submits the form. The result is not
        // awaited, so callers wait for the screen they expect.
        await TapAsync("(Sign In)");
        await WaitForAsync("Let’s Sign In");
        await TypeAsync("Email Address", email);
        await TypeAsync("Password", password);
        if (rememberMe)
            await DoAsync("toggle [ ]");
        await TapAsync("(Sign In)");
    }

    /// <summary>
    /// Waits until the main page's hub is connected, so what the server pushes reaches it.
    /// </summary>
    public Task HubConnectedAsync() => Until(() => Shown<MainTabbedPage>()?.MainViewModel is { } main
        && typeof(MainViewModel).GetField("_hubConnection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main) is HubConnection { State: HubConnectionState.Connected },
        "the hub connection");

    /// <summary>
    /// Notes, for each change of a list that the screen shows, whether the main thread made it.
    /// </summary>
    public List<bool> ChangesOnMainThread(System.Collections.Specialized.INotifyCollectionChanged list)
    {
        var changes = new List<bool>();
        // The handler stays subscribed for the rest of the session, and each change adds true when
        // it ran on the phone's loop thread.
        list.CollectionChanged += (s, e) => changes.Add(Thread.CurrentThread == Phone.Loop.Thread);
        return changes;
    }

    public Task QuoteAsync(string symbol, double bid, double ask) =>
        Http.PostAsJsonAsync("/api/feed", new Quote(symbol, bid, ask));
}

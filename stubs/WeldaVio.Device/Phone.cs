// Stand-in for the phone that hosts the app: it sets Xamarin.Forms going on the main loop, gives
// the device's part (push token, notification permission, fingerprint sensor), creates App and
// runs it, and takes a person's commands. Prompts (alerts, action sheets, the fingerprint) are
// answered by Answer when it is set (a test), else at the console, one at a time.
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using WeldaVio.Interfaces;
using WeldaVio.Models;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WeldaVio.Handset;

public class Phone : IFingerprint, IPostNotificationPermissionService
{
    readonly Action<string> print;
    Page shownPage;
    readonly Queue<(string Question, string[] Options, TaskCompletionSource<string> Answer)> questions = new();

    public Phone(Action<string> print)
    {
        this.print = print;
    }

    public MainLoop Loop { get; } = new();

    public App App { get; private set; }

    /// <summary>
    /// Answers a prompt from its question and options; null leaves the answer to the console.
    /// </summary>
    public Func<string, string[], string> Answer { get; set; }

    public bool FingerprintAvailable { get; set; } = Environment.GetEnvironmentVariable("WELDAVIO_FINGERPRINT") != "none";

    public List<SnackBarOptions> SnackBars { get; } = new();

    public bool AwaitsAnswer
    {
        get { lock (questions) return questions.Count > 0; }
    }

    public Screen LastScreen { get; private set; } = new();

    /// <summary>
    /// Starts the app; the first start also sets the platform going. A later start is the app
    /// started again on the same phone.
    /// </summary>
    public async Task StartAsync()
    {
        var idiom = Environment.GetEnvironmentVariable("WELDAVIO_IDIOM") == "Tablet" ? TargetIdiom.Tablet : TargetIdiom.Phone;
        await Loop.RunAsync(() =>
        {
            if (App == null)
                StartPlatform();
            Xamarin.Forms.Device.SetIdiom(idiom);
            SnackBars.Clear();
            shownPage = null;

            App = new App();
            Enable(App);
            App.DescendantAdded += (s, e) => Enable(e.Element);
            var navigation = (NavigationPage)App.MainPage;
            navigation.Pushed += (s, e) => ShowTop();
            navigation.Popped += (s, e) => ShowTop();
            navigation.PoppedToRoot += (s, e) => ShowTop();
            ShowTop();
            return true;
        });
    }

    void StartPlatform()
    {
        Xamarin.Forms.Device.PlatformServices = new PlatformServices(Loop);
        Xamarin.Forms.Device.Info = new PhoneInfo();
        DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        DependencyService.RegisterSingleton<IPostNotificationPermissionService>(this);
        CrossFingerprint.Current = this;
        if (string.IsNullOrEmpty(AppPreferencesManager.FCMToken))
            AppPreferencesManager.FCMToken = Guid.NewGuid().ToString("N");

        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, async (page, alert) =>
            alert.SetResult(await AskAsync($"{alert.Title}: {alert.Message}", new[] { alert.Accept, alert.Cancel }.Where(o => o != null).ToArray()) == alert.Accept));
        MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, async (page, sheet) =>
            sheet.SetResult(await AskAsync(sheet.Title, sheet.Buttons.Append(sheet.Cancel).Where(o => o != null).ToArray())));
        MessagingCenter.Subscribe<VisualElement, SnackBarOptions>(this, SnackBarExtensions.SnackBarMessage, (element, snackBar) =>
        {
            SnackBars.Add(snackBar);
            var actions = string.Concat(snackBar.Actions.Select(a => $"  ({a.Text}: say action)"));
            print($"[snack bar] {snackBar.MessageOptions?.Message}{actions}");
        });
    }

    static void Enable(Element element)
    {
        if (element is VisualElement visual)
            visual.IsPlatformEnabled = true;
        foreach (var child in element.LogicalChildren)
            Enable(child);
    }

    /// <summary>
    /// The page on top appears and the one it covers disappears, as on a phone's screen.
    /// </summary>
    void ShowTop()
    {
        var top = Screen.ShownPage(App.MainPage);
        if (top == shownPage)
            return;
        shownPage?.SendDisappearing();
        shownPage = top;
        top.SendAppearing();
    }

    Task<string> AskAsync(string question, string[] options)
    {
        if (Answer != null)
            return Task.FromResult(Answer(question, options));
        var asked = (question, options, new TaskCompletionSource<string>());
        lock (questions)
        {
            questions.Enqueue(asked);
            if (questions.Count == 1)
                PrintQuestion();
        }
        return asked.Item3.Task;
    }

    /// <summary>
    /// Questions wait their turn: only the one asked first and not yet answered is shown.
    /// </summary>
    void PrintQuestion()
    {
        var (question, options, _) = questions.Peek();
        print($"? {question}  [{string.Join(" / ", options)}]");
    }

    /// <summary>
    /// A console line answering the shown prompt: an option's text or its number from 1. The next
    /// question waiting is shown then.
    /// </summary>
    public void AnswerPrompt(string line)
    {
        lock (questions)
        {
            var (_, options, pending) = questions.Dequeue();
            var answer = int.TryParse(line, out var n) && n >= 1 && n <= options.Length
                ? options[n - 1]
                : options.FirstOrDefault(o => string.Equals(o, line.Trim(), StringComparison.OrdinalIgnoreCase)) ?? line.Trim();
            Loop.Invoke(() => pending.SetResult(answer));
            if (questions.Count > 0)
                PrintQuestion();
        }
    }

    public async Task<string> ScreenAsync()
    {
        await Loop.SettleAsync(TimeSpan.FromMilliseconds(300));
        return await Loop.RunAsync(() =>
        {
            ShowTop();
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    LastScreen = Screen.Of(App.MainPage);
                    return LastScreen.ToString();
                }
                catch (InvalidOperationException) when (attempt < 3)
                {
                }
            }
        });
    }

    /// <summary>
    /// Runs one command on the last printed screen: tap N, type N TEXT, pick N VALUE, toggle N,
    /// swipe N, tab N, back, action. N is a number shown on the screen or a text that its line holds
    /// (one word for type and pick).
    /// </summary>
    public async Task DoAsync(string command)
    {
        var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;
        var rest = words.Length > 2 ? words[2] : "";
        var reference = words[0] is "tap" or "toggle" or "swipe" ? command.Trim().Split(' ', 2)[1] : words.ElementAtOrDefault(1);
        await Loop.RunAsync(() =>
        {
            switch (words[0])
            {
                case "tap": Find(reference).Tap?.Invoke(); break;
                case "type": Find(reference).Type?.Invoke(rest); break;
                case "pick": Find(reference).Pick?.Invoke(rest); break;
                case "toggle": Find(reference).Toggle?.Invoke(); break;
                case "swipe": Find(reference).Swipe?.Invoke(); break;
                case "tab":
                    var tabs = (TabbedPage)Screen.ShownPage(App.MainPage);
                    tabs.CurrentPage = tabs.Children[int.Parse(words[1])];
                    break;
                case "back":
                    if (!App.MainPage.SendBackButtonPressed())
                        print("[device] back on the first page: the app goes to the background");
                    break;
                case "action":
                    var action = SnackBars.LastOrDefault(s => s.Actions.Any())?.Actions.First();
                    action?.Action();
                    break;
                default:
                    print($"[device] unknown command: {command}");
                    break;
            }
            ShowTop();
            return true;
        });
    }

    Target Find(string reference) =>
        int.TryParse(reference, out var n)
            ? LastScreen.Targets[n - 1]
            : LastScreen.Targets.First(t => t.Text.Contains(reference, StringComparison.OrdinalIgnoreCase));

    public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(FingerprintAvailable);

    public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default) =>
        new() { Authenticated = await AskAsync($"Fingerprint: {authRequestConfig.Reason}", new[] { "touch", "cancel" }) == "touch" };

    public async Task CheckAndRequestPermissions()
    {
        var answer = await AskAsync("Allow WeldaVio to send you notifications?", new[] { "Allow", "Don't allow" });
        print($"[notifications] {(answer == "Allow" ? "allowed" : "not allowed")}");
    }
}

// Stand-in for the Xamarin.Forms platform of a phone (no Android or iOS platform runs here): one
// main thread that runs queued work, the platform services Xamarin.Forms asks for, and the system
// resources. It renders nothing; Screen prints the pages as text.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WeldaVio.Handset;

/// <summary>
/// The main (UI) thread: runs posted work one piece at a time, as the phone's looper does.
/// </summary>
public sealed class MainLoop : SynchronizationContext
{
    readonly BlockingCollection<Action> queue = new();
    int pending;
    DateTime lastWork = DateTime.UtcNow;

    public MainLoop()
    {
        Thread = new Thread(Run) { IsBackground = true, Name = "main" };
        Thread.Start();
    }

    public Thread Thread { get; }

    void Run()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // An exception from queued work is printed and the loop goes on to the next piece,
                // unlike Android, where an exception left unhandled on the main thread ends the
                // app.
                Console.WriteLine($"[device] unhandled: {e}");
            }
            lastWork = DateTime.UtcNow;
            Interlocked.Decrement(ref pending);
        }
    }

    public void Invoke(Action action)
    {
        Interlocked.Increment(ref pending);
        lastWork = DateTime.UtcNow;
        queue.Add(action);
    }

    public override void Post(SendOrPostCallback d, object state) => Invoke(() => d(state));

    public override void Send(SendOrPostCallback d, object state)
    {
        if (Thread.CurrentThread == Thread)
            d(state);
        else
            RunAsync(() => { d(state); return true; }).GetAwaiter().GetResult();
    }

    public Task<T> RunAsync<T>(Func<T> work)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Invoke(() =>
        {
            try
            {
                done.SetResult(work());
            }
            catch (Exception e)
            {
                done.SetException(e);
            }
        });
        return done.Task;
    }

    /// <summary>
    /// Waits until no work is queued and none has run for the quiet time.
    /// </summary>
    public async Task SettleAsync(TimeSpan quiet)
    {
        while (Volatile.Read(ref pending) > 0 || DateTime.UtcNow - lastWork < quiet)
            await Task.Delay(20);
    }
}

class LoopTicker : Ticker
{
    readonly MainLoop loop;
    Timer timer;

    public LoopTicker(MainLoop loop) => this.loop = loop;

    protected override void EnableTimer() => timer = new Timer(_ => loop.Invoke(() => SendSignals()), null, 16, 16);

    protected override void DisableTimer() => timer?.Dispose();
}

class PhoneInfo : DeviceInfo
{
    public override Size PixelScreenSize => new(1080, 2340);

    public override Size ScaledScreenSize => new(360, 780);

    public override double ScalingFactor => 3;
}

class SystemResources : ISystemResourcesProvider
{
    /// <summary>
    /// Always gives an empty dictionary, whereas the Android platform fills it with the
    /// Device.Styles entries, such as the title and body label styles.
    /// </summary>
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

class PlatformServices : IPlatformServices
{
    static readonly Dictionary<NamedSize, double> NamedSizes = new()
    {
        [NamedSize.Default] = 14, [NamedSize.Micro] = 10, [NamedSize.Small] = 12, [NamedSize.Medium] = 16,
        [NamedSize.Large] = 20, [NamedSize.Body] = 14, [NamedSize.Header] = 18, [NamedSize.Title] = 22,
        [NamedSize.Subtitle] = 16, [NamedSize.Caption] = 12,
    };

    readonly MainLoop loop;

    public PlatformServices(MainLoop loop) => this.loop = loop;

    public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;

    public string RuntimePlatform => Xamarin.Forms.Device.Android;

    public OSAppTheme RequestedTheme => OSAppTheme.Light;

    public void BeginInvokeOnMainThread(Action action) => loop.Invoke(action);

    public Ticker CreateTicker() => new LoopTicker(loop);

    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

    public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => NamedSizes[size];

    public Color GetNamedColor(string name) => Color.Default;

    public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
        await new HttpClient().GetStreamAsync(uri, cancellationToken);

    public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on this device");

    /// <summary>
    /// Only prints the link, unlike Xamarin.Forms on Android, which starts a view intent that opens
    /// it.
    /// </summary>
    public void OpenUriAction(Uri uri) => Console.WriteLine($"[browser] opens {uri}");

    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => loop.Invoke(() =>
        {
            if (!callback())
                timer.Dispose();
        }), null, interval, interval);
    }

    public void QuitApplication() => Console.WriteLine("[device] the app quits");

    /// <summary>
    /// Always gives a zero size, whereas the Android platform measures the native renderer of the
    /// view.
    /// </summary>
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(new Size(0, 0));
}

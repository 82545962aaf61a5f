// Stand-in for Xamarin.Essentials' device APIs (the served package only throws here): the app's
// theme and version come from the running Xamarin.Forms application, the main thread is Xamarin.Forms'
// one, and each device action (vibrator, browser, dialer, clipboard) prints what it did.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum AppTheme { Unspecified, Light, Dark }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public static class AppInfo
    {
        public static AppTheme RequestedTheme => (AppTheme)(int)(Forms.Application.Current?.RequestedTheme ?? Forms.OSAppTheme.Unspecified);
    }

    public static class VersionTracking
    {
        static Version Version => Forms.Application.Current?.GetType().Assembly.GetName().Version ?? new Version(1, 0, 0, 0);

        public static string CurrentVersion => Version.ToString(3);

        public static string CurrentBuild => Version.Revision.ToString();
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Forms.Device.BeginInvokeOnMainThread(action);
    }

    public static class Vibration
    {
        public static void Vibrate(TimeSpan duration) => Console.WriteLine($"[vibrator] vibrates for {duration.TotalSeconds} s");
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

        public static Task OpenAsync(Uri uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        /// <summary>
        /// launchMode is ignored here, whereas Xamarin.Essentials uses it to choose between an
        /// in-app and an external browser.
        /// </summary>
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine($"[browser] opens {uri.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            Console.WriteLine($"[dialer] dials {number}");
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Console.WriteLine($"[clipboard] holds {text}");
            return Task.CompletedTask;
        }
    }
}

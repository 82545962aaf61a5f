// Stand-in for Xamarin.CommunityToolkit's snack bar (the package is not served here): the options
// and Page.DisplaySnackBarAsync, which hands the snack bar to the device (MessagingCenter message
// "SnackBar") to show; the device may run its action later.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public class MessageOptions
    {
        public string Message { get; set; }

        public Color Foreground { get; set; }

        public Font Font { get; set; }
    }

    public class SnackBarActionOptions
    {
        public string Text { get; set; }

        public Color ForegroundColor { get; set; }

        public Func<Task> Action { get; set; }
    }

    public class SnackBarOptions
    {
        public MessageOptions MessageOptions { get; set; }

        public Color BackgroundColor { get; set; }

        public TimeSpan Duration { get; set; }

        public IEnumerable<SnackBarActionOptions> Actions { get; set; } = new List<SnackBarActionOptions>();
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class SnackBarExtensions
    {
        public const string SnackBarMessage = "SnackBar";

        /// <summary>
        /// Completes once the device has the snack bar; false, as no action has run by then.
        /// </summary>
        public static Task<bool> DisplaySnackBarAsync(this VisualElement visualElement, SnackBarOptions snackBarOptions)
        {
            MessagingCenter.Send(visualElement, SnackBarMessage, snackBarOptions);
            return Task.FromResult(false);
        }
    }
}

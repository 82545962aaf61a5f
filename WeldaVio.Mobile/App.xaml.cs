using WeldaVio.Models;
using WeldaVio.Views;
using WeldaVio.Views.MainPage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Builds the container and applies the saved theme, then opens the welcome page; a
        /// remembered sign-in with a stored token opens the main page and logs in with the token.
        /// </summary>
        public App()
        {
            InitializeComponent();

            IoCContainer.Configure();
            ChangeTheTheme(AppPreferencesManager.GetTheme());

            if (AppPreferencesManager.RememberMe && !string.IsNullOrEmpty(AppPreferencesManager.Token))
            {
                AppPreferencesManager.AutoLogin = true;
                MainPage = new NavigationPage(new MainTabbedPage());
            }
            else
            {
                MainPage = new NavigationPage(new WelcomePage());
            }
        }

        public void ChangeTheTheme(AppTheme theme)
        {
            Resources.MergedDictionaries.Clear();
            // Merged on its own too: the indexer that the code reads colours with does not look
            // into a theme's Source.
            Resources.MergedDictionaries.Add(new DefaultTheme());
            Resources.MergedDictionaries.Add(theme == AppTheme.Dark ? new DarkTheme() : new LightTheme());
        }

        public T GetResourceValue<T>(string key) =>
            Resources.TryGetValue(key, out var value) && value is T result ? result : default;
    }
}

/*
 * Reads and writes the app's persisted settings through Xamarin.Essentials. Plain values such as
 * the theme, username, FCM token and flags go to Preferences, while Token and Password go to
 * SecureStorage. On read, the secure getter moves any value still held under the same key in
 * Preferences into SecureStorage, and the secure setter clears that plain copy, so each secret
 * ends up in one store. Secure access blocks the calling thread on the asynchronous SecureStorage
 * calls. The class also generates random passwords and resolves the stored theme name to an
 * AppTheme.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Essentials;

namespace WeldaVio.Models
{
    public static class AppPreferencesManager
    {
        private const string ThemeKey = "theme_preference";
        private const string UsernameKey = "username_preference";
        private const string TokenKey = "token_preference";
        private const string PasswordKey = "password_preference";
        private const string RememberMeKey = "rememberme_preference";
        private const string BiometricLoginKey = "biometriclogin_preference";

        public static string Theme
        {
            get => Preferences.Get(ThemeKey, DefaultTheme);
            set => Preferences.Set(ThemeKey, value);
        }

        public static string FCMToken
        {
            get => Preferences.Get(FCMKey, string.Empty);
            set => Preferences.Set(FCMKey, value);
        }

        public static string Username
        {
            get => Preferences.Get(UsernameKey, string.Empty);
            set => Preferences.Set(UsernameKey, value);
        }

        public static string Token
        {
            get => GetSecureValue(TokenKey);
            set => SetSecureValue(TokenKey, value);
        }

        public static bool RememberMe
        {
            get => Preferences.Get(RememberMeKey, false);
            set => Preferences.Set(RememberMeKey, value);
        }

        public static bool BiometricLogin
        {
            get => Preferences.Get(BiometricLoginKey, false);
            set => Preferences.Set(BiometricLoginKey, value);
        }

        public static string Password
        {
            get => GetSecureValue(PasswordKey);
            set => SetSecureValue(PasswordKey, value);
        }

        private static string GetSecureValue(string key)
        {
            // Blocks on the async call; SecureStorage yields null when nothing is stored under the
            // key.
            var value = SecureStorage.GetAsync(key).GetAwaiter().GetResult();

            // A value left in Preferences is read, removed and re-saved to SecureStorage unless it
            // is empty, so the next read finds it there.
            if (value == null && Preferences.ContainsKey(key))
            {
                value = Preferences.Get(key, string.Empty);
                Preferences.Remove(key);

                if (!string.IsNullOrEmpty(value))
                    SecureStorage.SetAsync(key, value).GetAwaiter().GetResult();
            }

            // The result is never null: a missing value reads as an empty string.
            return value ?? string.Empty;
        }

        private static void SetSecureValue(string key, string value)
        {
            // The plain copy is removed first so that a later read cannot migrate a stale value
            // back over this one.
            Preferences.Remove(key);

            // Null or empty clears the secure entry instead of storing an empty string.
            if (string.IsNullOrEmpty(value))
                SecureStorage.Remove(key);
            else
                SecureStorage.SetAsync(key, value).GetAwaiter().GetResult();
        }

        public const string LightTheme = "light";
        public const string DarkTheme = "Dark";
        public const string DefaultTheme = "Default";

        public const string FCMKey = "FCMToken";

        public const string Uri = "https://priceapp.example";

        /// <summary>
        /// Held in memory only and not persisted, so it is false again each time the process
        /// starts.
        /// </summary>
        public static bool AutoLogin { get; internal set; }

        /// <summary>
        /// Each character comes from four cryptographic random bytes read as a uint and taken
        /// modulo the 79-character alphabet: a draw of 1000 gives 1000 % 79 = 52, which is '0'. A
        /// length of zero or less returns an empty string.
        /// </summary>
        public static string GenerateRandomPassword(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789!@#$%^&*()_-+=<>?";

            StringBuilder stringBuilder = new StringBuilder();

            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];

                for (int i = 0; i < length; i++)
                {
                    random.GetBytes(buffer);
                    int index = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length);
                    stringBuilder.Append(chars[index]);
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// "Default" follows the system theme through AppInfo.RequestedTheme, and only the exact
        /// string "Dark" gives Dark. "light" and any other stored value, including a differently
        /// cased "dark", give Light.
        /// </summary>
        public static AppTheme GetTheme()
        {
            var theme = Theme;

            if (theme == DefaultTheme)
                return AppInfo.RequestedTheme;

            if (theme == DarkTheme)
            {
                return AppTheme.Dark;
            }

            return AppTheme.Light;
        }
    }
}

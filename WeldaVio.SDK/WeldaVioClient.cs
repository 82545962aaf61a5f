/*
 * Calls the API over HTTP with JSON. Each public method of WeldaVioClient is one call to
 * SendAsync, naming the HTTP method, a path relative to the base URL with its values escaped, and
 * an optional body. SendAsync serializes the body and sends it through the injected HttpClient. It
 * reads the whole answer as text, then either deserializes it into the expected type or throws an
 * ApiException carrying the status and the text.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace WeldaVio.SDK
{
    /// <summary>
    /// In WeldaVioClient each call returns the deserialized answer, or null when a successful
    /// answer has an empty body, and throws ApiException on a failed status.
    /// </summary>
    public interface IWeldaVioClient
    {
        Task<LoginOperationResult> AuthenticateAsync(LoginModel body);

        Task<LoginOperationResult> VerifyOtpAsync(int otp, LoginModel body);

        Task<LoginOperationResult> SilentLoginAsync(string token);

        Task<RegisterResult> RegisterAsync(RegisterModel body);

        Task<OperationResult> ConfirmPhoneNumberAsync(int otp, string userId);

        Task<OperationResult> ResendEmailConfirmationAsync(string userId);

        Task<OperationResult> ResendPhoneConfirmationAsync(string userId);

        Task<ResetPasswordResult> ResetPasswordByEmailAsync(string email);

        Task<ResetPasswordResult> ResetPasswordByPhoneNumberAsync(string phoneNumber);

        Task<OperationResult> ResetPasswordAsync(string userId, int otp, string password);

        Task<OperationResult> UpdateTwoFactorAuthAsync(UpdateTwoFactorRequest body);

        Task<OperationResult> UpdateFcmTokenAsync(string userId, string token);

        Task<OperationResult> DeleteAccountAsync(string userId);

        Task<ICollection<Item>> ItemsAllAsync();

        Task<ICollection<Rate>> RatesAllAsync();

        Task<ICollection<Candle>> ChartCandlesAsync(string from, string to, string timeframe, string symbol, long rateId);

        Task<ICollection<Alert>> AlertsAllAsync(string userId);

        Task<Alert> AlertsPOSTAsync(AddItemAlertDto body);

        Task<Alert> AlertsPUTAsync(long id, UpdateItemAlertDto body);

        Task<OperationResult> AlertsDELETEAsync(string userId, long id);
    }

    /// <summary>
    /// JSON over HTTP against the API at baseUrl; every answer that is not a success throws an
    /// ApiException.
    /// </summary>
    public class WeldaVioClient : IWeldaVioClient
    {
        /// <summary>
        /// Web defaults write camelCase names and match names case-insensitively when reading;
        /// requests, answers and error bodies all use these options.
        /// </summary>
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        public WeldaVioClient(string baseUrl, HttpClient httpClient)
        {
            // Trimming trailing slashes keeps the join in SendAsync to one slash: a base of host/
            // becomes host, and api/items then gives host/api/items. A null baseUrl throws here.
            _baseUrl = baseUrl.TrimEnd('/');
            // Kept as given and never disposed here; its handler, timeout and default headers
            // apply to every call.
            _httpClient = httpClient;
        }

        public Task<LoginOperationResult> AuthenticateAsync(LoginModel body) =>
            SendAsync<LoginOperationResult>(HttpMethod.Post, "api/account/authenticate", body);

        public Task<LoginOperationResult> VerifyOtpAsync(int otp, LoginModel body) =>
            SendAsync<LoginOperationResult>(HttpMethod.Post, $"api/account/verify-otp?otp={otp}", body);

        /// <summary>
        /// The token is wrapped so that the body is a JSON object with a single token property.
        /// </summary>
        public Task<LoginOperationResult> SilentLoginAsync(string token) =>
            SendAsync<LoginOperationResult>(HttpMethod.Post, "api/account/silent-login", new TokenResult { Token = token });

        public Task<RegisterResult> RegisterAsync(RegisterModel body) =>
            SendAsync<RegisterResult>(HttpMethod.Post, "api/account/register", body);

        /// <summary>
        /// No body is passed, so the request carries no content at all.
        /// </summary>
        public Task<OperationResult> ConfirmPhoneNumberAsync(int otp, string userId) =>
            SendAsync<OperationResult>(HttpMethod.Post, $"api/account/{Escape(userId)}/confirm?otp={otp}");

        public Task<OperationResult> ResendEmailConfirmationAsync(string userId) =>
            SendAsync<OperationResult>(HttpMethod.Post, $"api/account/{Escape(userId)}/resend/email");

        public Task<OperationResult> ResendPhoneConfirmationAsync(string userId) =>
            SendAsync<OperationResult>(HttpMethod.Post, $"api/account/{Escape(userId)}/resend/phone");

        public Task<ResetPasswordResult> ResetPasswordByEmailAsync(string email) =>
            SendAsync<ResetPasswordResult>(HttpMethod.Post, $"api/account/reset/email?email={Escape(email)}");

        public Task<ResetPasswordResult> ResetPasswordByPhoneNumberAsync(string phoneNumber) =>
            SendAsync<ResetPasswordResult>(HttpMethod.Post, $"api/account/reset/phone?phoneNumber={Escape(phoneNumber)}");

        /// <summary>
        /// Only Password is set, so the body also carries email as null and rememberMe as false,
        /// because the options keep null properties.
        /// </summary>
        public Task<OperationResult> ResetPasswordAsync(string userId, int otp, string password) =>
            SendAsync<OperationResult>(HttpMethod.Post, $"api/account/{Escape(userId)}/reset?otp={otp}", new LoginModel { Password = password });

        public Task<OperationResult> UpdateTwoFactorAuthAsync(UpdateTwoFactorRequest body) =>
            SendAsync<OperationResult>(HttpMethod.Put, "api/account/two-factor", body);

        public Task<OperationResult> UpdateFcmTokenAsync(string userId, string token) =>
            SendAsync<OperationResult>(HttpMethod.Put, $"api/account/{Escape(userId)}/fcm-token", new TokenResult { Token = token });

        public Task<OperationResult> DeleteAccountAsync(string userId) =>
            SendAsync<OperationResult>(HttpMethod.Delete, $"api/account/{Escape(userId)}");

        public Task<ICollection<Item>> ItemsAllAsync() =>
            SendAsync<ICollection<Item>>(HttpMethod.Get, "api/items");

        public Task<ICollection<Rate>> RatesAllAsync() =>
            SendAsync<ICollection<Rate>>(HttpMethod.Get, "api/rates");

        /// <summary>
        /// The three text values go out as the caller formats them, only escaped; rateId is written
        /// as a plain number.
        /// </summary>
        public Task<ICollection<Candle>> ChartCandlesAsync(string from, string to, string timeframe, string symbol, long rateId) =>
            SendAsync<ICollection<Candle>>(HttpMethod.Get,
                $"api/chart/candles?from={Escape(from)}&to={Escape(to)}&timeframe={Escape(timeframe)}&symbol={Escape(symbol)}&rateId={rateId}");

        public Task<ICollection<Alert>> AlertsAllAsync(string userId) =>
            SendAsync<ICollection<Alert>>(HttpMethod.Get, $"api/alerts/{Escape(userId)}");

        public Task<Alert> AlertsPOSTAsync(AddItemAlertDto body) =>
            SendAsync<Alert>(HttpMethod.Post, "api/alerts", body);

        public Task<Alert> AlertsPUTAsync(long id, UpdateItemAlertDto body) =>
            SendAsync<Alert>(HttpMethod.Put, $"api/alerts/{id}", body);

        public Task<OperationResult> AlertsDELETEAsync(string userId, long id) =>
            SendAsync<OperationResult>(HttpMethod.Delete, $"api/alerts/{Escape(userId)}/{id}");

        /// <summary>
        /// Percent-encodes everything outside the unreserved characters, so "a b/c" becomes
        /// "a%20b%2Fc". Null becomes empty, so a null userId in ConfirmPhoneNumberAsync yields
        /// api/account//confirm.
        /// </summary>
        private static string Escape(string value) => Uri.EscapeDataString(value ?? string.Empty);

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body = null)
        {
            // The request is disposed when the call ends; its URL is the trimmed base, one slash,
            // then the path.
            using (var request = new HttpRequestMessage(method, _baseUrl + "/" + path))
            {
                if (body != null)
                    request.Content = new StringContent(JsonSerializer.Serialize(body, body.GetType(), JsonOptions), Encoding.UTF8, "application/json");

                // ConfigureAwait(false) lets the rest of the method continue without resuming on
                // the caller's UI context.
                using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    // The body is read before the status is checked so that the failure branch can
                    // attach the raw text; a null Content counts as empty.
                    var text = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var status = (int)response.StatusCode;

                    if (response.IsSuccessStatusCode)
                        return string.IsNullOrEmpty(text) ? default : JsonSerializer.Deserialize<T>(text, JsonOptions);

                    var message = $"The HTTP status code of the response was not expected ({status}).";
                    OperationResult result = null;
                    try
                    {
                        // Error bodies that are not JSON, such as an empty string or an HTML page,
                        // throw JsonException, which is swallowed and leaves result null.
                        result = JsonSerializer.Deserialize<OperationResult>(text, JsonOptions);
                    }
                    catch (JsonException)
                    {
                    }

                    // For example, a 400 answer whose JSON has a message field ends here with the
                    // parsed result attached; a JSON error body without a message falls through.
                    if (result?.Message != null)
                        throw new ApiException<OperationResult>(message, status, text, result);

                    // Any other failure, including a body of JSON null, surfaces with only the
                    // status and the raw text.
                    throw new ApiException(message, status, text);
                }
            }
        }
    }
}

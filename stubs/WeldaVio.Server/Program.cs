// Stand-in for the WeldaVio backend: the REST API behind WeldaVio.SDK's client, the SignalR hub
// /updateshub that pushes prices and alert events, and the RSS news feed (news.xml, gzipped when
// asked). Start it with --urls http://127.0.0.1:PORT; POST /api/feed takes a quote
// {"symbol","bid","ask"}.
using Microsoft.AspNetCore.SignalR;
using WeldaVio.SDK;
using WeldaVio.Server;

public class UpdatesHub : Hub
{
}

public record Quote(string Symbol, double Bid, double Ask);

public partial class Program
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSignalR();
        builder.Services.AddResponseCompression(o => o.MimeTypes = new[] { "application/rss+xml" });
        builder.Services.AddSingleton(Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));

        var app = builder.Build();
        app.UseResponseCompression();
        app.MapHub<UpdatesHub>("/updateshub");
        MapAccount(app);
        MapMarket(app);
        return app;
    }

    static IResult Fail(int status, string message) =>
        Results.Json(new OperationResult { IsSucceeded = false, Message = message }, statusCode: status);

    static IResult Done(string message) => Results.Ok(new OperationResult { IsSucceeded = true, Message = message });

    /// <summary>
    /// The answer of a sign-in: the user, and the token given or a new one.
    /// </summary>
    static IResult SignedIn(Store store, User user, string token = null) => Results.Ok(new LoginOperationResult
    {
        IsSucceeded = true,
        Message = "Signed in",
        User = user.ToDto(),
        TokenResult = new TokenResult { Token = token ?? store.NewToken(user) },
        RequiresTwoFactor = false,
    });

    static void MapAccount(WebApplication app)
    {
        var api = app.MapGroup("/api/account");

        api.MapPost("/register", (RegisterModel model, Store store) =>
        {
            lock (store.Gate)
            {
                if (string.IsNullOrWhiteSpace(model.Email) || string.IsNullOrEmpty(model.Password))
                    return Fail(400, "E-mail and password are required");
                if (model.Password != model.ConfirmPassword)
                    return Fail(400, "The passwords do not match");
                if (store.FindByEmail(model.Email) != null)
                    return Fail(409, "This e-mail is already registered");
                var user = new User
                {
                    FullName = model.FullName, Email = model.Email.Trim(), Country = model.Country,
                    PhoneNumber = model.PhoneNumber, Password = model.Password,
                };
                store.Users.Add(user);
                var otpRequired = !string.IsNullOrWhiteSpace(user.PhoneNumber);
                if (otpRequired)
                    store.SendCode(user, bySms: true);
                else
                    user.Confirmed = true;
                return Results.Ok(new RegisterResult { UserId = user.Id, OtpRequired = otpRequired });
            }
        });

        api.MapPost("/{userId}/confirm", (string userId, int otp, Store store) =>
        {
            lock (store.Gate)
            {
                var user = store.Users.FirstOrDefault(u => u.Id == userId);
                if (user == null || !store.TakeCode(user, otp))
                    return Fail(400, "The code is not valid");
                user.Confirmed = true;
                return Done("The account is confirmed");
            }
        });

        api.MapPost("/{userId}/resend/{channel}", (string userId, string channel, Store store) =>
        {
            lock (store.Gate)
            {
                var user = store.Users.FirstOrDefault(u => u.Id == userId);
                if (user == null)
                    return Fail(404, "No such account");
                store.SendCode(user, bySms: channel == "phone");
                return Done("A new code was sent");
            }
        });

        api.MapPost("/authenticate", (LoginModel model, Store store) =>
        {
            lock (store.Gate)
            {
                var user = store.FindByEmail(model.Email);
                if (user == null || user.Password != model.Password)
                    return Fail(401, "Invalid e-mail or password");
                if (!user.Confirmed)
                    return Fail(403, "The account is not confirmed yet");
                if (!user.TwoFactorEnabled)
                    return SignedIn(store, user);
                store.SendCode(user, bySms: false);
                return Results.Ok(new LoginOperationResult
                {
                    IsSucceeded = true, RequiresTwoFactor = true, Message = $"A code was sent to {user.Email}",
                });
            }
        });

        api.MapPost("/verify-otp", (int otp, LoginModel model, Store store) =>
        {
            lock (store.Gate)
            {
                var user = store.FindByEmail(model.Email);
                if (user == null || user.Password != model.Password || !store.TakeCode(user, otp))
                    return Fail(401, "The code is not valid");
                return SignedIn(store, user);
            }
        });

        api.MapPost("/silent-login", (TokenResult body, Store store) =>
        {
            lock (store.Gate)
            {
                if (body.Token == null || !store.Tokens.TryGetValue(body.Token, out var user))
                    return Fail(401, "The session has expired, please sign in again");
                return SignedIn(store, user, body.Token);
            }
        });

        api.MapPost("/reset/{channel}", (string channel, string email, string phoneNumber, Store store) =>
        {
            lock (store.Gate)
            {
                var bySms = channel == "phone";
                var user = bySms ? store.FindByPhone(phoneNumber) : store.FindByEmail(email);
                if (user == null)
                    return Fail(404, bySms ? "No account uses this phone number" : "No account uses this e-mail");
                store.SendCode(user, bySms);
                return Results.Ok(new ResetPasswordResult { UserId = user.Id });
            }
        });

        api.MapPost("/{userId}/reset", (string userId, int otp, LoginModel body, Store store) =>
        {
            lock (store.Gate)
            {
                var user = store.Users.FirstOrDefault(u => u.Id == userId);
                if (user == null || !store.TakeCode(user, otp))
                    return Fail(400, "The code is not valid");
                if ((body.Password ?? "").Length < 8)
                    return Fail(400, "The password needs at least 8 characters");
                user.Password = body.Password;
                store.DropTokens(user);
                return Done("The password has been reset");
            }
        });

        api.MapPut("/two-factor", (UpdateTwoFactorRequest request, Store store) =>
        {
            lock (store.Gate)
            {
                var user = store.Users.FirstOrDefault(u => u.Id == request.UserId);
                if (user == null)
                    return Fail(404, "No such account");
                user.TwoFactorEnabled = request.EnableTwoFactor;
                return Done(request.EnableTwoFactor ? "Two-factor authentication is on" : "Two-factor authentication is off");
            }
        });

        api.MapPut("/{userId}/fcm-token", (string userId, TokenResult body, Store store) =>
        {
            lock (store.Gate)
            {
                var user = store.Users.FirstOrDefault(u => u.Id == userId);
                if (user == null)
                    return Fail(404, "No such account");
                user.FcmToken = body.Token;
                return Done("The push token is saved");
            }
        });

        api.MapDelete("/{userId}", (string userId, Store store) =>
        {
            lock (store.Gate)
            {
                var user = store.Users.FirstOrDefault(u => u.Id == userId);
                if (user == null)
                    return Fail(404, "No such account");
                store.Users.Remove(user);
                store.Alerts.RemoveAll(a => a.UserId == userId);
                store.DropTokens(user);
                return Done("The account is deleted");
            }
        });
    }

    static void MapMarket(WebApplication app)
    {
        app.MapGet("/api/items", (Store store) => { lock (store.Gate) return Results.Ok(store.Items.ToList()); });

        app.MapGet("/api/rates", (Store store) => { lock (store.Gate) return Results.Ok(store.Rates.ToList()); });

        app.MapGet("/api/chart/candles", (DateTimeOffset from, DateTimeOffset to, string timeframe, string symbol, long rateId, Store store) =>
        {
            lock (store.Gate)
            {
                var item = store.Items.FirstOrDefault(i => i.Name == symbol);
                var rate = store.Rates.FirstOrDefault(r => r.Id == rateId);
                if (item == null || rate == null)
                    return Fail(404, "No such symbol or rate");
                if (timeframe != "1m")
                    return Fail(400, "Only one-minute candles (1m) are kept");
                return Results.Ok(store.CandlesOf(item, from, to, rate).ToList());
            }
        });

        app.MapPost("/api/feed", async (Quote quote, Store store, IHubContext<UpdatesHub> hub) =>
        {
            Item item;
            List<Alert> hits;
            lock (store.Gate)
            {
                item = store.Items.FirstOrDefault(i => i.Name == quote.Symbol);
                if (item == null)
                {
                    item = new Item { Id = store.Items.Max(i => i.Id) + 1, Name = quote.Symbol, Description = quote.Symbol, Digits = 2, High = quote.Bid, Low = quote.Bid };
                    store.Items.Add(item);
                }
                var now = DateTimeOffset.UtcNow;
                store.Quote(item, quote.Bid, quote.Ask, now);
                hits = store.HitAlerts(item, now);
            }
            await hub.Clients.All.SendAsync("ReceivePriceUpdate", item);
            foreach (var alert in hits)
                await hub.Clients.All.SendAsync("AlertHit", alert);
            return Results.Ok(item);
        });

        app.MapGet("/api/alerts/{userId}", (string userId, Store store) =>
        {
            lock (store.Gate)
                return Results.Ok(store.Alerts.Where(a => a.UserId == userId).ToList());
        });

        app.MapPost("/api/alerts", async (AddItemAlertDto dto, Store store, IHubContext<UpdatesHub> hub) =>
        {
            Alert alert;
            lock (store.Gate)
            {
                if (store.Users.All(u => u.Id != dto.UserId) || store.Items.All(i => i.Id != dto.ItemId) || store.Rates.All(r => r.Id != dto.RateId))
                    return Fail(400, "Unknown user, symbol or rate");
                alert = store.AddAlert(dto);
            }
            await hub.Clients.All.SendAsync("NewAlert", alert);
            return Results.Ok(alert);
        });

        app.MapPut("/api/alerts/{id}", async (long id, UpdateItemAlertDto dto, Store store, IHubContext<UpdatesHub> hub) =>
        {
            Alert alert;
            lock (store.Gate)
            {
                alert = store.Alerts.FirstOrDefault(a => a.Id == id && a.UserId == dto.UserId);
                if (alert == null)
                    return Fail(404, "No such alert");
                Store.Apply(alert, dto);
            }
            await hub.Clients.All.SendAsync("UpdateAlert", alert);
            return Results.Ok(alert);
        });

        app.MapDelete("/api/alerts/{userId}/{id}", async (string userId, long id, Store store, IHubContext<UpdatesHub> hub) =>
        {
            Alert alert;
            lock (store.Gate)
            {
                alert = store.Alerts.FirstOrDefault(a => a.Id == id && a.UserId == userId);
                if (alert == null)
                    return Fail(404, "No such alert");
                store.Alerts.Remove(alert);
            }
            await hub.Clients.All.SendAsync("DeleteAlert", alert);
            return Done("The alert is deleted");
        });

        app.MapGet("/news/rss", () => Results.File(Path.Combine(AppContext.BaseDirectory, "news.xml"), "application/rss+xml"));
    }
}

// Stand-in for the WeldaVio backend's data: accounts, sign-in tokens and one-time codes, items and
// rates from seed.json with per-rate prices, one-minute candles and price alerts, all in memory.
// The codes are written to the console: that is the SMS and e-mail stand-in.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using PhoneNumbers;
using WeldaVio.SDK;

namespace WeldaVio.Server;

public class User
{
    public string Id { get; } = Guid.NewGuid().ToString("N");
    public string FullName { get; set; }
    public string Email { get; set; }
    public string Country { get; set; }
    public string PhoneNumber { get; set; }
    public string Password { get; set; }
    public bool Confirmed { get; set; }
    public bool TwoFactorEnabled { get; set; }
    public int? Code { get; set; }
    public string FcmToken { get; set; }

    public ApplicationUserDto ToDto() => new() { Id = Id, TwoFactorEnabled = TwoFactorEnabled };
}

public class Store
{
    public object Gate { get; } = new();
    public List<User> Users { get; } = new();
    public Dictionary<string, User> Tokens { get; } = new();
    public List<Rate> Rates { get; } = new();
    public List<Item> Items { get; } = new();
    public Dictionary<long, List<Candle>> Candles { get; } = new();
    public List<Alert> Alerts { get; } = new();
    long nextAlertId;

    record Seed(List<Rate> Rates, List<Item> Items);

    public static Store Load(string seedFile)
    {
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedFile), WeldaVioClient.JsonOptions);
        var store = new Store();
        store.Rates.AddRange(seed.Rates);
        foreach (var item in seed.Items)
        {
            item.High = item.Low = item.Bid;
            store.Items.Add(item);
            store.Quote(item, item.Bid, item.Ask, DateTimeOffset.UtcNow);
        }
        return store;
    }

    public User FindByEmail(string email) =>
        Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

    public User FindByPhone(string phoneNumber) =>
        Users.FirstOrDefault(u => Digits(u.PhoneNumber) != "" && SameNumber(u, phoneNumber));

    // A country's English name, as sign-up sends it, to its two-letter region.
    static readonly Dictionary<string, string> RegionsByName = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
        .Select(c => new RegionInfo(c.Name)).DistinctBy(r => r.EnglishName).ToDictionary(r => r.EnglishName, r => r.TwoLetterISORegionName);

    /// <summary>
    /// The number given is the one the account registered, in international form or in the
    /// national form of the country it registered with.
    /// </summary>
    static bool SameNumber(User user, string phoneNumber)
    {
        var region = RegionsByName.GetValueOrDefault(user.Country ?? "", "ZZ");
        var phones = PhoneNumberUtil.GetInstance();
        try
        {
            var registered = phones.Parse(user.PhoneNumber, region);
            var given = phones.Parse(phoneNumber, region);
            return registered.CountryCode == given.CountryCode && registered.NationalNumber == given.NationalNumber;
        }
        catch (NumberParseException)
        {
            return Digits(user.PhoneNumber) == Digits(phoneNumber);
        }
    }

    static string Digits(string text) => new((text ?? "").Where(char.IsDigit).ToArray());

    public void SendCode(User user, bool bySms)
    {
        user.Code = RandomNumberGenerator.GetInt32(1000, 10000);
        Console.WriteLine(bySms
            ? $"[sms to {user.PhoneNumber}] Your WeldaVio code is {user.Code}"
            : $"[e-mail to {user.Email}] Your WeldaVio code is {user.Code}");
    }

    public bool TakeCode(User user, int code)
    {
        if (user.Code != code)
            return false;
        user.Code = null;
        return true;
    }

    public string NewToken(User user)
    {
        var token = System.Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        Tokens[token] = user;
        return token;
    }

    public void DropTokens(User user)
    {
        foreach (var token in Tokens.Where(t => t.Value == user).Select(t => t.Key).ToList())
            Tokens.Remove(token);
    }

    public static double Factor(Rate rate) => rate.IsMultiply ? rate.ExchangeRate : 1 / rate.ExchangeRate;

    static decimal Convert(double price, Rate rate, int digits) => Math.Round((decimal)(price * Factor(rate)), digits);

    /// <summary>
    /// Takes a new quote: prices, high and low, last quote time, every rate's price and the
    /// current one-minute candle (of the bid).
    /// </summary>
    public void Quote(Item item, double bid, double ask, DateTimeOffset time)
    {
        item.Bid = bid;
        item.Ask = ask;
        item.High = Math.Max(item.High, bid);
        item.Low = Math.Min(item.Low, bid);
        item.LastQuoteTime = time;
        item.Prices = Rates.Select(rate => new Price
        {
            RateId = rate.Id,
            Bid = Convert(bid, rate, item.Digits),
            Ask = Convert(ask, rate, item.Digits),
            High = Convert(item.High, rate, item.Digits),
            Low = Convert(item.Low, rate, item.Digits),
        }).ToList();

        var minute = new DateTimeOffset(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, TimeSpan.Zero);
        if (!Candles.TryGetValue(item.Id, out var candles))
            Candles[item.Id] = candles = new List<Candle>();
        var candle = candles.LastOrDefault();
        if (candle?.Time != minute)
            candles.Add(candle = new Candle { Time = minute, Open = bid, High = bid, Low = bid });
        candle.High = Math.Max(candle.High, bid);
        candle.Low = Math.Min(candle.Low, bid);
        candle.Close = bid;
    }

    public IEnumerable<Candle> CandlesOf(Item item, DateTimeOffset from, DateTimeOffset to, Rate rate) =>
        (Candles.TryGetValue(item.Id, out var candles) ? candles : new List<Candle>())
            .Where(c => c.Time >= from && c.Time <= to)
            .Select(c => new Candle
            {
                Time = c.Time,
                Open = (double)Convert(c.Open, rate, item.Digits),
                High = (double)Convert(c.High, rate, item.Digits),
                Low = (double)Convert(c.Low, rate, item.Digits),
                Close = (double)Convert(c.Close, rate, item.Digits),
            });

    public Alert AddAlert(AddItemAlertDto dto)
    {
        var alert = new Alert { Id = ++nextAlertId };
        Apply(alert, dto);
        Alerts.Add(alert);
        return alert;
    }

    public static void Apply(Alert alert, AddItemAlertDto dto)
    {
        alert.UserId = dto.UserId;
        alert.ItemId = dto.ItemId;
        alert.RateId = dto.RateId;
        alert.Type = dto.Type;
        alert.Threshold = dto.Threshold;
        alert.IsActive = dto.IsActive;
        alert.Message = dto.Message;
        alert.TriggeredAt = dto.IsActive ? null : alert.TriggeredAt;
    }

    /// <summary>
    /// The active alerts of the item whose condition the item's price in the alert's rate now
    /// meets; each is marked hit.
    /// </summary>
    public List<Alert> HitAlerts(Item item, DateTimeOffset time)
    {
        var hits = new List<Alert>();
        foreach (var alert in Alerts.Where(a => a.ItemId == item.Id && a.IsActive))
        {
            var price = item.Prices.FirstOrDefault(p => p.RateId == alert.RateId);
            if (price == null)
                continue;
            var threshold = (decimal)alert.Threshold;
            var hit = alert.Type switch
            {
                AlertType._0 => price.Ask > threshold,
                AlertType._1 => price.Ask < threshold,
                AlertType._2 => price.Bid > threshold,
                _ => price.Bid < threshold,
            };
            if (!hit)
                continue;
            alert.IsActive = false;
            alert.TriggeredAt = time;
            hits.Add(alert);
        }
        return hits;
    }
}

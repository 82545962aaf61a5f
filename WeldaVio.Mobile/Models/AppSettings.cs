using System;

namespace WeldaVio.Models;

/// <summary>
/// The outside hosts the app talks to; each environment variable, when set, points it elsewhere.
/// </summary>
public static class AppSettings
{
    public static string ApiUrl => Get("WELDAVIO_API_URL", "https://quotes.example");

    public static string HubUrl => Get("WELDAVIO_HUB_URL", "https://prices.example/updateshub");

    public static string NewsUrl => Get("WELDAVIO_NEWS_URL", "https://news.kitco.com/rss/kitconewsfeed.xml");

    private static string Get(string variable, string defaultValue) =>
        Environment.GetEnvironmentVariable(variable) ?? defaultValue;
}

/*
 * Holds one quoted instrument for the UI: live bid, ask, high and low, a cache of prices per rate,
 * and three chart series filled from one candle download. The constructor and RefreshPrices copy
 * an Item's prices into the cache, then UpdateConvertedPrice formats the entry for the selected
 * rate and colors ask and bid by their move since the last update. ChangeRate resets that
 * comparison and rebuilds the converted candles from FinancialData, so it relies on
 * RunChartCandleTask having filled FinancialData first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using WeldaVio.SDK;
using Syncfusion.SfChart.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WeldaVio.Models;

public class Symbol : INotifyPropertyChanged
{
    /// <summary>
    /// Maps a rate id to the Price for that rate. UpdateConvertedPrice reads from it and
    /// RefreshPrices merges into it.
    /// </summary>
    ConcurrentDictionary<long, Price> _priceCache;
    public long Id { get; set; }
    string name;
    public string Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }
    decimal bid;
    public decimal Ask
    {
        get => ask;
        set => SetProperty(ref ask, value);
    }
    decimal ask;
    public decimal Bid
    {
        get => bid;
        set => SetProperty(ref bid, value);
    }
    decimal high;
    public decimal High
    {
        get => high;
        set => SetProperty(ref high, value);
    }
    decimal low;
    public decimal Low
    {
        get => low;
        set => SetProperty(ref low, value);
    }
    int digits;
    public int Digits
    {
        get => digits;
        set => SetProperty(ref digits, value);
    }
    string lastQuoteTime;
    public string LastQuoteTime
    {
        get => lastQuoteTime;
        set => SetProperty(ref lastQuoteTime, value);
    }
    string description;
    public string Description
    {
        get => description;
        set => SetProperty(ref description, value);
    }

    string convertedAskPrice;
    public string ConvertedAskPrice
    {
        get => convertedAskPrice;
        set => SetProperty(ref convertedAskPrice, value);
    }
    string convertedBidPrice;
    public string ConvertedBidPrice
    {
        get => convertedBidPrice;
        set => SetProperty(ref convertedBidPrice, value);
    }

    string convertedHighPrice;
    public string ConvertedHighPrice
    {
        get => convertedHighPrice;
        set => SetProperty(ref convertedHighPrice, value);
    }

    string convertedlowPrice;

    public string ConvertedLowPrice
    {
        get => convertedlowPrice;
        set => SetProperty(ref convertedlowPrice, value);
    }

    /// <summary>
    /// The initializer reads Application.Current.Resources, so a Symbol can only be built once the
    /// application and its OnBackground color resource exist.
    /// </summary>
    Color changeAskColor = (Color)Application.Current.Resources["OnBackground"];
    public Color ChangeAskColor
    {
        get => changeAskColor;
        set => SetProperty(ref changeAskColor, value);
    }

    Color changeBidColor = (Color)Application.Current.Resources["OnBackground"];
    public Color ChangeBidColor
    {
        get => changeBidColor;
        set => SetProperty(ref changeBidColor, value);
    }

    public ConcurrentDictionary<long, Price> PriceCache
    {
        get => _priceCache;
        set => SetProperty(ref _priceCache, value);
    }
    double dataMinimum;
    public double DataMinimum
    {
        get => dataMinimum;
        set => SetProperty(ref dataMinimum, value);
    }

    ObservableCollection<Model> simpleChartData;
    public ObservableCollection<Model> SimpleChartData
    {
        get => simpleChartData;
        set => SetProperty(ref simpleChartData, value);
    }

    ObservableCollection<ChartDataPoint> convertedFinancialData;
    public ObservableCollection<ChartDataPoint> ConvertedFinancialData
    {
        get => convertedFinancialData;
        set => SetProperty(ref convertedFinancialData, value);
    }

    ObservableCollection<ChartDataPoint> financialData;
    public ObservableCollection<ChartDataPoint> FinancialData
    {
        get => financialData;
        set => SetProperty(ref financialData, value);
    }

    /// <summary>
    /// These hold the last ask and bid passed to the color updaters. Zero means there is no
    /// previous value, so the next update sets a baseline without recoloring.
    /// </summary>
    decimal oldConvertedAskPrice;
    decimal oldConvertedBidPrice;

    /// <summary>
    /// UpdateConvertedPrice runs last because it reads the cache just filled and the digits field.
    /// If item.Prices repeats a rate id, TryAdd keeps the first entry. The previous prices are
    /// still zero on this call, so both colors stay OnBackground.
    /// </summary>
    public Symbol(Item item, long rateId)
    {
        PriceCache = new ConcurrentDictionary<long, Price>();
        SimpleChartData = new ObservableCollection<Model>();
        FinancialData = new ObservableCollection<ChartDataPoint>();
        ConvertedFinancialData = new ObservableCollection<ChartDataPoint>();

        Name = item.Name;
        Id = item.Id;
        Description = item.Description;
        Digits = item.Digits;
        Ask = (decimal)item.Ask;
        Bid = (decimal)item.Bid;
        High = (decimal)item.High;
        Low = (decimal)item.Low;
        LastQuoteTime = item.LastQuoteTime.ToString();

        foreach (var price in item.Prices)
        {
            PriceCache.TryAdd(price.RateId, price);
        }
        UpdateConvertedPrice(rateId);
    }

    /// <summary>
    /// Fetches one-minute candles for Name and appends them to the three chart series on the main
    /// thread, without clearing earlier points. The method returns before the download finishes.
    /// Any exception is caught, and the series keep whatever was added before it.
    /// </summary>
    public void RunChartCandleTask(IWeldaVioClient weldaVioClient)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                // Picks a longer lookback on Sunday and Monday, and a two-day lookback on
                // Saturday, so the window still reaches trading hours. Every check reads UTC.
                var from = DateTime.UtcNow.DayOfWeek == DayOfWeek.Sunday ? DateTime.UtcNow.AddDays(-4) :
                           DateTime.UtcNow.DayOfWeek == DayOfWeek.Monday ? DateTime.UtcNow.AddDays(-4) :
                           DateTime.UtcNow.DayOfWeek == DayOfWeek.Saturday ? DateTime.UtcNow.AddDays(-2) : DateTime.UtcNow.AddDays(-1);

                var to = DateTime.UtcNow;

                // Both bounds are formatted with a literal Z, which matches the UTC values they
                // come from.
                var fromTimeISOFormat = from.ToString("yyyy-MM-ddTHH:mm:ssZ");
                var toTimeISOFormat = to.ToString("yyyy-MM-ddTHH:mm:ssZ");
                var candleSeries = await weldaVioClient.ChartCandlesAsync(fromTimeISOFormat, toTimeISOFormat, "1m", Name, 1);
                // Starts at double.MaxValue so the first close becomes the minimum. If no candles
                // arrive, DataMinimum is set to double.MaxValue.
                var dataMinimum = double.MaxValue;

                int totalCount = candleSeries.Count();
                // Keeps only the newest 500 candles. With 620 returned, 120 are skipped; with 300
                // returned, none are skipped and Take(500) yields all 300.
                int skipCount = Math.Max(0, totalCount - 500);

                // Index restarts at 1 for the kept candles, so SimpleChartData gets x values 1 to
                // n. FinancialData and ConvertedFinancialData start as identical copies.
                foreach (var c in candleSeries.Skip(skipCount).Take(500).Select((c, i) => new { Candle = c, Index = i + 1 }))
                {
                    FinancialData.Add(new ChartDataPoint(c.Candle.Time.DateTime, c.Candle.Open, c.Candle.High, c.Candle.Low, c.Candle.Close));
                    ConvertedFinancialData.Add(new ChartDataPoint(c.Candle.Time.DateTime, c.Candle.Open, c.Candle.High, c.Candle.Low, c.Candle.Close));
                    var chartModel = new Model(c.Index, c.Candle.Close);
                    SimpleChartData.Add(chartModel);
                    dataMinimum = Math.Min(dataMinimum, chartModel.Value);
                }
                DataMinimum = dataMinimum;
            }
            catch (Exception)
            {
            }
        });
    }

    /// <summary>
    /// Merges the item's prices per rate into the cache, then replaces the headline values and
    /// reformats the prices for rateId.
    /// </summary>
    public void RefreshPrices(Item item, long rateId)
    {
        //update our price cache
        foreach (var price in item.Prices)
        {
            // An existing Price object is updated in place rather than replaced, so any reference
            // already held to that entry sees the new values. A new rate id is added with the
            // incoming object.
            _priceCache.AddOrUpdate(price.RateId, price, (key, existingPrice) =>
            {
                existingPrice.Bid = price.Bid;
                existingPrice.Ask = price.Ask;
                existingPrice.High = price.High;
                existingPrice.Low = price.Low;
                return existingPrice;
            });
        }

        //update the UI
        Bid = (decimal)item.Bid;
        Ask = (decimal)item.Ask;
        High = (decimal)item.High;
        Low = (decimal)item.Low;
        Name = item.Name;
        LastQuoteTime = item.LastQuoteTime.ToString();
        Description = item.Description;
        Digits = item.Digits;

        UpdateConvertedPrice(rateId);
    }

    /// <summary>
    /// Zeroing the previous ask and bid stops a switch of rate from being colored as a price move.
    /// The first converted price under the new rate only sets the baseline.
    /// </summary>
    public void ChangeRate(Rate rate)
    {
        oldConvertedAskPrice = 0;
        oldConvertedBidPrice = 0;
        UpdateConvertedPrice(rate.Id);
        UpdateChartPrices(rate);
    }

    public void UpdateChartPrices(Rate rate)
    {
        // A null rate or a zero exchange rate leaves ConvertedFinancialData untouched, which also
        // keeps the division below from dividing by zero.
        if (rate == null) return;
        if (rate.ExchangeRate == 0) return;
        
        ConvertedFinancialData.Clear();

        foreach (var item in FinancialData)
        {
            // IsMultiply picks the direction. With ExchangeRate 4, a candle open of 1.25 becomes 5
            // when multiplying and 0.3125 when dividing, before rounding to Digits places.
            double rateMultiplier = rate.IsMultiply ? rate.ExchangeRate : 1 / rate.ExchangeRate;

            // The candle time is kept as is, and only the four prices are converted.
            var xValue = item.XValue;
            double open = Math.Round(item.Open * rateMultiplier, Digits);
            double high = Math.Round(item.High * rateMultiplier, Digits);
            double low = Math.Round(item.Low * rateMultiplier, Digits);
            double close = Math.Round(item.Close * rateMultiplier, Digits);

            ConvertedFinancialData.Add(new ChartDataPoint(xValue, open, high, low, close));
        }

    }

    /// <summary>
    /// A rise turns the ask green and a fall turns it red, while an equal value keeps the current
    /// color. For example, 1.1000 followed by 1.1002 turns green, and a second 1.1002 stays green.
    /// </summary>
    void UpdateAskColor(decimal value)
    {
        if (oldConvertedAskPrice != 0)
        {
            if (value > oldConvertedAskPrice)
                ChangeAskColor = (Color)Application.Current.Resources["GreenMWColor"];

            else if (value < oldConvertedAskPrice)
                ChangeAskColor = (Color)Application.Current.Resources["RedMWColor"];
        }

        oldConvertedAskPrice = value;
    }
    /// <summary>
    /// Applies the same rule as the ask color, tracked with its own previous value.
    /// </summary>
    void UpdateBidColor(decimal value)
    {
        if (oldConvertedBidPrice != 0)
        {
            if (value > oldConvertedBidPrice)
                ChangeBidColor = (Color)Application.Current.Resources["GreenMWColor"];

            else if (value < oldConvertedBidPrice)
                ChangeBidColor = (Color)Application.Current.Resources["RedMWColor"];
        }
        oldConvertedBidPrice = value;
    }
    /// <summary>
    /// Nothing changes when the cache is empty or has no entry for rateId, so the formatted strings
    /// and colors keep their last values.
    /// </summary>
    void UpdateConvertedPrice(long rateId)
    {
        if (_priceCache.Count == 0) return;

        if (!_priceCache.TryGetValue(rateId, out var price) || price == null)
            return;

        decimal ask = price.Ask;
        decimal bid = price.Bid;
        decimal high = price.High;
        decimal low = price.Low;

        // Formats with N and the digits count, using the current culture's separators. With digits
        // 4 and comma grouping, 1234.5 becomes 1,234.5000.
        ConvertedAskPrice = ask.ToString($"N{digits}");
        ConvertedBidPrice = bid.ToString($"N{digits}");
        ConvertedHighPrice = high.ToString($"N{digits}");
        ConvertedLowPrice = low.ToString($"N{digits}");

        // Colors are compared against the previous ask and bid only after the new strings are set.
        UpdateAskColor(ask);
        UpdateBidColor(bid);
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Default equality decides whether anything changed. Assigning an equal decimal or the same
    /// collection instance raises nothing, while a new collection instance always raises
    /// PropertyChanged.
    /// </summary>
    protected bool SetProperty<T>(ref T backingStore, T value,
        [CallerMemberName] string propertyName = "",
        bool raisePropertyChanged = true)
    {
        if (EqualityComparer<T>.Default.Equals(backingStore, value))
            return false;

        backingStore = value;
        if (raisePropertyChanged)
            OnPropertyChanged(propertyName);

        return true;
    }
    #endregion
}

/// <summary>
/// Holds one point for the simple line chart: Index is the candle's 1-based position and Value is
/// its close.
/// </summary>
public class Model
{

    public Model(double xIndex, double yValue)
    {

        this.Index = xIndex;

        this.Value = yValue;
    }

    // X Value of the Data point.
    public double Index { get; set; }

    // Y Value of the Data point.
    public double Value { get; set; }
}

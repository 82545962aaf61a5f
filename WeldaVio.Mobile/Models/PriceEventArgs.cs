/*
 * Carries one instrument's name with its bid and ask prices as read-only event data.
 */
using System;

namespace WeldaVio.Models;

public class PriceEventArgs : EventArgs
{
    public string Name { get; }
    public decimal BidPrice { get; }
    public decimal AskPrice { get; }

    public PriceEventArgs(string name, decimal bidPrice, decimal askPrice)
    {
        Name = name;
        BidPrice = bidPrice;
        AskPrice = askPrice;
    }
}

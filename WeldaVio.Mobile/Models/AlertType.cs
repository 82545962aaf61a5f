namespace WeldaVio.Models;

/// <summary>
/// Same order as SDK.AlertType (_0.._3) and the alert condition lists.
/// </summary>
public enum AlertType
{
    AskPriceAbove,
    AskPriceBelow,
    BidPriceAbove,
    BidPriceBelow
}

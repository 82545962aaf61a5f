/*
 * Holds one parsed feed entry, and Date renders PubDate as day/month/year with 24-hour time.
 */
using System;

namespace WeldaVio.Models;
public class RssFeedItem
{
    string date;

    public string Title { get; set; }
    public string Description { get; set; }
    public string Link { get; set; }
    public DateTime PubDate { get; set; }
    public string Date => PubDate.ToString("dd/MM/yyyy HH:mm");
}

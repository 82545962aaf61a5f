// Stand-in for the phone: starts the app and takes one command a line (see Phone.DoAsync, plus
// quit); after each command it prints the shown page. Point the app at a server with
// WELDAVIO_API_URL, WELDAVIO_HUB_URL and WELDAVIO_NEWS_URL.
using WeldaVio.Handset;

var phone = new Phone(Console.WriteLine);
await phone.StartAsync();
Console.WriteLine("Commands: tap N, type N TEXT, pick N VALUE, toggle N, swipe N, tab N, back, action, quit");
Console.Write(await phone.ScreenAsync());

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    try
    {
        if (phone.AwaitsAnswer)
            phone.AnswerPrompt(line);
        else
            await phone.DoAsync(line);
    }
    catch (Exception e) when (e is InvalidOperationException or ArgumentException or FormatException or IndexOutOfRangeException)
    {
        Console.WriteLine($"[device] cannot do that here: {line}");
    }
    await Task.Delay(200);
    if (!phone.AwaitsAnswer)
        Console.Write(await phone.ScreenAsync());
}

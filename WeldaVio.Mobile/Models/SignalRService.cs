/*
 * Wraps a single SignalR hub connection. ConnectAsync starts it and DisconnectAsync stops it, and
 * a handler for the ReceivePriceUpdate hub method is registered before any connection starts.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using WeldaVio.Interfaces;

namespace WeldaVio.Models;

public class SignalRService : ISignalRService
{
    private readonly HubConnection _hubConnection;

    /// <summary>
    /// The connection is built here but not started, so callers must await ConnectAsync.
    /// </summary>
    public SignalRService()
    {
        _hubConnection = new HubConnectionBuilder()
            .WithUrl("https://quotes.example/updateshub") // Ensure this matches your actual server hub URL
            .Build();
        _hubConnection.On<string, string>("ReceivePriceUpdate", (user, message) =>
        {
            // Optionally handle incoming messages
        });
    }

    public async Task ConnectAsync()
    {
        await _hubConnection.StartAsync();
    }

    public async Task DisconnectAsync()
    {
        await _hubConnection.StopAsync();
    }

    public async Task SendMessageAsync(string user, string message)
    {
    }
}

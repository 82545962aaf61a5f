/*
 * Declares opening and closing a connection and sending a user's message over it.
 */
using System.Threading.Tasks;

namespace WeldaVio.Interfaces;

public interface ISignalRService
{
    Task ConnectAsync();

    Task DisconnectAsync();

    Task SendMessageAsync(string user, string message);
}

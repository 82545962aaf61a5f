using System.Threading.Tasks;

namespace WeldaVio.Interfaces;

/// <summary>
/// Given by the platform: asks the user, once, to allow push notifications.
/// </summary>
public interface IPostNotificationPermissionService
{
    Task CheckAndRequestPermissions();
}

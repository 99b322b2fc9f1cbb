/*
 * Abstracts checking and requesting a permission status, and opening the app's settings page.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace EvraVel;

public interface IBluetoothPermission
{
    Task<PermissionStatus> CheckStatusAsync();

    Task<PermissionStatus> RequestAsync();

    void OpenAppSettings();
}

namespace Padronizando.License;

/// <summary>
/// The computer a licence is bound to.
/// </summary>
public static class DeviceInfo
{
    public static string GetDeviceName() => Environment.MachineName;
}

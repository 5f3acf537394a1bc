using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using Padronizando.Core;

namespace Padronizando.License;

/// <summary>
/// Asks the licence server through PadronizandoLic.exe, the shim beside this DLL that fetches one
/// https page of padronizando.com.br and prints it. Only the server's answer can make a result
/// licensed.
/// </summary>
public static class LicenseService
{
    private const string ApiUrl = "https://padronizando.com.br/api/licenca/";

    /// <summary>A null device means this computer.</summary>
    public static LicenseResult VerifyLicense(string email, string device)
    {
        return Ask("verificar", email, device ?? DeviceInfo.GetDeviceName());
    }

    public static LicenseResult TransferLicense(string email)
    {
        return Ask("transferir", email, DeviceInfo.GetDeviceName());
    }

    /// <summary>
    /// A shim that cannot start, ends with a non-zero code or prints no JSON answer gives a result
    /// that is not licensed.
    /// </summary>
    private static LicenseResult Ask(string action, string email, string device)
    {
        string url = ApiUrl + action
            + "?email=" + Uri.EscapeDataString(email ?? "")
            + "&dispositivo=" + Uri.EscapeDataString(device)
            + "&versao=" + Uri.EscapeDataString(PadronizandoApp.Version);
        try
        {
            string shim = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PadronizandoLic.exe");
            var startInfo = new ProcessStartInfo(shim, "\"" + url + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            using (var process = Process.Start(startInfo))
            {
                string answer = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode == 0)
                {
                    using (var json = new MemoryStream(Encoding.UTF8.GetBytes(answer)))
                    {
                        var result = (LicenseResult)new DataContractJsonSerializer(typeof(LicenseResult)).ReadObject(json);
                        if (result != null) return result;
                    }
                }
            }
        }
        catch { }

        return new LicenseResult
        {
            Message = "Não foi possível verificar a licença. Verifique sua conexão com a internet e tente novamente."
        };
    }
}

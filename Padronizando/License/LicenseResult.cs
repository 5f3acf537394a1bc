using System.Runtime.Serialization;

namespace Padronizando.License;

/// <summary>
/// The licence server's answer; its JSON field names are snake_case.
/// </summary>
[DataContract]
public class LicenseResult
{
    /// <summary>Set only from the server's answer.</summary>
    [DataMember(Name = "is_licensed")]
    public bool IsLicensed { get; private set; }

    [DataMember(Name = "message")]
    public string Message { get; internal set; }

    /// <summary>device_mismatch, device_in_use_other_account, no_subscription, user_not_found or version_outdated.</summary>
    [DataMember(Name = "error_code")]
    public string ErrorCode { get; private set; }

    [DataMember(Name = "planos")]
    public List<PlanoInfo> Planos { get; private set; }

    [DataMember(Name = "suporte_url")]
    public string SuporteUrl { get; private set; }

    [DataMember(Name = "download_url")]
    public string DownloadUrl { get; private set; }

    [DataMember(Name = "latest_version")]
    public string LatestVersion { get; private set; }
}

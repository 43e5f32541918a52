namespace EnvironmentManager.Updates;

/// <summary>
/// HTTPS endpoints for the signed stable manifest
/// </summary>
public static class UpdateEndpoints
{
    /// <summary>
    /// The manifest and its detached signature are fetched from two separate URLs.
    /// </summary>
    public const string StableManifestUrl = "https://www.cymefen.example/updates/environment-manager/stable.json";

    public const string StableManifestSignatureUrl = "https://www.cymefen.example/updates/environment-manager/stable.json.sig";
}

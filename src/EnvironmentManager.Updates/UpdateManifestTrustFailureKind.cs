namespace EnvironmentManager.Updates;

/// <summary>
/// Closed set of reasons a signed update manifest must be rejected before feed parse,
/// diagnostics, or the Releases page open.
/// </summary>
public enum UpdateManifestTrustFailureKind
{
    /// <summary>
    /// Closed set: adding a member means handling it wherever this enum is switched on.
    /// </summary>
    MissingSignatureEnvelope,
    MalformedSignatureEnvelope,
    UnknownKeyId,
    SignatureMismatch,
}

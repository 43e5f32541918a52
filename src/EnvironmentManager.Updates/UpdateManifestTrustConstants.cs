namespace EnvironmentManager.Updates;

/// <summary>
/// Trust settings and size limits for the signed update manifest.
/// </summary>
public static class UpdateManifestTrustConstants
{
    /// <summary>
    /// The version, algorithm and key id below describe one signing setup and change together.
    /// </summary>
    public const int SignatureSchemaVersion = 1;

    public const string SignatureAlgorithm = "ECDSA-P256-SHA256";

    public const string ProductionKeyId = "cymefen-update-2026-10";

    /// <summary>
    /// Base64 DER SubjectPublicKeyInfo for ProductionKeyId; it must be a P-256 key to match
    /// SignatureAlgorithm.
    /// </summary>
    public const string ProductionPublicKeySpkiBase64 =
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEDUsXamTWFLvTylOfgiWC4yTjnp0Quzux6mbROAR+6ZXmRblMDDsk7kos5xRN0bPopFBjaFm0oxTIV4AlU8SgxQ==";

    /// <summary>
    /// Upper bound on the manifest size in bytes.
    /// </summary>
    public const int MaxManifestBytes = 16384;

    /// <summary>
    /// Upper bound on the signature envelope size in bytes.
    /// </summary>
    public const int MaxSignatureEnvelopeBytes = 4096;
}

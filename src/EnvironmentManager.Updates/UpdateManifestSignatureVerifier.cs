using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace EnvironmentManager.Updates;

/// <summary>
/// Checks the update manifest's exact bytes against its detached signature envelope before anything reads the manifest.
/// The envelope is UTF-8 JSON of at most <see cref="UpdateManifestTrustConstants.MaxSignatureEnvelopeBytes"/> bytes:
/// <c>{"schemaVersion":1,"algorithm":"ECDSA-P256-SHA256","keyId":"…","signature":"&lt;base64&gt;"}</c>, where
/// <c>signature</c> is the ECDSA P-256 SHA-256 signature of the manifest bytes in IEEE P1363 form (r followed by s),
/// made with the key that <c>keyId</c> names in the key ring.
/// </summary>
public static class UpdateManifestSignatureVerifier
{
    /// <summary>Returns why the manifest must be rejected, or <see langword="null"/> when it is trusted.</summary>
    public static UpdateManifestTrustFailureKind? Verify(
        ReadOnlySpan<byte> manifestBytes,
        string? signatureEnvelopeJson,
        IUpdateSigningKeyRing keyRing)
    {
        ArgumentNullException.ThrowIfNull(keyRing);

        if (string.IsNullOrWhiteSpace(signatureEnvelopeJson))
        {
            return UpdateManifestTrustFailureKind.MissingSignatureEnvelope;
        }

        if (Encoding.UTF8.GetByteCount(signatureEnvelopeJson) > UpdateManifestTrustConstants.MaxSignatureEnvelopeBytes
            || !TryReadEnvelope(signatureEnvelopeJson, out var keyId, out var signature))
        {
            return UpdateManifestTrustFailureKind.MalformedSignatureEnvelope;
        }

        if (!keyRing.TryGetPublicKeySpki(keyId, out var publicKeySpki))
        {
            return UpdateManifestTrustFailureKind.UnknownKeyId;
        }

        try
        {
            using var key = ECDsa.Create();
            key.ImportSubjectPublicKeyInfo(publicKeySpki.Span, out _);
            return key.VerifyData(manifestBytes, signature, HashAlgorithmName.SHA256)
                ? null
                : UpdateManifestTrustFailureKind.SignatureMismatch;
        }
        catch (CryptographicException)
        {
            return UpdateManifestTrustFailureKind.SignatureMismatch;
        }
    }

    private static bool TryReadEnvelope(string json, out string keyId, out byte[] signature)
    {
        keyId = string.Empty;
        signature = [];
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("schemaVersion", out var schema)
                || schema.ValueKind != JsonValueKind.Number
                || !schema.TryGetInt32(out var schemaVersion)
                || schemaVersion != UpdateManifestTrustConstants.SignatureSchemaVersion
                || !root.TryGetProperty("algorithm", out var algorithm)
                || algorithm.ValueKind != JsonValueKind.String
                || algorithm.GetString() != UpdateManifestTrustConstants.SignatureAlgorithm
                || !root.TryGetProperty("keyId", out var id)
                || id.ValueKind != JsonValueKind.String
                || string.IsNullOrWhiteSpace(id.GetString())
                || !root.TryGetProperty("signature", out var signatureText)
                || signatureText.ValueKind != JsonValueKind.String)
            {
                return false;
            }

            keyId = id.GetString()!;
            signature = Convert.FromBase64String(signatureText.GetString()!);
            return signature.Length > 0;
        }
        catch (Exception ex) when (ex is JsonException or FormatException)
        {
            return false;
        }
    }
}

/*
 * Supplies update-signing public keys from one compile-time entry. A static dictionary, built once
 * on first use by decoding a base64 SPKI constant, maps the production key id to its bytes, and
 * every lookup is answered from it.
 */
using System;
using System.Collections.Generic;

namespace EnvironmentManager.Updates;

/// <summary>
/// Compile-time pinned release keys.
/// </summary>
public sealed class BuiltInUpdatePublicKeyRing : IUpdateSigningKeyRing
{
    private static readonly IReadOnlyDictionary<string, byte[]> PinnedKeys = BuildPinnedKeys();

    public static bool IsProductionKeyConfigured => PinnedKeys.Count > 0;

    public bool TryGetPublicKeySpki(string keyId, out ReadOnlyMemory<byte> publicKeySpki)
    {
        // A null or whitespace id throws rather than returning false, and ids match ordinally, so
        // an id differing only in case finds no key.
        ArgumentException.ThrowIfNullOrWhiteSpace(keyId);

        if (PinnedKeys.TryGetValue(keyId, out var key))
        {
            publicKeySpki = key;
            return true;
        }

        publicKeySpki = default;
        return false;
    }

    private static IReadOnlyDictionary<string, byte[]> BuildPinnedKeys()
    {
        // Decoding runs in the static initializer, so a malformed constant makes the type's first
        // use throw.
        var spki = Convert.FromBase64String(
            UpdateManifestTrustConstants.ProductionPublicKeySpkiBase64);

        return new Dictionary<string, byte[]>(StringComparer.Ordinal)
        {
            [UpdateManifestTrustConstants.ProductionKeyId] = spki
        };
    }
}

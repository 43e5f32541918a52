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
        var spki = Convert.FromBase64String(
            "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEDUsXamTWFLvTylOfgiWC4yTjnp0Quzux6mbROAR+6ZXmRblMDDsk7kos5xRN0bPopFBjaFm0oxTIV4AlU8SgxQ==");

        return new Dictionary<string, byte[]>(StringComparer.Ordinal)
        {
            ["sample-vendor-update-2026-10"] = spki
        };
    }
}

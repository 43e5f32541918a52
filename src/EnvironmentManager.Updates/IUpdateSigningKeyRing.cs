using System;

namespace EnvironmentManager.Updates;

/// <summary>
/// Minimal signing key ring abstraction
/// </summary>
public interface IUpdateSigningKeyRing
{
    /// <summary>
    /// Returns true and sets <paramref name="publicKeySpki"/> when the key id is in the keyring; false otherwise.
    /// </summary>
    bool TryGetPublicKeySpki(string keyId, out ReadOnlyMemory<byte> publicKeySpki);
}

namespace EnvironmentManager.Updates;

/// <summary>
/// Abstraction over HTTPS updates.
/// </summary>
public interface IHttpsUpdateClient
{
    /// <summary>
    /// Retrieves a response body as a string, limited to <paramref name="maxBytes"/>.
    /// </summary>
    Task<string?> GetStringAsync(Uri url, int maxBytes, CancellationToken cancellationToken);

    /// <summary>
    /// Retrieves a response body as bytes, limited to <paramref name="maxBytes"/>.
    /// </summary>
    Task<byte[]?> GetBytesAsync(Uri url, int maxBytes, CancellationToken cancellationToken);

    /// <summary>
    /// Attempts to download and write to a file.
    /// </summary>
    Task<bool> TryDownloadToFileAsync(Uri url, string destinationPath,
        long expectedSizeBytes, CancellationToken cancellationToken);
}

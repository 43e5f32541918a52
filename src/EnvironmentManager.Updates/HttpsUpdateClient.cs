/*
 * Fetches update data over HTTPS with size limits: GetBytesAsync and GetStringAsync buffer a
 * response capped at maxBytes, and TryDownloadToFileAsync streams a response to disk and succeeds
 * only when exactly the expected byte count arrives. Each request must be an absolute https URI,
 * and each response must pass IsSuccessfulDirectResponse, which turns down redirects, before its
 * body is read. Rejections come back as null or false. Exceptions from the HTTP call, the streams
 * or cancellation are not caught here.
 */
using System.IO;
using System.Net;
using System.Net.Http;

namespace EnvironmentManager.Updates;

public sealed class HttpsUpdateClient : IHttpsUpdateClient
{
    /// <summary>
    /// Shared by every request. Dispose releases it only when OwnsClient is true, so a client
    /// passed in stays usable by whoever created it.
    /// </summary>
    private readonly HttpClient _httpClient;
    private bool _disposed;

    /// <summary>
    /// Builds its own client that does not follow redirects, and takes ownership of it so that
    /// Dispose releases it.
    /// </summary>
    public HttpsUpdateClient()
        : this(CreateDefaultHttpClient(), ownsClient: true)
    {
    }

    public HttpsUpdateClient(HttpClient httpClient, bool ownsClient = false)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        OwnsClient = ownsClient;
    }

    public bool OwnsClient { get; }

    public async Task<byte[]?> GetBytesAsync(Uri url, int maxBytes, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(url);
        // A non-positive cap, a relative URI or a non-https URI is rejected before any network
        // traffic.
        if (!IsAllowedHttps(url) || maxBytes <= 0)
        {
            return null;
        }

        // ResponseHeadersRead returns as soon as the headers arrive, so the status and
        // Content-Length checks below run before the body is downloaded.
        using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        if (!IsSuccessfulDirectResponse(response))
        {
            return null;
        }

        var contentLength = response.Content.Headers.ContentLength;
        // A declared length over the cap fails early. When no length is declared, the bounded read
        // below still enforces the cap while streaming.
        if (contentLength.HasValue && contentLength.Value > maxBytes)
        {
            return null;
        }

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        return await ReadBoundedBytesAsync(stream, maxBytes, cancellationToken).ConfigureAwait(false);
    }

    public async Task<string?> GetStringAsync(Uri url, int maxBytes, CancellationToken cancellationToken)
    {
        var bytes = await GetBytesAsync(url, maxBytes, cancellationToken).ConfigureAwait(false);
        // A null from GetBytesAsync passes straight through; otherwise the bytes are decoded as
        // UTF-8.
        return bytes is null ? null : System.Text.Encoding.UTF8.GetString(bytes);
    }

    public async Task<bool> TryDownloadToFileAsync(
        Uri url,
        string destinationPath,
        long expectedSizeBytes,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(url);
        ArgumentException.ThrowIfNullOrWhiteSpace(destinationPath);

        if (!IsAllowedHttps(url) || expectedSizeBytes <= 0)
        {
            return false;
        }

        // The destination folder is created before the request, so it exists even when the
        // download is later rejected.
        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);

        using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        if (!IsSuccessfulDirectResponse(response))
        {
            return false;
        }

        var contentLength = response.Content.Headers.ContentLength;
        // When the server declares a length, it must equal the expected size exactly, whereas
        // GetBytesAsync only requires it to stay under the cap.
        if (contentLength.HasValue && contentLength.Value != expectedSizeBytes)
        {
            return false;
        }

        await using var responseStream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        await using var fileStream = new FileStream(
            destinationPath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            bufferSize: 81920,
            useAsync: true);

        var buffer = new byte[81920];
        long total = 0;
        while (true)
        {
            var read = await responseStream.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken).ConfigureAwait(false);
            if (read == 0)
            {
                break;
            }

            total += read;
            // The check runs before writing, so the chunk that pushes the total past the expected
            // size is never written and reading stops.
            if (total > expectedSizeBytes)
            {
                return false;
            }

            await fileStream.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
        }

        await fileStream.FlushAsync(cancellationToken).ConfigureAwait(false);
        // This catches short bodies: with expectedSizeBytes 1000 and a server that sends 900 bytes
        // and no Content-Length, the loop ends at 900 and this returns false.
        return total == expectedSizeBytes;
    }

    public void Dispose()
    {
        // Repeated calls do nothing.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        if (OwnsClient)
        {
            _httpClient.Dispose();
        }
    }

    private static HttpClient CreateDefaultHttpClient()
        => new(new HttpClientHandler { AllowAutoRedirect = false })
        {
            Timeout = TimeSpan.FromMinutes(5),
        };

    private static bool IsSuccessfulDirectResponse(HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
        {
            return false;
        }

        // The range from Moved through RedirectMethod covers 301 to 303; 307 and 308 are listed
        // separately.
        if (response.StatusCode is >= HttpStatusCode.Moved and <= HttpStatusCode.RedirectMethod
            or HttpStatusCode.TemporaryRedirect or HttpStatusCode.PermanentRedirect)
        {
            return false;
        }

        // Any Location header rejects the response, even under a 2xx status.
        if (response.Headers.Location is not null)
        {
            return false;
        }

        // The request URI attached to the response must still be absolute https. A response with
        // no request message fails.
        var requestUri = response.RequestMessage?.RequestUri;
        return requestUri is not null && IsAllowedHttps(requestUri);
    }

    private static bool IsAllowedHttps(Uri uri)
        => uri.IsAbsoluteUri && string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);

    private static async Task<byte[]?> ReadBoundedBytesAsync(Stream stream, int maxBytes, CancellationToken cancellationToken)
    {
        using var memory = new MemoryStream();
        var buffer = new byte[4096];
        while (true)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken).ConfigureAwait(false);
            if (read == 0)
            {
                break;
            }

            // The check runs before writing, so the buffer never holds more than maxBytes. For
            // example, with maxBytes 10000, once 8192 bytes are held, a further full 4096-byte
            // read gives 12288 and returns null.
            if (memory.Length + read > maxBytes)
            {
                return null;
            }

            memory.Write(buffer, 0, read);
        }

        return memory.ToArray();
    }
}

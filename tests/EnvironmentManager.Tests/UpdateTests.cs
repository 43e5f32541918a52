/*
 * Tests StableUpdateService and SettingsViewModel against an update feed served from memory: a
 * manifest signed with a P-256 key made per test, its signature envelope, and the executable
 * bytes. Feed wires a real HttpsUpdateClient to a handler that answers the manifest, signature and
 * executable URLs and returns 404 for anything else, and TestKeyRing trusts only that test key.
 * Checks run through the Settings command and poll until it finishes. Tests then inspect the
 * status text, the PendingUpdateStore and the files in the temp folder for newer, equal,
 * untrusted, hash-mismatched and wrong-size downloads, applying, and the built-in key ring.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using EnvironmentManager.Core.Appearance;
using EnvironmentManager.Core.ViewModels;
using EnvironmentManager.Updates;

namespace EnvironmentManager.Tests;

public sealed class UpdateTests
{
    /// <summary>
    /// These must match what InMemoryHandler compares AbsoluteUri against, character for character.
    /// </summary>
    private const string ManifestUrl = "https://updates.test/environment-manager/stable.json";
    private const string SignatureUrl = "https://updates.test/environment-manager/stable.json.sig";
    private const string KeyId = "test-key";

    /// <summary>
    /// The bytes every manifest hashes and sizes; a Feed may serve other bytes to fail those
    /// checks.
    /// </summary>
    private static readonly byte[] Executable = Encoding.UTF8.GetBytes("new executable");

    [Fact]
    public async Task ANewerSignedVersionIsDownloadedAndStaged()
    {
        // The installed version is 1.0.0, so 2.0.0 is newer and, once its signature verifies, is
        // downloaded into the pending folder.
        using var feed = new Feed("2.0.0");

        await feed.CheckThroughSettingsAsync();

        Assert.Equal("Update available: 2.0.0", feed.Settings.UpdateStatusText);
        Assert.Equal("https://updates.test/notes/2.0.0", feed.Settings.ReleaseNotesUrl);
        Assert.True(feed.Settings.ApplyUpdateCommand.CanExecute(null));
        // Staging also records the version, which TryReadStagedVersion reads back.
        Assert.True(feed.Store.HasTrustedPendingUpdate());
        Assert.Equal(feed.Store.PendingExecutablePath, feed.Service.PendingUpdatePath);
        Assert.Equal(Executable, File.ReadAllBytes(feed.Store.PendingExecutablePath));
        Assert.True(feed.Store.TryReadStagedVersion(out var staged));
        Assert.Equal("2.0.0", staged);
    }

    [Fact]
    public async Task TheSameVersionIsUpToDate()
    {
        // An equal version is up to date, and nothing is downloaded or staged.
        using var feed = new Feed("1.0.0");

        await feed.CheckThroughSettingsAsync();

        Assert.Equal("You're up to date.", feed.Settings.UpdateStatusText);
        Assert.False(feed.Settings.ApplyUpdateCommand.CanExecute(null));
        Assert.False(feed.Store.HasPendingUpdate());
    }

    [Theory]
    [InlineData(UpdateManifestTrustFailureKind.MissingSignatureEnvelope)]
    [InlineData(UpdateManifestTrustFailureKind.MalformedSignatureEnvelope)]
    [InlineData(UpdateManifestTrustFailureKind.UnknownKeyId)]
    [InlineData(UpdateManifestTrustFailureKind.SignatureMismatch)]
    public async Task AnUntrustedManifestFailsTheCheckAndStagesNothing(UpdateManifestTrustFailureKind kind)
    {
        using var feed = new Feed("2.0.0");
        // Each case breaks the envelope one way: empty text, an algorithm name the verifier
        // rejects, a key ID the ring lacks, or a valid signature by the right key over different
        // bytes.
        feed.Envelope = kind switch
        {
            UpdateManifestTrustFailureKind.MissingSignatureEnvelope => string.Empty,
            UpdateManifestTrustFailureKind.MalformedSignatureEnvelope => feed.Envelope.Replace("ECDSA-P256-SHA256", "RSA-SHA1"),
            UpdateManifestTrustFailureKind.UnknownKeyId => feed.Envelope.Replace(KeyId, "retired-key"),
            _ => Sign(Encoding.UTF8.GetBytes("another manifest"), feed.Key, KeyId),
        };

        // Calling the verifier first proves each altered envelope fails for the intended reason
        // before the full check.
        Assert.Equal(kind, UpdateManifestSignatureVerifier.Verify(feed.Manifest, feed.Envelope, feed.Ring));
        await feed.CheckThroughSettingsAsync();

        // Every trust failure gives the same generic status, and no pending folder is created.
        Assert.Equal("Could not check for updates. Try again later.", feed.Settings.UpdateStatusText);
        Assert.False(feed.Service.IsUpdateAvailable);
        Assert.False(Directory.Exists(feed.Store.PendingDirectory));
    }

    /// <summary>
    /// The envelopes have schemaVersion 2, no keyId, a signature that is not base64, a JSON array,
    /// and broken JSON; each must be classed malformed rather than throw.
    /// </summary>
    [Theory]
    [InlineData("{\"schemaVersion\":2,\"algorithm\":\"ECDSA-P256-SHA256\",\"keyId\":\"test-key\",\"signature\":\"AAAA\"}")]
    [InlineData("{\"schemaVersion\":1,\"algorithm\":\"ECDSA-P256-SHA256\",\"signature\":\"AAAA\"}")]
    [InlineData("{\"schemaVersion\":1,\"algorithm\":\"ECDSA-P256-SHA256\",\"keyId\":\"test-key\",\"signature\":\"not base64!\"}")]
    [InlineData("[1]")]
    [InlineData("{ broken")]
    public void EnvelopesOfAnotherShapeAreMalformed(string envelope)
    {
        using var feed = new Feed("2.0.0");

        Assert.Equal(
            UpdateManifestTrustFailureKind.MalformedSignatureEnvelope,
            UpdateManifestSignatureVerifier.Verify(feed.Manifest, envelope, feed.Ring));
    }

    [Fact]
    public async Task ADownloadThatFailsItsHashFailsTheCheckAndLeavesNothing()
    {
        // The served bytes have the same 14-byte length but different case, so only the SHA-256
        // check can reject them.
        using var feed = new Feed("2.0.0", served: Encoding.UTF8.GetBytes("NEW EXECUTABLE"));

        await feed.CheckThroughSettingsAsync();

        Assert.Equal("Could not check for updates. Try again later.", feed.Settings.UpdateStatusText);
        // The pending folder may exist, but the rejected download must leave no file in it.
        Assert.Empty(Directory.EnumerateFiles(feed.Store.PendingDirectory));
    }

    [Fact]
    public async Task ADownloadOfTheWrongSizeFailsTheCheck()
    {
        // Five served bytes against the manifest's fourteen fail the size check.
        using var feed = new Feed("2.0.0", served: Encoding.UTF8.GetBytes("short"));

        await feed.CheckThroughSettingsAsync();

        Assert.Equal("Could not check for updates. Try again later.", feed.Settings.UpdateStatusText);
        Assert.False(feed.Store.HasPendingUpdate());
    }

    [Fact]
    public async Task ApplyPutsTheStagedExecutableInPlaceOfTheRunningOne()
    {
        using var feed = new Feed("2.0.0");
        await feed.CheckThroughSettingsAsync();

        // With restartAfterUpdate false the close callback must not run, which Closed confirms.
        feed.Service.ApplyUpdate(restartAfterUpdate: false);

        // The staged bytes replace the running executable, and the previous file is kept beside it
        // with a .old suffix.
        Assert.Equal(Executable, File.ReadAllBytes(feed.ExecutablePath));
        Assert.Equal("old executable", File.ReadAllText(feed.ExecutablePath + ".old"));
        Assert.True(feed.Service.IsUpdateApplied);
        // Applying clears the pending folder and disables the Apply command.
        Assert.False(Directory.Exists(feed.Store.PendingDirectory));
        Assert.False(feed.Settings.ApplyUpdateCommand.CanExecute(null));
        Assert.False(feed.Closed);
    }

    [Fact]
    public async Task ApplyRefusesAStagedExecutableThatWasChanged()
    {
        using var feed = new Feed("2.0.0");
        await feed.CheckThroughSettingsAsync();
        // Rewriting the staged file after download changes its hash; Apply rejects it with
        // InvalidDataException and leaves the running executable untouched.
        File.WriteAllText(feed.Store.PendingExecutablePath, "swapped after download");

        Assert.Throws<InvalidDataException>(() => feed.Service.ApplyUpdate(restartAfterUpdate: false));
        Assert.Equal("old executable", File.ReadAllText(feed.ExecutablePath));
    }

    [Fact]
    public void TheBuiltInRingHoldsTheProductionKeyAndRejectsOtherSigners()
    {
        using var feed = new Feed("2.0.0");
        // The built-in ring does not hold test-key, so the genuine test envelope fails as
        // UnknownKeyId.
        var ring = new BuiltInUpdatePublicKeyRing();

        Assert.True(ring.TryGetPublicKeySpki(UpdateManifestTrustConstants.ProductionKeyId, out var spki));
        Assert.Equal(UpdateManifestTrustConstants.ProductionPublicKeySpkiBase64, Convert.ToBase64String(spki.Span));
        Assert.Equal(UpdateManifestTrustFailureKind.UnknownKeyId, UpdateManifestSignatureVerifier.Verify(feed.Manifest, feed.Envelope, ring));
        // Relabelling with the production key ID passes the lookup, but the test key's signature
        // does not verify under the production public key.
        var forged = feed.Envelope.Replace(KeyId, UpdateManifestTrustConstants.ProductionKeyId);
        Assert.Equal(UpdateManifestTrustFailureKind.SignatureMismatch, UpdateManifestSignatureVerifier.Verify(feed.Manifest, forged, ring));
    }

    /// <summary>
    /// Builds the envelope JSON: schemaVersion 1, the algorithm name, the key ID and a base64 ECDSA
    /// signature over SHA-256 of the given bytes.
    /// </summary>
    private static string Sign(byte[] manifest, ECDsa key, string keyId) => JsonSerializer.Serialize(new
    {
        schemaVersion = 1,
        algorithm = "ECDSA-P256-SHA256",
        keyId,
        signature = Convert.ToBase64String(key.SignData(manifest, HashAlgorithmName.SHA256)),
    });

    /// <summary>An update feed served in memory, signed with a key made here, and the service and Settings over it.</summary>
    private sealed class Feed : IDisposable
    {
        /// <summary>
        /// One temp folder holds the appearance file, the pending store and the installed
        /// executable; Dispose deletes it all.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("environment-manager-update-").FullName;
        private readonly byte[] _served;

        public Feed(string version, byte[]? served = null)
        {
            _served = served ?? Executable;
            // sha256 and fileSizeBytes always describe Executable, never the served bytes, so a
            // different served payload fails the download checks.
            Manifest = JsonSerializer.SerializeToUtf8Bytes(new
            {
                schemaVersion = 1,
                productId = "environment-manager",
                channel = "stable",
                version,
                publishedUtc = "2026-12-01T00:00:00Z",
                downloadUrl = $"https://updates.test/releases/environment-manager/{version}/EnvironmentManager.exe",
                sha256 = Convert.ToHexStringLower(SHA256.HashData(Executable)),
                fileSizeBytes = Executable.Length,
                releaseNotesUrl = $"https://updates.test/notes/{version}",
                minimumWindowsVersion = "0.0.0.0",
            });
            // The signature covers the exact serialized bytes the handler serves as the manifest.
            Envelope = Sign(Manifest, Key, KeyId);
            Ring = new TestKeyRing(KeyId, Key.ExportSubjectPublicKeyInfo());
            Store = new PendingUpdateStore(_folder);
            ExecutablePath = Path.Combine(_folder, "EnvironmentManager.exe");
            File.WriteAllText(ExecutablePath, "old executable");
            // The service is told it runs 1.0.0 and is given a close callback that only sets
            // Closed.
            Service = new StableUpdateService(
                new HttpsUpdateClient(new HttpClient(new InMemoryHandler(this))),
                Ring,
                Store,
                "1.0.0",
                new Uri(ManifestUrl),
                new Uri(SignatureUrl),
                ExecutablePath,
                () => Closed = true);
            Settings = new SettingsViewModel(
                AppearanceSession.Open(new JsonAppearanceStore(_folder), new RecordingThemeApplicator()),
                Service,
                getInstalledVersion: () => "1.0.0");
        }

        /// <summary>
        /// Property initializers run before the constructor body, so Key exists when the
        /// constructor signs the manifest.
        /// </summary>
        public ECDsa Key { get; } = ECDsa.Create(ECCurve.NamedCurves.nistP256);

        public byte[] Manifest { get; }

        /// <summary>
        /// Settable so a test can alter the envelope after construction; the handler reads it on
        /// each request.
        /// </summary>
        public string Envelope { get; set; }

        public TestKeyRing Ring { get; }

        public PendingUpdateStore Store { get; }

        public string ExecutablePath { get; }

        public StableUpdateService Service { get; }

        public SettingsViewModel Settings { get; }

        public bool Closed { get; private set; }

        public async Task CheckThroughSettingsAsync()
        {
            Settings.CheckForUpdatesCommand.Execute(null);
            // The command runs asynchronously, so this polls every 10 ms for up to 5000 ms of
            // delays, then asserts the check finished rather than timed out.
            for (var waited = 0; Settings.IsCheckingForUpdate && waited < 5000; waited += 10)
            {
                await Task.Delay(10);
            }

            Assert.False(Settings.IsCheckingForUpdate);
        }

        public void Dispose()
        {
            Key.Dispose();
            Directory.Delete(_folder, recursive: true);
        }

        private sealed class InMemoryHandler(Feed feed) : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Any URL ending in /EnvironmentManager.exe gets the served bytes, whatever
                // version its path names; other unknown URLs get 404 with empty content.
                var url = request.RequestUri!.AbsoluteUri;
                var body = url switch
                {
                    ManifestUrl => feed.Manifest,
                    SignatureUrl => Encoding.UTF8.GetBytes(feed.Envelope),
                    _ when url.EndsWith("/EnvironmentManager.exe", StringComparison.Ordinal) => feed._served,
                    _ => null,
                };
                return Task.FromResult(new HttpResponseMessage(body is null ? HttpStatusCode.NotFound : HttpStatusCode.OK)
                {
                    Content = new ByteArrayContent(body ?? []),
                    RequestMessage = request,
                });
            }
        }
    }

    private sealed class TestKeyRing(string keyId, byte[] spki) : IUpdateSigningKeyRing
    {
        public bool TryGetPublicKeySpki(string id, out ReadOnlyMemory<byte> publicKeySpki)
        {
            // Only an ordinal match of the key ID returns the key; any other ID returns false with
            // default memory.
            publicKeySpki = id == keyId ? spki : default;
            return id == keyId;
        }
    }
}

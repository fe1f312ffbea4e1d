/*
 * Exercises the engine's SRTP master-key rotation against the shared unit: registering an
 * encoder's stream starts a series of EncryptionMasterKeyUpdated events, unregistering the encoder
 * stops them, and GetEncryptionMasterKey returns the latest key either plain or RSA-encrypted with
 * the configured certificate. Each test builds its own engine, subscribes before registering so no
 * event is missed, and collects events through thread-safe collections or wait handles because
 * they are raised off the test thread. The first test installs a certificate in the current user's
 * store and removes it in a finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.UnitCertificationTool.CertificationTestEngine;
using Lantedor.UnitCertificationTool.Utils.Encryption;
using Xunit;

namespace Lantedor.UnitCertificationTool.Tests
{
    /// <summary>
    /// Receives one UnitFixture through xUnit's class fixture, so all its tests share the unit
    /// while each creates its own engine.
    /// </summary>
    public class EncryptionTests : IClassFixture<UnitFixture>
    {
        // Self-signed RSA-768 certificate and its key, valid until 2126 (PKCS#12).
        private const string Pfx = @"
MIIE6AIBAzCCBK4GCSqGSIb3DQEHAaCCBJ8EggSbMIIElzCCAiYGCSqGSIb3DQEHAaCCAhcEggITMIICDzCCAgsGCyqGSIb3DQEM
CgEDoIIB0zCCAc8GCiqGSIb3DQEJFgGgggG/BIIBuzCCAbcwggFBoAMCAQICFGLTLlccbAzRs+RiY+ijlWCj4QmuMA0GCSqGSIb3
DQEBCwUAMA8xDTALBgNVBAMMBHRlc3QwIBcNMjYxMjExMDMxMDM0WhgPMjEyNjExMTcwMzEwMzRaMA8xDTALBgNVBAMMBHRlc3Qw
fDANBgkqhkiG9w0BAQEFAANrADBoAmEA6P8OovggYvgFgCJEhw/mxOg/zfDBY2cJpzUSr0J1KOyhCzarmZWbywaf8gq0CVlFA+/4
SrAL/KClFrnLALFFARj65iZgNwhxPTK7Vk2rDKUoMhYfAW7u7HNXJuY+k8FnAgMBAAGjUzBRMB0GA1UdDgQWBBTgeXVJ5zUvpLuF
yU24BmMHX6C5CTAfBgNVHSMEGDAWgBTgeXVJ5zUvpLuFyU24BmMHX6C5CTAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUA
A2EAarRWwyAmcv8bjh5rV0y7QFZgWK+CDmpy8PadAeQAzH/tTmzOEGygEUaVREbi225cDo2sTE00K+mnlDlw+4i6hi8cMwgyS+lD
y1a2zSDtoorCGkDiL2Z4EUFiJnvWQeuyMSUwIwYJKoZIhvcNAQkVMRYEFImgS4Q8iYidUTPNtMnBHgdC9AXAMIICaQYJKoZIhvcN
AQcBoIICWgSCAlYwggJSMIICTgYLKoZIhvcNAQwKAQKgggIWMIICEjAcBgoqhkiG9w0BDAEDMA4ECAEz43oQNUdLAgIIAASCAfA9
WDGDcqCrrTt0FuWcTuG6x4H/f+cm2HR7yxQ7MqydXcyChX2kP2TjJxLwku0AGs9pGBwL6jbfIStAvwsLRXKCis9quExzV8MTfDl0
23Z5+pSatKmCtRWMuO1Li/H6jDcKndYak/weLysTrebpPNahCC6uSmXF7NresFjQLjp4rlvXsoLTtow9baNEOqF7gqRPe6pOsVpU
4ylKSwX2AkZBcdyjIfV7r4b8ukymJ/pCcIjS5d33Gocx2txPquPjkQCjwS/SBIAoLCEGfxm25p4he8beHHbBAtezEwBKF4HQvhm6
w3H72Uvm54fnVJlWP2Zv5823bAOeUFrjCDWK0GlYd3TfbBMLTu42cQf21FVDRO8skvyXmJ48pQdPBuwvh5i8GHEvz6v+65on0CIt
XQ9e2dzaG8+gbEbVTi1mgkv9ZP3mmadtMmqg45qm44dub/ehy69XkBqBinwBFncIPgVd8bkRJR/VUyyZSCTZU14mhp3U36WprUH4
s0vzVtVAllvHdURv4bTjArov0Zqu/gnNB7u3x/VNZb68k4f97tguR7OFYq5MUnOK4MYKynPuSq5wVDquckKrkBzkCVxI+MHAp2h4
P+R4ciQoe0US7cAWl/g1UjuTMyE2JnFut6pdf7EhiQv9HRlyVb/Hb7kn/kwEMSUwIwYJKoZIhvcNAQkVMRYEFImgS4Q8iYidUTPN
tMnBHgdC9AXAMDEwITAJBgUrDgMCGgUABBRBBfOddI63k/uomaSBfy5Nn21wvAQIbsZ3ZucgvrwCAggA";

        private readonly UnitFixture m_unit;

        public EncryptionTests(UnitFixture unit)
        {
            m_unit = unit;
        }

        [Fact]
        public void KeysRotateAndAreGivenEncryptedWithTheUsersCertificate()
        {
            // The PKCS#12 blob is opened with an empty password and placed in the current user's
            // personal store, since the engine below is given only the thumbprint and is expected
            // to report this same certificate.
            var certificate = new X509Certificate2(Convert.FromBase64String(Pfx), "", X509KeyStorageFlags.Exportable);
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            try
            {
                // With a rotation delay of 1, the timing assertions below expect roughly one
                // second between successive keys.
                TestEngine engine = m_unit.CreateEngine(UnitFixture.Parameters("Streaming.SrtpKeyRotationDelay", "1",
                    "General.EncryptionCertificateThumbprint", certificate.Thumbprint));
                Guid encoder = Guid.NewGuid(), stream = Guid.NewGuid(), stream2 = Guid.NewGuid();
                // Each event is stored with its stream, the key object and its arrival tick, so
                // order, identity and spacing can all be checked afterwards; the blocking
                // collection lets this thread wait for events raised on other threads.
                var keys = new BlockingCollection<(Guid Stream, GuctSrtpKey Key, int Ms)>();
                // Taken before subscribing and registering, so the first key's latency is measured
                // from here.
                int start = Environment.TickCount;
                // Subscribing before registering matters: a key raised before the handler exists
                // would be lost and Take(3) would wait until the token fires.
                engine.EncryptionMasterKeyUpdated += (_, id, key) => keys.Add((id, key, Environment.TickCount));
                engine.RegisterEncoderForEncryptionKeyRotation(encoder, stream);
                // Blocks until three keys have arrived; the 5000 ms token makes the enumeration
                // throw rather than hang if rotation stalls.
                var received = keys.GetConsumingEnumerable(new CancellationTokenSource(5000).Token).Take(3).ToArray();
                // A second stream of the encoder: both streams go on rotating.
                engine.RegisterEncoderForEncryptionKeyRotation(encoder, stream2);
                // The assertions below expect these four events to alternate stream, stream2,
                // stream, stream2 and carry only two distinct MKIs, so each rotation gives both
                // streams of the encoder one key.
                var both = keys.GetConsumingEnumerable(new CancellationTokenSource(5000).Token).Take(4).ToArray();
                // Rotation is stopped before the checks; the call takes a list so several encoders
                // can be dropped at once.
                engine.UnregisterEncodersForEncryptionKeyRotation(new List<Guid> { encoder });
                Assert.Equal(new[] { stream, stream2, stream, stream2 }, both.Select(r => r.Stream));
                Assert.Equal(2, both.Select(r => r.Key.Mki).Distinct().Count());
                // The plain lookup is expected to return the very object last raised for that
                // stream, not an equal copy.
                Assert.Same(both[3].Key, engine.GetEncryptionMasterKey(stream2, false));

                // The first key must come within 500 ms, and the first and third keys, two
                // rotations apart, 1800 to 3000 ms apart: keys at 50, 1050 and 2050 ms give 2000,
                // which passes.
                Assert.InRange(received[0].Ms - start, 0, 500);
                Assert.InRange(received[2].Ms - received[0].Ms, 1800, 3000);
                Assert.All(received, r => Assert.True(r.Stream == stream && r.Key.Key.Length == 30));
                // Every rotation must bring a new MKI and new key bytes; the bytes are compared as
                // Base64 strings because Distinct on arrays compares references.
                Assert.Equal(3, received.Select(r => r.Key.Mki).Distinct().Count());
                Assert.Equal(3, received.Select(r => Convert.ToBase64String(r.Key.Key)).Distinct().Count());
                GuctSrtpKey plain = engine.GetEncryptionMasterKey(stream, false);
                // both[2] is the latest key raised for stream, since both[3] belongs to stream2.
                Assert.Same(both[2].Key, plain);

                Assert.Equal(certificate.Thumbprint, engine.EncryptionCertificate.Thumbprint);
                // The encrypted form keeps the MKI, but its Key holds RSA-OAEP-SHA1 ciphertext
                // that the certificate's private key must turn back into the plain key bytes.
                GuctSrtpKey encrypted = engine.GetEncryptionMasterKey(stream, true);
                Assert.Equal(plain.Mki, encrypted.Mki);
                Assert.Equal(plain.Key, certificate.GetRSAPrivateKey().Decrypt(encrypted.Key, RSAEncryptionPadding.OaepSHA1));
                // An unknown stream yields null instead of an exception.
                Assert.Null(engine.GetEncryptionMasterKey(Guid.NewGuid(), true));
            }
            finally
            {
                // Runs even when an assertion fails, leaving the user's store without the test
                // certificate.
                store.Remove(certificate);
            }
        }

        [Fact]
        public async Task WithoutCertificateTheEncryptedKeyIsAWarningInTheLog()
        {
            // No certificate thumbprint is configured, so the engine is expected to have no
            // encryption certificate.
            TestEngine engine = m_unit.CreateEngine();
            Assert.Null(engine.EncryptionCertificate);
            Guid encoder = Guid.NewGuid(), stream = Guid.NewGuid();
            using var first = new ManualResetEventSlim();
            engine.EncryptionMasterKeyUpdated += (_, _, _) => first.Set();
            engine.RegisterEncoderForEncryptionKeyRotation(encoder, stream);
            // Wait returns false after 5000 ms without a key, failing the assertion instead of
            // blocking.
            Assert.True(first.Wait(5000));
            engine.UnregisterEncodersForEncryptionKeyRotation(new List<Guid> { encoder });

            // Asking for the encrypted key without a certificate still returns a key object,
            // expected below to have a null Key, the plain key's MKI and a warning in the log.
            GuctSrtpKey encrypted = engine.GetEncryptionMasterKey(stream, true);
            // The log file is read only after Run completes, when the warning is expected to be
            // written.
            await engine.Run();

            Assert.Null(encrypted.Key);
            Assert.Equal(engine.GetEncryptionMasterKey(stream, false).Mki, encrypted.Mki);
            Assert.Contains("WARNING: The SRTP master key could not be encrypted with the user's certificate: no certificate is installed.",
                File.ReadAllText(engine.Logger.FilePath));
        }

        [Fact]
        public void NoKeyArrivesAfterUnregistering()
        {
            // Twenty encoders with a one-second delay produce many keys, so the handler's 100 ms
            // sleep leaves work pending at the moment of unregistering.
            TestEngine engine = m_unit.CreateEngine(UnitFixture.Parameters("Streaming.SrtpKeyRotationDelay", "1"));
            var encoders = Enumerable.Range(0, 20).Select(_ => Guid.NewGuid()).ToList();
            int count = 0;
            using var first = new ManualResetEventSlim();
            // Slow handlers keep callbacks queued while the encoders are unregistered.
            engine.EncryptionMasterKeyUpdated += (_, _, _) =>
            {
                // Handlers may run on several threads at once, hence the interlocked count.
                Interlocked.Increment(ref count);
                first.Set();
                Thread.Sleep(100);
            };
            encoders.ForEach(encoder => engine.RegisterEncoderForEncryptionKeyRotation(encoder, Guid.NewGuid()));
            first.Wait();
            engine.UnregisterEncodersForEncryptionKeyRotation(encoders);
            // The count is sampled as soon as unregistering returns; after 1500 ms, longer than
            // one rotation, it must be unchanged, so no key may be delivered once unregistering
            // has returned.
            int atUnregistering = Volatile.Read(ref count);
            Thread.Sleep(1500);

            Assert.Equal(atUnregistering, Volatile.Read(ref count));
        }
    }
}

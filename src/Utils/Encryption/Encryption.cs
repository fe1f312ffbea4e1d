using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Lantedor.UnitCertificationTool.Utils.Encryption
{
    /// <summary>
    /// An SRTP master key (master key + salt) with its master key identifier.
    /// </summary>
    public class GuctSrtpKey
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GuctSrtpKey(byte[] key, uint mki)
        {
            Key = key;
            Mki = mki;
        }

        /// <summary>The key</summary>
        public byte[] Key { get; }

        /// <summary>The master key identifier</summary>
        public uint Mki { get; }
    }

    /// <summary>
    /// Rotates the SRTP master keys of the registered encoders' streams.
    /// </summary>
    public class EncryptionManager
    {
        /// <summary>Size of an SRTP master key with its salt</summary>
        private const int KeySize = 30;

        private readonly Dictionary<Guid, Timer> m_rotations = new Dictionary<Guid, Timer>();
        private readonly Dictionary<Guid, List<Guid>> m_streams = new Dictionary<Guid, List<Guid>>();
        private int m_lastMki;

        /// <summary>
        /// Handles a new master key of a stream.
        /// </summary>
        public delegate void EncryptionMasterKeyUpdateHandler(object sender, Guid stream, GuctSrtpKey key);

        /// <summary>
        /// Raised with each new master key, for each stream of the encoder.
        /// </summary>
        public event EncryptionMasterKeyUpdateHandler EncryptionMasterKeyUpdated;

        /// <summary>
        /// Makes a new key for the streams of the encoder at once, then every delay.
        /// </summary>
        /// <param name="certificate">The user's certificate, that the keys may be encrypted with.</param>
        public void RegisterEntities(Guid encoder, List<Guid> streams, uint rotationDelaySeconds, X509Certificate2 certificate)
        {
            lock (m_rotations)
            {
                // The streams that the encoder registered before keep rotating with these.
                streams = m_streams.TryGetValue(encoder, out List<Guid> registered) ? registered.Union(streams).ToList() : streams;
                UnregisterEntities(new List<Guid> { encoder });
                m_streams[encoder] = streams;
                // The timer starts once it is in the table, which its callback checks.
                Timer timer = null;
                timer = new Timer(_ => RotateKey(timer, streams), null, Timeout.Infinite, Timeout.Infinite);
                m_rotations[encoder] = timer;
                timer.Change(0, rotationDelaySeconds * 1000);
            }
        }

        /// <summary>
        /// Stops the rotation of the keys of the encoders.
        /// </summary>
        public void UnregisterEntities(List<Guid> encoders)
        {
            lock (m_rotations)
            {
                foreach (Guid encoder in encoders)
                {
                    if (m_rotations.TryGetValue(encoder, out Timer timer))
                    {
                        timer.Dispose();
                        m_rotations.Remove(encoder);
                        m_streams.Remove(encoder);
                    }
                }
            }
        }

        /// <summary>
        /// Encrypts the key with the certificate's RSA public key (OAEP).
        /// </summary>
        /// <param name="messages">Receives what went wrong, instead of an exception.</param>
        /// <returns>The encrypted key, or null when it could not be encrypted.</returns>
        public static byte[] EncryptKeyWithCertificate(byte[] key, X509Certificate2 certificate, StringBuilder messages)
        {
            try
            {
                using (RSA rsa = certificate.GetRSAPublicKey())
                {
                    return rsa.Encrypt(key, RSAEncryptionPadding.OaepSHA1);
                }
            }
            catch (Exception e)
            {
                messages.AppendLine("The SRTP master key could not be encrypted with the user's certificate: " +
                    (certificate == null ? "no certificate is installed." : e.Message));
                return null;
            }
        }

        /// <summary>
        /// Raises a new key, unless the timer was stopped: a callback already queued may still run after
        /// Timer.Dispose (Mono does not wait for it), so the check is made under the lock that unregistering holds.
        /// </summary>
        private void RotateKey(Timer timer, List<Guid> streams)
        {
            lock (m_rotations)
            {
                if (!m_rotations.ContainsValue(timer))
                {
                    return;
                }
                var key = new byte[KeySize];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(key);
                }
                var srtpKey = new GuctSrtpKey(key, (uint)Interlocked.Increment(ref m_lastMki));
                foreach (Guid stream in streams)
                {
                    EncryptionMasterKeyUpdated?.Invoke(this, stream, srtpKey);
                }
            }
        }
    }
}

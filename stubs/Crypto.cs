// Stand-in for the maker's certificate library (Lantedor.VideoSurveillance.Common.Crypto), which cannot be had here:
// it looks certificates up in this machine's X509 stores.
using System.Security.Cryptography.X509Certificates;

namespace Lantedor.VideoSurveillance.Common.Crypto
{
    /// <summary>Allocator of the memory that holds secrets.</summary>
    public class SecureMemoryAllocator
    {
    }

    /// <summary>Holder of the program-wide crypto objects.</summary>
    public class SingletonHideout
    {
        /// <summary>The single instance.</summary>
        public static SingletonHideout Instance { get; } = new SingletonHideout();

        /// <summary>The allocator of secure memory.</summary>
        public SecureMemoryAllocator SecureMemoryAllocator { get; } = new SecureMemoryAllocator();
    }

    /// <summary>A certificate found by a <see cref="CertificateSource"/>.</summary>
    public class Certificate
    {
        /// <summary>Wraps the given certificate.</summary>
        public Certificate(X509Certificate2 realCertificate)
        {
            RealCertificate = realCertificate;
        }

        /// <summary>The certificate.</summary>
        public X509Certificate2 RealCertificate { get; }
    }

    /// <summary>Finds certificates in this machine's X509 stores.</summary>
    public class CertificateSource
    {
        private readonly SecureMemoryAllocator m_allocator;

        /// <summary>Creates a source using the given allocator.</summary>
        public CertificateSource(SecureMemoryAllocator allocator)
        {
            m_allocator = allocator;
        }

        /// <summary>Finds the certificate with the given thumbprint in the personal stores of the user and of the machine.</summary>
        /// <returns>The certificate, or null when absent.</returns>
        public Certificate GetCertificateMatchingThumbprint(string thumbprint)
        {
            foreach (StoreLocation location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                using (var store = new X509Store(StoreName.My, location))
                {
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                    if (found.Count > 0)
                    {
                        return new Certificate(found[0]);
                    }
                }
            }
            return null;
        }
    }
}

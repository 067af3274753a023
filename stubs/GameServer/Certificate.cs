// Stand-in for the game's server and the prototype's web pages: a self-signed TLS certificate for
// the name (or address) the client checks, kept in a file so runs reuse it, and made trusted on
// this machine through the current user's root store (the client's certificate check stays as it is).
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace GameServer
{
    public static class Certificate
    {
        public static X509Certificate2 LoadOrCreate(string folder, string hostName)
        {
            string path = Path.Combine(folder, hostName + ".pfx");
            if (File.Exists(path))
            {
                var cert = X509CertificateLoader.LoadPkcs12FromFile(path, null);
                if (cert.NotAfter > DateTime.Now.AddDays(1) && cert.HasPrivateKey) return cert;
                cert.Dispose();
            }
            Directory.CreateDirectory(folder);
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + hostName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                if (IPAddress.TryParse(hostName, out IPAddress address)) names.AddIpAddress(address);
                else names.AddDnsName(hostName);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10)))
                {
                    byte[] pfx = made.Export(X509ContentType.Pfx);
                    string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
                    File.WriteAllBytes(temp, pfx);
                    File.Move(temp, path, true);
                    return X509CertificateLoader.LoadPkcs12(pfx, null);
                }
            }
        }

        /// <summary>Adds the certificate (without its key) to the current user's root store unless it is there.</summary>
        public static void Trust(X509Certificate2 cert)
        {
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                if (store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count == 0)
                {
                    using (var publicOnly = X509CertificateLoader.LoadCertificate(cert.RawData)) store.Add(publicOnly);
                }
            }
        }
    }
}

// Stand-in plumbing shared by the server stand-ins (game web server, sign-in server): a Kestrel
// server on 127.0.0.1 only, with one request handler, that the start program and tests start in-process.
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public sealed class StandInServer : IDisposable
    {
        readonly WebApplication m_app;

        /// <summary>Base address, e.g. https://127.0.0.1:44309 (port 0 at start gives a free port).</summary>
        public string Url { get; }
        public int Port { get; }
        /// <summary>The self-signed certificate of an https stand-in; null for plain http.</summary>
        public X509Certificate2 Certificate { get; }

        internal StandInServer(int port, bool https, RequestDelegate handler)
        {
            if (https) Certificate = CreateSelfSignedCertificate();
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, port, l => { if (https) l.UseHttps(Certificate); }));
            m_app = builder.Build();
            m_app.Run(handler);
            m_app.StartAsync().GetAwaiter().GetResult();
            Url = m_app.Urls.First();
            Port = new Uri(Url).Port;
        }

        bool m_stopped;

        public void Stop()
        {
            if (m_stopped) return;
            m_stopped = true;
            m_app.StopAsync().GetAwaiter().GetResult();
            m_app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        public void Dispose() => Stop();

        static X509Certificate2 CreateSelfSignedCertificate()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName("localhost");
            san.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(san.Build());
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
        }
    }
}

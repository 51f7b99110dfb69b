// Stand-in for the app's servers: an HTTP forward proxy on 127.0.0.1 that answers every .example host the app
// calls. Plain http arrives in absolute form; https comes through CONNECT and is terminated with a certificate
// for the requested host, signed by a CA made at start. Requests sent to the stand-in itself (origin form,
// from loopback) are control requests of the tests.
// Usage: Backend --dir <dir>   writes <dir>/port and then <dir>/ca.pem, and logs to standard output.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Talvitec.Backend;

public record Request(string Method, string Target, Dictionary<string, string> Headers, byte[] Body);

public record Reply(int Status, string Body, string ContentType = "application/json; charset=utf-8", string Location = null);

public static class Program
{
    static Api api;
    static Certs certs;

    public static async Task Main(string[] args)
    {
        string dir = args.Length > 1 && args[0] == "--dir" ? args[1] : Path.Combine(Path.GetTempPath(), "talvitec-backend");
        Directory.CreateDirectory(dir);
        api = new Api(new Store(Path.Combine(AppContext.BaseDirectory, "data.json")));
        certs = new Certs();
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        File.WriteAllText(Path.Combine(dir, "port"), port.ToString());
        File.WriteAllText(Path.Combine(dir, "ca.pem.tmp"), certs.CaPem);
        File.Move(Path.Combine(dir, "ca.pem.tmp"), Path.Combine(dir, "ca.pem"), true);
        Log.Write($"stand-in servers listening on 127.0.0.1:{port}, CA in {Path.Combine(dir, "ca.pem")}");
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(client));
        }
    }

    static async Task Serve(TcpClient client)
    {
        using var c = client;
        Stream s = c.GetStream();
        string tlsHost = null;
        try
        {
            while (await ReadRequest(s) is Request req)
            {
                if (req.Method == "CONNECT")
                {
                    tlsHost = req.Target.Split(':')[0];
                    await s.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                    var ssl = new SslStream(s);
                    await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions { ServerCertificate = certs.For(tlsHost) });
                    s = ssl;
                    continue;
                }
                bool direct = tlsHost == null && req.Target.StartsWith("/");
                var url = direct ? new Uri("http://127.0.0.1" + req.Target)
                    : tlsHost != null ? new Uri("https://" + tlsHost + req.Target) : new Uri(req.Target);
                Reply r;
                try
                {
                    r = direct ? api.Control(req, url) : api.Handle(req, url);
                }
                catch (Exception ex)
                {
                    Log.Write($"error {url}: {ex}");
                    r = new Reply(500, "{\"Response\":\"Failure\",\"data\":[{\"Status\":\"Server error\"}]}");
                }
                await Write(s, r);
                if (req.Headers.TryGetValue("Connection", out var conn) && conn.Equals("close", StringComparison.OrdinalIgnoreCase))
                    break;
            }
        }
        catch (Exception ex) when (ex is IOException or AuthenticationException or SocketException) { }
    }

    static async Task<Request> ReadRequest(Stream s)
    {
        string line = await ReadLine(s);
        if (string.IsNullOrEmpty(line)) return null;
        var parts = line.Split(' ');
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (string h; !string.IsNullOrEmpty(h = await ReadLine(s));)
        {
            int i = h.IndexOf(':');
            headers[h[..i].Trim()] = h[(i + 1)..].Trim();
        }
        var body = new MemoryStream();
        if (headers.TryGetValue("Content-Length", out var cl))
        {
            var b = new byte[int.Parse(cl)];
            await s.ReadExactlyAsync(b);
            body.Write(b);
        }
        else if (headers.TryGetValue("Transfer-Encoding", out var te) && te.Contains("chunked"))
        {
            for (int n; (n = Convert.ToInt32((await ReadLine(s)).Split(';')[0], 16)) > 0; await ReadLine(s))
            {
                var b = new byte[n];
                await s.ReadExactlyAsync(b);
                body.Write(b);
            }
            while (!string.IsNullOrEmpty(await ReadLine(s))) { }
        }
        return new Request(parts[0], parts[1], headers, body.ToArray());
    }

    static async Task<string> ReadLine(Stream s)
    {
        var sb = new StringBuilder();
        var one = new byte[1];
        while (await s.ReadAsync(one) == 1)
        {
            if (one[0] == '\n') return sb.ToString().TrimEnd('\r');
            sb.Append((char)one[0]);
        }
        return sb.Length > 0 ? sb.ToString() : null;
    }

    static async Task Write(Stream s, Reply r)
    {
        var body = Encoding.UTF8.GetBytes(r.Body ?? "");
        var head = $"HTTP/1.1 {r.Status} {(r.Status == 302 ? "Found" : r.Status < 400 ? "OK" : "Error")}\r\n" +
                   $"Content-Type: {r.ContentType}\r\nContent-Length: {body.Length}\r\n" +
                   (r.Location != null ? $"Location: {r.Location}\r\n" : "") + "\r\n";
        await s.WriteAsync(Encoding.ASCII.GetBytes(head));
        await s.WriteAsync(body);
        await s.FlushAsync();
    }
}

/// <summary>The stand-in's certificate authority and the per-host certificates it signs.</summary>
public class Certs
{
    readonly X509Certificate2 ca;
    readonly ConcurrentDictionary<string, X509Certificate2> hosts = new();

    public Certs()
    {
        using var key = RSA.Create(2048);
        var req = new CertificateRequest("CN=Talvitec stand-in CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
        ca = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
    }

    public string CaPem => ca.ExportCertificatePem();

    public X509Certificate2 For(string host) => hosts.GetOrAdd(host, h =>
    {
        using var key = RSA.Create(2048);
        var req = new CertificateRequest("CN=" + h, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddDnsName(h);
        req.CertificateExtensions.Add(san.Build());
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
        var serial = RandomNumberGenerator.GetBytes(16);
        serial[0] &= 0x7f;
        using var cert = req.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial);
        using var withKey = cert.CopyWithPrivateKey(key);
        return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
    });
}

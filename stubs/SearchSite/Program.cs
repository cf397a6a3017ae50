// Stands in for the search engines and web services the library reads (Baidu, Bing, Google, 360, Sogou, Yahoo,
// Youdao, the four mobile search pages, the 360 index, whois.chinaz.com and seo.chinaz.com), which can't be
// reached here. It is an HTTP proxy on 127.0.0.1: a plain request carries the absolute URL; an https one arrives
// as CONNECT host:443 and is answered over TLS with a certificate made for that host. Every answer is rendered
// from the data file, in the markup that each part of the library reads (shared/search-site.md).
// Usage: SearchSite [port, 0 for a free one] [data file]. The first line printed is the port, then the public
// key that all its certificates share.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Collections.Concurrent;

namespace SearchSite
{
    public static class Program
    {
        static readonly RSA Key = RSA.Create(2048);
        static readonly ConcurrentDictionary<string, X509Certificate2> Certificates = new ConcurrentDictionary<string, X509Certificate2>();
        static Site site;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            site = new Site(File.ReadAllLines(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.tsv")));
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start(100);
            Console.WriteLine("{0} {1}", ((IPEndPoint)listener.LocalEndpoint).Port, Certificate("localhost").GetPublicKeyString());
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }

        static X509Certificate2 Certificate(string host)
        {
            return Certificates.GetOrAdd(host, h =>
            {
                CertificateRequest request = new CertificateRequest("CN=" + h, Key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(h);
                request.CertificateExtensions.Add(names.Build());
                return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            });
        }

        static async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    string[] request = await ReadRequestLine(stream);
                    if (request == null) return;
                    Uri url;
                    if (request[0] == "CONNECT")
                    {
                        string host = request[1].Split(':')[0];
                        await Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                        SslStream tls = new SslStream(stream);
                        await tls.AuthenticateAsServerAsync(Certificate(host));
                        stream = tls;
                        request = await ReadRequestLine(stream);
                        if (request == null) return;
                        url = new Uri("https://" + host + request[1]);
                    }
                    else
                        url = new Uri(request[1]);
                    Answer answer = site.Answer(url);
                    byte[] body = Encoding.UTF8.GetBytes(answer.Body);
                    // A client talking to a proxy reads Proxy-Connection, not Connection, to learn that the connection closes.
                    string head = string.Format("HTTP/1.1 {0}\r\nContent-Type: {1}; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n{3}{4}\r\n",
                        answer.Status, answer.ContentType, body.Length, answer.Location == null ? "" : "Location: " + answer.Location + "\r\n",
                        url.Scheme == "http" ? "Proxy-Connection: close\r\n" : "");
                    await Write(stream, Encoding.ASCII.GetBytes(head));
                    await Write(stream, body);
                    await stream.FlushAsync();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>Reads a request's head and gives its first line's words; null when the peer closes first.</summary>
        static async Task<string[]> ReadRequestLine(Stream stream)
        {
            List<byte> head = new List<byte>();
            byte[] one = new byte[1];
            while (head.Count < 4 || head[head.Count - 1] != '\n' || head[head.Count - 3] != '\n')
            {
                if (await stream.ReadAsync(one, 0, 1) == 0) return null;
                head.Add(one[0]);
            }
            return Encoding.ASCII.GetString(head.ToArray()).Split("\r\n")[0].Split(' ');
        }

        static Task Write(Stream stream, byte[] bytes)
        {
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}

/*
 * Starts the stub search site once per test collection and routes all WebRequest traffic through
 * it. The stub prints its port and certificate key on its first output line. The fixture parses
 * that line, sets the process-wide default proxy and certificate callback, and kills the stub when
 * the collection ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace HtmlService.SearchEngine.Tests
{
    /// <summary>
    /// Starts the built stubs/SearchSite and points .NET's default proxy at it; only its certificates are accepted.
    /// </summary>
    public class SearchSiteFixture : IDisposable
    {
        private readonly Process process;

        public SearchSiteFixture()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries' folder until it finds one that holds
            // stubs/SearchSite.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "SearchSite")))
                dir = dir.Parent;
            // Takes the first SearchSite.dll found anywhere under the stub's bin folder, whatever
            // its build configuration.
            string dll = Directory.GetFiles(Path.Combine(dir.FullName, "stubs", "SearchSite", "bin"), "SearchSite.dll", SearchOption.AllDirectories).First();
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" 0") { UseShellExecute = false, RedirectStandardOutput = true });
            // The first line holds the port and the certificate's public key string, separated by
            // one space. Reading it also waits until the stub is ready.
            string[] first = process.StandardOutput.ReadLine().Split(' ');
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", int.Parse(first[0]));
            // This callback is global to the process, so every HTTPS request made during the tests
            // is checked against the stub's key.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate.GetPublicKeyString() == first[1];
        }

        public void Dispose()
        {
            // Ends the stub when the collection finishes.
            process.Kill();
        }
    }

    /// <summary>
    /// Tests in one xUnit collection share this single fixture and do not run in parallel with each
    /// other. The tests rely on that, because they change process-wide proxies.
    /// </summary>
    [CollectionDefinition("SearchSite")]
    public class SearchSiteCollection : ICollectionFixture<SearchSiteFixture>
    {
    }
}

using System;
using System.Net;
using HtmlService.SearchEngine;

namespace Example
{
    /// <summary>
    /// Prints each engine's rank of a domain for a keyword, then each engine's count of the domain's pages.
    /// Usage: Example.exe KEYWORD DOMAIN KEY, where KEY is the public key that stubs/SearchSite prints on its first
    /// line; only certificates with that key are accepted.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate.GetPublicKeyString() == args[2];
            foreach (var rank in EngineManager.Overshot(args[0], args[1]))
                Console.WriteLine("{0} rank: {1}", rank.Key, rank.Value == null ? "none" : rank.Value.Rank.ToString());
            foreach (var site in EngineManager.GetSite(args[1]))
                Console.WriteLine("{0} pages: {1}", site.Key, site.Value == null ? "none" : site.Value.SiteNum);
        }
    }
}

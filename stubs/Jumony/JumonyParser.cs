// Stands in for Jumony's parser (Ivony.Html.Parser): hands the text to HtmlAgilityPack.
using System;
using System.IO;
using HtmlAgilityPack;

namespace Ivony.Html.Parser
{
    public class JumonyParser
    {
        public IHtmlDocument LoadDocument(TextReader reader, Uri uri)
        {
            HtmlDocument document = new HtmlDocument();
            document.Load(reader);
            return new HtmlDocumentAdapter(document);
        }
    }
}

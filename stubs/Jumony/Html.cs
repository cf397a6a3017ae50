// Stands in for Jumony's Ivony.Html document model: only the members the library calls, over an HtmlAgilityPack tree.
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Ivony.Html.Css;

namespace Ivony.Html
{
    public interface IHtmlAttribute
    {
        string AttributeValue { get; }
    }

    public interface IHtmlContainer
    {
        IEnumerable<IHtmlElement> Find(string selector);
        IHtmlElement FindFirst(string selector);
        IHtmlElement FindSingle(string selector);
        IHtmlElement FindLast(string selector);
        IEnumerable<IHtmlElement> Elements();
        string InnerText();
        string InnerHtml();
        void InnerHtml(string html);
    }

    public interface IHtmlDocument : IHtmlContainer
    {
    }

    public interface IHtmlElement : IHtmlContainer
    {
        IHtmlAttribute Attribute(string name);
        IHtmlElement Parent();
        IHtmlElement AddElement(int index, string name);
        IHtmlAttribute AddAttribute(string name, string value);
        void Remove();
    }

    internal class HtmlAttributeAdapter : IHtmlAttribute
    {
        private readonly HtmlAttribute attribute;
        public HtmlAttributeAdapter(HtmlAttribute attribute) { this.attribute = attribute; }
        public string AttributeValue { get { return HtmlEntity.DeEntitize(attribute.Value); } }
    }

    internal class HtmlContainer : IHtmlContainer
    {
        protected readonly HtmlNode node;
        public HtmlContainer(HtmlNode node) { this.node = node; }

        /// <summary>Descendants matching the selector, in document order.</summary>
        public IEnumerable<IHtmlElement> Find(string selector)
        {
            CssSelector css = CssSelector.Parse(selector);
            return node.Descendants().Where(n => n.NodeType == HtmlNodeType.Element && css.IsMatch(n))
                .Select(n => (IHtmlElement)new HtmlElementAdapter(n)).ToList();
        }

        public IHtmlElement FindFirst(string selector) { return Find(selector).FirstOrDefault(); }

        public IHtmlElement FindLast(string selector) { return Find(selector).LastOrDefault(); }

        /// <summary>
        /// No match gives null in this stub, whereas Jumony's FindSingle throws when no element or
        /// more than one element matches.
        /// </summary>
        public IHtmlElement FindSingle(string selector)
        {
            List<IHtmlElement> found = Find(selector).Take(2).ToList();
            if (found.Count > 1)
                throw new InvalidOperationException("More than one element matches " + selector);
            return found.FirstOrDefault();
        }

        public IEnumerable<IHtmlElement> Elements()
        {
            return node.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element).Select(n => (IHtmlElement)new HtmlElementAdapter(n)).ToList();
        }

        public string InnerText() { return HtmlEntity.DeEntitize(node.InnerText); }
        public string InnerHtml() { return node.InnerHtml; }
        public void InnerHtml(string html) { node.InnerHtml = html; }
    }

    internal class HtmlDocumentAdapter : HtmlContainer, IHtmlDocument
    {
        public HtmlDocumentAdapter(HtmlDocument document) : base(document.DocumentNode) { }
    }

    internal class HtmlElementAdapter : HtmlContainer, IHtmlElement
    {
        public HtmlElementAdapter(HtmlNode node) : base(node) { }

        public IHtmlAttribute Attribute(string name)
        {
            HtmlAttribute attribute = node.Attributes[name];
            return attribute == null ? null : new HtmlAttributeAdapter(attribute);
        }

        public IHtmlElement Parent()
        {
            HtmlNode parent = node.ParentNode;
            return parent != null && parent.NodeType == HtmlNodeType.Element ? new HtmlElementAdapter(parent) : null;
        }

        public IHtmlElement AddElement(int index, string name)
        {
            HtmlNode child = node.OwnerDocument.CreateElement(name);
            if (index >= node.ChildNodes.Count)
                node.AppendChild(child);
            else
                node.InsertBefore(child, node.ChildNodes[index]);
            return new HtmlElementAdapter(child);
        }

        public IHtmlAttribute AddAttribute(string name, string value)
        {
            return new HtmlAttributeAdapter(node.Attributes.Append(name, value));
        }

        public void Remove() { node.Remove(); }
    }
}

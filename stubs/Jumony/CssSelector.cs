// Stands in for Jumony's CSS selector engine (Ivony.Html.Css): type, .class, #id, [attr op value] and :not()
// compounds, joined by descendant and child combinators, in comma-separated groups.
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace Ivony.Html.Css
{
    /// <summary>
    /// This stub matches a node by testing the last compound of a group against it and then walking
    /// up the tree for the earlier compounds. The sibling combinators + and ~, and every
    /// pseudo-class other than :not(), throw FormatException here, whereas Jumony's selector parser
    /// accepts them.
    /// </summary>
    public class CssSelector
    {
        private class Step
        {
            public string Tag;
            public string Id;
            public List<string> Classes = new List<string>();
            public List<string[]> Attributes = new List<string[]>();
            public List<Step> Not = new List<Step>();
            public char Combinator = ' ';

            public bool IsMatch(HtmlNode node)
            {
                if (Tag != null && Tag != "*" && !string.Equals(Tag, node.Name, StringComparison.OrdinalIgnoreCase))
                    return false;
                if (Id != null && node.GetAttributeValue("id", null) != Id)
                    return false;
                string[] classes = node.GetAttributeValue("class", "").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (Classes.Any(c => !classes.Contains(c)))
                    return false;
                foreach (string[] attribute in Attributes)
                {
                    string value = node.GetAttributeValue(attribute[0], null);
                    if (value == null || !Compare(value, attribute[1], attribute[2]))
                        return false;
                }
                return !Not.Any(n => n.IsMatch(node));
            }

            private static bool Compare(string value, string op, string expected)
            {
                switch (op)
                {
                    case "": return true;
                    case "=": return value == expected;
                    case "*=": return value.Contains(expected);
                    case "^=": return value.StartsWith(expected);
                    case "$=": return value.EndsWith(expected);
                    case "~=": return value.Split(' ').Contains(expected);
                    default: throw new FormatException("Unsupported attribute operator " + op);
                }
            }
        }

        private readonly List<List<Step>> groups = new List<List<Step>>();

        public static CssSelector Parse(string selector)
        {
            CssSelector css = new CssSelector();
            foreach (string group in SplitTopLevel(selector))
                css.groups.Add(ParseGroup(group.Trim()));
            return css;
        }

        public bool IsMatch(HtmlNode node)
        {
            return groups.Any(steps => IsMatch(node, steps, steps.Count - 1));
        }

        private static bool IsMatch(HtmlNode node, List<Step> steps, int index)
        {
            if (!steps[index].IsMatch(node))
                return false;
            if (index == 0)
                return true;
            HtmlNode parent = node.ParentNode;
            if (steps[index].Combinator == '>')
                return parent != null && parent.NodeType == HtmlNodeType.Element && IsMatch(parent, steps, index - 1);
            for (; parent != null && parent.NodeType == HtmlNodeType.Element; parent = parent.ParentNode)
            {
                if (IsMatch(parent, steps, index - 1))
                    return true;
            }
            return false;
        }

        private static IEnumerable<string> SplitTopLevel(string selector)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < selector.Length; i++)
            {
                char c = selector[i];
                if (c == '(' || c == '[') depth++;
                else if (c == ')' || c == ']') depth--;
                else if (c == ',' && depth == 0)
                {
                    yield return selector.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return selector.Substring(start);
        }

        private static List<Step> ParseGroup(string text)
        {
            List<Step> steps = new List<Step>();
            int i = 0;
            char combinator = ' ';
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '>') { combinator = '>'; i++; continue; }
                Step step = ParseCompound(text, ref i);
                step.Combinator = combinator;
                steps.Add(step);
                combinator = ' ';
            }
            if (steps.Count == 0)
                throw new FormatException("Empty selector");
            return steps;
        }

        private static Step ParseCompound(string text, ref int i)
        {
            Step step = new Step();
            if (i < text.Length && (text[i] == '*' || IsNameChar(text[i])))
                step.Tag = text[i] == '*' ? text[i++].ToString() : ReadName(text, ref i);
            while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '>' && text[i] != ')')
            {
                char c = text[i++];
                if (c == '.')
                    step.Classes.Add(ReadName(text, ref i));
                else if (c == '#')
                    step.Id = ReadName(text, ref i);
                else if (c == '[')
                {
                    int end = text.IndexOf(']', i);
                    step.Attributes.Add(ParseAttribute(text.Substring(i, end - i)));
                    i = end + 1;
                }
                else if (c == ':' && string.Compare(text, i, "not(", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    i += 4;
                    step.Not.Add(ParseCompound(text, ref i));
                    i++; // ')'
                }
                else
                    throw new FormatException("Unsupported selector " + text);
            }
            return step;
        }

        private static string[] ParseAttribute(string text)
        {
            int op = text.IndexOfAny(new[] { '=', '*', '^', '$', '~' });
            if (op < 0)
                return new[] { text.Trim(), "", "" };
            int eq = text.IndexOf('=', op);
            string value = text.Substring(eq + 1).Trim().Trim('"', '\'');
            return new[] { text.Substring(0, op).Trim(), text.Substring(op, eq - op + 1), value };
        }

        private static bool IsNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '-' || c == '_';
        }

        private static string ReadName(string text, ref int i)
        {
            int start = i;
            while (i < text.Length && IsNameChar(text[i]))
                i++;
            return text.Substring(start, i - start);
        }
    }
}

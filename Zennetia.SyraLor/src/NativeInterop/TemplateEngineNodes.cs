using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace NativeInterop
{
    /// <summary>
    /// Lines of style text passed through the template engine. Each "$(path)" in them is replaced
    /// by the value the dotted path names in the parameters, and the block starts with a
    /// "LINE n" marker giving the source line it came from.
    /// </summary>
    class TextNode : IQueryFormatter
    {
        private static Regex directiveLineRx = new Regex(@"^\s*#", RegexOptions.Compiled);
        private static Regex substitutionRx = new Regex(@"\$\((?<path>[A-Za-z_][A-Za-z0-9_.]*)\)", RegexOptions.Compiled);

        private int m_line;
        private List<string> m_lines;

        /// <summary>
        /// Takes the lines up to the next directive line or the end of the input.
        /// </summary>
        public static TextNode Parse(LineReader stream)
        {
            var node = new TextNode { m_line = stream.LineNumber, m_lines = new List<string>() };
            while (stream.PeekLine() != null && !directiveLineRx.IsMatch(stream.PeekLine()))
            {
                node.m_lines.Add(stream.AdvanceLine());
            }
            return node;
        }

        public void Format(Dictionary<string, object> parameters, StringBuilder output)
        {
            output.AppendFormat(CultureInfo.InvariantCulture, "LINE {0}\n", m_line);
            foreach (string line in m_lines)
            {
                output.Append(substitutionRx.Replace(line, match => ToText(TemplateEngine.ResolvePath(parameters, match.Groups["path"].Value))));
                output.Append("\n");
            }
        }

        internal static string ToText(object value)
        {
            if (value == null) return string.Empty;
            if (value is bool) return (bool)value ? "true" : "false";
            var formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }
    }

    /// <summary>
    /// "#foreach $(item) in $(path)" ... "#end": the enclosed block is written once for each
    /// element of the list the path names, with $(item) standing for the element.
    /// </summary>
    class ForeachDirective : IQueryFormatter
    {
        private static Regex foreachTagLineRx = new Regex(@"^\s*#foreach\s+\$\((?<id>[a-z]+)\)\s+in\s+\$\((?<path>[A-Za-z_][A-Za-z0-9_.]*)\)\s*$", RegexOptions.IgnoreCase);
        private static Regex endTagLineRx = new Regex(@"^\s*#end\s*$", RegexOptions.IgnoreCase);

        private string m_itemIdent;
        private string m_listPath;
        private TemplateBlock m_body;

        /// <summary>
        /// Returns null when the #foreach line is malformed; a missing #end throws.
        /// </summary>
        public static ForeachDirective Parse(LineReader stream)
        {
            Match match = foreachTagLineRx.Match(stream.PeekLine());
            if (!match.Success)
            {
                return null;
            }
            int line = stream.LineNumber;
            stream.AdvanceLine();

            TemplateBlock body = TemplateBlock.Parse(stream);
            if (stream.PeekLine() == null || !endTagLineRx.IsMatch(stream.PeekLine()))
            {
                throw new FormatException(string.Format("-- line {0} col {1}: #foreach without #end", line, 1));
            }
            stream.AdvanceLine();

            return new ForeachDirective
            {
                m_itemIdent = match.Groups["id"].Value,
                m_listPath = match.Groups["path"].Value,
                m_body = body
            };
        }

        public void Format(Dictionary<string, object> parameters, StringBuilder output)
        {
            var items = TemplateEngine.ResolvePath(parameters, m_listPath) as IEnumerable;
            if (items == null || items is string)
            {
                throw new FormatException(string.Format("#foreach: $({0}) is not a list", m_listPath));
            }
            object previous;
            bool hadPrevious = parameters.TryGetValue(m_itemIdent, out previous);
            try
            {
                foreach (object item in items)
                {
                    parameters[m_itemIdent] = item;
                    m_body.Format(parameters, output);
                }
            }
            finally
            {
                if (hadPrevious) parameters[m_itemIdent] = previous;
                else parameters.Remove(m_itemIdent);
            }
        }
    }

    /// <summary>
    /// Reads the JSON value of a #define: objects become Dictionary&lt;string, object&gt; (so
    /// dotted paths can walk them), arrays List&lt;object&gt;, numbers double, and true, false
    /// and null themselves. Malformed text throws FormatException.
    /// </summary>
    static class ExpressionEvaluator
    {
        public static object Parse(string json)
        {
            int position = 0;
            object value = ParseValue(json, ref position);
            SkipSpace(json, ref position);
            if (position != json.Length)
            {
                throw new FormatException(string.Format("Unexpected text at {0}", position));
            }
            return value;
        }

        static void SkipSpace(string text, ref int position)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position])) position++;
        }

        static object ParseValue(string text, ref int position)
        {
            SkipSpace(text, ref position);
            if (position >= text.Length) throw new FormatException("Unexpected end of text");
            char c = text[position];
            if (c == '{') return ParseObject(text, ref position);
            if (c == '[') return ParseArray(text, ref position);
            if (c == '"') return ParseString(text, ref position);
            if (Match(text, ref position, "true")) return true;
            if (Match(text, ref position, "false")) return false;
            if (Match(text, ref position, "null")) return null;
            return ParseNumber(text, ref position);
        }

        static bool Match(string text, ref int position, string word)
        {
            if (string.CompareOrdinal(text, position, word, 0, word.Length) != 0) return false;
            position += word.Length;
            return true;
        }

        static void Expect(string text, ref int position, char expected)
        {
            SkipSpace(text, ref position);
            if (position >= text.Length || text[position] != expected)
                throw new FormatException(string.Format("'{0}' expected at {1}", expected, position));
            position++;
        }

        static Dictionary<string, object> ParseObject(string text, ref int position)
        {
            var result = new Dictionary<string, object>();
            Expect(text, ref position, '{');
            SkipSpace(text, ref position);
            if (position < text.Length && text[position] == '}')
            {
                position++;
                return result;
            }
            while (true)
            {
                SkipSpace(text, ref position);
                string key = ParseString(text, ref position);
                Expect(text, ref position, ':');
                result[key] = ParseValue(text, ref position);
                SkipSpace(text, ref position);
                if (position < text.Length && text[position] == ',')
                {
                    position++;
                    continue;
                }
                Expect(text, ref position, '}');
                return result;
            }
        }

        static List<object> ParseArray(string text, ref int position)
        {
            var result = new List<object>();
            Expect(text, ref position, '[');
            SkipSpace(text, ref position);
            if (position < text.Length && text[position] == ']')
            {
                position++;
                return result;
            }
            while (true)
            {
                result.Add(ParseValue(text, ref position));
                SkipSpace(text, ref position);
                if (position < text.Length && text[position] == ',')
                {
                    position++;
                    continue;
                }
                Expect(text, ref position, ']');
                return result;
            }
        }

        static string ParseString(string text, ref int position)
        {
            Expect(text, ref position, '"');
            var result = new StringBuilder();
            while (position < text.Length)
            {
                char c = text[position++];
                if (c == '"') return result.ToString();
                if (c != '\\')
                {
                    result.Append(c);
                    continue;
                }
                if (position >= text.Length) break;
                char escaped = text[position++];
                switch (escaped)
                {
                    case 'n': result.Append('\n'); break;
                    case 't': result.Append('\t'); break;
                    case 'r': result.Append('\r'); break;
                    case 'b': result.Append('\b'); break;
                    case 'f': result.Append('\f'); break;
                    case 'u':
                        if (position + 4 > text.Length) throw new FormatException("Bad \\u escape");
                        result.Append((char)int.Parse(text.Substring(position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        position += 4;
                        break;
                    default: result.Append(escaped); break;
                }
            }
            throw new FormatException("Unterminated string");
        }

        static double ParseNumber(string text, ref int position)
        {
            int start = position;
            while (position < text.Length && "+-0123456789.eE".IndexOf(text[position]) >= 0) position++;
            double value;
            if (position == start || !double.TryParse(text.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new FormatException(string.Format("Value expected at {0}", start));
            return value;
        }
    }
}

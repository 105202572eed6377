/*
 * Renders a line-based text template into a StringBuilder. LineReader supplies one line of
 * lookahead with // comments already removed. TemplateBlock.Parse turns the lines into an ordered
 * list of formatters: #define blocks, #foreach blocks and plain text runs. Render parses the whole
 * input as one block, rejects an #end left over at the top level, and then formats every node in
 * order against one shared parameter dictionary. DefineDirective adds its value to that dictionary
 * while formatting, so the entry exists for every node formatted after it, and ResolvePath walks
 * dotted names through nested dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using System.Globalization;

namespace NativeInterop
{
    /// <summary>
    /// m_current holds the next unread line, or null once input is exhausted. Parsers inspect it
    /// with PeekLine and consume it with AdvanceLine.
    /// </summary>
    class LineReader
    {
        #region Private members

        private TextReader m_reader;
        private string m_current;
        /// <summary>
        /// This is the number of the line held in m_current, which is 1 after the constructor's
        /// first read. It keeps growing with each AdvanceLine, even past the end of input.
        /// </summary>
        private int m_nLine;

        #endregion

        #region Constructors

        public LineReader(Stream input)
        {
            m_reader = new StreamReader(input);
            m_nLine = 0;
            AdvanceLine();
        }

        #endregion

        #region Public Functions/Properties

        /// <summary>
        /// The current line number. Indexed from 1;
        /// </summary>
        public int LineNumber
        {
            get
            {
                return this.m_nLine;
            }
        }

        /// <summary>
        /// Gets the current line being processed.
        /// </summary>
        public string PeekLine()
        {
            return this.m_current;
        }

        /// <summary>
        /// Moves to the next line to process.
        /// </summary>
        public string AdvanceLine()
        {
            m_nLine++;
            string current = m_current;
            m_current = m_reader.ReadLine();

            if (m_current != null)
            {
                // Comments are stripped once, as each line is read, so every line the parsers see
                // through PeekLine is already comment-free.
                m_current = m_commentRx.Replace(m_current, string.Empty);
            }

            return current;
        }

        #endregion

        /// <summary>
        /// Matches from the first // that has at least one character after it to the end of the
        /// line, so "a = 1; // note" becomes "a = 1; ". A // with nothing after it is kept, and a
        /// // inside quoted text is removed like any other.
        /// </summary>
        static Regex m_commentRx = new Regex(@"\/\/.+$");
    }

    class TemplateEngine
    {
        public static void Render(Stream input, Dictionary<string, object> parameters, StringBuilder output)
        {
            LineReader stream = new LineReader(input);
            TemplateBlock block = TemplateBlock.Parse(stream);

            // TemplateBlock.Parse stops before the end of input only on a #end line, which it
            // leaves unread. At the top level no block is open, so a line left here is an
            // unmatched #end, and the reported column is always 1.
            if (stream.PeekLine() != null)
            {
                string error = string.Format("-- line {0} col {1}: Unexpected #end",
                    stream.LineNumber,
                    1);
                throw new FormatException(error);
            }

            block.Format(parameters, output);
        }

        internal static object ResolvePath(Dictionary<string, object> parameters, string path)
        {
            // Each dot-separated segment indexes one level deeper, so "a.b" yields
            // parameters["a"]["b"]. A missing key throws KeyNotFoundException, and a
            // non-dictionary value before the last segment throws InvalidCastException.
            string[] parts = path.Split('.');
            object current = parameters;

            for (int i = 0; i < parts.Length; i++)
            {
                current = ((Dictionary<string, object>)current)[parts[i]];
            }

            return current;
        }
    }

    class TemplateBlock : IQueryFormatter
    {
        /// <summary>
        /// The parsed nodes are kept in source order, and Format runs them in this order. The order
        /// matters because a #define adds its entry only when it is formatted.
        /// </summary>
        private List<IQueryFormatter> m_preprocesCommands;

        /// <summary>
        /// Any line whose first non-blank character is # counts as a directive. The command is the
        /// run of letters right after #, which may be empty, and the rest of the line is ignored by
        /// this pattern.
        /// </summary>
        static Regex m_preprocessTagLineRx = new Regex(@"^\s*#(?<command>[a-z]*)\s*.*", RegexOptions.IgnoreCase);

        public static TemplateBlock Parse(LineReader stream)
        {
            List<IQueryFormatter> preprocesCommands = new List<IQueryFormatter>();

            while (stream.PeekLine() != null)
            {
                Match match = m_preprocessTagLineRx.Match(stream.PeekLine());
                if (match.Success)
                {
                    // Yay preprocessor command
                    string command = match.Groups["command"].Value;
                    if (command == "end")
                    {
                        // The #end line is not consumed, so the code that called Parse decides
                        // what to do with it; Render treats it as an error.
                        break;
                    }
                    else if (command == "define")
                    {
                        DefineDirective def = DefineDirective.Parse(stream);
                        // DefineDirective.Parse returns null only when the header fails its
                        // stricter pattern, before any line is consumed, so PeekLine still shows
                        // the #define line used for the column.
                        if (def != null)
                            preprocesCommands.Add(def);
                        else
                        {
                            string error = string.Format("-- line {0} col {1}: Error in #define",
                                stream.LineNumber,
                                stream.PeekLine().IndexOf('#') + 1);
                            throw new FormatException(error);
                        }
                    }
                    else if (command == "foreach")
                    {
                        ForeachDirective forEachToken = ForeachDirective.Parse(stream);
                        if (forEachToken != null)
                            preprocesCommands.Add(forEachToken);
                        else
                        {
                            string error = string.Format("-- line {0} col {1}: Error in #foreach",
                                stream.LineNumber,
                                stream.PeekLine().IndexOf('#') + 1);
                            throw new FormatException(error);
                        }
                    }
                    else
                    {
                        // The column is the 1-based position of # in the line. The named command
                        // is the first whitespace-separated word of the trimmed line, so "#ifdef
                        // X" reports #ifdef.
                        string error = string.Format("-- line {0} col {1}: Invalid preprocessor command {2}",
                            stream.LineNumber,
                            stream.PeekLine().IndexOf('#') + 1,
                            stream.PeekLine().Trim().Split(' ', '\t')[0]);
                        throw new FormatException(error);
                    }
                }
                else
                {
                    // This is just some normal code that we just need to pipe through.
                    TextNode codeToken = TextNode.Parse(stream);
                    preprocesCommands.Add(codeToken);
                }
            }

            return new TemplateBlock()
            {
                m_preprocesCommands = preprocesCommands
            };
        }

        public void Format(Dictionary<string, object> parameters, StringBuilder output)
        {
            foreach (IQueryFormatter preProcessCommand in m_preprocesCommands)
            {
                preProcessCommand.Format(parameters, output);
            }
        }
    }

    class DefineDirective : IQueryFormatter
    {
        private string m_defineIdent;
        private object m_defineValue;
        private int m_line;
        /// <summary>
        /// The identifier inside $( ) may contain only letters: "#define $(cfg)" matches, while
        /// "#define $(cfg1)" does not, which makes Parse return null.
        /// </summary>
        private static Regex defineTagLineRx = new Regex(@"^\s*#define\s+\$\((?<id>[a-z]+)\)\s*$", RegexOptions.IgnoreCase);
        /// <summary>
        /// To close a define body, a line must hold nothing but #end and whitespace.
        /// </summary>
        private static Regex endTagLineRx = new Regex(@"^\s*#end\s*$", RegexOptions.IgnoreCase);

        public static DefineDirective Parse(LineReader stream)
        {
            Match matchDefineTagLine = defineTagLineRx.Match(stream.PeekLine());
            if (!matchDefineTagLine.Success)
            {
                return null;
            }

            int definedLine = stream.LineNumber;
            // The header line is consumed first. Body lines are then gathered with \n after each
            // one until a line consisting only of #end.
            stream.AdvanceLine();

            StringBuilder json = new StringBuilder();

            while (stream.PeekLine() != null)
            {
                if (endTagLineRx.IsMatch(stream.PeekLine()))
                {
                    break;
                }

                json.Append(stream.PeekLine());
                json.Append("\n");
                stream.AdvanceLine();
            }

            if (stream.PeekLine() == null || !endTagLineRx.IsMatch(stream.PeekLine()))
            {
                // Reaching the end of input without a closing #end throws a FormatException that
                // carries no line number.
                throw new FormatException();
            }
            int endLine = stream.LineNumber;
            // The closing #end is consumed here, unlike in TemplateBlock.Parse, which leaves it
            // for its caller.
            stream.AdvanceLine();

            object jsonObject;
            try {
                jsonObject = ExpressionEvaluator.Parse(json.ToString());
            }
            catch (FormatException) {
                // A body that fails to parse is reported at the #define line, column 1, with the
                // identifier. The original exception's message is not kept.
                string error = string.Format("-- line {0} col {1}: Error in #define {2}",
                    definedLine,
                    1,
                    matchDefineTagLine.Groups["id"]);
                throw new FormatException(error);
            }

            return new DefineDirective()
            {
                m_defineIdent = matchDefineTagLine.Groups["id"].Value,
                m_defineValue = jsonObject,
                m_line = endLine
            };
        }

        public void Format(Dictionary<string, object> parameters, StringBuilder output)
        {
            // The marker carries the line number of the define's #end, not that of its #define
            // header.
            output.AppendFormat(CultureInfo.InvariantCulture, "LINE {0}\n", this.m_line);

            // Dictionary.Add throws ArgumentException for a key that already exists. Two defines
            // with the same name, or formatting twice into the same dictionary, therefore fail
            // here.
            parameters.Add(this.m_defineIdent, this.m_defineValue);
        }
    }
}

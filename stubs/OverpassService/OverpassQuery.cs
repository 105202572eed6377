// Stand-in of the Overpass API service: the Overpass QL subset it answers. Settings [out:json],
// [timeout:..], [maxsize:..], [bbox:s,w,n,e]; queries node/way/relation/nwr with tag filters
// ["k"], [!"k"], ["k"="v"], ["k"!="v"], ["k"~"re"], ["k"!~"re"] (",i" ignores case), a bounding
// box (s,w,n,e), ids (id) or (id:1,2), an input set (.name) and "-> .name"; unions ( ... );
// ._ / .name statements; recursion > >> <; out [ids|skel|body|tags|meta|geom|qt|asc] in JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace OverpassService
{
    public sealed class OverpassQuery
    {
        private readonly OverpassDatabase _database;
        private readonly Dictionary<string, List<OsmElementData>> _sets = new Dictionary<string, List<OsmElementData>>();
        private readonly JArray _output = new JArray();
        private double[] _globalBbox;
        private string _text;
        private int _pos;

        public OverpassQuery(OverpassDatabase database)
        {
            _database = database;
        }

        /// <summary>Runs the query and gives the service's JSON answer; a query it cannot read throws FormatException.</summary>
        public string Execute(string query)
        {
            _text = Regex.Replace(query, @"/\*.*?\*/|//[^\n]*", " ", RegexOptions.Singleline);
            _pos = 0;
            _sets["_"] = new List<OsmElementData>();

            // Settings come first: [key:value]...;
            SkipSpace();
            while (Peek('['))
            {
                string setting = ReadUntil(']');
                _pos++;
                int colon = setting.IndexOf(':');
                string key = colon < 0 ? setting.Trim() : setting.Substring(0, colon).Trim();
                string value = colon < 0 ? "" : setting.Substring(colon + 1).Trim();
                if (key == "out" && value != "json")
                    throw Error($"only [out:json] is served, not \"{value}\"");
                if (key == "bbox")
                    _globalBbox = ParseBbox(value);
                else if (key != "out" && key != "timeout" && key != "maxsize")
                    throw Error($"unknown setting \"{key}\"");
                SkipSpace();
                if (Peek(';'))
                {
                    _pos++;
                    SkipSpace();
                }
            }

            while (SkipSpace() < _text.Length)
            {
                RunStatement();
            }

            return new JObject
            {
                ["version"] = 0.6,
                ["generator"] = "Overpass API stand-in",
                ["elements"] = _output
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        private void RunStatement()
        {
            string inputSet = "_";
            if (Peek('.'))
            {
                _pos++;
                inputSet = ReadWord();
                SkipSpace();
                if (!StartsWithWord("out"))
                {
                    // ".name;" inside a union: the named set itself.
                    Store(GetSet(inputSet));
                    return;
                }
            }

            if (StartsWithWord("out"))
            {
                ReadWord();
                Output(GetSet(inputSet), ReadUntil(';').Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                _pos++;
                return;
            }

            if (Peek('('))
            {
                _pos++;
                var union = new List<OsmElementData>();
                while (SkipSpace() < _text.Length && !Peek(')'))
                {
                    RunStatement();
                    union.AddRange(_sets["_"]);
                }
                Expect(')');
                Store(union.Distinct());
                return;
            }

            if (Peek('>') || Peek('<'))
            {
                bool down = Peek('>');
                bool deep = _pos + 1 < _text.Length && _text[_pos + 1] == _text[_pos];
                _pos += deep ? 2 : 1;
                var input = _sets["_"];
                Store(input.Concat(down ? RecurseDown(input, deep) : RecurseUp(input)).Distinct());
                return;
            }

            string type = ReadWord();
            if (type != "node" && type != "way" && type != "relation" && type != "rel" && type != "nwr")
                throw Error($"unknown statement \"{type}\"");
            type = type == "rel" ? "relation" : type;

            IEnumerable<OsmElementData> result = _database.Elements.Values.Where(element => type == "nwr" || element.Type == type);
            bool hasBbox = false;
            while (SkipSpace() < _text.Length && (Peek('[') || Peek('(')))
            {
                if (Peek('['))
                {
                    _pos++;
                    result = result.Where(TagFilter(ReadUntil(']')));
                }
                else
                {
                    _pos++;
                    string content = ReadUntil(')').Trim();
                    if (content.StartsWith("."))
                    {
                        var set = new HashSet<OsmElementData>(GetSet(content.Substring(1)));
                        result = result.Where(set.Contains);
                    }
                    else if (content.StartsWith("id:") || Regex.IsMatch(content, @"^\d+$"))
                    {
                        var ids = new HashSet<long>(content.Replace("id:", "").Split(',').Select(id => long.Parse(id.Trim(), CultureInfo.InvariantCulture)));
                        result = result.Where(element => ids.Contains(element.Id));
                    }
                    else
                    {
                        var bbox = ParseBbox(content);
                        hasBbox = true;
                        result = result.Where(element => InBbox(element, bbox));
                    }
                }
                _pos++;
            }

            if (!hasBbox && _globalBbox != null)
            {
                result = result.Where(element => InBbox(element, _globalBbox));
            }

            Store(result.ToList());
        }

        /// <summary>Stores the statement's result in "_" or in the set that "-> .name" gives, then reads the ';'.</summary>
        private void Store(IEnumerable<OsmElementData> result)
        {
            SkipSpace();
            string target = "_";
            if (_text.Substring(_pos).StartsWith("->"))
            {
                _pos += 2;
                SkipSpace();
                Expect('.');
                target = ReadWord();
                SkipSpace();
            }
            _sets[target] = OverpassDatabase.Sorted(result).ToList();
            Expect(';');
        }

        private Func<OsmElementData, bool> TagFilter(string filter)
        {
            var match = Regex.Match(filter.Trim(), "^(?<not>!)?(?<key>\"[^\"]*\"|'[^']*'|[\\w:-]+)\\s*(?:(?<op>!=|=|!~|~)\\s*(?<value>\"[^\"]*\"|'[^']*'|[\\w:.-]+)\\s*(?<i>,\\s*i)?)?$");
            if (!match.Success)
                throw Error($"unreadable tag filter \"[{filter}]\"");

            string key = Unquote(match.Groups["key"].Value);
            string op = match.Groups["op"].Value;
            string value = Unquote(match.Groups["value"].Value);
            bool ignoreCase = match.Groups["i"].Success;
            bool negated = match.Groups["not"].Success;

            switch (op)
            {
                case "":
                    return element => element.Tags.ContainsKey(key) != negated;
                case "=":
                case "!=":
                    return element => (element.Tags.TryGetValue(key, out var v) && string.Equals(v, value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)) == (op == "=");
                default:
                    var regex = new Regex(value, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
                    return element => (element.Tags.TryGetValue(key, out var v) && regex.IsMatch(v)) == (op == "~");
            }
        }

        private bool InBbox(OsmElementData element, double[] bbox)
        {
            return _database.NodesOf(element).Any(node => node.Lat >= bbox[0] && node.Lon >= bbox[1] && node.Lat <= bbox[2] && node.Lon <= bbox[3]);
        }

        private IEnumerable<OsmElementData> RecurseDown(List<OsmElementData> input, bool deep)
        {
            var result = new List<OsmElementData>();
            var pending = new Queue<OsmElementData>(input);
            while (pending.Count > 0)
            {
                var element = pending.Dequeue();
                var children = element.Type == "way"
                    ? element.NodeIds.Select(id => _database.Get("node", id))
                    : element.Members.Where(member => deep || member.Type != "relation").Select(member => _database.Get(member.Type, member.Ref));
                foreach (var child in children.Where(child => child != null && !result.Contains(child)))
                {
                    result.Add(child);
                    // One level down ">" still adds the nodes of member ways, as the service does.
                    if (deep || (element.Type == "relation" && child.Type == "way"))
                        pending.Enqueue(child);
                }
            }
            return result;
        }

        private IEnumerable<OsmElementData> RecurseUp(List<OsmElementData> input)
        {
            var ids = new HashSet<(string, long)>(input.Select(element => (element.Type, element.Id)));
            return _database.Elements.Values.Where(element =>
                element.NodeIds.Any(id => ids.Contains(("node", id))) || element.Members.Any(member => ids.Contains((member.Type, member.Ref))));
        }

        private void Output(List<OsmElementData> elements, string[] modes)
        {
            var unknown = modes.Except(new[] { "ids", "skel", "body", "tags", "meta", "geom", "qt", "asc" }).FirstOrDefault();
            if (unknown != null)
                throw Error($"unknown output mode \"{unknown}\"");

            bool ids = modes.Contains("ids");
            bool tags = !ids && !modes.Contains("skel");
            bool geometry = !ids && !modes.Contains("tags");
            bool geom = modes.Contains("geom");

            foreach (var element in elements)
            {
                var json = new JObject { ["type"] = element.Type, ["id"] = element.Id };
                if (geometry && element.Type == "node")
                {
                    json["lat"] = element.Lat;
                    json["lon"] = element.Lon;
                }
                else if (geometry && element.Type == "way")
                {
                    var nodes = _database.NodesOf(element).ToList();
                    if (geom && nodes.Count > 0)
                    {
                        json["bounds"] = new JObject { ["minlat"] = nodes.Min(n => n.Lat), ["minlon"] = nodes.Min(n => n.Lon), ["maxlat"] = nodes.Max(n => n.Lat), ["maxlon"] = nodes.Max(n => n.Lon) };
                    }
                    json["nodes"] = new JArray(element.NodeIds);
                    if (geom)
                    {
                        json["geometry"] = new JArray(nodes.Select(node => new JObject { ["lat"] = node.Lat, ["lon"] = node.Lon }));
                    }
                }
                else if (geometry)
                {
                    json["members"] = new JArray(element.Members.Select(member => new JObject { ["type"] = member.Type, ["ref"] = member.Ref, ["role"] = member.Role }));
                }

                if (tags && element.Tags.Count > 0)
                {
                    json["tags"] = JObject.FromObject(element.Tags);
                }
                _output.Add(json);
            }
        }

        private List<OsmElementData> GetSet(string name)
        {
            return _sets.TryGetValue(name, out var set) ? set : new List<OsmElementData>();
        }

        private double[] ParseBbox(string text)
        {
            var parts = text.Split(',');
            if (parts.Length != 4 || !parts.All(part => double.TryParse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
                throw Error($"unreadable bounding box \"{text}\" (south,west,north,east)");
            return parts.Select(part => double.Parse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }

        private static string Unquote(string text)
        {
            return text.Length >= 2 && (text[0] == '"' || text[0] == '\'') ? text.Substring(1, text.Length - 2) : text;
        }

        private int SkipSpace()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                _pos++;
            return _pos;
        }

        private bool Peek(char c)
        {
            return _pos < _text.Length && _text[_pos] == c;
        }

        private bool StartsWithWord(string word)
        {
            return string.CompareOrdinal(_text, _pos, word, 0, word.Length) == 0 && (_pos + word.Length == _text.Length || !char.IsLetterOrDigit(_text[_pos + word.Length]));
        }

        private void Expect(char c)
        {
            SkipSpace();
            if (!Peek(c))
                throw Error($"'{c}' expected");
            _pos++;
        }

        private string ReadWord()
        {
            int start = _pos;
            while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
                _pos++;
            if (start == _pos)
                throw Error("statement expected");
            return _text.Substring(start, _pos - start);
        }

        /// <summary>Reads up to (not over) the closing character, skipping quoted text.</summary>
        private string ReadUntil(char end)
        {
            int start = _pos;
            char quote = '\0';
            while (_pos < _text.Length && (quote != '\0' || _text[_pos] != end))
            {
                if (quote == '\0' && (_text[_pos] == '"' || _text[_pos] == '\''))
                    quote = _text[_pos];
                else if (_text[_pos] == quote)
                    quote = '\0';
                _pos++;
            }
            if (_pos >= _text.Length)
                throw Error($"'{end}' expected");
            return _text.Substring(start, _pos - start).TrimStart('[');
        }

        private FormatException Error(string message)
        {
            int line = _text.Take(Math.Min(_pos, _text.Length)).Count(c => c == '\n') + 1;
            return new FormatException($"Error: line {line}: parse error: {message}");
        }
    }
}

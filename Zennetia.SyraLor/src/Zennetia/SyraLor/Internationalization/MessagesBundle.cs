/*
 * Produces localized text from XML language documents. LoadDocument files each child of the Lang
 * root as a message type, holding groups keyed by element name or by name plus ">" and an Id.
 * GetString and GetLazyString find a phrase in a type's Phrases group, and ProcessDefinition walks
 * its children into a LazyString. Dynamic children become delegates bound to a NodeContext. These
 * delegates call GetPhrase, LookupGroup, Digitmatch, Match, GetString or NumericDisplay, which
 * read the caller's value by reflection through GetValue and may re-enter ProcessDefinition.
 * Errors pass through ExceptionTest, which throws only when ThrowOnError is set; otherwise each
 * site falls back, usually to empty text. When path logging is on, currentMessagePath is shared
 * mutable state that the workers wrap and messagePaths collects.
 */
namespace Zennetia.SyraLor.Internationalization
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Exceptions;
    using Internal;
    using Navigation;
    using Util;

    /// <summary>
    ///   Serves Strings from dictionaries stored in bundles.
    /// </summary>
    public abstract class MessagesBundle
    {
        // Stuff to try and make it possible to track down the XML node that's to blame for an error.
        internal string       SourcePath;
        /// <summary>
        /// When true, ExceptionTest throws at the first problem; when false, each error site takes
        /// its own fallback, such as returning empty text or skipping the offending node.
        /// </summary>
        internal bool         ThrowOnError;
        private bool          checkedIfEmpty;
        private bool          logMessagePaths;
        [Unobfuscated]
        internal List<string> messagePaths;
        private string        cultureDescription;
        private string        cultureID;
        /// <summary>
        /// Path of the node being processed, built inside out by PrependResultPath as
        /// "outer[inner]". ProcessDefinition resets it to empty before each child while logging is
        /// on.
        /// </summary>
        internal string       currentMessagePath;
        /// <summary>
        /// Message types keyed by the element name of each child of Lang. Only the first child with
        /// a given name is kept.
        /// </summary>
        private readonly Dictionary<string, LangEntry> messageTypes = new Dictionary<string, LangEntry>();
        /// <summary>
        /// Matches runs of two or more spaces or tabs. A single tab between words is left as it is.
        /// </summary>
        private static Regex forToStringTrimmer = new Regex("[ \\t][ \\t]+", RegexOptions.Compiled);
        /// <summary>
        /// Stays invariant until LoadDocument reads a culture name that GetCultureInfo accepts.
        /// Only the Format path of GetString(XmlNode, object) uses it.
        /// </summary>
        protected System.Globalization.CultureInfo m_bundleCulture = System.Globalization.CultureInfo.InvariantCulture;

        [Unobfuscated]
        internal bool LogMessagePaths
        {
            get { return logMessagePaths; }
            // Any assignment, including one to false, replaces messagePaths with a new empty list,
            // discarding the paths collected so far.
            set
            {
                logMessagePaths = value;
                messagePaths = new List<string>();
            }
        }

        /// <summary>
        /// Adds SourcePath to the message so the bundle can be traced. When ThrowOnError is off
        /// this returns normally, and the caller continues with its own fallback.
        /// </summary>
        private void ExceptionTest(string context)
        {
            if (ThrowOnError)
                throw new MessagesBundleException(context + "  Source: " + SourcePath);
        }

        internal void LoadDocument(XmlDocument doc)
        {
            checkedIfEmpty = true;
            var lang = doc.SelectNodes("Lang/*");

            foreach (XmlNode node in lang)
            {
                // On a duplicate name the first element wins and the later one is ignored
                // entirely.
                if (messageTypes.ContainsKey(node.Name))
                {
                    ExceptionTest("Duplicate children of Lang with name '" + node.Name + "'");
                    continue;
                }

                // Desc and Cultures do not skip the rest of the loop, so they are registered as
                // message types too, with whatever groups their paths yield.
                if (node.Name == "Desc")
                    cultureDescription = node.InnerText;

                // Only the first child of Cultures is read. cultureID keeps that text even when
                // GetCultureInfo rejects the name; the catch swallows the failure and leaves the
                // earlier culture in place.
                if (node.Name == "Cultures" && node.ChildNodes.Count > 0)
                {
                    cultureID = node.ChildNodes[0].InnerText;
                    try
                    {
                        m_bundleCulture = System.Globalization.CultureInfo.GetCultureInfo(cultureID);
                    }
                    catch
                    {
                    }
                }

                var currentDef = new LangEntry();
                messageTypes.Add(node.Name, currentDef);
                // The Groups children and the Phrases element are both added as MessageGroups. The
                // Phrases element is keyed "Phrases", which is the key GetLazyString looks for.
                GetDefinitions(currentDef.Groups, doc, "Lang/" + node.Name + "/Groups/*");
                GetDefinitions(currentDef.Groups, doc, "Lang/" + node.Name + "/Phrases");
            }
        }

        public string CultureDescription
        {
            get { return cultureDescription; }
        }

        public string CultureID
        {
            get { return cultureID; }
        }

        public string GetString(string type, string phrase)
        {
            return GetString(type, phrase, null);
        }

        /// <summary>
        /// Trims the evaluated text, then collapses inner whitespace runs. For example, " Turn \t
        /// left  " becomes "Turn left".
        /// </summary>
        public string GetString(string type, string phrase, object obj)
        {
            return forToStringTrimmer.Replace(GetLazyString(type, phrase, obj).ToString().Trim(), " ");
        }

        public bool SupportsMessageType(string type)
        {
            // Lets callers test for a type before GetLazyString, which throws for a missing type
            // whatever ThrowOnError says.
            return messageTypes.ContainsKey(type);
        }

        /// <summary>
        /// The value is the root object from which every From, SuppressIfPresent and OnlyIfPresent
        /// path in the phrase is resolved.
        /// </summary>
        internal LazyString GetLazyString(string type, string phrase, object value)
        {
            // A missing message type always throws. Four well-known type names get their own
            // exception classes, and any other name gets MessagesBundleTypeMissingException.
            if (!messageTypes.ContainsKey(type))
            {
                if (type == "Directions")
                    throw new TextDirectionsNotSupportedException("Text directions aren't supported for the chosen culture.");

                if (type == "Strings")
                    throw new StringsNotSupportedException("Navigation directions aren't supported for the chosen culture.");

                if (type == "Announcements")
                    throw new AnouncementsNotSupportedException("Announcements aren't supported for the chosen culture.");

                if (type == "TTSAnnouncements")
                    throw new AnouncementsNotSupportedException("TTS Announcements aren't supported for the chosen culture.");

                throw new MessagesBundleTypeMissingException("The chosen culture does not support this operation.");
            }

            // A missing Phrases group or phrase Id only goes through ExceptionTest. Without
            // throwing, the caller gets empty text.
            if (!messageTypes[type].Groups.ContainsKey("Phrases"))
            {
                ExceptionTest("No Phrases node");
                return LazyString.Empty;
            }

            if (!messageTypes[type].Groups["Phrases"].PhrasesById.ContainsKey(phrase))
            {
                ExceptionTest("No Phrase node '" + phrase + "'");
                return LazyString.Empty;
            }

            // The top level has no regex match, so Match nodes directly inside a phrase report an
            // error.
            return ProcessDefinition(messageTypes[type].Groups, messageTypes[type].Groups["Phrases"],
                                     messageTypes[type].Groups["Phrases"].PhrasesById[phrase], value, null);
        }

        /// <summary>
        /// Concatenates one piece per child of element, skipping comments. Text children become
        /// literal pieces. Recognized elements become delegates that run the matching worker with
        /// this call's context, so their own lookups are not done here.
        /// </summary>
        private LazyString ProcessDefinition(Dictionary<string, MessageGroup> usableGroups, MessageGroup definition,
                                             XmlNode element, object value, Match regexpMatch)
        {
            // One DefinitionContext is shared by all children, while each child gets its own
            // NodeContext holding its node, prefix and suffix for its delegate.
            var context = new DefinitionContext();
            context.Owner  = this;
            context.Groups = usableGroups;
            context.Value  = value;
            context.Group  = definition;
            context.Match  = regexpMatch;

            LazyString var_value = LazyString.Empty;
            String     thisPath  = string.Empty;
            foreach (XmlNode cNode in element.ChildNodes)
            {
                var nodeContext = new NodeContext();
                nodeContext.Context = context;

                if (cNode.NodeType == XmlNodeType.Comment)
                    continue;

                // Resets the path before the include check so each child logs only its own
                // sub-path.
                if (LogMessagePaths)
                    currentMessagePath = string.Empty;

                // SuppressIfPresent and OnlyIfPresent are checked now, against the current value.
                // An excluded child still falls through to the concatenation below, adding empty
                // text.
                bool validForThisLocale = IncludeBasedOnSuppressAndOnlyIf(nodeContext.Context.Value, cNode);

                nodeContext.Prefix = string.Empty;
                if (cNode.Attributes != null && cNode.Attributes["Prefix"] != null)
                    nodeContext.Prefix = cNode.Attributes["Prefix"].Value;

                nodeContext.Suffix = string.Empty;
                if (cNode.Attributes != null && cNode.Attributes["Suffix"] != null)
                    nodeContext.Suffix = cNode.Attributes["Suffix"].Value;

                // The mere presence of NoSuffixSpace disables the trailing space; its value is
                // never read.
                nodeContext.AddSpace = true;
                if (cNode.Attributes != null && cNode.Attributes["NoSuffixSpace"] != null)
                    nodeContext.AddSpace = false;

                nodeContext.Node = cNode;

                LazyString valuePartial = LazyString.Empty;

                if (validForThisLocale)
                {
                    // Literal text is taken verbatim; Prefix, Suffix and the trailing space apply
                    // only to the element pieces, through ProcessOutcome.
                    if (cNode.NodeType == XmlNodeType.Text)
                    {
                        valuePartial = new LazyString(cNode.InnerText);
                    }
                    else if (cNode.Name == "GetPhrase")
                    {
                        valuePartial = new LazyString(new Function<string>(nodeContext.GetPhraseText));
                    }
                    else if (cNode.Name == "LookupGroup")
                    {
                        valuePartial = new LazyString(new Function<string>(nodeContext.LookupGroupText));
                    }
                    else if (cNode.Name == "Digitmatch")
                    {
                        valuePartial = new LazyString(new Function<string>(nodeContext.DigitMatchText));
                    }
                    else if (cNode.Name == "Match")
                    {
                        valuePartial = new LazyString(new Function<string>(nodeContext.RegexMatchText));
                    }
                    else if (cNode.Name == "GetString")
                    {
                        valuePartial = new LazyString(new Function<string>(nodeContext.GetStringText));
                    }
                    else if (cNode.Name == "NumericDisplay")
                    {
                        valuePartial = new LazyString(new Function<string>(nodeContext.NumericDisplayText));
                    }
                    else if (cNode.Name == "Error")
                    {
                        // An Error element is a deliberate marker in the data. It reports the
                        // whole parent element and contributes no text.
                        ExceptionTest("Error node encountered in '" + element.OuterXml + "'");
                    }
                    else
                    {
                        ExceptionTest("Error in '" + cNode.OuterXml + "': Invalid node type");
                    }
                }

                var_value += valuePartial;

                // Wraps this child's path in the parent's Id, or "?" when it has none, and records
                // one entry per processed child in messagePaths.
                if (LogMessagePaths)
                {
                    string nodeName = "?";

                    if (element.Attributes["Id"] != null)
                        nodeName = element.Attributes["Id"].InnerText;

                    PrependResultPath(nodeName);

                    if (messagePaths == null)
                        messagePaths = new List<string>();

                    messagePaths.Add(currentMessagePath);
                }

                // Non-empty child paths are joined with "/". For example, children with paths
                // "Left" and "Road" give "Left/Road".
                if (!LogMessagePaths || currentMessagePath.Length <= 0)
                    continue;

                thisPath += (thisPath.Length > 0 ? "/" : "") + currentMessagePath;
            }

            // Leaves the joined path in currentMessagePath, so a caller such as GetPhrase or
            // doLookup can wrap it in its own name.
            if (LogMessagePaths)
            {
                currentMessagePath = thisPath;
            }
            return var_value;
        }

        /// <summary>
        /// Empty text drops the prefix and suffix as well, so optional parts leave no stray
        /// punctuation. For example, "5" with prefix "(" and suffix ")" gives "(5) "; a result
        /// already ending in a space gets no second space.
        /// </summary>
        private static string ProcessOutcome(string var_value, string prefix, string suffix, bool spaceOnSuffix)
        {
            if (var_value.Length > 0)
            {
                var_value = prefix + var_value + suffix;
                if (spaceOnSuffix && !var_value.EndsWith(" "))
                    var_value += " ";
                return var_value;
            }
            return string.Empty;
        }

        /// <summary>
        /// True only when an Optional attribute exists and Boolean.Parse reads it as true.
        /// Boolean.Parse throws on text other than true or false in any case.
        /// </summary>
        private static bool IsOptional(XmlNode element)
        {
            bool optional = element.Attributes != null && element.Attributes["Optional"] != null &&
                            Boolean.Parse(element.Attributes["Optional"].Value);
            return optional;
        }

        /// <summary>
        /// Both attributes hold GetValue member paths. A null result or a string that is blank
        /// after trimming counts as absent. With a null root value, SuppressIfPresent never
        /// suppresses and OnlyIfPresent always excludes.
        /// </summary>
        private bool IncludeBasedOnSuppressAndOnlyIf(object obj, XmlNode element)
        {
            if (element.Attributes == null)
                return true;

            if (element.Attributes["SuppressIfPresent"] != null)
            {
                Type   tt;
                object o;
                GetValue(obj, element.Attributes["SuppressIfPresent"].Value, out tt, out o);
                if (o != null)
                    if (!(o is string) || ((string) o).Trim() != "")
                        return false;
            }
            if (element.Attributes["OnlyIfPresent"] != null)
            {
                Type   tt;
                object o;
                GetValue(obj, element.Attributes["OnlyIfPresent"].Value, out tt, out o);
                if (o == null || (o is string && ((string) o).Trim() == ""))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the value, or the From member, as a double. It optionally divides by DivideBy and
        /// formats with Format, default "0". For example, 1500 with DivideBy "1000" and Format
        /// "0.0" gives "1.5" under a culture using "." as decimal point.
        /// </summary>
        private string NumericDisplay(XmlNode element, object obj)
        {
            object theObj = obj;
            Type   t      = theObj != null ? theObj.GetType() : null;
            if (element.Attributes != null && element.Attributes["From"] != null)
            {
                GetValue(obj, element.Attributes["From"].Value, out t, out theObj);
            }
            // A missing value is an error unless the node is Optional; either way the output is
            // empty.
            if (theObj == null)
            {
                if (!IsOptional(element))
                    ExceptionTest("Error in '" + element.OuterXml + "': From value not found and not optional");
                return "";
            }
            double value = Convert.ToDouble(theObj);
            if (element.Attributes["DivideBy"] != null)
                value = value/Convert.ToDouble(element.Attributes["DivideBy"].Value);

            string format = "0";
            if (element.Attributes["Format"] != null)
                format = element.Attributes["Format"].Value;

            return value.ToString(format);
        }

        /// <summary>
        /// Takes the phrase name from the Phrase attribute, otherwise from a PhraseReference value.
        /// The reference also supplies the object the phrase reads from, and it can switch to
        /// another message type's groups.
        /// </summary>
        private LazyString GetPhrase(Dictionary<string, MessageGroup> usableGroups, XmlNode element, object value)
        {
            object theObj = value;
            Type   t      = theObj != null ? theObj.GetType() : null;
            if (element.Attributes != null && element.Attributes["From"] != null)
            {
                GetValue(value, element.Attributes["From"].Value, out t, out theObj);
            }
            LazyString var_value = LazyString.Empty;
            string     phraseName;
            // With an explicit Phrase attribute, the nested phrase receives theObj as it is: the
            // From result, or the current value when there is no From.
            if (element.Attributes["Phrase"] != null)
            {
                phraseName = element.Attributes["Phrase"].Value;
            }
            else
            {
                if (theObj is PhraseReference)
                {
                    var instruction = (PhraseReference) theObj;
                    phraseName = instruction.Phrase;
                    theObj = instruction.Context;
                    if (instruction.Type != null)
                        usableGroups = messageTypes[instruction.Type].Groups;
                }
                else
                    phraseName = null;
            }

            if (phraseName == null)
            {
                ExceptionTest("No Phrase specified on '" + element.OuterXml + "'");
            }
            else if (!usableGroups["Phrases"].PhrasesById.ContainsKey(phraseName))
            {
                ExceptionTest("No Phrase node '" + phraseName);
            }
            else
            {
                // The nested phrase runs against the same group set and the chosen object, so its
                // own From paths start from that object.
                var_value = ProcessDefinition(usableGroups, usableGroups["Phrases"],
                                              usableGroups["Phrases"].PhrasesById[phraseName], theObj, null);
                // Wraps the nested phrase's joined path with the phrase name, as in
                // "Turn[Left/Road]".
                if (LogMessagePaths)
                    PrependResultPath(phraseName);
            }
            return var_value;
        }

        /// <summary>
        /// Chooses a group by the value's type name, optionally narrowed by the Group attribute to
        /// "TypeName&gt;Group". It then runs doLookup on the value, or on each element of an array
        /// value.
        /// </summary>
        private LazyString LookupGroup(Dictionary<string, MessageGroup> usableGroups, XmlNode element, object value)
        {
            object theObj = value;
            Type   t      = theObj != null ? theObj.GetType() : null;
            if (element.Attributes != null && element.Attributes["From"] != null)
            {
                GetValue(value, element.Attributes["From"].Value, out t, out theObj);
            }
            var        var_value = LazyString.Empty;
            string     typeName  = "";
            if (theObj == null)
            {
                if (!IsOptional(element))
                    ExceptionTest("Error in '" + element.OuterXml + "': From value not found and not optional");
                return LazyString.Empty;
            }

            // typeName is only used for the logged path; group selection goes through GetGroup
            // with the Type itself.
            if (element.Attributes["Group"] != null)
                typeName = element.Attributes["Group"].Value;
            else if (t != null)
                typeName = t.Name;

            MessageGroup oDefinition = null;
            // With From, t is the declared type that GetValue reports rather than the runtime
            // type, so a member declared as object selects a group named Object.
            if (t.IsArray)
            {
                // An empty array yields empty text without any error. Otherwise the first
                // element's runtime type selects the group for all elements.
                if (((Object[]) theObj).Length > 0)
                {
                    Type itemType = ((Object[]) theObj)[0].GetType();

                    oDefinition = GetGroup(usableGroups, element.Attributes["Group"], itemType);
                    if (oDefinition != null)
                    {
                        if (element.Attributes["Selector"] != null)
                        {
                            // FirstMatch stops at the first element whose regex lookup matches.
                            // doLookup returns null for no match and empty text for a match that
                            // renders nothing.
                            if (element.Attributes["Selector"].Value == "FirstMatch")
                            {
                                if (oDefinition.Type == "Regexp")
                                {
                                    foreach (Object obj in (Object[]) theObj)
                                    {
                                        LazyString temp = doLookup(usableGroups, oDefinition, obj);
                                        if (temp != null)
                                        {
                                            var_value += temp;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    ExceptionTest("Error in '" + element.OuterXml +
                                                  "': Node with a Selector=FirstMatch attribute must specify a Group of type Regexp");
                                }
                            }
                            else
                            {
                                ExceptionTest("Error in '" + element.OuterXml +
                                              "': Selector attribute value must be FirstMatch");
                            }
                        }
                        else
                        {
                            // Without a Selector, the text of every element that found an entry is
                            // concatenated in array order; elements with no entry add nothing.
                            foreach (Object obj in (Object[]) theObj)
                            {
                                LazyString temp = doLookup(usableGroups, oDefinition, obj);
                                if (temp != null)
                                    var_value += temp;
                            }
                        }
                    }
                    else
                    {
                        ExceptionTest("Error in '" + element.OuterXml + "': Group not found");
                    }
                }
            }
            else
            {
                oDefinition = GetGroup(usableGroups, element.Attributes["Group"], t);
                if (oDefinition != null)
                {
                    LazyString result = doLookup(usableGroups, oDefinition, theObj);
                    if (result != null)
                        var_value += result;
                }
                else
                {
                    ExceptionTest("Error in '" + element.OuterXml + "': Group not found");
                }
            }

            if (LogMessagePaths)
                PrependResultPath(typeName);

            return var_value;
        }

        /// <summary>
        /// Val is a mask aligned to the right end of the value's text. D or d copies the digit
        /// there, a literal digit is inserted, and x drops it. The result is then looked up again
        /// in the current Digitexp group unless Lookup is "False".
        /// </summary>
        private LazyString Digitmatch(Dictionary<string, MessageGroup> usableGroups, MessageGroup definition,
                                      XmlNode element, object value, Match regexpMatch)
        {
            object theObj = value;
            Type   t      = theObj != null ? theObj.GetType() : null;
            if (element.Attributes != null && element.Attributes["From"] != null)
            {
                GetValue(value, element.Attributes["From"].Value, out t, out theObj);
            }

            if (theObj == null)
            {
                if (!IsOptional(element))
                    ExceptionTest("Error in '" + element.OuterXml + "': From value not found and not optional");
                return LazyString.Empty;
            }

            if (element.Attributes["Val"] == null || string.IsNullOrEmpty(element.Attributes["Val"].Value))
            {
                ExceptionTest("Error in '" + element.OuterXml + "': no Val attribute");
                return LazyString.Empty;
            }

            string val        = element.Attributes["Val"].Value;
            string valueasstr = GetValueAsString(theObj);
            if (val.Length > valueasstr.Length)
            {
                ExceptionTest("Error in '" + element.OuterXml + "': Val attribute is longer than the value being processed ('" +
                              valueasstr + "')");
                return LazyString.Empty;
            }

            String res   = "";
            bool   doMod = false;

            // For example, 1234 with Val "Dx" drops the 4 and copies the 3, giving "3". With Val
            // "d0" it gives "30".
            for (int i = 0; i < val.Length; ++i)
            {
                int iy = val.Length - i - 1;
                int ix = valueasstr.Length - i - 1;

                if (val[iy] == 'D' || val[iy] == 'd')
                {
                    res   = valueasstr[ix] + res;
                    // Any uppercase D forces the result through. With only lowercase d, a result
                    // that parses to zero gives empty text: 1204 with "d0" yields "00" and
                    // nothing.
                    doMod = (val[iy] == 'D') || doMod;
                }
                else if (val[iy] >= '0' && val[iy] <= '9')
                {
                    res = val[iy] + res;
                }
                else if (val[iy] == 'x')
                {
                    // Do nothing
                }
                else
                {
                    ExceptionTest(string.Format("Error in '{0}': Val attribute may only contain D, d, x and 0-9",
                                                element.OuterXml));
                    return LazyString.Empty;
                }
            }

            if (doMod || (int.Parse(res, System.Globalization.CultureInfo.InvariantCulture) > 0))
            {
                if (element.Attributes["Lookup"] != null && element.Attributes["Lookup"].Value == "False")
                    return new LazyString(res);

                // A result equal to the whole input would send the same string back into the same
                // group. The raw digits are returned instead after reporting.
                if (res == valueasstr)
                    // Infinite loop avoidance.
                {
                    ExceptionTest(string.Format("Infinite loop processing '{0}' in '{1}'", res, definition.Name));
                    return new LazyString(res);
                }

                return Digitmatch(usableGroups, definition, res);
            }
            return LazyString.Empty;
        }

        /// <summary>
        /// Valid only under a node chosen by a Regexp group. The node's Id names a capture group of
        /// that match, and an unsuccessful group yields empty text without error.
        /// </summary>
        private LazyString Match(Dictionary<string, MessageGroup> usableGroups, MessageGroup definition,
                                 XmlNode element, Match regexpMatch)
        {
            if (regexpMatch != null)
            {
                var groupDef = regexpMatch.Groups[element.Attributes["Id"].Value];
                if (groupDef.Success)
                {
                    // SplitInto="Letters" spells the captured text letter by letter instead of
                    // looking it up.
                    if (element.Attributes["SplitInto"] != null && element.Attributes["SplitInto"].Value == "Letters")
                    {
                        return new LazyString(SplitIntoLetters(groupDef.Value));
                    }
                    if (element.Attributes["Group"] != null)
                    {
                        // The captured text is a string, so a Group attribute is resolved as
                        // "String>Group". A lookup that finds no entry falls through to empty
                        // text.
                        MessageGroup group = GetGroup(usableGroups, element.Attributes["Group"], typeof (string));
                        if (group != null)
                        {
                            LazyString res = doLookup(usableGroups, group, groupDef.Value);
                            if (res != null)
                                return res;
                        }
                        else
                        {
                            ExceptionTest("Error in '" + element.OuterXml + "': Group not found.");
                        }
                    }
                    else
                    {
                        return new LazyString(groupDef.Value);
                    }
                }
            }
            else
            {
                ExceptionTest("Error in '" + element.OuterXml + "': Node is not within a Regexp parent node.");
            }
            return LazyString.Empty;
        }

        /// <summary>
        /// Logs "GetString" before any work, so it wraps whatever path is current at that moment.
        /// </summary>
        private string GetString(XmlNode element, object obj)
        {
            if (LogMessagePaths)
                PrependResultPath("GetString");
            object theObj = obj;
            Type   t      = theObj != null ? theObj.GetType() : null;
            if (element.Attributes != null && element.Attributes["From"] != null)
            {
                GetValue(obj, element.Attributes["From"].Value, out t, out theObj);
            }
            if (theObj == null)
            {
                if (!IsOptional(element))
                    ExceptionTest("Error in '" + element.OuterXml + "': From value not found and not optional");
                return string.Empty;
            }

            // Format is used only when the runtime type has a public ToString(string,
            // IFormatProvider), which gets the bundle culture. Types without it, such as string,
            // ignore Format and use plain ToString. For example, 3.14159 with "0.00" gives "3.14"
            // with the bundle's decimal separator.
            string format = null;
            if (element.Attributes["Format"] != null)
            {
                format = element.Attributes["Format"].Value;

                MethodInfo mi = theObj.GetType().GetMethod("ToString", new[] {typeof (string), typeof (IFormatProvider)});
                if (mi != null)
                {
                    return (string) mi.Invoke(theObj, new object[] {format, m_bundleCulture});
                }
            }

            return theObj.ToString();
        }

        /// <summary>
        /// Finds the group for a type name, and returns null after reporting when none fits. With a
        /// Group attribute the key is exact, "TypeName&gt;Id"; without one, every group whose
        /// element name equals the type name is a candidate.
        /// </summary>
        private MessageGroup GetGroup(Dictionary<string, MessageGroup> usableGroups, XmlAttribute groupAttribute,
                                      Type t)
        {
            MessageGroup oDefinition = null;

            // if the group is an int compare it to the groups only as a string
            if (t == typeof (Int32) || t == typeof (LazyString))
                t = typeof (String);

            if (groupAttribute != null)
            {
                if (usableGroups.ContainsKey(t.Name + ">" + groupAttribute.Value))
                {
                    oDefinition = usableGroups[t.Name + ">" + groupAttribute.Value];
                }
                else
                {
                    ExceptionTest("No group with name '" + t.Name + "' and Id '" + groupAttribute.Value + "'");
                }
            }
            else
            {
                foreach (MessageGroup definition in usableGroups.Values)
                {
                    if (t.Name == definition.Name)
                    {
                        // Several same-named groups without an Id choice is an error. When not
                        // throwing, the last candidate in dictionary order is kept.
                        if (oDefinition != null)
                        {
                            ExceptionTest("Multiple groups with name '" + t.Name + "': an Id must be specified");
                        }
                        oDefinition = definition;
                    }
                }

                if (oDefinition == null)
                {
                    ExceptionTest("No group with name '" + t.Name + "'");
                }
            }
            return oDefinition;
        }

        /// <summary>
        /// Chooses the strategy by the group's Type: Regexp, Digitexp and NumericRange have their
        /// own methods, and any other Type matches entry element names. Null means no entry
        /// matched, while empty text means an entry matched but rendered nothing.
        /// </summary>
        private LazyString doLookup(Dictionary<string, MessageGroup> usableGroups, MessageGroup definition, object value)
        {
            if (definition.Type == "Regexp")
            {
                return doLookupAsRegexp(usableGroups, definition, value);
            }
            if (definition.Type == "Digitexp")
            {
                // Digitexp groups match against the value's invariant text, so an Int32 such as
                // 1200 is compared as "1200" whatever the current culture.
                return Digitmatch(usableGroups, definition, GetValueAsString(value));
            }
            if (definition.Type == "NumericRange")
            {
                return DoNumericRangeLookup(usableGroups, definition, value);
            }

            // The group's From picks the member whose text selects the entry. The chosen entry
            // still renders against the whole original value.
            object lookupValue = value;
            if (!string.IsNullOrEmpty(definition.From))
            {
                Type   tt;
                object ttt;
                GetValue(value, definition.From, out tt, out ttt);
                lookupValue = ttt;
            }

            foreach (XmlNode element in definition.Nodes)
            {
                // Entry names are XML element names, so this fits values whose text is a valid
                // name, such as enum members. The first entry in document order wins.
                if (element.Name == GetValueAsString(lookupValue))
                {
                    LazyString temp = ProcessDefinition(usableGroups, definition, element, value, null);
                    if (LogMessagePaths)
                        PrependResultPath(element.Name);
                    return temp;
                }
            }
            return null;
        }

        /// <summary>
        /// The first entry in document order whose inclusive Min..Max range holds the number wins.
        /// An entry with neither bound is the fallback, and the last such entry is used.
        /// </summary>
        private LazyString DoNumericRangeLookup(Dictionary<string, MessageGroup> usableGroups, MessageGroup definition,
                                                object value)
        {
            double numericValue;

            if (!string.IsNullOrEmpty(definition.From))
            {
                Type   tt;
                object ttt;
                GetValue(value, definition.From, out tt, out ttt);
                numericValue = Convert.ToDouble(ttt);
            }
            else
                numericValue = Convert.ToDouble(value);

            XmlNode fallbackNode = null;

            foreach (XmlNode element in definition.Nodes)
            {
                // A missing bound takes the extreme double value. With entries Min=0 Max=1 and
                // then Min=1, a value of 1 picks the first.
                double min = double.MinValue;
                double max = double.MaxValue;
                if (element.Attributes["Min"] != null)
                    min = Convert.ToDouble(element.Attributes["Min"].Value);
                if (element.Attributes["Max"] != null)
                    max = Convert.ToDouble(element.Attributes["Max"].Value);

                if (min == double.MinValue && max == double.MaxValue)
                    fallbackNode = element;
                else
                {
                    if (numericValue >= min && numericValue <= max)
                    {
                        LazyString temp = ProcessDefinition(usableGroups, definition, element, value, null);
                        if (LogMessagePaths)
                            PrependResultPath("NumericRange");
                        return temp;
                    }
                }
            }

            // Without a fallback entry, an out-of-range number gives empty text after reporting.
            if (fallbackNode == null)
            {
                ExceptionTest(
                    "No default NumericRange was specified. A default NumericRange is one without Min or Max attributes.");
                return LazyString.Empty;
            }

            {
                LazyString temp = ProcessDefinition(usableGroups, definition, fallbackNode, value, null);
                if (LogMessagePaths)
                    PrependResultPath("NumericRange");
                return temp;
            }
        }

        /// <summary>
        /// Int32 is formatted invariantly because its text is compared with patterns and element
        /// names. Other types use their own ToString, which may depend on culture.
        /// </summary>
        private string GetValueAsString(object value)
        {
            if (value is Int32)
                return ((Int32) value).ToString(System.Globalization.CultureInfo.InvariantCulture);

            return value.ToString();
        }

        /// <summary>
        /// Picks the PhrasesByPattern key of the same length as value that matches with the fewest
        /// X wildcards. X matches any character except '.', and other characters must match
        /// exactly.
        /// </summary>
        private LazyString Digitmatch(Dictionary<string, MessageGroup> usableGroups, MessageGroup definition,
                                      string value)
        {
            int    bestGuessIndex = int.MaxValue;
            string bestGuessText  = null;

            // For example, value "15" with patterns "1X", "XX" and "12" picks "1X" with one
            // wildcard; "12" would fail on its second character.
            foreach (string checkPattern in definition.PhrasesByPattern.Keys)
            {
                if (checkPattern.Length != value.Length)
                    continue;

                int xCount     = 0;
                int InnerCount = 0;
                bool ok         = true;
                string compareSelf = checkPattern;
                for (int i = 0; i < compareSelf.Length; i++)
                {
                    char ch = compareSelf[i];
                    if (ch != 'X' && ch != value[InnerCount])
                    {
                        ok = false;
                        break;
                    }
                    if (ch == 'X' && value[InnerCount] == '.')
                    {
                        ok = false;
                        break;
                    }
                    if (ch == 'X')
                    {
                        ++xCount;
                    }
                    ++InnerCount;
                }
                if (ok)
                {
                    // The strict comparison keeps the earlier pattern on a tie in dictionary
                    // order, and an exact match with no X ends the search at once.
                    if (xCount < bestGuessIndex)
                    {
                        bestGuessIndex = xCount;
                        bestGuessText = checkPattern;
                        if (xCount == 0)
                            break;
                    }
                }
            }

            if (bestGuessIndex == int.MaxValue)
            {
                ExceptionTest("No digit match found for " + value);
                return LazyString.Empty;
            }

            XmlNode element = definition.PhrasesByPattern[bestGuessText];

            // The chosen entry renders with the digit string itself as value.
            return ProcessDefinition(usableGroups, definition, element, value, null);
        }

        /// <summary>
        /// Upper-cases with the current culture and keeps only A to Z, each followed by a space.
        /// For example, "ab1c" becomes "A B C ".
        /// </summary>
        private string SplitIntoLetters(string value)
        {
            string result = "";
            string test = value.ToUpper();

            for (int i = 0; i < test.Length; ++i)
            {
                char c = test[i];

                if ((c >= 'A' && c <= 'Z'))
                {
                    result += c + " ";
                }
            }
            return result;
        }

        /// <summary>
        /// Among entries whose Pattern matches, the one with the lowest Order wins. Entries whose
        /// Order is not lower than the best so far are skipped without compiling. The winner
        /// renders with the matched object as value and the Match, so inner Match nodes can read
        /// named groups.
        /// </summary>
        private LazyString doLookupAsRegexp(Dictionary<string, MessageGroup> usableGroups, MessageGroup definition,
                                            object value)
        {
            int        bestMatch         = int.MaxValue;
            XmlNode    bestMatchElement  = null;
            Match      bestRegexpMatch   = null;
            object passingRegexpMatch = null;
            foreach (XmlNode element in definition.Nodes)
            {
                if (element.Attributes["Pattern"] == null || element.Attributes["Pattern"].Value.Length == 0)
                {
                    ExceptionTest("No Pattern in '" + element.OuterXml + "'");
                    continue;
                }

                // Every entry needs an Order attribute. With equal Orders, the earlier matching
                // entry stays.
                int thisScore = int.Parse(element.Attributes["Order"].Value, System.Globalization.CultureInfo.InvariantCulture);
                if (thisScore < bestMatch)
                {
                    Regex compiledRegexp;
                    string toTest;
                    Match  thisRegexpMatch;

                    // A pattern that fails to compile is reported and its entry skipped.
                    try
                    {
                        compiledRegexp = new Regex(element.Attributes["Pattern"].Value);
                    }
                    catch (ArgumentException e)
                    {
                        ExceptionTest("Error in '" + element.Attributes["Pattern"].Value + "':" + e);
                        continue;
                    }

                    object subValue = value;

                    if (element.Attributes["From"] != null)
                    {
                        Type   tt;
                        object o;
                        GetValue(value, element.Attributes["From"].Value, out tt, out o);

                        // An entry whose From resolves to null is skipped without error.
                        if (o == null)
                            continue;

                        // With an array From, every element is tested. Later matching elements
                        // replace earlier ones under the same Order, so the last matching element
                        // is passed on.
                        if (tt.IsArray)
                        {
                            foreach (object obj in (Object[]) o)
                            {
                                toTest = GetValueAsString(obj);

                                thisRegexpMatch = compiledRegexp.Match(toTest);

                                if (thisRegexpMatch.Success)
                                {
                                    bestMatchElement = element;
                                    bestRegexpMatch = thisRegexpMatch;
                                    bestMatch = thisScore;
                                    passingRegexpMatch = obj;
                                }
                            }
                            continue;
                        }

                        subValue = o;
                    }

                    toTest = GetValueAsString(subValue);

                    thisRegexpMatch = compiledRegexp.Match(toTest);

                    if (thisRegexpMatch.Success)
                    {
                        bestMatchElement = element;
                        bestRegexpMatch = thisRegexpMatch;
                        bestMatch = thisScore;
                        passingRegexpMatch = subValue;
                    }
                }
            }

            // Null here lets FirstMatch in LookupGroup move on to the next array element.
            if (bestMatchElement == null)
            {
                return null;
            }
            LazyString lstring = ProcessDefinition(usableGroups, definition, bestMatchElement, passingRegexpMatch,
                                                   bestRegexpMatch);
            return lstring;
        }

        /// <summary>
        /// Resolves a member path against obj, trying a field, then a property, then a
        /// parameterless method, including non-public instance members. "this" yields obj itself,
        /// and a null obj yields null for both outputs.
        /// </summary>
        private void GetValue(object obj, string command, out Type deducedType, out object result)
        {
            if (obj == null)
            {
                deducedType = null;
                result      = null;
                return;
            }

            Type   objType     = obj.GetType();
            string getTheThing = command;
            string passOnThing = null;

            result      = null;
            deducedType = null;

            if (command == "this")
            {
                deducedType = objType;
                result      = obj;
                return;
            }

            // Only the part before the first dot is resolved here; the rest is resolved
            // recursively on the result. For example, "Road.Name" reads Road, then Name on it.
            if (command.IndexOf(".") != -1)
            {
                getTheThing = command.Substring(0, command.IndexOf("."));
                passOnThing = command.Substring(command.IndexOf(".") + 1);
            }

            FieldInfo field = objType.GetField(getTheThing,
                                               BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance |
                                               BindingFlags.FlattenHierarchy);

            if (field != null)
            {
                // deducedType is the member's declared type, not the runtime type of the result.
                deducedType = field.FieldType;
                result      = field.GetValue(obj);
            }
            else
            {
                PropertyInfo property = objType.GetProperty(getTheThing,
                                                            BindingFlags.Public | BindingFlags.NonPublic |
                                                            BindingFlags.Instance | BindingFlags.FlattenHierarchy);

                if (property != null)
                {
                    deducedType = property.PropertyType;
                    result      = property.GetValue(obj, null);
                }
                else
                {
                    MethodInfo methodInfo = objType.GetMethod(getTheThing,
                                                              BindingFlags.Public | BindingFlags.NonPublic |
                                                              BindingFlags.Instance | BindingFlags.FlattenHierarchy);

                    if (methodInfo != null)
                    {
                        deducedType = methodInfo.ReturnType;
                        result      = methodInfo.Invoke(obj, null);
                    }
                    else
                    {
                        ExceptionTest(string.Format("Could not find requested member {0}.{1}", objType.FullName, getTheThing));
                    }
                }
            }

            if (result != null && passOnThing != null)
            {
                // When an intermediate result is an array, the remaining path is resolved on each
                // element and the first non-null result wins. If every element gives null, the
                // outcome is null.
                if (result.GetType().IsArray)
                {
                    foreach (object o in (Object[]) result)
                    {
                        Type   oType;
                        object oObj;
                        GetValue(o, passOnThing, out oType, out oObj);
                        if (oObj != null)
                        {
                            deducedType = oType;
                            result      = oObj;
                            return;
                        }
                    }
                    deducedType = null;
                    result      = null;
                    return;
                }
                GetValue(result, passOnThing, out deducedType, out result);
            }
        }

        /// <summary>
        /// Builds one MessageGroup for each node selected by path, taking its Type and From
        /// attributes. The group's key is the element name, with "&gt;" and the Id appended when
        /// the node has an Id.
        /// </summary>
        private void GetDefinitions(Dictionary<string, MessageGroup> currentTypeHash, XmlDocument doc, string path)
        {
            var lang = doc.SelectNodes(path);

            foreach (XmlNode node in lang)
            {
                var groupDef = new MessageGroup(node.Name, node.Attributes["Type"] != null ? node.Attributes["Type"].Value : null,
                                               node.Attributes["From"] != null ? node.Attributes["From"].Value : null);

                string id = node.Name;

                if (node.Attributes["Id"] != null)
                    id += ">" + node.Attributes["Id"].Value;

                if (currentTypeHash.ContainsKey(id))
                {
                    ExceptionTest("Duplicate group with name '" + node.Name + "' and Id '" +
                                  (node.Attributes["Id"] != null ? node.Attributes["Id"].Value : "") + "'.");
                    continue;
                }

                currentTypeHash.Add(id, groupDef);

                // Comment and text children are skipped. Every other child is kept in Nodes in
                // document order for the lookups.
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Comment || child.NodeType == XmlNodeType.Text)
                        continue;

                    groupDef.Nodes.Add(child);

                    if (child.Attributes["Id"] != null)
                    {
                        if (groupDef.PhrasesById.ContainsKey(child.Attributes["Id"].Value))
                        {
                            ExceptionTest("Multiple group entries with Id '" + child.Attributes["Id"].Value + "'");
                            // A child with a duplicate Id stays in Nodes but is not indexed, and
                            // its Pattern, if any, is not indexed either.
                            continue;
                        }
                        groupDef.PhrasesById.Add(child.Attributes["Id"].Value, child);
                    }

                    // Pattern keys serve Digitmatch's wildcard search. Regexp groups read Pattern
                    // from Nodes, so duplicate regex patterns are reported here as well.
                    if (child.Attributes["Pattern"] != null)
                    {
                        if (groupDef.PhrasesByPattern.ContainsKey(child.Attributes["Pattern"].Value))
                        {
                            ExceptionTest("Multiple group entries with Pattern '" + child.Attributes["Pattern"].Value + "'");
                            continue;
                        }

                        groupDef.PhrasesByPattern.Add(child.Attributes["Pattern"].Value, child);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers the distinct space-separated words from the direct text children of every entry
        /// in every Announcements group. The dictionary indexer throws when the bundle has no
        /// Announcements type.
        /// </summary>
        [Unobfuscated]
        internal List<string> ListAllFiles()
        {
            var retVal = new List<string>();
            var all    = new Dictionary<string, bool>();
            foreach (MessageGroup def in messageTypes["Announcements"].Groups.Values)
            {
                foreach (XmlNode node in def.Nodes)
                {
                    foreach (XmlNode cNode in node.ChildNodes)
                    {
                        if (cNode.NodeType != XmlNodeType.Text)
                            continue;

                        foreach (string s in cNode.InnerText.Split(' '))
                            if (s.Length > 0)
                                all[s] = true;
                    }
                }
            }
            foreach (string s in all.Keys)
            {
                retVal.Add(s);
            }
            return retVal;
        }

        /// <summary>
        /// Wraps the current path in cat. For example, "Left/Road" with cat "Turn" becomes
        /// "Turn[Left/Road]", and an empty path becomes just "Turn".
        /// </summary>
        private void PrependResultPath(string cat)
        {
            currentMessagePath = cat + (currentMessagePath.Length > 0 ? "[" + currentMessagePath + "]" : "");
        }

        /// <summary>
        /// One group element and its entries. Type selects the strategy in doLookup, and From is an
        /// optional member path that picks the lookup key. PhrasesById serves phrase lookups, while
        /// PhrasesByPattern serves Digitexp matching.
        /// </summary>
        private class MessageGroup
        {
            public List<XmlNode> Nodes;
            public Dictionary<string, XmlNode> PhrasesById;
            public Dictionary<string, XmlNode> PhrasesByPattern;
            public string Name;
            public string Type;
            public string From;

            public MessageGroup(string name, string type, string from)
            {
                Name = name;
                Type = type;
                From = from;
                Nodes = new List<XmlNode>();
                PhrasesById = new Dictionary<string, XmlNode>();
                PhrasesByPattern = new Dictionary<string, XmlNode>();
            }
        }

        /// <summary>
        /// Groups for one message type, keyed as GetDefinitions builds them.
        /// </summary>
        private class LangEntry
        {
            public Dictionary<string, MessageGroup> Groups = new Dictionary<string, MessageGroup>();
        }

        /// <summary>
        /// State shared by all children of one ProcessDefinition call. Match is non-null only when
        /// the definition was chosen by a regex lookup.
        /// </summary>
        private sealed class DefinitionContext
        {
            public Dictionary<string, MessageGroup> Groups;
            public object Value;
            public MessageGroup Group;
            public Match Match;
            public MessagesBundle Owner;
        }

        /// <summary>
        /// Each method runs the owner's worker for its node with the shared context, then applies
        /// this node's prefix, suffix and trailing space through ProcessOutcome. Being nested, it
        /// can call the owner's private workers.
        /// </summary>
        private sealed class NodeContext
        {
            public XmlNode Node;
            public string Prefix;
            public string Suffix;
            public bool AddSpace;
            public DefinitionContext Context;

            internal string GetPhraseText()
            {
                return ProcessOutcome(Context.Owner.GetPhrase(Context.Groups, Node, Context.Value).ToString(),
                                      Prefix, Suffix, AddSpace);
            }

            internal string LookupGroupText()
            {
                return ProcessOutcome(Context.Owner.LookupGroup(Context.Groups, Node, Context.Value).ToString(),
                                      Prefix, Suffix, AddSpace);
            }

            internal string DigitMatchText()
            {
                // Context.Group is the group holding this node, so a Digitmatch result is looked
                // up again in that same Digitexp group.
                return ProcessOutcome(Context.Owner.Digitmatch(Context.Groups, Context.Group, Node, Context.Value,
                                                               Context.Match).ToString(),
                                      Prefix, Suffix, AddSpace);
            }

            internal string RegexMatchText()
            {
                return ProcessOutcome(Context.Owner.Match(Context.Groups, Context.Group, Node, Context.Match).ToString(),
                                      Prefix, Suffix, AddSpace);
            }

            internal string GetStringText()
            {
                return ProcessOutcome(Context.Owner.GetString(Node, Context.Value), Prefix, Suffix, AddSpace);
            }

            internal string NumericDisplayText()
            {
                return ProcessOutcome(Context.Owner.NumericDisplay(Node, Context.Value), Prefix, Suffix, AddSpace);
            }
        }
    }
}

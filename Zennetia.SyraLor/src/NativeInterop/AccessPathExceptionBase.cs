/*
 * Exception base that reads an optional "StopIdx:n AppIdx:n" or "StopIdx:n DepIdx:n" prefix from a
 * message, exposes the numbers and the approach or departure kind as properties, and passes only
 * the remaining text on as Message. The same regex is matched twice: once in StripIndexPrefix
 * during the base constructor call, and again in the constructor body to fill the properties.
 */
#region

using System;
using System.Text.RegularExpressions;

#endregion

namespace NativeInterop
{
    internal abstract class AccessPathExceptionBase : Exception
    {
        /// <summary>
        /// The pattern is unanchored, so the prefix may follow other text; group 4 takes everything
        /// after it, newlines included, and any leading text is dropped from Message.
        /// </summary>
        private static readonly Regex IndexPrefixRegex = new Regex(@"(StopIdx:\d+) ((App|Dep)Idx:\d+) ([\s\S]*)");

        internal AccessPathExceptionBase(String message)
            : base(StripIndexPrefix(message))
        {
            // These defaults of -1 and false remain when the message is null or carries no prefix.
            StopIndex = -1;
            PathIndex = -1;
            IsApproach = false;
            IsDeparture = false;

            if (message != null)
            {
                Match match = IndexPrefixRegex.Match(message);
                if (match.Success)
                {
                    // Substring skips the 8-character "StopIdx:" and the 7-character "AppIdx:" or
                    // "DepIdx:" labels, so "StopIdx:2 DepIdx:0 bad link" gives StopIndex 2,
                    // PathIndex 0, IsDeparture true and Message "bad link"; a digit run beyond
                    // Int32 range makes Convert.ToInt32 throw OverflowException.
                    StopIndex = Convert.ToInt32(match.Groups[1].Value.Substring(8));
                    PathIndex = Convert.ToInt32(match.Groups[2].Value.Substring(7));
                    IsApproach = match.Groups[3].Value == "App";
                    IsDeparture = match.Groups[3].Value == "Dep";
                }
            }
        }

        protected AccessPathExceptionBase(System.Runtime.Serialization.SerializationInfo
                                              info,
                                          System.Runtime.Serialization.StreamingContext
                                              context)
            : base(info, context)
        {
        }

        private static String StripIndexPrefix(String message)
        {
            if (message != null)
            {
                Match match = IndexPrefixRegex.Match(message);
                if (match.Success)
                {
                    return match.Groups[4].Value;
                }
            }

            return message;
        }

        private int stopIndex;
        public int StopIndex
        {
            get { return stopIndex; }
            private set { stopIndex = value; }
        }

        private int pathIndex;
        public int PathIndex
        {
            get { return pathIndex; }
            private set { pathIndex = value; }
        }

        private bool isApproach;
        public bool IsApproach
        {
            get { return isApproach; }
            private set { isApproach = value; }
        }

        private bool isDeparture;
        public bool IsDeparture
        {
            get { return isDeparture; }
            private set { isDeparture = value; }
        }
    }
}

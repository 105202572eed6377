/*
 * Base for statistics tags identified by a camel-case Id built from the display text; tags are
 * equal when concrete type and Id match, so "Bytes Sent" and "bytes  sent" both become
 * "bytesSent".
 */
using System;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public abstract class StatsTag
    {
        public readonly string DisplayText;
        public readonly string Id;

        protected StatsTag(string displayText)
        {
            DisplayText = displayText;
            Id = GetCamelCaseTag(displayText);
        }

        public override string ToString()
        {
            return DisplayText;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            StatsTag tag = obj as StatsTag;
            // Requiring the same runtime type keeps tags of different subclasses unequal even when
            // their Ids, and so their hash codes, match.
            return tag != null && tag.GetType() == GetType() && tag.Id == Id;
        }

        public static bool operator ==(StatsTag tag1, StatsTag tag2)
        {
            // Compared by reference so the overloaded == isn't called recursively; two nulls are
            // equal.
            if (ReferenceEquals(tag1, null))
                return ReferenceEquals(tag2, null);

            return tag1.Equals(tag2);
        }

        public static bool operator !=(StatsTag tag1, StatsTag tag2)
        {
            return !(tag1 == tag2);
        }

        public static string GetCamelCaseTag(string tag)
        {
            if (string.IsNullOrEmpty(tag))
                return string.Empty;

            // An empty separator array splits on whitespace, and dropping empty entries makes runs
            // of spaces add nothing.
            string[] words = tag.Split(new char[]{}, StringSplitOptions.RemoveEmptyEntries);

            if (words.Length == 0)
                return string.Empty;

            string camelCaseTag = words[0].ToLower();

            for (int i = 1; i < words.Length; i++)
                camelCaseTag += words[i].Substring(0, 1).ToUpper() + words[i].Substring(1).ToLower();

            return camelCaseTag;
        }
    }
}

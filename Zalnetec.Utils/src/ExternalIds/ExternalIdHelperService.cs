/*
 * Reads and builds external ID chains such as "#123@rzw;#456@re;", where each entry is an ID
 * followed by a postfix that starts with @ and ends with ;. GetAllExternalIds splits a chain into
 * (id, postfix) pairs, and most lookups filter those pairs by a postfix compared without regard to
 * case. Postfixes pass through UniformPostfix, so "re", "@re" and "re;" all become "@re;" before
 * they are compared or written into a chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zalnetec.Utils.Extensions;

namespace Zalnetec.Utils.ExternalIds;

public static class ExternalIdHelperService
{
    public static IList<(string id, string postfix)> GetAllExternalIds(string? externalId)
    {
        var result = new List<(string id, string postfix)>();

        if (!string.IsNullOrEmpty(externalId))
        {
            // Splitting on both ';' and '#' and dropping blanks turns "#123@rzw;#456@re;" into
            // "123@rzw" and "456@re".
            var splittedIds = externalId!
                .Split(new[] { ';', '#' })
                .Select(str => str.Trim())
                .Where(str => !string.IsNullOrEmpty(str));

            foreach (var splittedId in splittedIds)
            {
                var parts = splittedId!.Split('@');
                // Pieces without exactly one '@' are dropped without notice. The example gives
                // ("123", "@rzw;") and ("456", "@re;").
                if (parts.Length == 2)
                {
                    result.Add((parts[0].TrimStart(), UniformPostfix(parts[1])));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Liefert die ID für die angegebene externe Id
    /// </summary>
    /// <param name="externalId">Externe Id-Kette: z.B. #123@rzw;#456@re;</param>
    /// <param name="postfix">z.B. RZW oder RE</param>
    public static string GetExternalId(string? externalId, string postfix)
    {
        if (string.IsNullOrEmpty(externalId) || string.IsNullOrEmpty(postfix))
        {
            return null;
        }

        // Jetzt kann man vergleichen.
        string internalPostfix = UniformPostfix(postfix);
        (string id, string postfix)? result = GetAllExternalIds(externalId)
            .FirstOrDefault(x => x.postfix?.ToLower() == internalPostfix?.ToLower());

        // When no pair matches, FirstOrDefault yields the default tuple, which still converts to a
        // nullable that has a value. Its id is null, so null is returned in that case as well.
        return result.HasValue ? result.Value.id : null;
    }

    /// <summary>
    /// Liefert die vollständige externe Id für den angegebenen Postfix
    /// </summary>
    /// <param name="externalId">Externe Id-Kette: z.B. #123@rzw;#456@re;</param>
    /// <param name="postfix">z.B. RZW oder RE</param>
    public static string GetFullExternalId(string? externalId, string postfix)
    {
        if (string.IsNullOrEmpty(externalId) || string.IsNullOrEmpty(postfix))
        {
            return null;
        }

        // Jetzt kann man vergleichen.
        string internalPostfix = UniformPostfix(postfix);
        (string id, string postfix)? result = GetAllExternalIds(externalId)
            .FirstOrDefault(x => x.postfix?.ToLower() == internalPostfix?.ToLower());

        // The id != null test is what detects a missing match, since the default tuple carries a
        // null id. The entry is rebuilt with the caller's postfix, so "RE" gives "#456@RE;".
        return result.HasValue && result.Value.id != null ? CreateExternalId(result.Value.id, postfix) : null;
    }

    /// <summary>
    /// Liefert alle IDs für den angegebenen Postfix
    /// </summary>
    /// <param name="externalId">z.B. #123@RZW;#456@RE;</param>
    public static IList<string>? GetExternalIds(string? externalId, string postfix)
    {
        // Missing input gives an empty list, not null.
        if (string.IsNullOrEmpty(externalId) || string.IsNullOrEmpty(postfix))
        {
            return new List<string>();
        }

        // Jetzt kann man vergleichen.
        string internalPostfix = UniformPostfix(postfix);
        return GetAllExternalIds(externalId)
            .Where(x => x.postfix?.ToLower() == internalPostfix?.ToLower())
            .Select(x => x.id)
            .ToList();
    }

    /// <summary>
    /// Enthält der übergebene Externe Id-String den Postfix
    /// </summary>
    public static bool HasExternalIdPostfix(string? externalId, string postfix)
    {
        if (string.IsNullOrEmpty(externalId))
        {
            return false;
        }

        // A plain substring test on the lowercased chain: "@re;" matches any chain that contains
        // that text in any case, without parsing the chain.
        return externalId.ToLower().Contains(UniformPostfix(postfix).ToLower());
    }

    /// <summary>
    /// Parsen der externen Id
    /// </summary>
    /// <param name="externalId">Externe Id-Kette: z.B. #123@rzw;#456@re;</param>
    /// <param name="postfix">z.B. RZW oder RE</param>
    public static int? ParseExternalId(string? externalId, string postfix)
    {
        string id = GetExternalId(externalId, postfix);
        // Only the first matching entry is parsed. A non-numeric id such as "A1" gives null, even
        // when a later entry with the same postfix is numeric.
        return id != null && int.TryParse(id, out int result)
            ? result
            : (int?)null;
    }

    public static bool TryParseExternalId(string externalId, string postfix, out int result)
    {
        var tmp = ParseExternalId(externalId, postfix);
        if (tmp.HasValue)
        {
            result = tmp.Value;
            return true;
        }
        else
        {
            result = 0;
            return false;
        }
    }

    public static string ToString(IEnumerable<(string, string)> externalIds)
    {
        // Each pair becomes "#" + id + normalised postfix, so ("5", "re") turns into "#5@re;".
        return externalIds is null
            ? throw new ArgumentNullException(nameof(externalIds))
            : string.Concat(externalIds.Select(x => "#" + x.Item1 + UniformPostfix(x.Item2)));
    }

    public static IList<int> ParseExternalIds(string? externalId, string postfix)
    {
        var result = new List<int>();
        var splitted = GetExternalIds(externalId, postfix);
        if (splitted != null)
        {
            foreach (string item in splitted)
            {
                // Entries whose id is not an int are skipped, so the result can be shorter than
                // the number of matches.
                if (int.TryParse(item, out int id))
                {
                    result.Add(id);
                }
            }
        }

        return result;
    }

    public static bool TryParseExternalIds(string externalId, string postfix, out IEnumerable<int> result)
    {
        result = ParseExternalIds(externalId, postfix);
        return result.Any();
    }

    public static bool HasExternalId(string searchedString, string externalIdToLookFor, string postfix)
    {
        if (string.IsNullOrEmpty(searchedString))
        {
            return false;
        }

        // Ids are compared ignoring case under the current culture.
        return GetExternalIds(searchedString, postfix).Any(x =>
            string.Equals(x, externalIdToLookFor, StringComparison.CurrentCultureIgnoreCase));
    }

    public static string CreateExternalId(int id, string postfix)
    {
        return CreateExternalId(id.ToString(), postfix);
    }

    public static string CreateExternalId(long id, string postfix)
    {
        return CreateExternalId(id.ToString(), postfix);
    }

    /// <summary>
    /// Erstellt einen Externe Id-String
    /// </summary>
    public static string CreateExternalId(string id, string postfix)
    {
        if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(postfix))
        {
            throw new Exception("Es kann keine gültige externe ID erstellt werden.");
        }

        // CreateExternalId("#123", "re") gives "#123@re;": the '#' is stripped, the postfix gains
        // '@' and ';', and both parts are trimmed and joined.
        if (id.StartsWith("#"))
        {
            id = id.TrimStart('#');
        }

        if (id.EndsWith(postfix))
        {
            id = id.RemoveEnd(postfix);
        }

        if (!postfix.StartsWith("@"))
        {
            postfix = "@" + postfix;
        }

        if (!postfix.EndsWith(";"))
        {
            postfix += ";";
        }

        return ("#" + id.Trim()) + postfix.Trim();
    }

    public static string AppendExternalId(string currentExternalId, string externalIdToAppend, string postfix)
    {
        // UniformPostfix is idempotent, so "@re;" passes through HasExternalId unchanged.
        // Appending "2" with "re" to "#1@re;" gives "#1@re;#2@re;". An id that is already present
        // leaves the chain unchanged.
        string internalPostfix = UniformPostfix(postfix);
        return !HasExternalId(currentExternalId, externalIdToAppend, internalPostfix)
            ? currentExternalId + "#" + externalIdToAppend + internalPostfix
            : currentExternalId;
    }

    public static string RemoveExternalId(string currentExternalId, string externalIdToRemove, string postfix)
    {
        if (string.IsNullOrEmpty(currentExternalId))
        {
            return currentExternalId;
        }
        else
        {
            string internalPostfix = UniformPostfix(postfix);
            // The entry text is escaped, so '#', '@', ';' and any special characters in the id
            // match literally. Every occurrence is removed, ignoring case.
            return Regex.Replace(currentExternalId, Regex.Escape("#" + externalIdToRemove + internalPostfix),
                string.Empty, RegexOptions.IgnoreCase);
        }
    }

    private static string UniformPostfix(string postfix)
    {
        // Null or empty stays as it is. Otherwise leading '@' and trailing ';' characters are
        // trimmed and exactly one of each is added, so "RE" becomes "@RE;" and "@@re;;" becomes
        // "@re;". Case is kept, so callers lowercase before they compare.
        return string.IsNullOrEmpty(postfix)
            ? postfix
            : "@" + postfix.TrimStart('@').TrimEnd(';') + ";";
    }
}

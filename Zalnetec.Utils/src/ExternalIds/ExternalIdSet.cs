/*
 * Keeps external IDs grouped by postfix in a dictionary of hash sets, so adding an equal ID twice
 * stores it once. Equality comes from ExternalId being a record, which compares Id and Postfix by
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Zalnetec.Utils.ExternalIds;

[JsonConverter(typeof(ExternalIdSetConverter))]
public sealed class ExternalIdSet
{
    private readonly Dictionary<string, HashSet<ExternalId>> _externalIdSet = new();

    /// <inheritdoc />
    public override string ToString()
    {
        return string.Join(string.Empty, GetAll());
    }

    public ICollection<ExternalId> GetAll()
    {
        // Flattens all groups and sorts them by postfix, then by id, before collecting them into a
        // new set, so callers get a copy and not the stored groups.
        return _externalIdSet
            .SelectMany(postfixSet => postfixSet.Value)
            .OrderBy(externalId => externalId.Postfix)
            .ThenBy(externalId => externalId.Id)
            .ToHashSet();
    }

    public ICollection<ExternalId> GetByPostfix(string postfix)
    {
        return GetPostfixSet(postfix);
    }

    public ExternalIdSet Add(ExternalId externalId)
    {
        GetPostfixSet(externalId.Postfix).Add(externalId);

        return this;
    }

    public ExternalIdSet Add(string id, string postfix)
    {
        return Add(new ExternalId
        {
            Id = id,
            Postfix = postfix
        });
    }

    public bool Has(ExternalId externalId)
    {
        return GetAll().Contains(externalId);
    }

    public bool Has(string id, string postfix)
    {
        return Has(new ExternalId
        {
            Id = id,
            Postfix = postfix
        });
    }

    private HashSet<ExternalId> GetPostfixSet(string postfix)
    {
        // Creates an empty group on first use, so GetByPostfix returns the live group that later
        // calls to Add fill. A null postfix cannot be a dictionary key and throws.
        if (!_externalIdSet.ContainsKey(postfix))
        {
            _externalIdSet.Add(postfix, new HashSet<ExternalId>());
        }

        return _externalIdSet[postfix];
    }
}

using System;

namespace Zalnetec.Utils.ExternalIds;

/// <summary>
/// Externe ID.
/// </summary>
public sealed record ExternalId
{
    /// <summary>
    /// Externe ID.
    /// </summary>
    public string? Id { get; internal set; }

    /// <summary>
    /// Postfix der externen ID.
    /// </summary>
    public string? Postfix { get; internal set; }

    /// <inheritdoc />
    public override string ToString()
    {
        // Produces the same "#id@postfix;" shape that ParseLoose and the helper service read back,
        // so a value written here can be parsed again.
        return $"#{Id}@{Postfix};";
    }

    /// <summary>
    /// Versucht eine externe ID zu parsen, die keinem strengen Format entspricht.
    /// </summary>
    /// <exception cref="FormatException">Wenn die externe ID nicht geparst werden kann.</exception>
    public static ExternalId ParseLoose(string externalId)
    {
        if (externalId is null)
        {
            throw new ArgumentNullException(nameof(externalId));
        }

        // Exactly one '@' is required; an id or postfix that itself contains '@' is rejected
        // rather than split ambiguously.
        string[] splitted = externalId.Split('@');
        if (splitted.Length != 2)
        {
            throw new FormatException($"Unable to parse malformed external ID “{externalId}”.");
        }

        string id = splitted[0].Trim().TrimStart('#').Trim();
        // The postfix is lower-cased so that "RZW" and "rzw" compare equal as record members and
        // dictionary keys; the id keeps its case.
        string postfix = splitted[1].Trim().TrimEnd(';').Trim().ToLowerInvariant();
        // An empty id is accepted, but an empty postfix is not, because the postfix is what groups
        // ids in a set.
        if (string.IsNullOrEmpty(postfix))
        {
            throw new FormatException($"Unable to parse malformed external ID “{externalId}”.");
        }

        return new ExternalId
        {
            Id = id,
            Postfix = postfix
        };
    }
}

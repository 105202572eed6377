/*
 * Yes/no/unknown answer: Nein 0 and Ja 1 match false and true, Unbekannt is 2.
 */
using System.ComponentModel;

namespace Zalnetec.Library
{
    public enum UnknownBoolean : int
    {
        [Description("ja")]
        Ja = 1,
        [Description("nein")]
        Nein = 0,
        [Description("unbekannt")]
        Unbekannt = 2
    }
}

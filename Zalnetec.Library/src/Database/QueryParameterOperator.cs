/*
 * Comparison operators for query parameters; each Description holds the SQL operator text, padded
 * with spaces so it can be joined between operands directly.
 */
using System.ComponentModel;

namespace Zalnetec.Library.Database
{
    public enum QueryParameterOperator
    {
        [Description(" = ")]
        IS,
        [Description(" != ")]
        NOT_IS,
        [Description(" > ")]
        GREATER,
        [Description(" < ")]
        SMALLER,
        [Description(" >= ")]
        GREATER_EQUAL,
        [Description(" <= ")]
        SMALLER_EQUAL,
        [Description(" BETWEEN ")]
        BETWEEN,
        /// <summary>
        /// Has no Description, so no SQL text is attached to it here.
        /// </summary>
        ANY_BIT_MATCHES
    }
}

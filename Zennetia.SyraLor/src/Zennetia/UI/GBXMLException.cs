/*
 * Serializable exception whose message is the details template formatted with the given arguments.
 */
using System;

namespace Zennetia.UI
{
    [Serializable]
    public class GBXMLException : Exception
    {
        public GBXMLException(string details, params object[] fmt) : base(string.Format(details, fmt))
        {
        }
    }
}

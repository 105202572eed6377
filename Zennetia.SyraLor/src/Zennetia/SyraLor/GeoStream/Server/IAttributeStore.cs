/*
 * Defines a store of named items, each holding string attributes, with counters, single and bulk
 * writes, and searches or deletes that match one attribute by an operator and a value; reads can
 * ask for consistency.
 */
using System.Collections.Generic;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public interface IAttributeStore
    {
        /// <summary>
        /// Takes a signed delta, so a negative value lowers the attribute.
        /// </summary>
        void IncreaseAttributeValue(string item, string attributeName, int delta);
        bool SetAttribute(string item, string attribute, string value);
        bool AddAttributeValue(string item, string attribute, string additionalValue);
        string GetAttributeValue(string item, string attribute, bool consistentRead);
        bool SetAttributes(string item, Dictionary<string, string> attributes);
        IEnumerable<Dictionary<string, string>> FindItems(string attributeName, string searchOperator, string searchValue, bool consistentRead);
        bool DeleteItems(string attributeName, string searchOperator, string searchValue, bool consistentRead);
    }
}

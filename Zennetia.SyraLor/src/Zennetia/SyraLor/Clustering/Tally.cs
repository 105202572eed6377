namespace Zennetia.SyraLor.Clustering
{
    using System.Collections.Generic;
    using Zennetia.SyraLor.Serialization;

    /// <summary>
    ///   A tally of strings to count/integers.
    ///   Strings can be BitMask enum strings from Feature (e.g. DrivingDirection.Eastbound)
    ///   or a SyraLor.ColorMap.ValueString
    /// </summary>
    public class Tally
    {
        private readonly Dictionary<string, int> tally
            = new Dictionary<string, int>();
        
        /// <summary>
        ///   Adds one (1) count of key to the tally.
        /// </summary>
        public void Add(string key)
        {
            Add(key, 1);
        }
        
        /// <summary>
        ///   Adds a number to the count of a key to the tally.
        /// </summary>
        public void Add(string key, int count)
        {
            // A missing key is read as 0, so the first Add creates the entry; counts may be
            // negative, and overflow wraps silently.
            tally[key] = this[key] + count;
        }
        
        /// <summary>
        ///   A sequence of all the keys present in this tally.
        /// </summary>
        public IEnumerable<string> Keys
        {
            get { return tally.Keys; }
        }
        
        /// <summary>
        ///   The count of a key (0 if not present).
        /// </summary>
        public int this[string key]
        {
            get
            {
                int value;
                // TryGetValue leaves value at 0 when the key is absent, which gives the documented
                // default without adding an entry.
                tally.TryGetValue(key, out value);
                return value;
            }
        }
        
        /// <summary>
        ///   The lazy caller's best friend: turns this dictionary into a JSON object.
        /// </summary>
        public JSONObject ToJSON()
        {
            JSONObject obj = new JSONObject();
            // Only keys that have been added appear in the output, and the keys are written in
            // dictionary order, which is not guaranteed.
            foreach (KeyValuePair<string, int> item in tally)
            {
                obj[item.Key] = item.Value;
            }
            return obj;
        }
    }
}

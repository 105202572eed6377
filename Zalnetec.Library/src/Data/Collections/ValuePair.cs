namespace Zalnetec.Library.Data.Collections
{
    /// <summary>
    /// A mutable pair of two values (unlike KeyValuePair, both parts can be set after creation).
    /// </summary>
    public class ValuePair<TFirst, TSecond>
    {
        public ValuePair()
        {
        }

        public ValuePair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }

        public override string ToString()
        {
            return $"[{First}, {Second}]";
        }
    }
}

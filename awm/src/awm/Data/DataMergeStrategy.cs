/*
 * Five merge strategies exist as shared static instances, each passing its display name to the
 * MergeStrategy base; the private constructor stops other code from creating more.
 */
namespace zalnetec.awm.Data
{
    public sealed class DataMergeStrategy : MergeStrategy
    {
        public static DataMergeStrategy None = new DataMergeStrategy("Nicht vereinen");
        public static DataMergeStrategy Maximum = new DataMergeStrategy("Maximum");
        public static DataMergeStrategy Minimum = new DataMergeStrategy("Minimum");
        public static DataMergeStrategy Mean = new DataMergeStrategy("Mittelwert");
        public static DataMergeStrategy Cummulative = new DataMergeStrategy("Kummulativ");

        /// <summary>
        /// Static initializers run in textual order, so this array must come after the five fields,
        /// or it would hold nulls.
        /// </summary>
        public static DataMergeStrategy[] Values = new DataMergeStrategy[]
        {

            None,

            Maximum,

            Minimum,

            Mean,

            Cummulative
        };

        private DataMergeStrategy(string name) : base(name)
        {
        }
    }
}

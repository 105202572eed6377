namespace zalnetec.awm.Data
{
    /// <summary>
    /// Beschriebt eine Strategie, um mehrere Wege zu einem zu vereinen
    /// </summary>
    public abstract class MergeStrategy
    {
        /// <summary>
        /// Der Name der Strategie
        /// </summary>
        protected string name = "";

        /// <summary>
        /// Erstellt eine neue instanz der MergeStrategie.
        /// </summary>
        protected MergeStrategy(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Subclasses pass the name to the constructor, and it serves as the display text of the
        /// strategy.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }
}

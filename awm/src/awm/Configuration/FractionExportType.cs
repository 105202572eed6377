using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Unterscheidung der Darstellung der Fraktionen in der Exceltabelle
    /// </summary>
    public enum FractionExportType
    {
        /// <summary>
        /// Eine Fraktion pro Zeile in der Ergebnistabelle
        /// </summary>
        LinePerFraction,
        /// <summary>
        /// Eine Spalte pro Fraktion (Zeilen analog dem Exporttyp Routencluster mit Fraktionen)
        /// </summary>
        ColumnPerFraction
    }
}

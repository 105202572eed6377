/*
 * Symbols for drawing collection points, numbered 0 to 11 with German Description labels.
 */
using zalnetec.awm.Waste.Management;
using System.ComponentModel;

namespace zalnetec.awm.Waste.CollectionPoints
{
    /// <summary>
    /// Symbol, mit dem die Sammelstelle dargestellt wird
    /// </summary>
    public enum CollectionPointTypeIcon
    {
        /// <summary>
        /// Circle is labelled as the filled circle. The outline circle is Ring (4).
        /// </summary>
        [Description("Kreis (gefüllt)")]
        Circle = 0,

        /// <summary>
        /// Square is the outline shape and the filled square is SquareFilled (5). Triangle pairs
        /// with TriangleFilled (6) in the same way.
        /// </summary>
        [Description("Quadrat")]
        Square = 1,

        [Description("Dreieck")]
        Triangle = 2,

        [Description("Kreuz")]
        Cross = 3,

        [Description("Kreis")]
        Ring = 4,

        [Description("Quadrat (gefüllt)")]
        SquareFilled = 5,

        [Description("Dreieck (gefüllt)")]
        TriangleFilled = 6,

        [Description("Karo")]
        Chequer = 7,

        [Description("Karo (gefüllt)")]
        ChequerFilled = 8,

        /// <summary>
        /// TriangleTop and TriangleTopFilled are labelled as the upside-down triangle.
        /// </summary>
        [Description("Umgedrehtes Dreieck")]
        TriangleTop = 9,

        [Description("Umgedrehtes Dreieck (gefüllt)")]
        TriangleTopFilled = 10,

        [Description("Fragezeichen")]
        QuestionMark = 11
    }
}

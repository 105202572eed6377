// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.Mapping.Labeling): label definitions hold their settings;
// no label is placed or drawn.
using Esri.ArcGISRuntime.Symbology;

namespace Esri.ArcGISRuntime.Mapping.Labeling
{
    public enum LabelingPlacement { Automatic = 0, LineAboveAlong = 1, LineBelowAlong = 2, LineCenterAlong = 3, PointAboveCenter = 4, PointCenterCenter = 5, PolygonAlwaysHorizontal = 6 }

    public enum LabelLineConnection { Automatic = 0, None = 1, MinimizeLabels = 2, UnambiguousLabels = 3 }

    public enum LabelOverrunStrategy { Automatic = 0, Allow = 1, Exclude = 2 }

    public abstract class LabelExpression
    {
        protected LabelExpression(string expression)
        {
            Expression = expression;
        }

        public string Expression { get; }
    }

    /// <summary>A label text with attribute names in brackets, e.g. "[Name]".</summary>
    public class SimpleLabelExpression : LabelExpression
    {
        public SimpleLabelExpression(string simpleExpression) : base(simpleExpression)
        {
        }
    }

    public class LabelDefinition
    {
        public LabelDefinition(LabelExpression expression, TextSymbol textSymbol)
        {
            Expression = expression;
            TextSymbol = textSymbol;
        }

        public LabelExpression Expression { get; set; }
        public TextSymbol TextSymbol { get; set; }
        public LabelingPlacement Placement { get; set; }
        public LabelLineConnection LineConnection { get; set; }
        public LabelOverrunStrategy OverrunStrategy { get; set; }
        public double MinScale { get; set; }
    }
}

// Stand-in for the ArcGIS Runtime core (Esri.ArcGISRuntime.Symbology): symbols and renderers hold their settings;
// nothing is drawn with them.
using System.Collections.Generic;
using System.Drawing;
using Esri.ArcGISRuntime.Data;

namespace Esri.ArcGISRuntime.Symbology
{
    public abstract class Symbol
    {
    }

    public abstract class Renderer
    {
        /// <summary>The symbol the renderer gives the element.</summary>
        public abstract Symbol GetSymbol(GeoElement geoElement, bool considerVisualVariables);
    }
}

namespace Esri.ArcGISRuntime.Symbology
{
    using System;
    using System.Linq;
    using Esri.ArcGISRuntime.UI;

    public enum SimpleMarkerSymbolStyle { Circle = 0, Cross = 1, Diamond = 2, Square = 3, Triangle = 4, X = 5 }

    public enum SimpleLineSymbolStyle { Dash = 0, DashDot = 1, DashDotDot = 2, Dot = 3, Null = 4, Solid = 5, LongDash = 6, LongDashDot = 7, ShortDash = 8, ShortDashDot = 9, ShortDashDotDot = 10, ShortDot = 11 }

    public enum SimpleFillSymbolStyle { BackwardDiagonal = 0, Cross = 1, DiagonalCross = 2, ForwardDiagonal = 3, Horizontal = 4, Null = 5, Solid = 6, Vertical = 7 }

    public enum SimpleLineSymbolMarkerStyle { None = 0, Arrow = 1 }

    public enum SimpleLineSymbolMarkerPlacement { Begin = 0, End = 1, BeginAndEnd = 2 }

    public enum SymbolAngleAlignment { Screen = 0, Map = 1 }

    public enum HorizontalAlignment { Left = 0, Center = 1, Right = 2, Justify = 3 }

    public enum VerticalAlignment { Top = 0, Middle = 1, Baseline = 2, Bottom = 3 }

    public enum FontWeight { Normal = 0, Bold = 1 }

    public enum FontStyle { Normal = 0, Italic = 1, Oblique = 2 }

    public abstract class MarkerSymbol : Symbol
    {
        /// <summary>Degrees, clockwise.</summary>
        public double Angle { get; set; }
        public SymbolAngleAlignment AngleAlignment { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
    }

    public class SimpleMarkerSymbol : MarkerSymbol
    {
        public SimpleMarkerSymbol()
        {
        }

        public SimpleMarkerSymbol(SimpleMarkerSymbolStyle style, Color color, double size)
        {
            Style = style;
            Color = color;
            Size = size;
        }

        public SimpleMarkerSymbolStyle Style { get; set; }
        public Color Color { get; set; }
        public double Size { get; set; } = 8;
        public SimpleLineSymbol Outline { get; set; }
    }

    public class PictureMarkerSymbol : MarkerSymbol
    {
        public PictureMarkerSymbol(RuntimeImage image)
        {
            Image = image;
        }

        public PictureMarkerSymbol(Uri uri) : this(new RuntimeImage(uri))
        {
        }

        public RuntimeImage Image { get; }
    }

    public class TextSymbol : MarkerSymbol
    {
        public TextSymbol()
        {
        }

        public TextSymbol(string text, Color color, double size, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            Text = text;
            Color = color;
            Size = size;
            HorizontalAlignment = horizontalAlignment;
            VerticalAlignment = verticalAlignment;
        }

        public string Text { get; set; } = string.Empty;
        public Color Color { get; set; } = Color.Black;
        public double Size { get; set; } = 8;
        public string FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public Color BackgroundColor { get; set; } = Color.Transparent;
        public Color OutlineColor { get; set; } = Color.Transparent;
        public double OutlineWidth { get; set; }
        public Color HaloColor { get; set; } = Color.Transparent;
        public double HaloWidth { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Center;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Middle;
    }

    public abstract class LineSymbol : Symbol
    {
        public Color Color { get; set; }
        public double Width { get; set; } = 1;
        public bool AntiAlias { get; set; } = true;
    }

    public class SimpleLineSymbol : LineSymbol
    {
        public SimpleLineSymbol()
        {
        }

        public SimpleLineSymbol(SimpleLineSymbolStyle style, Color color, double width)
        {
            Style = style;
            Color = color;
            Width = width;
        }

        public SimpleLineSymbolStyle Style { get; set; } = SimpleLineSymbolStyle.Solid;
        public SimpleLineSymbolMarkerStyle MarkerStyle { get; set; }
        public SimpleLineSymbolMarkerPlacement MarkerPlacement { get; set; }
    }

    public abstract class FillSymbol : Symbol
    {
        public Color Color { get; set; }
        public LineSymbol Outline { get; set; }
    }

    public class SimpleFillSymbol : FillSymbol
    {
        public SimpleFillSymbol()
        {
        }

        public SimpleFillSymbol(SimpleFillSymbolStyle style, Color color, LineSymbol outline)
        {
            Style = style;
            Color = color;
            Outline = outline;
        }

        public SimpleFillSymbolStyle Style { get; set; } = SimpleFillSymbolStyle.Solid;
    }

    /// <summary>Several symbols drawn on top of each other, first at the bottom.</summary>
    public class CompositeSymbol : Symbol
    {
        public CompositeSymbol()
        {
        }

        public CompositeSymbol(IEnumerable<Symbol> symbols)
        {
            Symbols = symbols.ToList();
        }

        public IList<Symbol> Symbols { get; } = new List<Symbol>();
    }
}

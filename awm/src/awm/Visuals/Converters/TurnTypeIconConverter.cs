/*
 * Binding converter that shows an image for the kind of turn between an ArcRouteSection and the
 * section after it in the Route property. It finds the section in Route.Sections and takes the
 * next one. When their arcs are connected, it maps the connection's TurnType to one of four
 * images. The GDI+ bitmaps are embedded resources shared by the type, and each instance builds
 * frozen BitmapSource copies in its constructor. A missing value or Route, the last section,
 * unconnected arcs and turn types not listed all give null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Linq;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using zalnetec.awm.Transport;

namespace zalnetec.awm.Visuals.Converters
{
    [ValueConversion(typeof(ArcRouteSection), typeof(BitmapImage))]
    public class TurnTypeIconConverter : IValueConverter
    {
        private static System.Drawing.Bitmap iconLeft = new System.Drawing.Bitmap(typeof( TurnTypeIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.emres_left_disabled.png"));
        private static System.Drawing.Bitmap iconRight = new System.Drawing.Bitmap(typeof(TurnTypeIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.emres_right_disabled.png"));
        private static System.Drawing.Bitmap iconStraightAhead = new System.Drawing.Bitmap(typeof(TurnTypeIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.emres_ahead_disabled.png"));
        private static System.Drawing.Bitmap iconUTurn = new System.Drawing.Bitmap(typeof(TurnTypeIconConverter).Assembly.GetManifestResourceStream("zalnetec.awm.includes.emres_uturn_disabled.png"));

        private BitmapSource iconLeftDest;
        private BitmapSource iconRightDest;
        private BitmapSource iconStraightAheadDest;
        private BitmapSource iconUTurnDest;

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public TurnTypeIconConverter() : base()
        {
            // Every image goes through the same steps: create an HBITMAP, build a BitmapSource
            // from it, freeze it for shared read-only use, and delete the handle with
            // DeleteObject.
            IntPtr hBitmap = iconLeft.GetHbitmap();
            BitmapSizeOptions sizeOptions = BitmapSizeOptions.FromEmptyOptions();
            iconLeftDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconLeftDest.Freeze();
            DeleteObject(hBitmap);
            hBitmap = iconRight.GetHbitmap();
            iconRightDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconRightDest.Freeze();
            DeleteObject(hBitmap);
            hBitmap = iconStraightAhead.GetHbitmap();
            iconStraightAheadDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconStraightAheadDest.Freeze();
            DeleteObject(hBitmap);
            hBitmap = iconUTurn.GetHbitmap();
            iconUTurnDest = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, sizeOptions);
            iconUTurnDest.Freeze();
            DeleteObject(hBitmap);
        }

        /// <summary>
        /// While Route is null, Convert returns null for every section, so Route must be set for
        /// any images to appear.
        /// </summary>
        public ArcRoute Route { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && Route != null)
            {
                ArcRouteSection section = (ArcRouteSection)value;
                int idx = Route.Sections.IndexOf(section);
                // With sections A, B, C, section A looks at B and B looks at C. C is the last
                // section, so it returns null.
                if (idx < Route.Sections.Count - 1)
                {
                    ArcRouteSection nextSection = Route.Sections[idx + 1];
                    // GetConnectionAttributes is called only for an arc that is in the section
                    // arc's Connections.
                    if (section.Arc.Connections.Contains(nextSection.Arc))
                    {
                        // A TurnType not covered by the four cases falls out of the switch to the
                        // final null.
                        switch (section.Arc.GetConnectionAttributes(nextSection.Arc).TurnType)
                        {
                            case TurnType.LEFT:
                                return iconLeftDest;
                            case TurnType.RIGHT:
                                return iconRightDest;
                            case TurnType.STRAIGHT_AHEAD:
                                return iconStraightAheadDest;
                            case TurnType.UTURN:
                                return iconUTurnDest;
                        }
                    }
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Grows a rectangle (in the raw coordinates of LatLon) to take in points; start from an
    /// inverted rectangle (x1, y1 at their maximum, x2, y2 at zero) to get the points' bounds.
    /// </summary>
    internal static class RectangleCalculator
    {
        internal static void FindRectangle(ref Rectangle rect, LatLon[] points)
        {
            if (points == null)
                return;
            foreach (var point in points)
            {
                var p = point.WithNoZLevel.WithNoOverlay;
                if (p._x < rect.x1) rect.x1 = p._x;
                if (p._x > rect.x2) rect.x2 = p._x;
                if (p._y < rect.y1) rect.y1 = p._y;
                if (p._y > rect.y2) rect.y2 = p._y;
            }
        }

        internal static void BoundingBox(ref Rectangle rect, LatLon[] points)
        {
            FindRectangle(ref rect, points);
        }
    }
}

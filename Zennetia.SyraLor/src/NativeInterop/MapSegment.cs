/*
 * Pairs two map vertices as a segment and measures its length in screen pixels.
 */
namespace NativeInterop
{
    using System.Drawing;
    using Zennetia.SyraLor;
    
    internal struct MapSegment
    {
        public MapVertex From;
        
        public MapVertex To;
        
        public MapSegment(MapVertex from, MapVertex to)
        {
            From = from;
            To = to;
        }
        
        /// <summary>
        /// Copies both stored screen points into new Point values, measures them with
        /// MathUtil.PointDistance and rounds with Math.Round, whose default sends exact halves to
        /// the even integer.
        /// </summary>
        public int RoundedDistance()
        {
            System.Drawing.Point startPoint = new System.Drawing.Point(From.ScreenPoint.X, From.ScreenPoint.Y);
            System.Drawing.Point endPoint = new System.Drawing.Point(To.ScreenPoint.X, To.ScreenPoint.Y);
            return ((int)(System.Math.Round(Zennetia.SyraLor.MathUtil.PointDistance(startPoint, endPoint))));
        }
    }
}

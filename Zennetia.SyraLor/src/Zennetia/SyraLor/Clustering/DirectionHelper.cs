using System.Drawing;
using Zennetia.SyraLor.Clustering;

namespace Zennetia.SyraLor.Utilities
{
    /// <summary>
    /// Steps between neighbouring grid cells.
    /// </summary>
    internal static class DirectionHelper
    {
        /// <summary>
        /// The direction between this one and the next clockwise.
        /// With four directions this is the next one clockwise.
        /// </summary>
        internal static Direction GetIntermidateDirection(Direction direction)
        {
            return RotateClockwise(direction);
        }

        internal static Direction RotateClockwise(Direction direction)
        {
            switch (direction)
            {
                case Direction.Up: return Direction.Right;
                case Direction.Right: return Direction.Down;
                case Direction.Down: return Direction.Left;
                default: return Direction.Up;
            }
        }

        internal static Direction GetOppositeDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.Up: return Direction.Down;
                case Direction.Down: return Direction.Up;
                case Direction.Left: return Direction.Right;
                default: return Direction.Left;
            }
        }

        /// <summary>
        /// The neighbouring cell in the direction; up is towards smaller y.
        /// </summary>
        internal static Point Plus(Point point, Direction direction)
        {
            switch (direction)
            {
                case Direction.Up: return new Point(point.X, point.Y - 1);
                case Direction.Down: return new Point(point.X, point.Y + 1);
                case Direction.Left: return new Point(point.X - 1, point.Y);
                default: return new Point(point.X + 1, point.Y);
            }
        }
    }
}

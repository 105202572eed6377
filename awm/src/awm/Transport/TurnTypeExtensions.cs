/*
 * Maps turn kinds to point types and mirrors a turn by swapping left and right.
 */
namespace zalnetec.awm.Transport
{
    public static class TurnTypeExtensions
    {
        public static PointBaseType ConvertToPointBaseType(this TurnType type)
        {
            switch (type)
            {
                case TurnType.STRAIGHT_AHEAD:
                    return PointBaseType.WEGPUNKT;
                case TurnType.LEFT:
                    return PointBaseType.LINKSABBIEGEN;
                case TurnType.RIGHT:
                    return PointBaseType.RECHTSABBIEGEN;
                case TurnType.UTURN:
                    return PointBaseType.WENDEN;
                // NONE and any unlisted value fall back to WEGPUNKT, the same as STRAIGHT_AHEAD.
                case TurnType.NONE:
                default:
                    return PointBaseType.WEGPUNKT;
            }
        }

        /// <summary>
        /// Swaps LEFT and RIGHT and keeps STRAIGHT_AHEAD and UTURN. Unlike ConvertToPointBaseType,
        /// NONE or any unlisted value throws, so callers must filter those out first.
        /// </summary>
        public static TurnType Reverse(this TurnType type)
        {
            switch (type)
            {
                case TurnType.LEFT:
                    return TurnType.RIGHT;
                case TurnType.RIGHT:
                    return TurnType.LEFT;
                case TurnType.STRAIGHT_AHEAD:
                    return TurnType.STRAIGHT_AHEAD;
                case TurnType.UTURN:
                    return TurnType.UTURN;
                case TurnType.NONE:
                default:
                    throw new System.Exception("Unsupported TurnType");
            }
        }
    }
}

/*
 * RevertAngle flips a heading by 180 degrees: above 180 it subtracts, otherwise it adds, so 270
 * gives 90 and 180 gives 360.
 */
namespace Zalnetec.MapMatching
{
    public class MathHelper
    {
        public static double RevertAngle(double angle)
        {
            double revertAngle = angle;
            if (angle > 180.0)
            {
                revertAngle -= 180.0;
            }
            else
            {
                revertAngle += 180.0;
            }
            return revertAngle;
        }
    }
}

/*
 * Shared numeric constants: the Earth radius in metres and in kilometres, the square root of two,
 * and the factor that turns degrees into radians.
 */
namespace Zalnetec.Library;

public class Constants
{
	public const double EARTH_RADIUS = 6378137;
	public const double EARTH_RADIUS_KM = 6378.137;
	public const double SQRT_2 = 1.4142135623730951;
	public const double PI_180 = 0.0174532925;
}

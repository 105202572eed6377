/*
 * Stretch is 0 and therefore the default, followed by Top, Center and Bottom.
 */
namespace Zennetia.UI
{
	public enum VerticalAlignment
	{
		Stretch,
		Top,
		Center,
		Bottom
	}
}

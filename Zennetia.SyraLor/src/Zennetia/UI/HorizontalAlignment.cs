/*
 * Stretch is 0 and therefore the default, followed by Left, Center and Right.
 */
namespace Zennetia.UI
{
	public enum HorizontalAlignment
	{
		Stretch,
		Left,
		Center,
		Right
	}
}

/*
 * Two constants: Normal is 0 and therefore the default, and Pressed is 1.
 */
namespace Zennetia.UI
{
	public enum ControlStyleStatus
	{
		Normal,
		Pressed
	}
}

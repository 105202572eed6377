/*
 * Three constants, Wide, High and Square, valued 0, 1 and 2.
 */
namespace Zennetia.UI
{
	public enum ContainerShape
	{
		Wide,
		High,
		Square
	}
}

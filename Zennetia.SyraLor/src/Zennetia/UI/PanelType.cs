/*
 * Rows is 0 and therefore the default value, Columns is 1 and Auto is 2.
 */
namespace Zennetia.UI
{
	public enum PanelType
	{
		Rows,
		Columns,
		Auto
	}
}

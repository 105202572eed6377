/*
 * Six constants valued 0 to 5; Always, at 0, is the default.
 */
namespace Zennetia.UI
{
	public enum SplitVisibility
	{
		Always,
		Wide,
		High,
		Square,
		WideOrSquare,
		HighOrSquare
	}
}

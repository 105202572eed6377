/*
 * Defines the link states, with fixed numeric values, used privately by EsriRenderingService.
 */
namespace zalnetec.awm.Maps.Rendering
{
	public partial class EsriRenderingService
	{
		#region Enums, Constants
		private enum LinkMode
		{
			Unlinked = 0,
			PartOfScenario = 1,
			CompletelyLinked = 2,
			DefectLink = 3,
		}
		#endregion
	}
}

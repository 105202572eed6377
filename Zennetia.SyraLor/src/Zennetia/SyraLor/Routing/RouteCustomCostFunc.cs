using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.Routing
{
   /// <summary>
   /// Function that calculates the cost of a link.
   /// </summary>
   /// <param name="linkInfo">Details about the link, including its initial cost in different dimensions.</param>
   /// <param name="linkCost">The cost that the link should have. Change this to change the cost of the link.</param>
   public delegate void RouteCustomCostFunc( CustomRoutingInfo linkInfo, ref LinkCost linkCost );
}

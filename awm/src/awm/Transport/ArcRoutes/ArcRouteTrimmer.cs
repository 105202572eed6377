/*
 * Trims an arc route in place so it starts and ends with a demand section; a route with no demand
 * section ends up empty.
 */
using System.Linq;

namespace zalnetec.awm.Transport.ArcRoutes
{
    public class ArcRouteTrimmer
    {
        public void Execute(ArcRoute route)
        {
            int index = 0;
            while (index < route.Sections.Count)
            {
                if (route.Sections[index].Demand)
                {
                    break;
                }
                // index stays 0, so each pass drops the current first section.
                route.Sections.RemoveAt(0);
            }

            index = route.Sections.Count - 1;
            for (var i = index; i >= 0; i--)
            {
                if (route.Sections[i].Demand)
                {
                    break;
                }
                route.Sections.RemoveAt(i);
            }
        }
    }
}

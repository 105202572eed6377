/*
 * Builds, once in its constructor, a list of boxes that draws a HilbertQuery. Each range of the
 * query gets its own fill colour, and its cells become bordered boxes in that colour. The query
 * area is added last with a red border. Render and RequiredRendermodes pass straight through to
 * that list.
 */
using System.Collections.Generic;
using System.Drawing;
using NativeInterop;

namespace Zennetia.SyraLor.Indexes
{
    public class HilbertQueryRenderer : IMapRenderer
    {
        private RendererList renderer_list;

        public HilbertQueryRenderer(HilbertQuery query)
        {
            renderer_list = new RendererList();
            // The fixed seed of 0 gives the same colours on every run for the same order of
            // ranges.
            System.Random r = new System.Random(0);
            // Keyed by the range object itself; HilbertRange does not override Equals, so lookups
            // go by reference.
            Dictionary<object, Color> colours = new Dictionary<object, Color>();

            foreach (HilbertRange range in query.Ranges)
            {
                colours[range] = Color.FromArgb(r.Next(256), r.Next(256), r.Next(256));
            }

            // Counts from 28 down to 0 and adds the cells whose Quadrant equals the level, so
            // cells with higher low-byte values enter the list first. Cells whose low byte is
            // above 28 are never added.
            for (int level = 3*8 + 4; level >= 0; --level)
            {
                foreach (HilbertRange range in query.Ranges)
                {
                    foreach (HilbertQuad quad in range.Quads)
                    {
                        if (quad.Quadrant == level)
                        {
                            BoundingBox quadb = quad.Bounds;
                            quadb.BorderWidth = 1;
                            quadb.InnerColor = colours[range];
                            // Cells at level 0 get a black border, all others a white one.
                            quadb.Color = (level == 0) ? Color.Black : Color.White;
                            renderer_list.Add(quadb);
                        }
                    }
                }

            }

            renderer_list.Add(new BoundingBox
                             {
                                 P1 = query.QueryBox.P1,
                                 P2 = query.QueryBox.P2,
                                 Color = Color.Red,
                                 BorderWidth = 1,
                             });
        }
        #region IMapRenderer Members

        public void Render(Graphics graphics, RenderContext rc)
        {
            renderer_list.Render(graphics, rc);
        }

        public RenderMode RequiredRendermodes
        {
            get { return renderer_list.RequiredRendermodes; }
        }

        #endregion
    }
}

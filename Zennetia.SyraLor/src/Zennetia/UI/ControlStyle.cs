/*
 * Base for drawing strategies that paint a control's box for a given status.
 */
using System.Drawing;

namespace Zennetia.UI
{
    public abstract class ControlStyle
    {
        public abstract void RenderBox(System.Drawing.Graphics graphics, float x, float y, float width, float height, ControlStyleStatus cca);
    }
}

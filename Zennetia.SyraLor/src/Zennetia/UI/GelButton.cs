/*
 * A LabelBox that uses one shared gel style and white text, plays a click sound on mouse down, and
 * repaints right after each resize.
 */
using Zennetia.SyraLor.Navigation;
using System.Drawing;
using System.Windows.Forms;

namespace Zennetia.UI
{
    public class GelButton : LabelBox
    {
        public GelButton()
        {
            // The static fields below are initialized before any instance exists, so Style is
            // never null here. Because every button shares this one style object, changing its
            // fields affects all GelButtons.
            ControlStyle = Style;
            MajorBrush = MinorBrush = TextBrush;

            Buffer = 0;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The sound plays before base handling, so it runs even if later handlers change what
            // the click does.
            ControlBase.DoClickSound();
            base.OnMouseDown(e);
        }

        public static Zennetia.UI.ControlStyle Style = new GelButtonControlStyle();
        public static Brush TextBrush = Brushes.White;

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            // Refresh repaints immediately instead of waiting for the next paint cycle, so the box
            // redraws at its new size.
            Refresh();
        }
    }
}

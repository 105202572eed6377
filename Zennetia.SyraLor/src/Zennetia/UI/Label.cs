using System;
using System.Windows.Forms;
using System.Drawing;

namespace Zennetia.UI
{
    /// <summary>
    /// This class covers the fact that on the Compact Framework the label component does
    /// not by default inherit the parents white-ish colour.
    /// </summary>
    public class Label : System.Windows.Forms.Label
    {
        /// <summary>
        /// Colour stored if user sets the ForeColor of the Label
        /// </summary>
        private Color? customForeColor;

        /// <summary>
        /// Colour stored if the user sets the BackColor of the label
        /// </summary>
        private Color? customBackColor;

        /// <summary>
        /// Base Constructor
        /// </summary>
        public Label()
        {
        }

        /// <summary>
        /// Copies the parent's colours only for those not set explicitly, so a set colour survives
        /// reparenting.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            if (Parent != null)
            {
                if (!customForeColor.HasValue)
                    base.ForeColor = Parent.ForeColor;

                if (!customBackColor.HasValue)
                    base.BackColor = Parent.BackColor;
            }
        }

        public override Color ForeColor
        {
            get
            {
                // Without an explicit colour this always reflects the parent's current ForeColor,
                // even if it changed after attachment.
                return customForeColor != null ? customForeColor.Value : Parent != null ? Parent.ForeColor : base.ForeColor;
            }
            set
            {
                // Once set, the colour stays fixed to this value; there is no way back to
                // following the parent.
                customForeColor = value;
                base.ForeColor = value;
            }
        }

        public override Color BackColor
        {
            get
            {
                // Same fallback order as ForeColor: explicit colour, then parent's, then the base
                // value.
                return customBackColor != null ? customBackColor.Value : Parent != null ? Parent.BackColor : base.BackColor;
            }
            set
            {
                customBackColor = value;
                base.BackColor = value;
            }
        }
    }
}

namespace Zalnetec.Library.Visuals.ColorChooser
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Interop;

    /// <summary>
    /// Lets the user pick a color. Shown as a dialog, it opens the system color dialog with <see cref="Color"/> preset;
    /// OK takes the chosen color (keeping the alpha of the preset color), Cancel leaves it.
    /// </summary>
    public class ColorChooser : Form
    {
        public ColorChooser()
        {
            Color = Color.Black;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(1, 1);
            Opacity = 0;
        }

        public Color Color { get; set; }

        /// <summary>
        /// Shows the dialog with a WPF window as its owner.
        /// </summary>
        public DialogResult ShowDialog(System.Windows.Window owner)
        {
            return ShowDialog(new OwnerWindow(new WindowInteropHelper(owner).EnsureHandle()));
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            using (var dialog = new ColorDialog { Color = Color, FullOpen = true, AnyColor = true })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Color = Color.FromArgb(Color.A, dialog.Color);
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    DialogResult = DialogResult.Cancel;
                }
            }
        }

        private sealed class OwnerWindow : System.Windows.Forms.IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}

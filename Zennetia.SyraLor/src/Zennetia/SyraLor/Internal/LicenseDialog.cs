using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// Shows a licence error to the user: the message, details if any, and the product (the
    /// assembly) it concerns.
    /// </summary>
    internal class LicenseDialog : Form
    {
        internal LicenseDialog(string message, string details, Assembly product)
        {
            var name = product == null ? string.Empty : product.GetName().Name;
            Text = string.IsNullOrEmpty(name) ? "License" : name + " License";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(420, 180);

            var text = new Label
            {
                Text = string.IsNullOrEmpty(details) ? message : message + Environment.NewLine + Environment.NewLine + details,
                Location = new Point(12, 12),
                Size = new Size(396, 120),
            };
            var ok = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(333, 145),
                Size = new Size(75, 23),
            };
            Controls.Add(text);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}

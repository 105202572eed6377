using System;
using System.Drawing;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// A pushpin with a balloon: while ShowInformation is set, its Name (bold) and Information
	/// are drawn in a box above and to the right of the pin.
	/// </summary>
	[Serializable]
	public class BalloonPushPin : PushPin
	{
		const int Padding = 4;

		/// <summary>
		/// A pin at location; alwaysOnTop draws it after the labels.
		/// </summary>
		public BalloonPushPin(LatLon location, bool alwaysOnTop)
			: base(location)
		{
			_alwaysOnTop = alwaysOnTop;
		}

		public string Name { get; set; }

		public string Information { get; set; }

		public bool ShowInformation { get; set; }

		public override void Render(Graphics graphics, RenderContext rc)
		{
			base.Render(graphics, rc);
			if (!ShowInformation || rc.Mode != RenderMode || !rc.Map.Contains(Location)) return;
			if (string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(Information)) return;

			using (var bold = new Font(FontFamily.GenericSansSerif, 8.25f, FontStyle.Bold))
			using (var regular = new Font(FontFamily.GenericSansSerif, 8.25f))
			{
				SizeF nameSize = string.IsNullOrEmpty(Name) ? SizeF.Empty : graphics.MeasureString(Name, bold);
				SizeF infoSize = string.IsNullOrEmpty(Information) ? SizeF.Empty : graphics.MeasureString(Information, regular);
				float width = Math.Max(nameSize.Width, infoSize.Width) + 2 * Padding;
				float height = nameSize.Height + infoSize.Height + 2 * Padding;
				var box = new RectangleF(px + Padding, py - height - Padding, width, height);

				graphics.FillRectangle(Brushes.LightYellow, box);
				graphics.DrawRectangle(Pens.Black, box.X, box.Y, box.Width, box.Height);
				graphics.DrawLine(Pens.Black, px, py, box.X, box.Bottom);
				if (!string.IsNullOrEmpty(Name))
					graphics.DrawString(Name, bold, Brushes.Black, box.X + Padding, box.Y + Padding);
				if (!string.IsNullOrEmpty(Information))
					graphics.DrawString(Information, regular, Brushes.Black, box.X + Padding, box.Y + Padding + nameSize.Height);
			}
		}
	}
}

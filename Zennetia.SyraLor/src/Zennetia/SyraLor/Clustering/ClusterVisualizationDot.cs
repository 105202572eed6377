/*
 * Draws a cluster as a square bitmap cell holding a colored count dot, or a feature image for a
 * single item, centered on the cluster's center-of-gravity offset. GetImageId packs the cell size,
 * offset and count into a colon-joined key, and GetImage parses that key back to rebuild the same
 * picture. GetDotStyle decides what to draw, and GetDotBitmap draws whichever parts of that style
 * are non-null.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Zennetia.SyraLor.Clustering
{
	using Rectangle = System.Drawing.Rectangle;
	public class ClusterVisualizationDot : ClusterVisualization
	{
		public ClusterVisualizationDot()
			: base(0x46, 0x46)
		{
		}

		/// <summary>
		/// A lone item with a FeatureImage gets that image and no dot or label. Any other count
		/// gets a shaded cell, a label, and a dot whose color and minimum radius step up at counts
		/// of 10, 100 and 1000.
		/// </summary>
		protected virtual DotStyle GetDotStyle(Graphics graphics, int count)
		{
			DotStyle style = new DotStyle();
			if ((count == 1) && (FeatureImage != null))
			{
				style.Image = FeatureImage;
				style.ImageAnchor = FeatureImageAnchor;
			}
			else
			{
				style.ShellFill = new SolidBrush(Color.FromArgb(0x19, 0, 0, 0));
				style.ShellOutline = new Pen(new SolidBrush(Color.FromArgb(0x80, 0, 0, 0)), 1f);
				style.Font = new Font("Arial", 16f, FontStyle.Bold);
				style.Label = count.ToString();
				// The radius starts at half the label's measured width plus 2, and then each tier
				// raises it to its floor. For example, a label 12 wide gives 8, which is lifted to
				// 18 when the count is below 10.
				style.Radius = (((int)graphics.MeasureString(style.Label, style.Font).Width) / 2) + 2;
				Color color;
				if (count < 10)
				{
					color = Color.FromArgb(0x66, 0xc5, 0x47);
					style.Radius = Math.Max(style.Radius, 0x12);
				}
				else if (count < 100)
				{
					color = Color.Yellow;
					style.Radius = Math.Max(style.Radius, 0x16);
				}
				else if (count < 0x3e8)
				{
					color = Color.Orange;
					style.Radius = Math.Max(style.Radius, 0x1a);
				}
				else
				{
					color = Color.FromArgb(0xf3, 70, 0x48);
					style.Radius = Math.Max(style.Radius, 30);
				}
				style.DotFill = new SolidBrush(color);
				style.DotOutline = new Pen(Color.Black, 2f);
			}
			return style;
		}

		public override string GetImageId(Cluster cluster)
		{
			Internal.SyraLorLicense.RequireClustering();
			// The key holds width, height, offset X, offset Y and count, for example
			// "60:60:30:30:5", in the order GetImage reads them back.
			object[] objArray = new object[] { cluster.Rectangle.Size.Width, cluster.Rectangle.Size.Height, cluster.CenterOfGravityOffset.X, cluster.CenterOfGravityOffset.Y, cluster.Count };
			return string.Join(":", Array.ConvertAll<object, string>(objArray, X => X.ToString()));
		}

		public override Image GetImage(string imageId)
		{
			Internal.SyraLorLicense.RequireClustering();
			// Split is capped at 5 parts, and negative offsets still parse because '-' is not a
			// separator.
			string[] strArray = imageId.Split(":".ToCharArray(), 5);
			Size cellSize = new Size(int.Parse(strArray[0]), int.Parse(strArray[1]));
			Point relativeCenter = new Point(int.Parse(strArray[2]), int.Parse(strArray[3]));
			int count = int.Parse(strArray[4]);
			return GetDotBitmap(cellSize, relativeCenter, count);
		}

		private Image GetDotBitmap(Size cellSize, Point relativeCenter, int count)
		{
			Bitmap image = new Bitmap(cellSize.Width, cellSize.Height, PixelFormat.Format32bppArgb);
			using (Graphics graphics = Graphics.FromImage(image))
			{
				graphics.SmoothingMode = SmoothingMode.HighQuality;
				DotStyle dotStyle = GetDotStyle(graphics, count);
				if (dotStyle.ShellFill != null)
				{
					graphics.FillRectangle(dotStyle.ShellFill, 0, 0, cellSize.Width, cellSize.Height);
				}
				if (dotStyle.ShellOutline != null)
				{
					// Width and height minus 1 keep the one-pixel outline inside the bitmap.
					graphics.DrawRectangle(dotStyle.ShellOutline, 0, 0, cellSize.Width - 1, cellSize.Height - 1);
				}
				// The square is 2r+1 wide so the dot centers on a pixel; with r = 18 and center
				// (30,30), it spans pixels 12 to 48.
				Rectangle rect = new Rectangle((relativeCenter.X - dotStyle.Radius), (relativeCenter.Y - dotStyle.Radius), ((dotStyle.Radius * 2) + 1), ((dotStyle.Radius * 2) + 1));
				if (dotStyle.DotFill != null)
				{
					graphics.FillEllipse(dotStyle.DotFill, rect);
				}
				if (dotStyle.DotOutline != null)
				{
					graphics.DrawEllipse(dotStyle.DotOutline, rect);
				}
				if (dotStyle.Image != null)
				{
					// The image is offset so that its anchor point lands on the cluster center.
					graphics.DrawImage(dotStyle.Image, (relativeCenter.X - dotStyle.ImageAnchor.X), (relativeCenter.Y - dotStyle.ImageAnchor.Y));
				}
				// The text is drawn last so it sits above the dot or image.
				if ((dotStyle.Font != null) && !string.IsNullOrEmpty(dotStyle.Label))
				{
					ClusterVisualizationPieChart.DrawOutlinedText(dotStyle.Label, dotStyle.Font, relativeCenter, graphics);
				}
			}
			return image;
		}

		protected class DotStyle
		{
			public int Radius { get; set; }

			public Brush DotFill { get; set; }

			public Pen DotOutline { get; set; }

			public Brush ShellFill { get; set; }

			public Pen ShellOutline { get; set; }

			public Font Font { get; set; }

			public Image Image { get; set; }

			public Point ImageAnchor { get; set; }

			public string Label { get; set; }
		}
	}
}

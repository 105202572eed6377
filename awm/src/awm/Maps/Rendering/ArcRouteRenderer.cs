/*
 * Draws an active route section by section as polylines, then draws the nodes of each section's
 * arc using the configuration's settings for that node type. Four pens are built from the
 * configuration. Sections with demand get solid pens and sections without demand get dotted pens,
 * each coloured by whether the arc is right-side or both-sides. Whenever the configuration raises
 * PropertyChanged, all four pens are rebuilt, so later calls to Render use the new settings.
 */
using System.ComponentModel;
using System.Drawing;
using zalnetec.awm.ArcGis.Objects;
using zalnetec.awm.Configuration;
using zalnetec.awm.Syralor;
using zalnetec.awm.Geographic;
using zalnetec.awm.Transport;
using zalnetec.awm.Transport.ArcRoutes;
using zalnetec.awm.Transport.RoadNetworks;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Rendering
{
	public class ArcRouteRenderer
	{
		protected ArcRouteConfiguration config;

		/// <summary>
		/// Solid pens for sections with demand. Their end cap is an adjustable arrow sized by
		/// ArrowWidth and ArrowHeight when RenderArrows is set, and an arrow anchor otherwise.
		/// </summary>
		private Pen rightSideCollectionPen;
		private Pen bothSideCollectionPen;
		/// <summary>
		/// Dotted pens for sections without demand. Without RenderArrows, their end cap is round
		/// instead of an arrow.
		/// </summary>
		private Pen rightSideConnectionPen;
		private Pen bothSideConnectionPen;

		public ArcRouteRenderer(ArcRouteConfiguration config)
		{
			this.config = config;

			// The pens are built before the handler is attached, so Render has usable pens even if
			// no property ever changes.
			UpdatePens();

			config.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(config_PropertyChanged);
		}

		private void UpdatePens()
		{
			// The transparent brush is only a starting value; Color and Width are then assigned
			// from the configuration.
			rightSideCollectionPen = new Pen(Brushes.Transparent);
			rightSideCollectionPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
			if (config.RenderArrows)
			{
				rightSideCollectionPen.CustomEndCap = new System.Drawing.Drawing2D.AdjustableArrowCap(config.ArrowWidth, config.ArrowHeight);
			}
			else
			{
				rightSideCollectionPen.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
			}
			rightSideCollectionPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
			rightSideCollectionPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			rightSideCollectionPen.Color = config.LineColorRightSide;
			rightSideCollectionPen.Width = config.LineThickness;

			bothSideCollectionPen = new Pen(Brushes.Transparent);
			bothSideCollectionPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
			if (config.RenderArrows)
			{
				bothSideCollectionPen.CustomEndCap = new System.Drawing.Drawing2D.AdjustableArrowCap(config.ArrowWidth, config.ArrowHeight);
			}
			else
			{
				bothSideCollectionPen.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
			}
			bothSideCollectionPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
			bothSideCollectionPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			bothSideCollectionPen.Color = config.LineColorBothSides;
			bothSideCollectionPen.Width = config.LineThickness;

			rightSideConnectionPen = new Pen(Brushes.Transparent);
			rightSideConnectionPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
			if (config.RenderArrows)
			{
				rightSideConnectionPen.CustomEndCap = new System.Drawing.Drawing2D.AdjustableArrowCap(config.ArrowWidth, config.ArrowHeight);
			}
			else
			{
				rightSideConnectionPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
			}
			rightSideConnectionPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
			rightSideConnectionPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			rightSideConnectionPen.Color = config.LineColorRightSide;
			rightSideConnectionPen.Width = config.LineThickness;

			bothSideConnectionPen = new Pen(Brushes.Transparent);
			bothSideConnectionPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
			if (config.RenderArrows)
			{
				bothSideConnectionPen.CustomEndCap = new System.Drawing.Drawing2D.AdjustableArrowCap(config.ArrowWidth, config.ArrowHeight);
			}
			else
			{
				bothSideConnectionPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
			}
			bothSideConnectionPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
			bothSideConnectionPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			bothSideConnectionPen.Color = config.LineColorBothSides;
			bothSideConnectionPen.Width = config.LineThickness;
		}

		private void config_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Any property change, whatever its name, rebuilds all four pens from the current
			// configuration before the checks below run.
			UpdatePens();

			if (e.PropertyName.Equals("LineColorBothSides"))
			{
				bothSideConnectionPen.Color = config.LineColorBothSides;
				bothSideCollectionPen.Color = config.LineColorBothSides;
			}
			else if (e.PropertyName.Equals("LineColorRightSide"))
			{
				rightSideCollectionPen.Color = config.LineColorRightSide;
				rightSideConnectionPen.Color = config.LineColorRightSide;
			}
			else if (e.PropertyName.Equals("LineThickness"))
			{
				bothSideConnectionPen.Width = config.LineThickness;
				bothSideCollectionPen.Width = config.LineThickness;
				rightSideCollectionPen.Width = config.LineThickness;
				rightSideConnectionPen.Width = config.LineThickness;
			}
		}


		/// <summary>
		/// Draws nothing for a null or inactive route. For each section, the arc's coordinates are
		/// converted to screen points with a second argument of Zoom / 5 cast to int; for example,
		/// zoom 12 gives 2.
		/// </summary>
		virtual public void Render(ArcRoute route, Graphics g, RenderContext rc)
		{
			Pen pen = null;
			if (route != null && route.IsActive)
			{
				ArcRouteSection section = null;
				for (int i = 0; i < route.Sections.Count; i++)
				{
					section = route.Sections[i];
					Point[] points = rc.Map.Convert(section.Arc.GetCoordinates(), (int)(rc.Map.Zoom / 5));
					// A section with no points is skipped, and so is every section when
					// LineThickness is 0 or less. Its nodes are skipped along with it.
					if (points.Length > 0 && config.LineThickness > 0)
					{
						// Demand chooses between the solid and the dotted pen, and the arc type
						// chooses the colour.
						if (section.Demand)
						{
							// For arc types other than RightSide and BothSides, pen keeps the
							// value it had for the previous section.
							switch (route.Sections[i].Arc.Type)
							{
								case ArcType.RightSide:
									{
										pen = rightSideCollectionPen;
										break;
									}
								case ArcType.BothSides:
									{
										pen = bothSideCollectionPen;
										break;
									}
							}
						}
						else
						{
							switch (route.Sections[i].Arc.Type)
							{
								case ArcType.RightSide:
									{
										pen = rightSideConnectionPen;
										break;
									}
								case ArcType.BothSides:
									{
										pen = bothSideConnectionPen;
										break;
									}
							}
						}
						g.DrawLines(pen, points);

						//render set points
						int x = 0;
						int y = 0;
						// Nodes are drawn after the line, so they appear on top of it.
						foreach (Node node in section.Arc.GetAllNodes(true))
						{
							// The configuration is indexed by node type; a type without a render
							// configuration draws nothing.
							PointBaseRenderConfiguration renderConfig = this.config[node.Type];
							if (renderConfig != null)
							{
								rc.Map.LatLontoXY(out x, out y, node.Position);
								renderConfig.Render(x, y, g);
							}
						}
					}
				}
			}
		}
	}
}

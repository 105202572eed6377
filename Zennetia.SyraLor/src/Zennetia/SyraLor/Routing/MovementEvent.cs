/*
 * Abstract base for driving events that describe a movement; each subclass builds its Movement
 * through CreateMovement, and GetMovementType returns a stored type unless a subclass such as
 * TurnMovementEvent computes one. Render draws only in the labelling pass, reading the per-event
 * point arrays in renderPoints after ExtractPoints. At zoom above 20 it draws a circle at the
 * first point with a boxed text label. Otherwise it draws a smoothed line through all points and
 * ends it with a two-legged arrowhead. Ordinal turns a turn number into the word used in spoken
 * directions.
 */
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using JetBrains.Annotations;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Routing
{ 
	[JSONSerializable]
	[JSONSerializeVersionSpecific(VersionLessThan = "3.5", RemoveSuffix = "Event")]
	[Unobfuscated]
	internal abstract class MovementEvent : DrivingEvent
	{
		/// <summary>
		/// Optional in serialized data; GetMovementType returns it unless a subclass overrides that
		/// method.
		/// </summary>
		[Serialize, OptionalMember]private MovementType m_type;

		public abstract Movement CreateMovement();
		protected MovementEvent() {}
		public MovementEvent(IntersectionDescription intr, Directions directions)
			: base(intr, directions)
		{
		}

		public override void Render(Graphics graphics, RenderContext rc)
		{
			if (rc.Mode != RenderMode.Labelling)
			{
				return;
			}

			// An empty renderPoints after extraction means nothing is drawn at all.
			ExtractPoints();

			if (renderPoints.Length == 0)
			{
				return;
			}

			IMap map = rc.Map;

			ArrayList points = new ArrayList();
			int x, y;
			int oldX = -1, oldY = -1;

			// Zoomed-in case: a 7 px circle and a label box, then an early return, so no line or
			// arrow is drawn.
			if (map.Zoom > 20)
			{
				float RADIUS = 7;
				map.LatLontoXY(out x, out y, renderPoints[0][0]);
				graphics.DrawEllipse(pen, (int)(x - RADIUS),
									   (int)(y - RADIUS),
									   (int)(RADIUS * 2),
									   (int)(RADIUS * 2));
				SizeF rect = graphics.MeasureString(this.GetTextDirections(), font);

				// The white fill starts 1 px right of the black border, so the border stays
				// visible around it.
				graphics.FillRectangle(Brushes.White,
									   (int)(x + RADIUS + 1),
									   (int)(y + RADIUS),
									   (int)rect.Width,
									   (int)rect.Height);
				graphics.DrawRectangle(Pens.Black,
									   (int)(x + RADIUS),
									   (int)(y + RADIUS - 1),
									   (int)rect.Width + 2,
									   (int)rect.Height + 1);

				graphics.DrawString(this.GetTextDirections(),
									font, new SolidBrush(Color.Black),
									x + RADIUS,
									y + RADIUS);
				return;
			}

			SmoothingMode oldMode = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;

			//plot all points on screen
			for (int j = 0; j < renderPoints.Length; j++)
			{
				// The last point of each array is skipped here; only the last array's final point
				// is added after the loop, in shortened form.
				for (int i = 0; i < renderPoints[j].Length - 1; i++)
				{

					//convert the points
					map.LatLontoXY(out x, out y, renderPoints[j][i]);

					if (oldX >= 0)
					{
						// A squared step of 90 or more (about 9.5 px) adds the midpoint as an
						// extra curve point; for example, a step from (0,0) to (10,0) gives 100
						// and adds (5,0).
						if ((x - oldX) * (x - oldX) + (y - oldY) * (y - oldY) >= 90)
						{
							//also add extra points that are half way between the points
							points.Add(new Point((x + oldX) / 2, (y + oldY) / 2));
						}
					}
					// Points within 3 px (squared distance under 9) of the previous point are
					// dropped, so dense input does not crowd the curve.
					if ((x - oldX) * (x - oldX) + (y - oldY) * (y - oldY) >= 9)
					{
						points.Add(new Point(x, y));
					}

					oldX = x;
					oldY = y;
				}
			}

			//do the last point
			map.LatLontoXY(out x, out y, renderPoints[renderPoints.Length - 1][renderPoints[renderPoints.Length - 1].Length - 1]);

			//but make it shorter

			int dx, dy;
			dx = x - oldX;
			dy = y - oldY;

			// If the final segment is longer than 12 px it is cut by 10 px; for example, dx=20,
			// dy=0 gives len 20 and dx becomes 10, so the line stops short of the arrow tip at (x,
			// y).
			double len = System.Math.Sqrt(dx * dx + dy * dy);

			if (len > 12)
			{
				dx -= (int)(dx * 10 / len);
				dy -= (int)(dy * 10 / len);
			}


			if (dx * dx + dy * dy >= 90)
			{
				points.Add(new Point(dx / 2 + oldX, dy / 2 + oldY));
			}
			points.Add(new Point(dx + oldX, dy + oldY));

			Pen p = map.Zoom > 1.15 ? thinPen : fatpen;

			//Draw the arrow at the end

			double arrowAngle = (30 * 2 * System.Math.PI) / 360;

			//get the second last point
			int x1, y1;
			// With a single point in the last array, the "second last" point is that same point,
			// which gives a zero vector and the return below.
			if (renderPoints[renderPoints.Length - 1].Length < 2)
			{
				map.LatLontoXY(out x1, out y1, renderPoints[renderPoints.Length - 1][0]);
			}
			else
			{
				map.LatLontoXY(out x1, out y1, renderPoints[renderPoints.Length - 1][renderPoints[renderPoints.Length - 1].Length - 2]);
			}

			x1 -= x;
			y1 -= y;

			// If the previous point is under about 3.9 px from the end (squared 15), the method
			// returns before drawing the line or the arrow.
			if (x1 * x1 + y1 * y1 < 15)
			{
				return;
			}

			// A translucent white pen 3 px wider than the line is drawn first, as a halo under the
			// coloured stroke.
			Pen bPen = new Pen(Color.FromArgb(150, Color.White), p.Width + 3);
			bPen.StartCap = bPen.EndCap = LineCap.Round;

			graphics.DrawCurve(bPen,
				(Point[])points.ToArray(typeof(Point)), 0.3f);
			graphics.DrawCurve(p,
				(Point[])points.ToArray(typeof(Point)), 0.3f);

			int arrowLength = 30;
			int arrowMin = 15;
			// The arrow leg is clamped to 15–30 px; for example, a back vector (60,0) becomes
			// (30,0) and (5,0) becomes (15,0).
			if (x1 * x1 + y1 * y1 > arrowLength * arrowLength)
			{
				len = System.Math.Sqrt(x1 * x1 + y1 * y1);
				x1 = (int)(arrowLength * x1 / len);
				y1 = (int)(arrowLength * y1 / len);
			}

			if (x1 * x1 + y1 * y1 < arrowMin * arrowMin)
			{
				len = System.Math.Sqrt(x1 * x1 + y1 * y1);
				x1 = (int)(arrowMin * x1 / len);
				y1 = (int)(arrowMin * y1 / len);
			}
			int x2, y2;
			int x3, y3;

			// The back vector is rotated by +30 and −30 degrees to form the two arrow legs, which
			// are then moved to the tip.
			x2 = (int)(x1 * System.Math.Cos(arrowAngle) - y1 * System.Math.Sin(arrowAngle));
			y2 = (int)(y1 * System.Math.Cos(arrowAngle) + x1 * System.Math.Sin(arrowAngle));
			x3 = (int)(x1 * System.Math.Cos(-arrowAngle) - y1 * System.Math.Sin(-arrowAngle));
			y3 = (int)(y1 * System.Math.Cos(-arrowAngle) + x1 * System.Math.Sin(-arrowAngle));



			x2 += x;
			y2 += y;
			x3 += x;
			y3 += y;

			p = map.Zoom > 1.15 ? new Pen(Color.FromArgb(150, Color.Red), 3) : thinPen;

			bPen.Width = p.Width + 3;

			graphics.DrawCurve(bPen,
				new Point[] {
								 new Point(x2, y2),
								 new Point(x, y),
								 new Point(x3, y3)
							 }, 0.3f);

			graphics.DrawCurve(p,
				new Point[] {
								 new Point(x2, y2),
								 new Point(x, y),
								 new Point(x3, y3)
							 }, 0.3f);
			graphics.SmoothingMode = oldMode;
		}

		/// <summary>
		/// Numbers 1 to 5 map to words with a trailing space, ready to be joined to a following
		/// word; any other value, including 0 and the cap of 6 from GetTurnNum, gives an empty
		/// string.
		/// </summary>
		[CanBeNull]
		public static string Ordinal(int ord)
		{
			switch (ord)
			{
				case 1:
					return "first ";
				case 2:
					return "second ";
				case 3:
					return "third ";
				case 4:
					return "fourth ";
				case 5:
					return "fifth ";
				default:
					return string.Empty;
			}
		}

		internal virtual MovementType GetMovementType()
		{
			return m_type;
		}

		/// <summary>
		/// Delegates to the abstract overload that each subclass implements.
		/// </summary>
		public Movement CreateMovement(Directions dirs)
		{
			return CreateMovement();
		}
	}
}

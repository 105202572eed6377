/*
 * Draws a schematic of the next manoeuvre in a NavigationEvent, either as a windowed control
 * through its Paint handler or onto a shared map surface through Render. Both paths go through
 * DrawFacing, which draws the framed box, works out a centre and radius, and then picks the
 * roundabout drawing or the plain turn drawing. Headings are in degrees with 0 pointing up and 90
 * pointing right, turned into screen offsets as x = sin and y = -cos. The roundabout drawing walks
 * map links around the ring to find the arms, and it overwrites DrivingSide before the arc drawing
 * reads it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Windows.Forms;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Repositories;
using Zennetia.UI;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Traffic;

namespace Zennetia.SyraLor.Navigation
 {
	/// <summary>
	/// Draws a diagram of the next turn or roundabout manoeuvre.
	/// </summary>
	public class TurnBox : System.Windows.Forms.UserControl, IMapRenderer
	{
		/// <summary>
		/// Overwritten by each roundabout draw from the repository's driving side for the link's
		/// country; it sets the direction of the arc sweep and of the fallback entry search.
		/// </summary>
		public DrivingSide DrivingSide = DrivingSide.Right;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Shared by every draw method; while it is null, DrawFacing draws nothing at all.
		/// </summary>
		private NavigationEvent _event;
		public Color Background = Color.White;
		public double SourceHeading = 0;
		public Color AliasColor = Color.Navy;
		public int textHeight = 20;
		/// <summary>
		/// Inset in pixels on each side of the framed box; the diagram centre still uses the full
		/// control size.
		/// </summary>
		public int marginToDraw = 5;
		public bool MaskLabels = true;
		public Pen OnRoute;
		public Pen OffRouteBig;
		public Pen OffRouteSmall;
		public TurnBox():this(null){}
		public ControlStyle ControlStyle;
		public TurnBox(NavigationEvent ne)
		{

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			_event = ne;

			OffRouteBig = new Pen(Color.Gray, 7);
			OffRouteSmall = new Pen(Color.Gray, 4);
			OnRoute  = new Pen(Color.Blue, 8);
			OnRoute.StartCap = LineCap.Round;
			OnRoute.LineJoin = LineJoin.Round;
			// The arrow end cap puts the arrowhead on the last point of each on-route line or
			// path.
			OnRoute.EndCap =LineCap.ArrowAnchor;

			ControlStyle = new FlatRoundControlStyle();
		}

		public NavigationEvent Event
		{
			get{return _event;}
			// Only stores the event, with no repaint and no SourceHeading update.
			set{ _event = value;}
		}

		public NavigationEvent CurrentEvent
		{
			get {return _event;}
			set 
			{
				// Setting null stores it without repainting, so the old diagram stays until the
				// next Paint.
				_event = value;
				if (_event != null)
				{
					// Starts from the intersection's entry heading, then takes the first link's
					// end heading for turns or its start heading for roundabouts.
					SourceHeading = _event.Dir.Dir.inter.EntryHeading;
					if (_event.Dir.Dir is TurnMovementEvent)
						SourceHeading = ((TurnMovementEvent)(_event.Dir.Dir)).FirstLink.EndHeading;
					else if (_event.Dir.Dir is RoundAboutMovementEvent)
						SourceHeading  = ((RoundAboutMovementEvent)(_event.Dir.Dir)).FirstLink.StartHeading;
					this.Invalidate();
				}
			}
		}
    

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "TurnBox";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.TurnBox_Paint);
		}
		#endregion

		private void TurnBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			DrawFacing(e.Graphics);
		}		

		private void DrawTurnIndicators(Graphics graphics, float outerRadius, int cenX, int cenY)
		{
			// The seeds 9 and 0 become the real extremes after the loop. For classes 3, 5, 5 the
			// class-3 links get the 7px pen and the others the 4px pen.
			int MinimumFuncClass = 9;
			int MaxFuncClass = 0;
			double angle;
			DrivingEvent dir = _event.Dir.Dir;
			IntersectionDescription id = dir.inter;
			if((dir) is TurnMovementEvent)
				id = ((TurnMovementEvent)(dir)).InterDesc;
			for(int i=0; i < id.OtherHeadings.Count; i++)
			{
				if(id.OtherLinks[i].Flags.FUNC_CLASS > MaxFuncClass)
					MaxFuncClass = (int)id.OtherLinks[i].Flags.FUNC_CLASS;	
				if (id.OtherLinks[i].Flags.FUNC_CLASS < MinimumFuncClass)
					MinimumFuncClass = (int)id.OtherLinks[i].Flags.FUNC_CLASS;
			}
			for(int i=0; i < id.OtherHeadings.Count; i++)
			{
				// Makes the heading relative to the entry and wraps it into [-180, 180]; for
				// example, 350 - 20 = 330 becomes -30.
				angle = ((double)id.OtherHeadings[i]) - id.EntryHeading;
				if (angle < -180)
					angle += 360;
				if (angle > 180)
					angle -= 360;
				// Side roads within 15 degrees of straight ahead are pushed out to ±15 so they
				// don't sit exactly on the vertical line; 8 becomes 15, -3 becomes -15, and 0
				// becomes 15.
				if (angle > -15 && angle < 15)
				{
					if (angle < 0)
						angle = -15;
					else
						angle = 15;
				}

				graphics.DrawLine(
					(id.OtherLinks[i].Flags.FUNC_CLASS == MinimumFuncClass? OffRouteBig : OffRouteSmall), 
					(int)(cenX), 
					(int)(cenY),
					(int)((cenX) + outerRadius * Math.Sin(angle * Math.PI / 180)), 
					(int)((cenY) + outerRadius * -Math.Cos(angle * Math.PI / 180))); 
			}

			// Non-turn events use MovementDegrees as given; a TurnMovementEvent recomputes the
			// angle from its own links below.
			angle = id.MovementDegrees;
			int fromFunc = MaxFuncClass;
			int toFunc = MaxFuncClass;
			
			// Defaults to the largest class when the inbound or outbound flags are missing; turn
			// events then override it with their first and last link flags.
			if (dir.inter.inbound != null && dir.inter.inbound.Flags != null)
				fromFunc = (int)dir.inter.inbound.Flags.FUNC_CLASS;
			if (dir.inter.outbound != null && dir.inter.outbound.Flags != null)
				toFunc = (int)dir.inter.outbound.Flags.FUNC_CLASS;

			if  (dir is TurnMovementEvent)
			{
				TurnMovementEvent t = (TurnMovementEvent)dir;
				// For example, a last-link start heading of 30 with an entry heading of 300 gives
				// -270, which wraps to 90, a right turn.
				angle = t.LastLink.StartHeading - t.InterDesc.EntryHeading;

				if (t.FirstLink.Flags != null)
					fromFunc = (int)t.FirstLink.Flags.FUNC_CLASS;
				if (t.LastLink.Flags != null)
					toFunc = (int)t.LastLink.Flags.FUNC_CLASS;

				if (angle < -180)
					angle += 360;
				if (angle > 180)
					angle -= 360;
			}
			Point between=new Point(
				(int)(outerRadius * Math.Sin(angle * Math.PI / 180)),
				(int)(outerRadius *  -Math.Cos(angle * Math.PI / 180))
				);

			// Grey entry leg from the bottom edge of the circle up to the centre.
			graphics.DrawLine(
				(fromFunc == MinimumFuncClass? OffRouteBig : OffRouteSmall), 
				(int)(cenX), 
				(int)(outerRadius + cenY),
				cenX, 
				cenY); 

			graphics.DrawLine(
				(toFunc == MinimumFuncClass? OffRouteBig : OffRouteSmall), 
				cenX, 
				cenY,
				cenX + between.X, 
				cenY + between.Y); 


			// The blue route covers 70% of the entry leg and 90% of the exit leg, so grey ends
			// show beyond it and the arrowhead lands short of the rim.
			graphics.DrawLines(
				OnRoute,
				new Point[]
					{
						new Point(cenX, (int)(outerRadius*0.7f + cenY)), 
						new Point(cenX, cenY),
						new Point((int)(between.X*0.9f) + cenX,(int)(between.Y*0.9f) + cenY)
					});
		}

		
		/// <summary>
		/// Despite its name, textHeight receives the ring ratio, so outerRadius*textHeight is the
		/// ring's radius. The path runs up to the ring's bottom, around the ring, and out along
		/// headingExtension.
		/// </summary>
		private void DrawTurnIndicators(Graphics graphics, float outerRadius, float textHeight, double headingExtension, int cenX, int cenY)
		{

			GraphicsPath path = new GraphicsPath();
			

			path.AddLine(cenX, (int)(outerRadius*0.7 + cenY),
				cenX,
				(int)(outerRadius*textHeight + cenY));

			// GDI+ arcs start at 90, the bottom of the circle, and positive sweeps run clockwise
			// on screen. For an exit at 90, right-hand traffic sweeps -90 to the right side, while
			// left-hand traffic sweeps 270 through left and top to reach it.
			if (DrivingSide == DrivingSide.Left)
				path.AddArc((float)(-outerRadius*textHeight + cenX),
					(float)(-outerRadius*textHeight + cenY),
					(float)((outerRadius*textHeight*2)),
					(float)((outerRadius*textHeight*2)),
					90,
					(float)(180+headingExtension));
			else
				path.AddArc((float)(-outerRadius*textHeight + cenX),
					(float)(-outerRadius*textHeight + cenY),
					(float)((outerRadius*textHeight*2)),
					(float)((outerRadius*textHeight*2)),
					90,
					(float)(headingExtension-180));
		

			path.AddLine( 
				(float)(cenX + outerRadius*textHeight * Math.Sin(headingExtension * Math.PI / 180)),
				(float)(cenY - outerRadius*textHeight * Math.Cos(headingExtension * Math.PI / 180)),
				(float)(cenX + outerRadius*0.9*Math.Sin(headingExtension * Math.PI / 180)), 
				(float)(cenY - outerRadius*0.9*Math.Cos(headingExtension * Math.PI / 180))
				); 
			
			graphics.DrawPath(
				OnRoute,
				path);
			// Only the temporary path is released; the pens are reused on later draws.
			path.Dispose();

		}


		private ArrayList DrawFacing(Graphics graphics)
		{
			return DrawFacing(graphics, 0,0);
		}

		/// <summary>
		/// Returns the roundabout arm points, or null for plain turns and when no event is set.
		/// </summary>
		private ArrayList DrawFacing(Graphics graphics, int offX, int offY)
		{
			if (_event == null)
				return null;
			DrivingEvent dir = _event.Dir.Dir;
			float width = this.Width;
			float height = this.Height;

			// The smoothing mode is restored afterwards because Render draws on a Graphics shared
			// with the map.
			SmoothingMode oldSmoothing = graphics.SmoothingMode;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			this.ControlStyle.RenderBox(graphics, offX + marginToDraw, offY + marginToDraw, width - marginToDraw*2, height - marginToDraw*2, ControlStyleStatus.Normal);
			int cenX = (int)width/2  + offX;
			int cenY = (int)height/2 + offY;
			// For example, a 100x80 control gives min(100, 80)/2 = 40, scaled to 32, with the
			// centre at (50, 40) plus any offset.
			float radius = (float)(Math.Min(width, height))/2;
			
			radius *= 0.8f;

			ArrayList localPoints = null;
			if (dir is RoundAboutMovementEvent)
			{
				localPoints = DrawRoundAbout(graphics, radius, cenX, cenY);
			}
			else
			{
				DrawTurnIndicators(graphics, radius, cenX, cenY);
			}

			graphics.SmoothingMode = oldSmoothing;

			return localPoints;
		}

		private ArrayList DrawRoundAbout(Graphics graphics, float radius, int cenX, int cenY)
		{
			RoundAboutMovementEvent r = (RoundAboutMovementEvent)_event.Dir.Dir;
			// If the first link's country is Unknown, the last link's country is tried instead.
			Country c = r.FirstLink.QueryCountry();
			if (c == Country.Unknown)
				c = r.LastLink.QueryCountry();

			DrivingSide = SimpleRepository.GetById(r.FirstLink.Street.file).GetDrivingSide(c);

			double between = r.LastLink.Next.StartHeading - r.FirstLink.StartHeading;
			if (between < -180) {between += 360;}
			if (between > 180) {between -= 360;}
			
			// Radius of the drawn ring as a fraction of the diagram radius; the arms are drawn
			// from the ring's edge out to the full radius.
			float ratio = .35f;

			graphics.DrawEllipse(OffRouteSmall, (int)(radius*-ratio + cenX),
				(int)(radius*-ratio + cenY),
				(int)(radius*ratio*2),
				(int)(radius*ratio*2));


			ArrayList points = new ArrayList();
			Hashtable drivable = new Hashtable();
			Hashtable roundabout = new Hashtable();
			ArrayList loraxial = new ArrayList();
			int lorStart = -1;
			int lorEnd = -1;
			BoundingBox bounds = new BoundingBox();
			DirectionLink start = r.FirstLink;
			// Skips links that end at virtual intersections to reach the first real ring node,
			// falling back to FirstLink if the walk reaches LastLink.
			while (start.ToAppearance is VirtualIntersectionAppearance	&& start != r.LastLink)
			{
				start = start.Next;
			}
			if (start == null || start == r.LastLink)
				start = r.FirstLink;

			
			points.Add(start.LastPoint);
			// Breadth-first walk from that node. For each queued point it queries links in a small
			// box and keeps only unseen links with an endpoint at the point. Ring links are
			// followed to their far end, and approach roads drivable from or to the point record
			// the point as an arm.
			while(points.Count > 0)
			{
				LatLon next = (LatLon)points[0];
				points.RemoveAt(0);
				BoundingBox point = new BoundingBox(new LatLon[]{next, next});
				point.Inflate(0.0005);
				StreetLink[] links = DataQuery.QueryLinks(point);
				for(int i=0; i < links.Length; i++)
				{
					int hash = links[i].GetHashCode();
					if (drivable.ContainsKey(hash) || roundabout.ContainsKey(hash))
						continue;
					// The endpoint test uses EqualsNoZ, but the branches below use Equals, so a
					// link has to match both to take a branch.
					if (!links[i].Points[0].EqualsNoZ(next) && !links[i].Points[links[i].Points.Length-1].EqualsNoZ(next))
						continue;
					if (links[i].Flags.ROUNDABOUT)
					{
						roundabout[hash] = links[i];
						bounds.Add(next);
						if (links[i].Points[0].Equals(next))
							points.Add(links[i].Points[links[i].Points.Length-1]);
						else
							points.Add(links[i].Points[0]);
					}
					else if (links[i].Flags.DIR_TRAVEL == 'B')
					{
						drivable[hash] = links[i];
						// lorStart and lorEnd record the loraxial index of the arm matching the
						// route's entry and exit.
						if (next.Equals(r.FirstLink.LastPoint))
							lorStart = loraxial.Count;
						if (next.Equals(r.LastLink.FirstPoint))
							lorEnd = loraxial.Count;
						loraxial.Add(next);
					}
					else if (links[i].Flags.DIR_TRAVEL == 'F' && links[i].Points[0].Equals(next))
					{
						drivable[hash] = links[i];
						if (links[i].Points[links[i].Points.Length-1].Equals(r.FirstLink.FirstPoint))
							lorStart = loraxial.Count;
						if (next.Equals(r.LastLink.FirstPoint))
							lorEnd = loraxial.Count;
						loraxial.Add(next);
					}
					else if (links[i].Flags.DIR_TRAVEL == 'T' && links[i].Points[links[i].Points.Length-1].Equals(next))
					{
						drivable[hash] = links[i];
						if (links[i].Points[0].Equals(r.FirstLink.FirstPoint))
							lorStart = loraxial.Count;
						if (next.Equals(r.LastLink.FirstPoint))
							lorEnd = loraxial.Count;
						loraxial.Add(next);
					}
				}
			}
			// If no arm matched the entry, it picks the arm with the lowest relative bearing for
			// right-hand traffic, or the highest for left-hand. The bearings are measured from the
			// reversed bearing toward FirstLink.LastPoint.
			if (lorStart < 0)
			{
				double heading = (MathUtil.GetHeading(bounds.Center, r.FirstLink.LastPoint));
				
				heading += 180;
				while (heading > 180)
					heading -= 360;
				while (heading < -180)
					heading += 360;

				double best = (DrivingSide == DrivingSide.Left ? -180 : 180);
				for (int i=0; i < loraxial.Count; i++)
				{
					LatLon line = (LatLon)loraxial[i];
					double h = (MathUtil.GetHeading(bounds.Center, line));
					h -= heading;
					if (h < -180)
						h += 360;
					if (h > 180)
						h -= 360;
					if (DrivingSide == DrivingSide.Right)
						if (h < best)
						{
							lorStart = i;
							best = h;
						}
					if (DrivingSide == DrivingSide.Left)
						if (h > best)
						{
							lorStart = i;
							best = h;
						}
				}
			}
			
			LatLon first;
			// lorStart is still -1 when loraxial is empty, so a roundabout with no exits found
			// draws only the ring.
			if (loraxial.Count == 0)
				return loraxial;
			first = (LatLon)loraxial[lorStart];
			// Reversing the entry arm's bearing makes its relative angle ±180, so it is drawn at
			// the bottom. For example, an arm at 270 gives a reference of 90, and 270 - 90 = 180.
			double heading2 = (MathUtil.GetHeading(bounds.Center, first));
			heading2 += 180;
			while (heading2 > 180)
				heading2 -= 360;
			while (heading2 < -180)
				heading2 += 360;
			double between3 = 0;
			for (int i=0; i < loraxial.Count; i++)
			{
				first = (LatLon)loraxial[i];
				double h = (MathUtil.GetHeading(bounds.Center, first));
				h -= heading2;
				if (h < -180)
					h += 360;
				if (h > 180)
					h -= 360;

				// between3 stays 0 when lorEnd never matched, and the exit is then drawn straight
				// up.
				if (i == lorEnd)
					between3 = h;

				graphics.DrawLine(OffRouteSmall, 
					(int)(cenX + radius*ratio*Math.Sin(h*Math.PI/180)),
					(int)(cenY + -radius*ratio*Math.Cos(h*Math.PI/180)),
					(int)(cenX + radius*Math.Sin(h*Math.PI/180)),
					(int)(cenY + -radius*Math.Cos(h*Math.PI/180)));

			}
			DrawTurnIndicators(graphics, radius, ratio, between3, cenX, cenY);

			return loraxial;
		}

		public RenderMode RequiredRendermodes
		{
			// Two passes are needed: one before labels are placed and one after.
			get { return RenderMode.PreLabelling | RenderMode.PostLabelling; }
		}

		public void Render(Graphics graphics, RenderContext rc)
		{
			if (Repository.SuppressRendering)
				return;
			if (rc.Mode == RenderMode.PreLabelling)
			{
				// Hands the control's rectangle to rc.Place before labelling, but only when
				// MaskLabels is set.
				if (MaskLabels)
					rc.Place(this.Left, this.Top, this.Width, this.Height, 0, 0);
			}
			else if (rc.Mode == RenderMode.PostLabelling)
			{
				// Draws onto the map surface offset by the control's position, so the box appears
				// where the control sits.
				DrawFacing(graphics, this.Left, this.Top);
			}
		}
	}
}

/*
 * Maps numbered built-in marker icons to embedded bitmaps and draws them so that a chosen hotspot
 * pixel lands on a given point. Icons only names the ids; IconCache keeps one shared static array
 * of entries, filled lazily from assembly resources for built-in ids and appended to by LoadIcon
 * for caller-supplied images. Each entry also stores four balloon anchors, found by walking inward
 * from each corner to the first visible pixel, which GetBalloonAnchor hands out for placing
 * callouts. Drawing at an angle recomputes those anchors on a rotated copy, so later anchor
 * queries reflect the last rotated draw until they are reset.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace Zennetia.SyraLor.ImageUtils
{
    using Rectangle = System.Drawing.Rectangle;

	/// <summary>
	/// Names the built-in icon ids; each value is also the index into the IconCache array and the
	/// three-digit number of the embedded bitmap it loads, so ArrowUp, 120, loads
	/// "Zennetia.SyraLor.icons.120.bmp".
	/// </summary>
	[ ComVisible(false) ]
	public class Icons
	{
		/// <summary>
		/// Ids 0 to 7 get hotspot (7,14) and ids 8 to 15 get (2,12) in fetchIcon; every later
		/// built-in id gets (8,8).
		/// </summary>
		public const int PinVerticalBlack    = 0;
		public const int PinVerticalRed      = 1;
		public const int PinVerticalYellow   = 2;
		public const int PinVerticalNavy     = 3;
		public const int PinVerticalBlue     = 4;
		public const int PinVerticalBrown    = 5;
		public const int PinVerticalGreen    = 6;
		public const int PinVerticalMaroon   = 7;
		public const int PinAngledGray       = 8;
		public const int PinAngledRed        = 9;
		public const int PinAngledYellow     = 10;
		public const int PinAngledNavy       = 11;
		public const int PinAngledBlue       = 12;
		public const int PinAngledPink       = 13;
		public const int PinAngledGreen      = 14;
		public const int PinAngledMaroon     = 15;
		public const int SmallDotBlack       = 16;
		public const int SmallDotRed         = 17;
		public const int SmallDotYellow      = 18;
		public const int SmallDotWhite       = 19;
		public const int SmallDotBlue        = 20;
		public const int SmallDotCyan        = 21;
		public const int SmallDotGreen       = 22;
		public const int SmallDotMaroon      = 23;
		public const int LargeDotBlack       = 24;
		public const int LargeDotRed         = 25;
		public const int LargeDotYellow      = 26;
		public const int LargeDotWhite       = 27;
		public const int LargeDotBlue        = 28;
		public const int LargeDotCyan        = 29;
		public const int LargeDotGreen       = 30;
		public const int LargeDotMaroon      = 31;
		public const int SmallSquareBlack    = 32;
		public const int SmallSquareRed      = 33;
		public const int SmallSquareYellow   = 34;
		public const int SmallSquareWhite    = 35;
		public const int SmallSquareBlue     = 36;
		public const int SmallSquareCyan     = 37;
		public const int SmallSquareGreen    = 38;
		public const int SmallSquareMaroon   = 39;
		public const int LargeSquareBlack    = 40;
		public const int LargeSquareRed      = 41;
		public const int LargeSquareYellow   = 42;
		public const int LargeSquareWhite    = 43;
		public const int LargeSquareBlue     = 44;
		public const int LargeSquareCyan     = 45;
		public const int LargeSquareGreen    = 46;
		public const int LargeSquareMaroon   = 47;
		public const int SmallTriangleBlack  = 48;
		public const int SmallTriangleRed    = 49;
		public const int SmallTriangleYellow = 50;
		public const int SmallTriangleWhite  = 51;
		public const int SmallTriangleBlue   = 52;
		public const int SmallTriangleCyan   = 53;
		public const int SmallTriangleGreen  = 54;
		public const int SmallTriangleMaroon = 55;
		public const int LargeTriangleBlack  = 56;
		public const int LargeTriangleRed    = 57;
		public const int LargeTriangleYellow = 58;
		public const int LargeTriangleWhite  = 59;
		public const int LargeTriangleBlue   = 60;
		public const int LargeTriangleCyan   = 61;
		public const int LargeTriangleGreen  = 62;
		public const int LargeTriangleMaroon = 63;
		public const int CrossHairPurple     = 64;
		public const int CrossHairBlack      = 65;
		public const int Helicopter          = 66;
		public const int Satellite           = 67;
		public const int SpeechBubble        = 68;
		public const int NoEntry             = 69;
		public const int Prohibited          = 70;
		public const int Camera              = 71;
		public const int Building1           = 72;
		public const int Building2           = 73;
		public const int Building3           = 74;
		public const int Building4           = 75;
		public const int Stadium             = 76;
		public const int House1              = 77;
		public const int House2              = 78;
		public const int House3              = 79;
		public const int Ship                = 80;
		public const int Train1              = 81;
		public const int CarRed              = 82;
		public const int CarBlue             = 83;
		public const int CarGray             = 84;
		public const int TruckRed            = 85;
		public const int TruckBlue           = 86;
		public const int TruckGreen          = 87;
		public const int Car1                = 88;
		public const int Plane1              = 89;
		public const int Plane2              = 90;
		public const int Boat                = 91;
		public const int Tree                = 92;
		public const int Walk1               = 93;
		public const int Walk2               = 94;
		public const int Information         = 95;
		public const int Tornado             = 96;
		public const int Volcano             = 97;
		public const int Rain                = 98;
		public const int Snow                = 99;
		public const int Lightning           =100;
		public const int Sun                 =101;
		public const int Cloudy              =102;
		public const int Trail               =103;
		public const int Hotel               =104;
		public const int House4              =105;
		public const int Building5           =106;
		public const int Flags               =107;
		public const int Fish                =108;
		public const int Barn                =109;
		public const int Marquee             =110;
		public const int Castle              =111;
		public const int Tick                =112;
		public const int Cross               =113;
		public const int Bridge              =114;
		public const int Building6           =115;
		public const int Building7           =116;
		public const int Building8           =117;
		public const int Building9           =118;
		public const int FirstAid            =119;
		public const int ArrowUp             =120;
		public const int ArrowDown           =121;
		public const int ArrowLeft           =122;
		public const int ArrowRight          =123;
		public const int Recycle             =124;
		public const int Coffee              =125;
		public const int Radioactive         =126;
		public const int Shopping            =127;
		public const int ArrowUpRight        =128;
		public const int ArrowUpLeft         =129;
		public const int ArrowDownRight      =130;
		public const int ArrowDownLeft       =131;
		public const int TrafficLights       =132;
		public const int Stop                =133;
		public const int NoRightTurn         =134;
		public const int NoLeftTurn          =135;
		public const int FoodGreen           =136;
		public const int FoodRed             =137;
		public const int FoodBlue            =138;
		public const int FoodNavy            =139;
		public const int Bank                =140;
		public const int Leaf                =141;
		public const int Petrol              =142;
		public const int Mechanic            =143;
		public const int FoodYellow          =144;
		public const int FoodBrown           =145;
		public const int FoodCyan            =146;
		public const int FoodMaroon          =147;
		public const int Skiing              =148;
		public const int Animals             =149;
		public const int Film                =150;
		public const int EmergencyVehicle    =151;
		public const int Chemistry           =152;
		public const int Camping             =153;
		public const int Ferry               =154;
		public const int Fountain            =155;
		public const int Windmill            =156;
		public const int Deer                =157;
		public const int East                =158;
		public const int Tennis1             =159;
		public const int Art                 =160;
		public const int Whale               =161;
		public const int Footprints          =162;
		public const int Soccer              =163;
		public const int Cricket             =164;
		public const int Duck                =165;
		public const int Stadium2            =166;
		public const int Binoculars          =167;
		public const int Bicycle             =168;
		public const int Tower               =169;
		public const int Dog                 =170;
		public const int Music               =171;
		public const int Tennis2             =172;
		public const int BorderCrossing      =173;
		public const int CoatHanger          =174;
		public const int Golf                =175;
		public const int Crossbones          =176;
		public const int Beer                =177;
		public const int Wine                =178;
		public const int CarAndBus           =179;
		public const int Bus                 =180;
		public const int Car2                =181;
		public const int Train2              =182;
		public const int Train3              =183;
		public const int Phone               =184;
		public const int Money               =185;
		public const int Anchor              =186;
		public const int Picnic              =187;
		public const int Present             =188;
		public const int Mail                =189;
		public const int Book                =190;
		public const int Horse               =191;
		public const int Hand                =192;
		public const int Footprint           =193;
		public const int Clock               =194;
		public const int Rocket              =195;
		public const int Explosion           =196;
		public const int Cannon              =197;
		public const int Tank                =198;
		public const int Soldier             =199;
		public const int Smile               =200;
		public const int Sad                 =201;
		public const int Face1               =202;
		public const int Face2               =203;
		public const int Mask                =204;
		public const int Family              =205;
		public const int Man                 =206;
		public const int Woman               =207;
		public const int Number1             =208;
		public const int Number2             =209;
		public const int Number3             =210;
		public const int Number4             =211;
		public const int Number5             =212;
		public const int Number6             =213;
		public const int Number7             =214;
		public const int Number8             =215;
		public const int Number9             =216;
		public const int Number10            =217;
		public const int Number11            =218;
		public const int Number12            =219;
		public const int Number13            =220;
		public const int Number14            =221;
		public const int Number15            =222;
		public const int Number16            =223;
		public const int Number17            =224;
		public const int Number18            =225;
		public const int Number19            =226;
		public const int Number20            =227;
		public const int LetterA             =228;
		public const int LetterB             =229;
		public const int LetterC             =230;
		public const int LetterD             =231;
		public const int LetterE             =232;
		public const int LetterF             =233;
		public const int LetterG             =234;
		public const int LetterH             =235;
		public const int LetterI             =236;
		public const int LetterJ             =237;
		public const int LetterK             =238;
		public const int LetterL             =239;
		public const int LetterM             =240;
		public const int LetterN             =241;
		public const int LetterO             =242;
		public const int LetterP             =243;
		public const int LetterQ             =244;
		public const int LetterR             =245;
		public const int LetterS             =246;
		public const int LetterT             =247;
		public const int LetterU             =248;
		public const int LetterV             =249;
		public const int LetterW             =250;
		public const int LetterX             =251;
		public const int LetterY             =252;
		public const int LetterZ             =253;
		public const int QuestionMark        =254;
		public const int ExclamationMark     =255;
		/// <summary>
		/// Highest named id; custom icons added through LoadIcon are numbered from 259 upward, so
		/// they never collide with these.
		/// </summary>
		public const int UTurn               =256;
	}
	//--------------------------

	[ ComVisible(false) ]
	public class IconCache
	{
		#region "    Definitions"

		/// <summary>
		/// fetchIcon lazily loads resources only for ids up to this value; larger ids are read
		/// straight from the array and must already have been filled by LoadIcon.
		/// </summary>
		private const int MAXICON = 259;

		/// <summary>
		/// Per-icon record shared by every caller; anchors are in the icon's own pixel coordinates,
		/// top-left origin, plus any hotspot offset applied by setupBalloonAnchors.
		/// </summary>
		private class IconEntry
		{ 
			public Bitmap Picture;
			public int Width;
			public int Height;
			public int HotspotX;
			public int HotspotY;

			public Point SouthEastAnchor;
			public Point SouthWestAnchor;
			public Point NorthEastAnchor;
			public Point NorthWestAnchor;
		}

		#endregion
		#region "    Private Shared Members"

		private static object IconCacheLock = new object();
		/// <summary>
		/// Slots 0 to MAXICON are filled on first use; custom icons go from 259 upward, and
		/// LoadIcon doubles the array when it runs out.
		/// </summary>
		private static IconEntry[] Cache = new IconEntry[512];

		/// <summary>
		/// Returns the cached entry, loading and caching it first if it is a built-in id not yet
		/// seen; an id above MAXICON that LoadIcon never filled returns null.
		/// </summary>
		private static IconEntry fetchIcon(int anIcon)
		{
			lock (IconCacheLock)
			{

				if (anIcon <= MAXICON && Cache[anIcon]==null)
				{
					// The "000" format pads to three digits, so id 5 becomes "005.bmp" and id 120
					// becomes "120.bmp".
					string theName = "Zennetia.SyraLor.icons." + anIcon.ToString("000") + ".bmp";

					//Load up the image in question and make it transparent...
					Bitmap theIcon; 
					// The icon bitmaps are not part of the sources; a missing one is a blank 16x16
					// placeholder.
					var iconStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(theName);
					theIcon = iconStream != null ? new Bitmap(iconStream) : new Bitmap(16, 16);
					theIcon.MakeTransparent();

					//Store it for future actions.
					IconEntry ice = new IconEntry();

					ice.Picture = theIcon;

					// The hotspot is chosen by id range: the first eight icons, the next eight,
					// then all others.
					if (anIcon < 8)
					{
						ice.HotspotX = 7; //Assume 'standard' _old_ sizes
						ice.HotspotY = 14;
					} 
					else if (anIcon < 16)
					{
						ice.HotspotX = 2; //Assume 'standard' new _sizes_ sizes
						ice.HotspotY = 12;
					}
					else
					{
						ice.HotspotX = ice.HotspotY = 8; //Assume 'standard' new sizes
					} 

					// The anchors are scanned on the transparent bitmap, so MakeTransparent must
					// run before this; a fully blank placeholder makes every walk leave the
					// bitmap, and each anchor falls back to its corner.
					setupBalloonAnchors(ice, ice.Picture, new Size(0,0));

					Cache[anIcon] = ice;

					// Width and Height are taken from the loaded bitmap, so a missing resource
					// yields 16 by 16.
					Cache[anIcon].Width = theIcon.Width;
					Cache[anIcon].Height = theIcon.Height;
				}

				return Cache[anIcon];
			}
		}
		/// <summary>
		/// Each block starts at one corner and steps diagonally inward, stopping at the first pixel
		/// with alpha above zero. If the diagonal pixel is clear, it also tries the one pixel
		/// horizontally inward. For example, in a 16x16 icon whose only opaque pixel is (12,3), the
		/// north-east walk visits (15,0), (14,1), (13,2), sees (12,2) clear, then stops at (12,3).
		/// </summary>
		private static void setupBalloonAnchors(IconEntry ice, Bitmap icon, Size hotspotOffset)
		{
			// top right balloon location
			try
			{
				ice.NorthEastAnchor = new Point(icon.Width -1, 0);
				Point top_down = new Point(-1 ,1);
				while (true)
				{
					// GetPixel throws once the walk leaves the bitmap; the catch then resets the
					// anchor to the corner.
					if (icon.GetPixel(ice.NorthEastAnchor.X, ice.NorthEastAnchor.Y).A > 0)
						break;
					if (icon.GetPixel(ice.NorthEastAnchor.X-1, ice.NorthEastAnchor.Y).A > 0)
					{
						ice.NorthEastAnchor.X --;
						break;
					}
					ice.NorthEastAnchor.Offset(top_down);
				}
			}
			catch
			{
				ice.NorthEastAnchor = new Point(icon.Width -1, 0);				
			}

			// top left balloon location
			try
			{
				ice.NorthWestAnchor = new Point(0,0);
				Point left_to_right = new Point(1 ,1);
				while (true)
				{
					if (icon.GetPixel(ice.NorthWestAnchor.X, ice.NorthWestAnchor.Y).A > 0)
						break;
				
					if (icon.GetPixel(ice.NorthWestAnchor.X+1, ice.NorthWestAnchor.Y).A > 0)
					{
						ice.NorthWestAnchor.X ++;
						break;
					}
					ice.NorthWestAnchor.Offset(left_to_right);
				}
			}
			catch
			{
				ice.NorthWestAnchor = new Point(0,0);				
			}

			// bottom right balloon location
			try
			{
				ice.SouthEastAnchor = new Point(icon.Width -1, icon.Height -1);
				Point bottom_up = new Point(-1 ,-1);
				while (true)
				{
					if (icon.GetPixel(ice.SouthEastAnchor.X, ice.SouthEastAnchor.Y).A > 0)
						break;
					if (icon.GetPixel(ice.SouthEastAnchor.X-1, ice.SouthEastAnchor.Y).A > 0)
					{
						ice.SouthEastAnchor.X --;
						break;
					}
					ice.SouthEastAnchor.Offset(bottom_up);
				}
			}
			catch
			{
				ice.SouthEastAnchor = new Point(icon.Width - 1, icon.Height - 1);				
			}		

			// bottom left balloon location
			try
			{
				ice.SouthWestAnchor = new Point(0, icon.Height - 1);
				Point left_to_right = new Point(1 ,-1);

				while (true)
				{
					if (icon.GetPixel(ice.SouthWestAnchor.X, ice.SouthWestAnchor.Y).A > 0)
						break;
				
					if (icon.GetPixel(ice.SouthWestAnchor.X+1, ice.SouthWestAnchor.Y).A > 0)
					{
						ice.SouthWestAnchor.X ++;
						break;
					}
					ice.SouthWestAnchor.Offset(left_to_right);
				}
			}
			catch
			{
				ice.SouthWestAnchor = new Point(0, icon.Height - 1);				
			}

			// The offset moves anchors found on a rotated copy back into the unrotated icon's
			// hotspot frame; it is zero for unrotated scans.
			ice.NorthEastAnchor = ice.NorthEastAnchor + hotspotOffset;
			ice.NorthWestAnchor = ice.NorthWestAnchor + hotspotOffset;
			ice.SouthEastAnchor = ice.SouthEastAnchor + hotspotOffset;
			ice.SouthWestAnchor = ice.SouthWestAnchor + hotspotOffset;
		}

		/// <summary>
		/// Draws the icon's top-left corner at (x - HotspotX, y - HotspotY), so the hotspot pixel
		/// falls on (x, y).
		/// </summary>
		public static void DrawIcon(Graphics g, int x, int y, int number, bool selection)
		{
			IconEntry ice = fetchIcon(number);
			lock (ice)
			{
				g.DrawImage(ice.Picture, x - ice.HotspotX, y - ice.HotspotY);

				if (selection)
				{
					// A one-pixel white outline of the icon bounds, then a black one grown by one
					// pixel on each side, so it stays visible on light and dark maps.
					Rectangle selectionRect = Rectangle(number, x, y);

					g.DrawRectangle(Pens.White, selectionRect);

					selectionRect.Inflate(1,1);
					g.DrawRectangle(Pens.Black, selectionRect);
				}
			}
		}
		/// <summary>
		/// Rotates the drawing about (x, y) by replacing the Graphics transform for the draw, then
		/// restores it. Because the anchors live in the shared entry, this call also overwrites
		/// them for every later GetBalloonAnchor caller.
		/// </summary>
		public static void DrawIcon(Graphics g, int x, int y, int number, float angle, bool selection)
		{
			Matrix translater = new Matrix();
			translater.RotateAt(angle, new PointF(x,y));

			Matrix oldTransform = g.Transform;
			g.Transform = translater;

			DrawIcon(g, x, y, number, selection);
			g.Transform = oldTransform;

			IconEntry ice = fetchIcon(number);
			lock (ice)
			{
			if (angle == 0)
			{
				// A zero angle restores the plain anchors, discarding any from an earlier rotated
				// draw or from SetBalloonAnchor.
				setupBalloonAnchors(ice, ice.Picture, new Size(0,0));
			} 
			else
			{
				// The rotated copy has the same size as the original, so corners swung outside it
				// are clipped, and the anchor scan sees only what remains.
				Bitmap rotated = new Bitmap(ice.Picture.Width, ice.Picture.Height);
				using (Graphics g2 = Graphics.FromImage( rotated) )
				{
			
					Matrix hotspot_rotate = new Matrix();
					hotspot_rotate.RotateAt(angle, new PointF(ice.Picture.Width/2, ice.Picture.Height/2));

					g2.Transform = hotspot_rotate;
					g2.DrawImage(ice.Picture, new PointF(0,0));

					Point[] pts = {new Point(ice.HotspotX, ice.HotspotY)};
					hotspot_rotate.TransformPoints(pts);
			
					// Worked case: a 16x16 icon with hotspot (7,14) rotated 180 degrees about its
					// centre (8,8) moves the hotspot to (9,2), giving offset (-2,12). With hotspot
					// (8,8) the offset is zero.
					setupBalloonAnchors(ice, rotated, new Size(ice.HotspotX - pts[0].X, ice.HotspotY - pts[0].Y));
				}
			}
			}
		} 

		public static Image GetIcon(int number)
		{

			IconEntry ice = fetchIcon(number);
			lock (ice)
			{
				// The caller gets a clone, so it can dispose or change the image without touching
				// the cached bitmap.
				return (Image) ice.Picture.Clone();
			}
		}
		/// <summary>
		/// Returns the icon's bounds in drawing coordinates; for a 16x16 icon with hotspot (8,8)
		/// drawn at (100,50) this gives x 92, y 42, width 16, height 16.
		/// </summary>
		public static Rectangle Rectangle(int Icon, int x, int y)
		{
			IconEntry ice = fetchIcon(Icon);
			return new Rectangle(x - ice.HotspotX, y - ice.HotspotY, ice.Width, ice.Height);
		}
		/// <summary>
		/// Next free slot for a custom icon, starting just past the built-in range; it only grows,
		/// so returned ids are never reused.
		/// </summary>
		private static int _cached = 259;

		public static int LoadIcon(string filename)
		{
			using (Image anIcon = Image.FromFile(filename))
			{
				// The file image is copied into a new Bitmap before the using block disposes it,
				// and that copy is copied again into the cache entry.
				return LoadIcon(new System.Drawing.Bitmap(anIcon));
			}
			
			//image disposed, fromFile places a lock on the file until the image is disposed
		}
		public static int LoadIcon(string filename, int hotspot_x, int hotspot_y)
		{
			using (Image anIcon = Image.FromFile(filename)) //image disposed, fromFile places a lock on the file until the image is disposed
			{
				return LoadIcon(new System.Drawing.Bitmap(anIcon), hotspot_x, hotspot_y);
			}
		}
		/// <summary>
		/// Appends a copy of the image as a new cache entry and returns its id, for example 259 for
		/// the first custom icon and 260 for the next.
		/// </summary>
		public static int LoadIcon(Image anIcon, int hotspot_x, int hotspot_y)
		{
			lock (Cache)
			{
				// When the next slot equals the array length, the array doubles, for example from
				// 512 to 1024, keeping existing entries at the same ids.
				if (_cached == Cache.Length) 
				{
					//Expand the array...
					IconEntry[] i = new IconEntry[Cache.Length * 2];
					Array.Copy(Cache, 0, i, 0, Cache.Length);
					Cache = i;
				}

				IconEntry ice = new IconEntry(); 
				ice.Picture = new System.Drawing.Bitmap(anIcon); 
				ice.Width = anIcon.Width;
				ice.Height = anIcon.Height;
				ice.HotspotX = hotspot_x;
				ice.HotspotY = hotspot_y;

				setupBalloonAnchors(ice, ice.Picture, new Size(0,0));

				Cache[_cached] = ice;
				// Returns the slot just filled, then advances the counter for the next call.
				return _cached ++ ;
			}
		}

		/// <summary>
		/// Uses the centre as the hotspot, with integer division, so a 17x9 image gets hotspot
		/// (8,4).
		/// </summary>
		public static int LoadIcon(Image anIcon)
		{
			return LoadIcon(anIcon, anIcon.Width / 2, anIcon.Height / 2);
		}

		/// <summary>
		/// Rescans the anchors from the unrotated picture, undoing values set by SetBalloonAnchor
		/// or left by a rotated draw.
		/// </summary>
		public static void ResetBalloonAnchors(int number)
		{
			IconEntry ice = fetchIcon(number);
			lock (ice)
			{
				setupBalloonAnchors(ice, ice.Picture, new Size(0,0));
			}
		}
		/// <summary>
		/// Overrides one anchor in the shared entry; it lasts until ResetBalloonAnchors or any
		/// DrawIcon call with an angle recomputes the anchors. A location outside the four cases
		/// changes nothing.
		/// </summary>
		public static void SetBalloonAnchor(int number, int x, int y, BalloonLocation location)
		{
			IconEntry ice = fetchIcon(number);

			switch ( location )
			{
				case BalloonLocation.NorthEast:
					ice.NorthEastAnchor.X = x; ice.NorthEastAnchor.Y = y;
					break;
				case BalloonLocation.NorthWest:
					ice.NorthWestAnchor.X = x; ice.NorthWestAnchor.Y = y;
					break;
				case BalloonLocation.SouthEast:
					ice.SouthEastAnchor.X = x; ice.SouthEastAnchor.Y = y;
					break;
				case BalloonLocation.SouthWest:
					ice.SouthWestAnchor.X = x; ice.SouthWestAnchor.Y = y;
					break;
			}
		}
		public static Point GetBalloonAnchor(int number, BalloonLocation location)
		{
			IconEntry ice = fetchIcon(number);

			switch ( location )
			{
				case BalloonLocation.NorthEast:
					return ice.NorthEastAnchor;
				case BalloonLocation.NorthWest:
					return ice.NorthWestAnchor;
				case BalloonLocation.SouthEast:
					return ice.SouthEastAnchor;
				case BalloonLocation.SouthWest:
					return ice.SouthWestAnchor;
			}
			// Reached for any location outside the four cases, which fall back to the north-west
			// anchor.
			return ice.NorthWestAnchor;
		}
		#endregion
	}
}

using System;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// TimeZone object retrieved from a NativeRoadMapFile or NativeAddressFile via
	/// GetTimeZone();
	/// </summary>
	[Internal.MakeNativeStruct("timezonestructs.h", "TimeZone", pack = 8),Internal.JSONSerializable()]
	public struct TimeZone
	{
		[Internal.Serialize()]int gmtOffset;
		[Internal.Serialize()]int hasDst;
		[Internal.Serialize()]int startDay;
		[Internal.Serialize()]int startWeek;
		[Internal.Serialize()]int startMonth;
		[Internal.Serialize()]int startTime;
		[Internal.Serialize()]DayType startType;
		ulong startTimestamp;
		[Internal.Serialize()]int endDay;
		[Internal.Serialize()]int endWeek;
		[Internal.Serialize()]int endMonth;
		[Internal.Serialize()]int endTime;
		[Internal.Serialize()]DayType endType;
		ulong endTimestamp;

		internal static TimeZone GMT { get { return new TimeZone() { gmtOffset = 26, hasDst = 0 }; } }
		internal const int MaxTimeZoneNum = 255;

		/// <summary>
        /// Finds the TimeZone information at the specified index.
		/// </summary>
		/// <param name="file">Handle to the file holding the time zones</param>
		/// <param name="tznum">Index into the list of time zones</param>
		/// <returns>A TimeZone object containing the time zone's particulars, or null if the index 
		/// is out of range</returns>
		internal static TimeZone? GetTimeZone(int file, int tznum)
		{
			if (tznum < MaxTimeZoneNum)
			{
				TimeZone z = new TimeZone();
				NativeInterop.NativeMethods2.SyraLorTimeZoneGetTimeZoneDetails(file, tznum, out z);
				return z;
			}

			return null;
		}

		/// <summary>
        /// Convert a DateTime object to local time using the time zone information in this TimeZone object.
		/// </summary>
		/// <param name="time">The DateTime object to be converted, as UTC time</param>
        /// <returns>the local DateTime</returns>
		///<exception cref="Exceptions.UnsupportedTimeZoneException">Thrown when an error occurs potentially caused by not loading the files that the TimeZone was derived from</exception>
		public DateTime ConvertTime(DateTime time)
		{
			if (hasDst != 0 && (startMonth == endMonth))
			{
				throw new Exceptions.UnsupportedTimeZoneException("DST must start and end in different months");
			}
			//Convert propgram time to UTC time.
			DateTime unixTime = time.ToUniversalTime();
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			long UTCSeconds = (long)unixTime.Subtract(epoch).TotalSeconds;

			long LocalOffsetFromUTC;
			//Now use the UTC time to find the local time.
			NativeInterop.NativeMethods2.GetOffsetSeconds(ref this, UTCSeconds, out LocalOffsetFromUTC);
			//Turn the difference into a time span, apply to our UTC time to turn the program's time into local time.
			DateTime newTime = unixTime.AddSeconds(LocalOffsetFromUTC);

			//DateTime cannot store timezone information, so switch to unspecified so it won't be
			//concverted automaitally.
			return DateTime.SpecifyKind(newTime, DateTimeKind.Unspecified);
		}

		/// <summary>
        /// Converts the DST start time to a TimeSpan relative to midnight.
		/// </summary>
		public TimeSpan? DSTStartTimeOfDay
		{
			get
			{
				if (HasDST)
					return TimeSpan.FromHours((startTime * 0.5d));
				return null;
			}
		}
		/// <summary>
		/// Converts the DST end time to a TimeSpan relative to midnight.
		/// </summary>
		public TimeSpan? DSTEndTimeOfDay
		{
			get
			{
				if (HasDST)
					return TimeSpan.FromHours((endTime * 0.5d));
				return null;
			}
		}

		/// <summary>
		/// Return the month that the DST begins.
		/// </summary>
		public int DSTStartMonth
		{
			get
			{
				if (HasDST)
					return startMonth;
				return 0;
			}
		}
		/// <summary>
		/// Return the month that the DST ends.
		/// </summary>
		public int DSTEndMonth
		{
			get
			{
				if (HasDST)
					return endMonth;
				return 0;
			}
		}

		/// <summary>
		/// Return the day type the DST begins on.
		/// </summary>
		public DayType? DSTStartDayType
		{
			get
			{
				if (HasDST )
					return startType;
				return null;
			}
		}
		/// <summary>
		/// Return the day type the DST ends on.
		/// </summary>
		public DayType? DSTEndDayType
		{
			get
			{
				if (HasDST)
					return endType;
				return null;
			}
		}

		/// <summary>
		/// Return the day of the month the DST begins on, or 0 if the DST is specified by day of the week (in that case, use 
		/// DSTStartDayOfWeek)
		/// </summary>
		public int DSTStartDayOfMonth
		{
			get
			{
				if (HasDST && (startType == DayType.DayOfMonth))
					return startDay;
				return 0;
			}
		}
		/// <summary>
		/// Return the day of the month the DST ends on, or 0 if the DST is specified by day of the week (in that case, use 
		/// DSTEndDayOfWeek)
		/// </summary>
		public int DSTEndDayOfMonth
		{
			get
			{
				if (HasDST && (endType == DayType.DayOfMonth))
					return endDay;
				return 0;
			}
		}

		/// <summary>
        /// Return the week of the month the DST begins on, or 0 if the DST is not specified by day of the week
		/// </summary>
		public int DSTStartWeekOfMonth
		{
			get
			{
				if (HasDST && startType == DayType.DayOfWeek)
					return startWeek;
				return 0;
			}
		}
		/// <summary>
        /// Return the week of the month the DST ends on, or 0 if the DST is not specified by day of the week
		/// </summary>
		public int DSTEndWeekOfMonth
		{
			get
			{
				if (HasDST && endType == DayType.DayOfWeek)
					return endWeek;
				return 0;
			}
		}

		/// <summary>
		/// Returns the TimeZone's Offset from GMT in hours.
		/// </summary>
		public double GMTOffset
		{
			get
			{
				return (gmtOffset / 2.0) - 13;
			}
		}
		/// <summary>
		/// Returns whether or not the Time Zone in question observes daylight savings time
		/// </summary>
		public bool HasDST
		{
			get
			{
				return hasDst != 0;
			}
		}
		/// <summary>
		/// Returns the day of the week the DST begins on, or null if the DST is not specified by day of the week
		/// </summary>
		public DayOfWeek? DSTStartDayOfWeek
		{
			get
			{
				if (HasDST && (startType == DayType.DayOfWeek))
					return (DayOfWeek.Sunday + (startDay - 1));
				return null;
			}
		}
		/// <summary>
		/// Returns the day of the week the DST ends on, or null if the DST is not specified by day of the week
		/// </summary>
		public DayOfWeek? DSTEndDayOfWeek
		{
			get
			{
				if (HasDST && (endType == DayType.DayOfWeek))
					return (DayOfWeek.Sunday + (endDay - 1));
				return null;
			}
		}
	}
	public class CompassRose : IMapRenderer, IMapMouseHandler
	{
		public int X = 50;
		public int Y = 50;
		public int Size = 20;
		public bool EnableGui = true;
		private readonly System.Drawing.Drawing2D.AdjustableArrowCap arrowCap = new System.Drawing.Drawing2D.AdjustableArrowCap(5f, 5f);
		private System.Drawing.Color color = new System.Drawing.Color();
		private Zennetia.SyraLor.MapMouseEventsHandler mouseEventsHandler = null;
		private bool dragging = false;

		public CompassRose()
		{
			Color = System.Drawing.Color.Black;
		}

		/// <summary>
		/// Specifies that it wants to execute on the post labelling rendermode
		/// </summary>
		public RenderMode RequiredRendermodes { get { return RenderMode.PostLabelling; } }

		/// <summary>
		/// The color that the compass rose should be drawn in
		/// </summary>
		public System.Drawing.Color Color { get { return this.color; } set { color = value; } }

		/// <summary>
		/// Renders the compass rose.
		/// </summary>
		/// <param name="graphics"></param>
		/// <param name="rc"></param>
		public void Render(System.Drawing.Graphics graphics, RenderContext rc)
		{
			//Save the graphics objects current smoothing mode so that we can set it back when
			//we're done.
			System.Drawing.Drawing2D.SmoothingMode tempMode = graphics.SmoothingMode;

			//Set the compass to use the shapes, then move the graphics object to the location 
			//of the compass rose, then rotate the compass rose to account for the map rotation.
			graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			graphics.TranslateTransform(X, Y);
			graphics.RotateTransform((float)-rc.Map.Heading);

			// Reuse the same pen for drawing the circle and compass points.
			using (System.Drawing.Pen pn = new System.Drawing.Pen(Color, 1))
			{

				//Draw the circle.
				graphics.DrawEllipse(pn, -Size, -Size, Size * 2, Size * 2);

				//Draw the cross bar at the centre of the compass rose.
				graphics.DrawLine(pn, -5, 0, 5, 0);
			}

			using (System.Drawing.Pen arrowPen = new System.Drawing.Pen(Color, 2))
			{
				//Add the arrow head to the point of the compass.
				arrowPen.CustomEndCap = arrowCap;
				graphics.DrawLine(arrowPen, 0, (Size / 4) * 3, 0, -((Size / 5) * 4));
			}

			//Finished drawing now, so reset the graphics object for the next layer.
			graphics.SmoothingMode = tempMode;
			graphics.ResetTransform();
		}

		/// <summary>
		/// Determines if the given mouse X and Y point is close enough to render a mouse event.
		/// </summary>
		/// <param name="x">The current mouse X</param>
		/// <param name="y">The current mouse Y</param>
		/// <param name="aMap">The map that the compass rose is rendering on.</param>
		/// <returns>The IMapMouseHandler associated with the compass rose, if the given X and Y are inside the
		/// compass rose, null otherwise</returns>
		public IMapMouseHandler HitTest(int x, int y, IMap aMap)
		{
            //distance formula to find out if the point is in the circle.
            double distanceToPoint = Math.Sqrt(((X - x) * (X - x)) + ((Y - y) * (Y - y)));

            //not in the compass rose
            if (distanceToPoint > Size)
                return null;

            return this;
		}

		/// <summary>
        /// Returns the MapMouseEventsHandler that dictates what the object will do when mouse events take place 
		/// over it.
		/// </summary>
		public MapMouseEventsHandler MapMouseEventsHandler
		{
			get
			{
				if (mouseEventsHandler == null)
				{
					mouseEventsHandler = new MapMouseEventsHandler();
					mouseEventsHandler.MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
					mouseEventsHandler.MouseMove += new System.Windows.Forms.MouseEventHandler(OnMouseMove);
					mouseEventsHandler.MouseUp += new System.Windows.Forms.MouseEventHandler(OnMouseUp);
				}
				return mouseEventsHandler;
			}
		}

		private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			dragging = false;
		}

		private void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (dragging)
			{
				UpdateHeading(sender, e);
			}
		}

		private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (EnableGui)
			{
				dragging = true;
				UpdateHeading(sender, e);
			}
		}


		internal static double AngleBetween(System.Drawing.Point first, System.Drawing.Point vertex, System.Drawing.Point second)
		{
			double angle;

			double x1 = first.X - vertex.X;
			double y1 = first.Y - vertex.Y;

			double x2 = second.X - vertex.X;
			double y2 = second.Y - vertex.Y;

			double dot = x1 * x2 + y1 * y2;
			double len1 = System.Math.Sqrt(x1 * x1 + y1 * y1);
			double len2 = System.Math.Sqrt(x2 * x2 + y2 * y2);
			double div = dot / len1 / len2;

			angle = System.Math.Acos(div); // result Is radians
			return angle * 180 / System.Math.PI; // convert to degree
		}

		void UpdateHeading(object sender, EventArgs e)
		{
			Zennetia.SyraLor.SenderObjects os = sender as Zennetia.SyraLor.SenderObjects;
			System.Windows.Forms.MouseEventArgs args = e as System.Windows.Forms.MouseEventArgs;

			if (X != args.X || Y != args.Y)
			{
                double heading = CompassRose.AngleBetween(new System.Drawing.Point(X, 0), new System.Drawing.Point(X, Y), new System.Drawing.Point(args.X, args.Y));

                if (args.X > X)
                    ((IMap)os.Sender).Heading = 360 - heading;
                else
                    ((IMap)os.Sender).Heading = heading;

                if(sender.ToString().Contains("MapCtrl"))
                    ((MapCtrl)os.Sender).Invalidate();
            }
        }
    }
}
namespace NativeInterop
{

    class MapStyleDecryptor
    {
        internal enum SignatureVersion
        {
            Md5 = 0,
            Sha512 = 1
        }
        static MapStyleDecryptor()
        {
            privateKeys = new string[]
                        {
                            // Version 0 private key
                            @"RSA_PRIVATE_KEY_XML_PLACEHOLDER"
                        };

            // Public key used to verify map style signatures
            signaturePublicKey = @"<RSAKeyValue><Modulus>22qLTlVUzEggYHOUJtgjmk5QwsluRulHWtkKeXU3/tGB8bJMGvxtm1hdGB5dJI9J38h4rtKtlRIfTES04z5U064WzSocOwCyOk4GYoOn4YFwqtrw/Xni7ebTU4ZdlIoC/PlqvaEJzTtpUCcdZcZmsvNN7rUcoyL7opXBhdMwpOE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        }
        
        static string[] privateKeys;
        static string signaturePublicKey;

        public static byte[] Decrypt(byte[] asset, out bool isMapStyleSigned)
        {
            using (System.IO.MemoryStream assetStream = new System.IO.MemoryStream(asset))
            {
                System.IO.Stream decryptionStream = Decrypt(assetStream, out isMapStyleSigned);
                
                byte[] result = new byte[asset.Length];
                decryptionStream.Read(result, 0, result.Length);
                
                return result;
            }
        }

        public static System.IO.Stream Decrypt(System.IO.Stream asset, out bool isMapStyleSigned)
        {
            int key_version = asset.ReadByte();

            isMapStyleSigned = false;
            byte[] signature = null;
            int hashAlgorithm = 0;

            if (key_version == 0xFF)
            {
                isMapStyleSigned = true;

                // Read signature header (hash algorithm)
                hashAlgorithm = asset.ReadByte();

                if (hashAlgorithm == 0)
                {
                    // MD5
                }
                else if (hashAlgorithm == 1)
                {
                    // SHA512
                }
                else
                {
                    throw new Zennetia.SyraLor.Exceptions.MapStyleDecryptionException("Unknown map style signing version. Make sure you have the latest version of SyraLor");
                }

                signature = new byte[asset.ReadByte()];

                asset.Read(signature, 0, signature.Length);
                key_version = asset.ReadByte();
            }
            else if (key_version >= privateKeys.Length)
            {
                throw new Zennetia.SyraLor.Exceptions.MapStyleDecryptionException("Encrypted file version unknown. Make sure you have the latest version of SyraLor");
            }

            System.Security.Cryptography.CspParameters cspParams = new System.Security.Cryptography.CspParameters();
           
            System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider(cspParams);
            System.Xml.XmlDocument keyXML = new System.Xml.XmlDocument();
            System.Security.Cryptography.RSAParameters rsaParams = new System.Security.Cryptography.RSAParameters();

            try
            {
                keyXML.LoadXml(privateKeys[key_version]);

                rsaParams.D = Convert.FromBase64String(keyXML.SelectSingleNode("//D").InnerText);
                rsaParams.DP = Convert.FromBase64String(keyXML.SelectSingleNode("//DP").InnerText);
                rsaParams.DQ = Convert.FromBase64String(keyXML.SelectSingleNode("//DQ").InnerText);
                rsaParams.Exponent = Convert.FromBase64String(keyXML.SelectSingleNode("//Exponent").InnerText);
                rsaParams.InverseQ = Convert.FromBase64String(keyXML.SelectSingleNode("//InverseQ").InnerText);
                rsaParams.Modulus = Convert.FromBase64String(keyXML.SelectSingleNode("//Modulus").InnerText);
                rsaParams.P = Convert.FromBase64String(keyXML.SelectSingleNode("//P").InnerText);
                rsaParams.Q = Convert.FromBase64String(keyXML.SelectSingleNode("//Q").InnerText);

                rsa.ImportParameters(rsaParams);
            }
            catch (System.Exception)
            {
                // The key may have been stored in MachineKeyStore on older 
                // versions of .net. It won't work on newer versions of .net, so if the  
                // key is in the file, switch to MachineKeyStore
                rsa.Clear();
                cspParams.Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore;
                rsa = new System.Security.Cryptography.RSACryptoServiceProvider(cspParams);

                keyXML = new System.Xml.XmlDocument();
                rsaParams = new System.Security.Cryptography.RSAParameters();
                
                keyXML.LoadXml(privateKeys[key_version]);

                rsaParams.D = Convert.FromBase64String(keyXML.SelectSingleNode("//D").InnerText);
                rsaParams.DP = Convert.FromBase64String(keyXML.SelectSingleNode("//DP").InnerText);
                rsaParams.DQ = Convert.FromBase64String(keyXML.SelectSingleNode("//DQ").InnerText);
                rsaParams.Exponent = Convert.FromBase64String(keyXML.SelectSingleNode("//Exponent").InnerText);
                rsaParams.InverseQ = Convert.FromBase64String(keyXML.SelectSingleNode("//InverseQ").InnerText);
                rsaParams.Modulus = Convert.FromBase64String(keyXML.SelectSingleNode("//Modulus").InnerText);
                rsaParams.P = Convert.FromBase64String(keyXML.SelectSingleNode("//P").InnerText);
                rsaParams.Q = Convert.FromBase64String(keyXML.SelectSingleNode("//Q").InnerText);

                rsa.ImportParameters(rsaParams);
            }

            byte[] buffer = new byte[128];

            // Read Key
            asset.Read(buffer, 0, buffer.Length);

            System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();

            des.Key = rsa.Decrypt(buffer, false);

            // Read IV
            asset.Read(buffer, 0, buffer.Length);

            des.IV = rsa.Decrypt(buffer, false);

            if (isMapStyleSigned)
            {
                long streamPos = asset.Position;
                // Copy the decrypted stream into an arraylist (to get only the file contents)

                System.IO.Stream cryptStream = new System.Security.Cryptography.CryptoStream(asset, des.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read);

                System.Collections.ArrayList decryptedDataArrayList = new System.Collections.ArrayList();

                buffer = new byte[255];

                int dataSize = 0;
                int read;

                do
                {
                    read = cryptStream.Read(buffer, 0, buffer.Length);
                    dataSize += read;
                    decryptedDataArrayList.AddRange(buffer);

                }
                while (read > 0);

                // Perform the hashing using the correct algorithm (MD5/SHA512)

                System.Security.Cryptography.HashAlgorithm hasher = null;
                string RSAHash = string.Empty;
                
                try
                {
                    switch (hashAlgorithm)
                    {
                        case 0:
                            hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
                            RSAHash = System.Security.Cryptography.CryptoConfig.MapNameToOID("MD5");
                            break;

                        case 1:
                            hasher = new System.Security.Cryptography.SHA512CryptoServiceProvider();
                            RSAHash = System.Security.Cryptography.CryptoConfig.MapNameToOID("SHA512");
                            break;

                        default:
                            throw new Zennetia.SyraLor.Exceptions.MapStyleDecryptionException("Map Style signature is not supported in this SyraLor version");
                    }
                }
                catch (InvalidOperationException)
                {
                    // Work around for problematic environments
                    throw new Zennetia.SyraLor.Exceptions.MapStyleDecryptionException("Map Style signature could not be validated");
                }

                // Load RSA public key
                System.Security.Cryptography.RSACryptoServiceProvider rcsp = new System.Security.Cryptography.RSACryptoServiceProvider();

                keyXML = new System.Xml.XmlDocument();

                keyXML.LoadXml(signaturePublicKey);

                rsaParams = new System.Security.Cryptography.RSAParameters();

                rsaParams.Exponent = Convert.FromBase64String(keyXML.SelectSingleNode("//Exponent").InnerText);
                rsaParams.Modulus = Convert.FromBase64String(keyXML.SelectSingleNode("//Modulus").InnerText);

                rcsp.ImportParameters(rsaParams);

                // Copy decrypted data into a byte array for hashing
                byte[] decryptedMapStyleData = new byte[dataSize];

                decryptedDataArrayList.CopyTo(0, decryptedMapStyleData, 0, dataSize);
                
                // Hash the data
                using (hasher)
                {
                    byte[] newHash = hasher.ComputeHash(decryptedMapStyleData);

                    // Verify that the file hasn't been tampered with
                    if (!rcsp.VerifyHash(newHash, RSAHash, signature))
                    {
                        cryptStream.Close();
                        rcsp.Clear();
                        rsa.Clear();
                        des.Clear();

                        throw new Zennetia.SyraLor.Exceptions.MapStyleDecryptionException("Signed Map Style has been altered. Check you have the original Map Style");
                    }
                }
                
                rcsp.Clear();

                asset.Position = streamPos;
            }

            rsa.Clear();

            // Create decrypted stream
            System.Security.Cryptography.ICryptoTransform decryptor = des.CreateDecryptor();

            des.Clear();

            return new System.Security.Cryptography.CryptoStream(asset, decryptor, System.Security.Cryptography.CryptoStreamMode.Read);
        }
    }
}
namespace Zennetia.SyraLor
{
	/// <summary>
    /// A scribble is a map renderer that allows lines to be drawn to. These lines act as extremely lightweight vector data that are
	/// rendered on the map. The data in a scribble is volatile.
	/// 
	/// A line is created after points have been added.
	/// </summary>
	public class Scribble : IMapRenderer
	{
		System.Drawing.Pen penCache = new System.Drawing.Pen(System.Drawing.Color.Black);
        
		/// <summary>
		/// Instantiate a new scribble object.
		/// </summary>
		public Scribble()
		{
			renderQueue = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Renders the data. It doesn't need to be called, it's automatically executed by the map.
		/// </summary>
		/// <param name="graphics">The object that acts is a connection between the map and its data</param>
		/// <param name="rc">The render context object that gives information about the map</param>
		public void Render(System.Drawing.Graphics graphics, Zennetia.SyraLor.RenderContext rc)
		{
			// We don't care about map elements, we'll draw over the top of the rest of the map.
			if (rc.Mode == RenderMode.PostLabelling)
			{
				// Reference to the map
				IMap map = rc.Map;

				// Find all the X,Y points from their lat/lon equivalents.
				System.Drawing.Point[] points = new System.Drawing.Point[renderQueue.Count];
				int i = 0;
				foreach (LatLon co in renderQueue)
				{
					int x, y;
					map.LatLontoXY(out x, out y, co);
					points[i++] = new System.Drawing.Point(x, y);
				}
                
				// If the user hasn't set the RenderPen to null then draw the lines, otherwise dont.
				if (RenderPen != null)
				{
					for (i = 0; i < (points.Length - 1); i++)
					{
						graphics.DrawLine(RenderPen, points[i], points[i + 1]);
					}
				}
			}
		}

        /// <summary>
        /// Get the current set of points in this Scribble.
        /// </summary>
        /// <remarks>These points are not connected.</remarks>
        public LatLon[] Points
        {
            get
            {
                return (LatLon[])renderQueue.ToArray(typeof(LatLon));
            }
        }

		/// <summary>
		/// Add a point to where you wish a line to be drawn.
		/// 
		/// Points are connected in the order they are in in the internal
		/// array list. You may not have multiple lines.
		/// </summary>
		/// <param name="l">The LatLon to be added to the queue</param>
		public void AddPoint(LatLon l)
		{
			renderQueue.Add(l);
		}

        /// <summary>
        /// Clear the Scribble of all it's lines.
        /// </summary>
		public void Clear()
		{
			renderQueue.Clear();
		}
        /// <summary>
        /// Get or set the rendering pen.
        /// </summary>
		public System.Drawing.Pen RenderPen
		{
			get
			{
				return penCache;
			}
			set
			{
				penCache = value;
			}
		}

		readonly private System.Collections.ArrayList renderQueue;
        /// <summary>
        /// Scribbles want to be rendered in PostLabelling.
        /// </summary>
        public Zennetia.SyraLor.RenderMode RequiredRendermodes
        {
            get { return Zennetia.SyraLor.RenderMode.PostLabelling; }
        }
    }
}
namespace NativeInterop {
    /// <summary>
    /// Specifies how a parameter is marshalled to unmanaged code
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Parameter, Inherited = false, AllowMultiple = false)]
    internal class MarshalSpecAttribute : Attribute {
        System.Runtime.InteropServices.UnmanagedType m_Value;
        public System.Runtime.InteropServices.UnmanagedType ArraySubType = (System.Runtime.InteropServices.UnmanagedType)80;

        public int SizeConst;

        public MarshalSpecAttribute(System.Runtime.InteropServices.UnmanagedType value) {
            m_Value = value;
        }

        public System.Runtime.InteropServices.UnmanagedType Value {
            get {
                return m_Value;
            }
        }

        internal System.Reflection.Emit.UnmanagedMarshal ToUnmanagedMarshal() {
            switch (m_Value) {
                case System.Runtime.InteropServices.UnmanagedType.LPArray:
                    return System.Reflection.Emit.UnmanagedMarshal.DefineLPArray(ArraySubType);
                case System.Runtime.InteropServices.UnmanagedType.SafeArray:
                    return System.Reflection.Emit.UnmanagedMarshal.DefineSafeArray(ArraySubType);
                case System.Runtime.InteropServices.UnmanagedType.ByValArray:
                    return System.Reflection.Emit.UnmanagedMarshal.DefineByValArray(SizeConst);
                case System.Runtime.InteropServices.UnmanagedType.ByValTStr:
                    return System.Reflection.Emit.UnmanagedMarshal.DefineByValTStr(SizeConst);
                default:
                    return System.Reflection.Emit.UnmanagedMarshal.DefineUnmanagedMarshal(m_Value);
            }
        }
    }
}

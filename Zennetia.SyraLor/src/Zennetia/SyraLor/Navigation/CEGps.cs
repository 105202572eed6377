/*
 * Detects a GPS source and, for the native device, polls it on a background thread. ConstructGPS
 * uses the native device when its status query reports Found. Otherwise it probes each serial port
 * for NMEA RMC sentences, and if none answer it falls back to a fixed 0,0 position. PowerUp opens
 * the device, sends a saved almanac file if one exists, and starts UpdateThread, which copies each
 * reading into shared fields under syncRoot. Position snapshots those fields under the same lock,
 * and PowerDown clears poweredUp so the loop ends before the handle closes.
 */
#region -- Using Directives --

using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using Zennetia.SyraLor.Repositories;
using NativeInterop;

#endregion

namespace Zennetia.SyraLor.Navigation
{
	public class CEGps : IGps, IDisposable
	{
		private IntPtr hDevice;
		public bool Bad;

		/// <summary>
		/// Marked volatile so the polling thread sees PowerDown's false without taking a lock.
		/// </summary>
		volatile bool poweredUp;
		public CEGps()
		{
			// Constructing the object opens the device and starts the polling thread at once.
			PowerUp();
		}

		/// <summary>
		/// Writes 1 at offset 0 and the buffer size at offset 4, then calls GPSGetDeviceState. The
		/// buffer is wrapped only when the call returns 0, and any other result yields null. The
		/// fixed block pins the array so the pointer passed to native code stays valid during the
		/// call.
		/// </summary>
		private static unsafe DeviceStatusBlock GetSystemPowerStatus()
		{
			DeviceStatusBlock sps = null;

			byte[] b = new byte[DeviceStatusBlock.Size];
			fixed (byte* pResult = b)
			{
				IntPtr p = new IntPtr(pResult);
				Marshal.WriteInt32(p, 1);
				Marshal.WriteInt32(p, 4, DeviceStatusBlock.Size);
				int ret = GPSGetDeviceState(p);

				if (ret == 0)
				{
					sps = new DeviceStatusBlock(p);
				}
			}
			return sps;
		}

		/// <summary>
		/// Sources are tried in order (native device, serial ports, static), and the first one that
		/// qualifies is returned.
		/// </summary>
		public static IGps ConstructGPS()
		{
			DeviceStatusBlock sps = null;
			try
			{
				sps = GetSystemPowerStatus();
			}
			catch{}
			if(sps != null && sps.ACLineStatus == ParseStatus.Found)
				return new CEGps();
			string[] ports = SerialPort.GetPortNames();
			for(int i=0;i<ports.Length;i++)
			{
				SerialPort port = null;
				try
				{
					port = new SerialPort(ports[i]);
					port.Open();
					// Waits 1.2 s so input can build up before reading. The pattern matches "$",
					// any two characters, then "RMC", for example "$GPRMC". On a match the
					// still-open port is handed to NMEAGps.
					System.Threading.Thread.Sleep(1200);
					string data = port.ReadExisting();
					Regex r = new Regex(@"\$..RMC");
					if (r.Match(data).Success)
					{
						return new NMEAGps(port);
					}
					port.Close();
				}
				catch
				{
					// Open or read failures close the port and move on to the next name.
					if(port != null && port.IsOpen)
						port.Close();
				}
			}
			// No source found, so callers get a position fixed at 0,0.
			return new StaticGps(0,0);
		}
		[DllImport("gpsapi", EntryPoint = "GPSOpenDevice")]
		static extern IntPtr GPSOpenDevice(IntPtr eventHandle, IntPtr eventData, IntPtr sourceName, UInt32 dwFlags);
		[DllImport("gpsapi", EntryPoint = "GPSGetPosition")]
		unsafe static extern UInt32 GPSGetPosition(IntPtr hGPSDeviceHandle, NativeRouteRecord* pPosition, UInt32 dwMaximumAge, UInt32 dwFlags);
		[DllImport("gpsapi", EntryPoint = "GPSCloseDevice")]
		static extern UInt32 GPSCloseDevice(IntPtr hGPSDeviceHandle);
		[DllImport("gpsapi.dll", EntryPoint = "GPSGetDeviceState")]
		static extern int GPSGetDeviceState(IntPtr pGPSDevice);

		[DllImportAttribute("coredll", EntryPoint = "DeviceIoControl")]
		[return: MarshalAsAttribute(UnmanagedType.Bool)]
		static extern bool DeviceIoControl([In] IntPtr hDevice,
			uint dwIoControlCode,
			[In] [MarshalAs(UnmanagedType.LPArray)] Byte[] InBuffer,
			uint nInBufferSize,
			[Out] [MarshalAs(UnmanagedType.LPArray)] Byte[] pOutBuffer,
			uint nOutBufferSize,
			ref uint pBytesReturned,
			System.IntPtr lpOverlapped);

		[DllImport("coredll", EntryPoint = "GetLastError")]
		static extern UInt32 GetLastError();

		private const UInt32 METHOD_BUFFERED = 0;
		private const UInt32 FILE_ANY_ACCESS = 0;
		private const UInt32 GPS_DEVICE_TYPE = 263;

		// position validity flags
		private const UInt32 GPS_VALID_UTC_TIME = 1;
		private const UInt32 GPS_VALID_LATITUDE = 2;
		private const UInt32 GPS_VALID_LONGITUDE = 4;
		private const UInt32 GPS_VALID_SPEED = 8;
		private const UInt32 GPS_VALID_HEADING = 16;
		private const UInt32 GPS_VALID_MAGNETIC_VARIATION = 32;
		private const UInt32 GPS_VALID_ALTITUDE_WRT_SEA_LEVEL = 64;
		private const UInt32 GPS_VALID_ALTITUDE_WRT_ELLIPSOID = 128;
		private const UInt32 GPS_VALID_POSITION_DILUTION_OF_PRECISION = 256;
		private const UInt32 GPS_VALID_HORIZONTAL_DILUTION_OF_PRECISION = 512;
		private const UInt32 GPS_VALID_VERTICAL_DILUTION_OF_PRECISION = 1024;
		private const UInt32 GPS_VALID_SATELLITE_COUNT = 2048;
		private const UInt32 GPS_VALID_SATELLITES_USED_PRNS = 4096;
		private const UInt32 GPS_VALID_SATELLITES_IN_VIEW = 8192;
		private const UInt32 GPS_VALID_SATELLITES_IN_VIEW_PRNS = 16384;
		private const UInt32 GPS_VALID_SATELLITES_IN_VIEW_ELEVATION = 32768;
		private const UInt32 GPS_VALID_SATELLITES_IN_VIEW_AZIMUTH = 65536;
		private const UInt32 GPS_VALID_SATELLITES_IN_VIEW_SIGNAL_TO_NOISE_RATIO = 131072;

		/// <summary>
		/// Packs the fields into bit positions. For example,
		/// (263&lt;&lt;16)|(0&lt;&lt;14)|(2&lt;&lt;2)|0 gives 17235976 for ioctlHardware, and
		/// function 3 gives 17235980 for ioctlPosition.
		/// </summary>
		private static UInt32 CTL_CODE(UInt32 DeviceType, UInt32 Function, UInt32 Method, UInt32 Access)
		{
			return ((DeviceType) << 16 | Access << 14 | Function << 2 | Method);
		}

		object syncRoot = new object();

		uint ioctlHardware = CTL_CODE(GPS_DEVICE_TYPE, 2, METHOD_BUFFERED, FILE_ANY_ACCESS);
		uint ioctlPosition = CTL_CODE(GPS_DEVICE_TYPE, 3, METHOD_BUFFERED, FILE_ANY_ACCESS);
		/// <summary>
		/// Stays at tick 0 UTC until a reading arrives with its time-valid bit set.
		/// </summary>
		DateTime lastGood = new DateTime(0L, DateTimeKind.Utc);

		public event Action<Exception> GPSException;

		public void PowerUp()
		{
			// Repeat calls return early, so there is only one polling thread per power cycle.
			if (PoweredUp) return;
            hDevice = GPSOpenDevice(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0);

			byte[] almanac;
            if (ReadAlmanac(out almanac))
			{
				// send the almanac to the GPS
				uint bytes = 0;
				DeviceIoControl(hDevice, ioctlPosition, almanac, (uint)almanac.Length, null, 0, ref bytes, IntPtr.Zero);
			}

			Thread thread = GBThread.CreateThread(UpdateThread, Repository.CurrentThreadRepository, "CEGps Thread", ThreadPriority.Normal);
			// Set before Start so the loop's while check passes on its first test.
			poweredUp = true;
            thread.Start();
		}

		/// <summary>
		/// Returns false with a null array when the file is missing; otherwise it reads the whole
		/// file in one Read call.
		/// </summary>
		bool ReadAlmanac(out byte[] almanac)
		{
			string fileName = GpsAlmanacPath;
			if (!File.Exists(fileName))
			{
				almanac = null;
				return false;
			}

			Stream s = File.OpenRead(fileName);
			almanac = new byte[s.Length];
			s.Read(almanac, 0, (int)s.Length);
			s.Close();
			return true;
		}

		private static string GpsAlmanacPath
		{
			get
			{
				string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SyraLor\\gps_almanac");
				return fileName;
			}
		}

		public void PowerDown()
		{
			if (!PoweredUp) return;
			// Cleared before the handle is closed so the polling loop stops at its next check.
			poweredUp = false;
			GPSCloseDevice(hDevice);
		}

		public bool PoweredUp
		{
			get { return poweredUp; }
		}

		public void Close()
		{
			PowerDown();
		}

		GpsQuality gpsQuality;
		LatLon latlon;
		double speed;
		double heading;

		int updateCount;
		int lastFixTickCount;
		public event EventHandler Update;
		/// <summary>
		/// Polls about every 100 ms plus the native call time. Each pass copies the valid parts of
		/// a reading into the shared fields.
		/// </summary>
		unsafe void UpdateThread()
		{
			DeviceStatusBlock lastStatus;
			NativeRouteRecord location = default(NativeRouteRecord);
			try
			{
				lastStatus = GetSystemPowerStatus();
				while (poweredUp)
				{
					// Set on every pass because the native call writes into the same struct.
					location.Uint01 = 1;
					location.Uint02 = (uint)sizeof(NativeRouteRecord);

					// The return value is ignored; the validity bits in Uint03 decide what gets
					// copied.
					GPSGetPosition(hDevice, &location, 200, 0);
					bool positionUpdated = false;
					lock (syncRoot)
					{
						DeviceStatusBlock hd = GetSystemPowerStatus();
						// A pass counts as a new fix only when systemPowerState rises over the
						// last stored block. The first non-null block always counts.
						if (hd != null && (lastStatus == null || hd.systemPowerState > lastStatus.systemPowerState))
						{
							lastFixTickCount = System.Environment.TickCount;
							positionUpdated = true;
							updateCount++;
							lastStatus = hd;
						}

						// Each field is copied only when its validity bit is set; otherwise the
						// previous value is kept.
						if ((location.Uint03 & GPS_VALID_UTC_TIME) != 0)
						{
							// SegmentInfo holds the fix time as a SYSTEMTIME: year, month, day of week, day,
							// hour, minute, second, milliseconds.
							lastGood =
								new DateTime((int)location.SegmentInfo.Left,
											 (int)location.SegmentInfo.Top,
											 (int)location.SegmentInfo.Bottom,
											 (int)location.SegmentInfo.Width,
											 (int)location.SegmentInfo.Height,
											 (int)location.SegmentInfo.OffsetX,
											 (int)location.SegmentInfo.OffsetY,
											 DateTimeKind.Utc);
						}

						// Both bits are required so latitude and longitude always come from the
						// same reading.
						if ((location.Uint03 & (GPS_VALID_LATITUDE | GPS_VALID_LONGITUDE)) ==
							(GPS_VALID_LATITUDE | GPS_VALID_LONGITUDE))
						{
							latlon = new LatLon(location.Double01, location.Double02);
						}

						if ((location.Uint03 & GPS_VALID_SPEED) != 0)
							speed = location.Float01;

						if ((location.Uint03 & GPS_VALID_HEADING) != 0)
							heading = location.Float02;

						// Indicators are reset to Mode on each pass, so the satellite and dilution
						// flags show only what this reading supplied.
						gpsQuality.indicators = GpsQualityIndicators.Mode;
						switch (location.Kind02)
						{
							case AccessKind.Restricted:
								gpsQuality.Mode = GpsFixType.FixType2d;
								break;
							case AccessKind.Forbidden:
								gpsQuality.Mode = GpsFixType.FixType3d;
								break;
							default:
								// Any other kind keeps the previous mode until 5000 ms pass
								// without a fix. The unchecked subtraction still gives the elapsed
								// time when TickCount wraps to negative.
								if (unchecked(System.Environment.TickCount - lastFixTickCount) > 5000)
									gpsQuality.Mode = GpsFixType.FixNone;
								break;
						}
						if ((location.Uint03 & GPS_VALID_SATELLITE_COUNT) != 0)
						{
							gpsQuality.indicators |= GpsQualityIndicators.NumSats;
							gpsQuality.NumSats = (int)location.Uint05;
						}

						if ((location.Uint03 & GPS_VALID_HORIZONTAL_DILUTION_OF_PRECISION) != 0)
						{
							gpsQuality.indicators |= GpsQualityIndicators.hdop;
							gpsQuality.hdop = location.Float06;
						}

						if ((location.Uint03 & GPS_VALID_POSITION_DILUTION_OF_PRECISION) != 0)
						{
							gpsQuality.indicators |= GpsQualityIndicators.pdop;
							gpsQuality.pdop = location.Float05;
						}

						if ((location.Uint03 & GPS_VALID_VERTICAL_DILUTION_OF_PRECISION) != 0)
						{
							gpsQuality.indicators |= GpsQualityIndicators.vdop;
							gpsQuality.vdop = location.Float07;
						}
					}
					// The handler is copied to a local so a concurrent unsubscribe can't null it
					// between the check and the call. It is raised outside the lock.
					EventHandler handler = Update;
					if ((positionUpdated) && (handler != null))
						handler(this, null);

					Thread.Sleep(100);
				}
			}
			catch
			{
				// Restarts only if still powered. PowerDown clears the flag so PowerUp reopens the
				// device and starts a fresh thread, and this thread then returns.
				if (poweredUp)
				{
					PowerDown();
					PowerUp();
				}
			}
		}

		/// <summary>
		/// Overwrites the almanac file at GpsAlmanacPath; IO errors are ignored.
		/// </summary>
		void WriteGpsAlmanac(byte[] GpsAlmanac)
		{
			string str = GpsAlmanacPath;
			try
			{
				Stream s = File.Create(str);
				s.Write(GpsAlmanac, 0, GpsAlmanac.Length);
				s.Close();
			}
			catch (IOException)
			{
			}
		}

		public Position Position
		{
			get
			{
				// updateCount is read before the lock; the other fields are copied together under
				// it so they come from one pass.
				Position newPosition = new Position(updateCount);
				lock (syncRoot)
				{
					newPosition.TickCount = lastFixTickCount;
					newPosition.heading = heading;
					newPosition.location = latlon;
					newPosition.quality = gpsQuality;
					newPosition.speed = speed;
					newPosition.time = lastGood;
					// Speed is always reported in knots.
					newPosition.units = SpeedUnit.Knots;
				}
				return newPosition;
			}
		}

		/// <summary>
		/// Both the Dispose and finalizer paths only power the device down.
		/// </summary>
		void Dispose(bool disposing)
		{
			PowerDown();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~CEGps()
		{
			Dispose(false);
		}
	}
}

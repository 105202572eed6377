/*
 * Builds a traffic table from a current-speed XML feed, adding one entry per TMC element with the
 * reported speed, valid for 25 minutes either side of the feed's creation time.
 */
namespace Zennetia.SyraLor.Traffic
{
	using System;
	using System.Xml;
	using Zennetia.SyraLor;
	using Zennetia.SyraLor.Internal;
	using Zennetia.SyraLor.Routing;
	using NativeInterop;

	public class InrixRealTimeTrafficSource : TMCTrafficBase
	{
		public DateTime validtime;
		const int ValidTimeOffset = 25;

		public InrixRealTimeTrafficSource (XmlReader reader)
		{
			SyraLorLicense.RequireTraffic();
			
			string country,code,region,direction;
			ulong starttime = 0,endtime = 0;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if(reader.Name.Equals("Inrix"))
					{
						m_CreatedTime = DateTime.SpecifyKind(DateTime.Parse(reader.GetAttribute("createdDateUTC")),DateTimeKind.Utc);
						DateTime time = m_CreatedTime;
						// Example: a creation time of 12:00 UTC gives a window from 11:35 to
						// 12:25.
						starttime = (ulong)NativeRouting.ConvertRoutingTime(time.AddMinutes(-ValidTimeOffset));
						endtime = (ulong)NativeRouting.ConvertRoutingTime(time.AddMinutes(ValidTimeOffset));
					}

					if (reader.Name.Equals("TMC")&& reader.AttributeCount > 0)
					{
						code      = reader.GetAttribute("Code");
						region    = reader.GetAttribute("Region");
						direction = reader.GetAttribute("Direction");
						int speed   = int.Parse (reader.GetAttribute("speed"));

						// Regions up to 35 get country "1" and higher ones get "C". TMC elements
						// read before the element carrying createdDateUTC get times of 0.
						country = int.Parse(region) <= 35 ? "1":"C";

            			TmcLocation tmc = new TmcLocation("",country,region,direction,code);
						NativeTrafficMethods.AddRealTimeEntry(native,starttime,endtime,LinkIdToTMC.PackTMC(tmc.ToString()),speed);

					}
				}
			}
			reader.Close();
		}
	}
}

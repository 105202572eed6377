/*
 * Builds a traffic table from an XML incident feed, recording only incidents flagged as
 * diversions. Each Incident element sets the time window and the diversion flag used by the
 * Location elements after it.
 */
namespace Zennetia.SyraLor.Traffic
{
	using System;
	using System.Xml;
	using Zennetia.SyraLor;
	using Zennetia.SyraLor.Routing;
	using NativeInterop;

	public class InrixIncidentTrafficSource : TMCTrafficBase,ITrafficSource
	{
		public InrixIncidentTrafficSource (XmlReader reader)
		{
			TmcLocation tmccode = default(TmcLocation);
			ulong start_time = 0;
			ulong end_time = 0;
			bool isdiverted = false;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name.Equals ("Inrix") && reader.AttributeCount > 0) {
						m_CreatedTime = DateTime.SpecifyKind (DateTime.Parse(reader.GetAttribute("createdDateUTC")),DateTimeKind.Utc);
					}
					
					if(reader.Name.Equals ("Incident") && reader.AttributeCount > 0)
					{
						start_time = (ulong)NativeRouting.ConvertRoutingTime( DateTime.Parse(reader.GetAttribute("startTimeUtc")));
						end_time   = (ulong)NativeRouting.ConvertRoutingTime( DateTime.Parse(reader.GetAttribute("endTimeUtc")));

						if(reader.GetAttribute("diversion").Equals("1")) isdiverted = true;
					}
					// Only the first Location with at least eight attributes after a diverted
					// Incident is recorded. The flag is cleared afterwards, so later Locations
					// wait for another diverted Incident.
					if(reader.Name.Equals("Location")& isdiverted && reader.AttributeCount >= 8 )
					{
						string country =  reader.GetAttribute("tmcCountry");
						string reigon  = reader.GetAttribute("tmcTable");
						string code    = reader.GetAttribute("tmcLocation");
						string direction = reader.GetAttribute("direction");

						// Direction "0" becomes P and "1" becomes N; any other value is kept as it
						// is.
						if(direction.Equals("0")) direction = "P";
						else if(direction.Equals("1")) direction = "N";

						tmccode = new TmcLocation("",country,reigon,direction,code);
						NativeTrafficMethods.AddRealTimeEntry(native,start_time,end_time,LinkIdToTMC.PackTMC(tmccode.ToString()),1);

						isdiverted = false;
					}

				}
			}

			reader.Close();

		}

	}
}

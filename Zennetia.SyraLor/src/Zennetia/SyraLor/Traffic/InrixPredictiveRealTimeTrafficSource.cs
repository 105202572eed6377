/*
 * Builds a traffic table from a current-speed XML feed plus a definition file of reference speeds.
 * The definition file is read first into a map. Then each TMC element yields one entry for the
 * current window. When its code has a reference speed, it also yields one entry per next-hour
 * color, each shifted one further 15*60 step and scaled from the reference speed.
 */
namespace Zennetia.SyraLor.Traffic
{
	using System;
	using System.Xml;
	using Zennetia.SyraLor;
	using System.Collections.Generic;
	using Zennetia.SyraLor.Routing;
	using NativeInterop;

	public class InrixPredictiveRealTimeTrafficSource : TMCTrafficBase,ITrafficSource
	{
		/// <summary>
		/// Fractions of the reference speed, indexed by color value, so colors must be 0 to 3;
		/// color 2 with a reference speed of 60 gives (int)(0.77*60) = 46.
		/// </summary>
		static double[] PRTV10Map = {0.155,0.465,0.77,0.96};
		public InrixPredictiveRealTimeTrafficSource(XmlReader trafficData, XmlReader dataDefinition)
		{
			String country,code,sregion,direction,referencespeed,nexthour;
			ulong starttime=0,endtime=0;
			Dictionary<TmcLocation,int> reference_speed_map = new Dictionary<TmcLocation, int>();

			while(dataDefinition.Read())
			{
				// Only TmcGroup elements whose second attribute equals "1" are kept; a later group
				// with an equal key overwrites an earlier one.
				if(dataDefinition.NodeType == XmlNodeType.Element && dataDefinition.Name.Equals("TmcGroup")
					&& dataDefinition.AttributeCount > 0 && dataDefinition.GetAttribute(1).Equals("1"))
				{
					code      = dataDefinition.GetAttribute("Code");
					country   = dataDefinition.GetAttribute("Country");
					sregion    = dataDefinition.GetAttribute("Region");
					direction = dataDefinition.GetAttribute("Direction");
					referencespeed = dataDefinition.GetAttribute("referenceSpeed");
	
					TmcLocation tmc = new TmcLocation(String.Empty,country,sregion,direction,code);

					reference_speed_map[tmc] = int.Parse(referencespeed);
				}
			}
			dataDefinition.Close();

			while(trafficData.Read())
			{
				if(trafficData.NodeType == XmlNodeType.Element)
				{
					if(trafficData.Name.Equals("Inrix"))
					{
						m_CreatedTime = DateTime.SpecifyKind(DateTime.Parse(trafficData.GetAttribute(3)),DateTimeKind.Utc);
						DateTime validtime = m_CreatedTime;
						int validoffset = 15;
						// The start is clamped to at most 15 minutes before now: created 10:00
						// with now 10:05 gives a start of 9:50, while created 9:00 keeps 9:00. The
						// end is always the created time plus 15 minutes.
						if(validtime > DateTime.UtcNow - TimeSpan.FromMinutes(validoffset)) validtime = DateTime.UtcNow - TimeSpan.FromMinutes(validoffset);
						starttime = (ulong)NativeRouting.ConvertRoutingTime(validtime);
						endtime   = (ulong)NativeRouting.ConvertRoutingTime(m_CreatedTime.AddMinutes(15));
					} 

					if(trafficData.Name.Equals("TMC") && trafficData.AttributeCount > 0)
					{
						code      = trafficData.GetAttribute("Code");
						sregion    = trafficData.GetAttribute("Region");
						direction = trafficData.GetAttribute("Direction");
						referencespeed = trafficData.GetAttribute("speed");

						// Regions up to 35 get country "1" and higher ones get "C". TMC elements
						// read before the element that sets the times use start and end times of
						// 0.
						country = int.Parse(sregion) <= 35 ? "1":"C";

						try
						{
							nexthour = trafficData.GetAttribute ("nextHourColors");
						}
						catch(Exception)
						{
							nexthour = String.Empty;
						}
						
						TmcLocation tmc = new TmcLocation(String.Empty,country,sregion,direction,code);
						uint packed_tmc = LinkIdToTMC.PackTMC(tmc.ToString ());
						NativeTrafficMethods.AddRealTimeEntry(native,starttime,endtime,packed_tmc,int.Parse(referencespeed));
					
						if(!String.IsNullOrEmpty(nexthour) && reference_speed_map.ContainsKey(tmc)){
							string[] colors = nexthour.Split(',');
							for(int i = 0;i< colors.Length;i++){
								int colorint = int.Parse(colors[i]);
								NativeTrafficMethods.AddRealTimeEntry(native,starttime + (15*60*((ulong)i+1)),endtime + (15*60*((ulong)i+1)),packed_tmc,(int)(PRTV10Map[colorint] * reference_speed_map[tmc])); 
							}
						}
					}
				}
			}
			trafficData.Close();
		}
	}
}

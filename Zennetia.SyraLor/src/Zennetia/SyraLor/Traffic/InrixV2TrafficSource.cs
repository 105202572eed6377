/*
 * Builds a traffic table from an XML feed holding road speeds and incidents. ParseXML walks the
 * document, sending RoadSpeedResults subtrees to EnumerateSpeeds and Incident elements to
 * EnumerateIncidents, and the two share a map keyed by incident id. Speeds for TMCs tied to an
 * incident are held in the map, and the incident later adds them with its own time window.
 */
namespace Zennetia.SyraLor.Traffic
{
	using System;
	using System.Xml;
	using Zennetia.SyraLor;
	using Zennetia.SyraLor.Internal;
	using System.Collections.Generic;
	using Zennetia.SyraLor.Routing;
	using NativeInterop;

	public class InrixV2TrafficSource : TMCTrafficBase
	{
	
		public InrixV2TrafficSource (XmlReader reader)
		{
			SyraLorLicense.RequireTraffic();
			
			ParseXML(reader);
		}

	
		private void ParseXML(XmlReader reader){
		
			SyraLorLicense.RequireTraffic();
		
			// Filled by EnumerateSpeeds and read by EnumerateIncidents, so an Incident element
			// only finds stored speeds if its RoadSpeedResults come earlier in the document.
			Dictionary<string,List<IncidentTmcEntry>> incidentMap = new Dictionary<string,List<IncidentTmcEntry>>();
			
			
			while (reader.Read()){	
	        	if (reader.NodeType == XmlNodeType.Element) {
		        	
    		    	if(reader.Name.Equals("Inrix")) {
			        	m_CreatedTime = DateTime.Parse(reader.GetAttribute("createdDate"));
		        	}
		        	
				   	if(reader.Name.Equals("RoadSpeedResults")){
				   		EnumerateSpeeds(reader.ReadSubtree(),incidentMap);
			   		}
					
					if(reader.Name.Equals("Incident")){
						EnumerateIncidents(reader,incidentMap);
					}
				}
			}
			
			reader.Close();
		}
		
		private void EnumerateSpeeds(XmlReader reader,Dictionary<string,List<IncidentTmcEntry>> incident_map){
			int speed = 0;
			
			// The subtree reader starts before its root, so this first Read lands on
			// RoadSpeedResults itself, whose timestamp starts a 25-minute window.
			reader.Read ();
			DateTime dateTime = DateTime.Parse(reader.GetAttribute("timestamp"));
			DateTime validTime = dateTime.AddMinutes(25);
			ulong starttime = (ulong)NativeRouting.ConvertRoutingTime(dateTime);
			ulong endtime = (ulong)NativeRouting.ConvertRoutingTime(validTime);
			
		while(reader.Read())
		{
				// Reset on every node, so a TMC without a speed attribute is recorded with 1.
				speed = 1;
				if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals ("TMC")) {
	        		
	        		TmcLocation code = TmcLocation.Parse(reader.GetAttribute("code"));
		 
		    		if(reader.GetAttribute("speed")!=null)
				        speed   = int.Parse (reader.GetAttribute("speed"));
		    		
		    		// A TMC with an Incident child is stored under that incident's id instead of
		    		// being added now; repeated ids append to the same list.
		    		if(reader.ReadToDescendant("Incident")){
				    	string id = reader.GetAttribute("id");
		    			if(!incident_map.ContainsKey(id))
		    				incident_map[id] = new List<IncidentTmcEntry>();
		    		
				    	incident_map[id].Add(new IncidentTmcEntry(id,code,speed));
		    			
		    		}else{
						NativeTrafficMethods.AddRealTimeEntry(native,starttime,endtime,LinkIdToTMC.PackTMC(code.ToString ()),speed);
		    		}	    		

				}
			}
		}
		private void EnumerateIncidents(XmlReader reader,Dictionary<string,List<IncidentTmcEntry>> incidentMap){
			
			string id = reader.GetAttribute("id");
			DateTime from = DateTime.Parse(reader.GetAttribute("startTime"));
			DateTime to = DateTime.Parse(reader.GetAttribute("endTime"));
			
			ulong starttime = (ulong)NativeRouting.ConvertRoutingTime (from);
			ulong endtime = (ulong)NativeRouting.ConvertRoutingTime(to);
			
			int speed = 0;
			
			if(reader.ReadToDescendant("TMC")) {
				do{
					// A TMC that matches no stored entry keeps speed 1; the first stored entry
					// whose TMC string matches wins.
					speed = 1;
					
					TmcLocation code = TmcLocation.Parse(reader.GetAttribute("code"));
					if(incidentMap.ContainsKey(id)){
						foreach(IncidentTmcEntry incident in incidentMap[id]){
							if(incident.Tmc.ToString().Equals(code.ToString())){
								speed = incident.Speed;
								break;
							}
						}
					}
					NativeTrafficMethods.AddRealTimeEntry(native,starttime,endtime,LinkIdToTMC.PackTMC(code.ToString ()),speed);												
					
				}while(reader.ReadToNextSibling("TMC"));			
			}
		}
		
		/// <summary>
		/// Holds a TMC's speed from the road speed results until its incident is parsed.
		/// </summary>
		class IncidentTmcEntry{
			private string id;
			private TmcLocation code;
			private int speed;
			
			public IncidentTmcEntry(string id,TmcLocation code, int speed){
				this.id = id;
				this.code = code;
				this.speed = speed;
			}
			
			public string IncidentId{
				get{ return id; }
			}

			public TmcLocation Tmc{
				get{ return code; }
			}

			public int Speed{
				get{ return speed; }
			}
			
		}
	}
}

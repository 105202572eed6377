/*
 * Builds a RoadNetwork from OpenStreetMap XML, which is either loaded from a file or downloaded
 * for a bounding box, and hands the result to GraphCreated subscribers. Both public Import
 * overloads load the XML and wrap stored intersections as IntersectionProxy objects. They then
 * call the private Import, which builds edges through GraphBuilder, using a single
 * LogisticObjectFactory as node, edge and intersection factory. Messages and progress are reported
 * through the Verbose base members as it runs. The finished graph is not returned; it is published
 * only through the event.
 */
using zalnetec.awm.Transport.Intersections;
using zalnetec.awm.Transport.RoadNetworks.Creation.Interfaces;
using zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps;
using Zalnetec.Library.Controllers;
using Ionic.Zlib;
using log4net;
using log4net.Appender;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.RoadNetworks.Creation
{
    public class ArtificalRoadNetworkImporter : Verbose
    {
        /// <summary>
        /// Source of the existing intersections, and passed to the factory, which creates new
        /// intersections through an IntersectionController over it.
        /// </summary>
        private ResourceManager resources;

        public ArtificalRoadNetworkImporter(ResourceManager resources)
            : base(false)
        {
            this.resources = resources;
		}

		public delegate void GraphCreatedEventHandler(RoadNetwork graph);
		public event GraphCreatedEventHandler GraphCreated;

		/// <summary>
		/// With no subscribers the built graph is simply dropped, since Import keeps no reference
		/// to it.
		/// </summary>
		protected void FireGraphCreated(RoadNetwork graph)
		{
			if (this.GraphCreated != null)
				this.GraphCreated(graph);
        }

        /// <summary>
        /// Saves the downloaded XML without building a graph; the corner coordinates are passed in
        /// the same order as in the bounding-box Import.
        /// </summary>
        public void DownloadOSMData(BoundingBox bounds, string filename)
        {
            var requester = new OpenStreetMaps.OSMRequester();
            var doc = requester.DownloadOSMXmlFile(bounds.TopLeft.y, bounds.BottomRight.y, bounds.TopLeft.x, bounds.BottomRight.x);
            doc.Save(filename);
        }

        public void Import(string name, string file, double intersectionDistance, double minimumNodeDistance, int artificialReverseEdgeShift)
        {
            OnMessageAnnounced("Öffnen der OSM Rohdaten");
            OnProgressChanged(20);
            
            XmlDocument doc = new XmlDocument();
            doc.Load(file);

            List<IIntersection> intersections = new List<IIntersection>();
            // Every stored intersection is offered for matching, whatever area the file covers.
            foreach (var item in this.resources.GetAll<Intersection>())
            {
                intersections.Add(new IntersectionProxy(item));
            }
            Import(name, doc, intersections, intersectionDistance, minimumNodeDistance, artificialReverseEdgeShift);
        }

        public void Import(string name, BoundingBox bounds, double intersectionDistance, double minimumNodeDistance, int artificialReverseEdgeShift)
        {
            OnMessageAnnounced("Herunterladen der OSM Rohdaten");
            OnProgressChanged(20);
            var requester = new OpenStreetMaps.OSMRequester();
            XmlDocument doc = requester.DownloadOSMXmlFile(bounds.TopLeft.y, bounds.BottomRight.y, bounds.TopLeft.x, bounds.BottomRight.x);
            OnMessageAnnounced("Suche Kreuzungen in der ausgewählten Region");
            OnProgressChanged(10);
            List<IIntersection> intersections = new List<IIntersection>();
            // Unlike the file import, only intersections inside the requested bounds are offered
            // for matching.
            foreach (var item in this.resources.GetIntersections(bounds))
            {
                intersections.Add(new IntersectionProxy(item));
            }
            Import(name, doc, intersections, intersectionDistance, minimumNodeDistance, artificialReverseEdgeShift);
        }

        private void Import(string name, XmlDocument osmData, IReadOnlyCollection<IIntersection> existingIntersections, double intersectionDistance, double minimumNodeDistance, int artificialReverseEdgeShift)
        {
            // The one factory instance serves as node, edge and intersection factory, so every
            // edge GraphBuilder returns is an EdgeProxy, which the loop below relies on.
            LogisticObjectFactory factory = new LogisticObjectFactory(this.resources, intersectionDistance, artificialReverseEdgeShift);
            IPositionalRequestHandler requestHandler = new PositionalRequestHandler();
            GraphBuilder graphBuilder = new GraphBuilder(factory, factory, factory, requestHandler);
            OnMessageAnnounced("Erstelle Streckenabschnitte");
            OnProgressChanged(40);
            // Create graph
            IList<IEdge> edges = graphBuilder.CreateGraph(osmData, intersectionDistance, minimumNodeDistance, existingIntersections);
            RoadNetwork graph = new RoadNetwork();
            graph.Name = name;
            OnMessageAnnounced("Erstelle Graph");
            OnProgressChanged(60);

            // The cast to EdgeProxy requires every edge to come from the factory. Reverse arcs
            // linked through EdgeProxy.Reverse are added too, and Contains stops a second add when
            // both directions appear in the list.
            foreach (EdgeProxy edge in edges)
            {
                Arc arc = edge.Edge;
                graph.Add(arc);
                if (arc.Reverse != null && !graph.Contains(arc.Reverse))
                    graph.Add(arc.Reverse);
            }
            OnProgressChanged(100);
            OnFinished("Graph wurde erstellt");
            this.FireGraphCreated(graph);
        }
    }
}

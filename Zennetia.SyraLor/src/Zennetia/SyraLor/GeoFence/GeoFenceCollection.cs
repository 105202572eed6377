using System;
using System.Collections;
using System.Drawing;
using Zennetia.SyraLor.Exceptions;

namespace Zennetia.SyraLor.GeoFence
{
	/// <summary>A collection for GeoFences. Intended to encapsulate and abstract the notion of a collection of GeoFences.</summary>
	public class GeoFenceCollection : ArrayList, IMapRenderer, IGeoFence {
		
		/// <summary>
		/// These hold the last pen and brush pushed to members; they start null and are never
		/// applied to fences added later.
		/// </summary>
		private Pen _pen;
		private Brush _brush;
		
		/// <summary>Initialises a new instance of GeoFenceCollection</summary>
		public GeoFenceCollection() : base() {
			Zennetia.SyraLor.Internal.SyraLorLicense.RequireGeofences();
		}
		
		/// <summary>Controls the pen used for rendering the GeoFence</summary>
		public Pen RenderPen {
			get {
				return _pen;
			}
			set {
				// Setting a pen or brush overwrites the one on every fence held now, including
				// nested collections, which pass it on down.
				foreach(IGeoFence fence in this) {
					fence.RenderPen = value;
				}
				_pen = value;
			}
		}
		
		/// <summary>Controls the brush used for rendering the GeoFence</summary>
		public Brush RenderBrush {
			get {
				return _brush;
			}
			set {
				foreach(IGeoFence fence in this) {
					fence.RenderBrush = value;
				}
				_brush = value;
			}
		}
		
		/// <summary>Gets the required rendermodes to display this object correctly</summary>
		public RenderMode RequiredRendermodes {
			get {
				return RenderMode.PreLabelling;
			}
		}
		
		/// <summary>Renders the geofence collection</summary>
		/// <param name="graphics">Graphics object to draw on to</param>
		/// <param name="rc">Rendercontext, used to determine parameters about the rendering surface</param>
		public void Render(Graphics graphics, RenderContext rc) {
			// Members that cannot render are skipped, so a fence with no drawing still counts in
			// the look-ups.
			foreach(object fence in this) {
				if(fence is IMapRenderer) {
					((IMapRenderer)fence).Render(graphics, rc);
				}
			}
		}
		
		public void MembersUpdated() {
		}
		
		/// <summary>Adds an IGeoFence to the GeoFenceCollection</summary>
		/// <param name="value">A class that implemenst IGeoFence</param>
		/// <exception cref="ObjectDoesNotDeriveCorrectInterfaceException">Throws if the object does not implement IGeoFence.</exception>
		/// <returns>Number of elements within the list.</returns>
		public override int Add(object value) {
			// Rejecting other types here keeps the IGeoFence casts in the foreach loops below from
			// failing.
			if(!(value is IGeoFence)) {
				throw new ObjectDoesNotDeriveCorrectInterfaceException("Can only add classes that support IGeoFence");
			}
			return base.Add(value);
		}
		
		/// <summary>Retrieves IGeoFences that contain the LatLon point</summary>
		/// <param name="point">The point to verify containment with</param>
		/// <returns>IGeoFence array containing matches</returns>
		public IGeoFence[] LookUp(LatLon point) {
			ArrayList matchingObjects = new ArrayList();
			
			// Every fence that contains the point is returned, in insertion order; the result is
			// an empty array when none match.
			foreach(IGeoFence fence in this) {
				if(fence.Contains(point)) {
					matchingObjects.Add(fence);
				}
			}
			
			IGeoFence[] returnObjects = new IGeoFence[matchingObjects.Count];
			matchingObjects.CopyTo(returnObjects);
			return returnObjects;
		}
		
		/// <summary>Retrieves IGeoFences that have a bounding box that intersects with the supplied bounding box</summary>
		/// <param name="box">The bounding box as a reference point</param>
		/// <returns>IGeoFence array containing matches</returns>
		public IGeoFence[] LookUp(BoundingBox box) {
			ArrayList matchingObjects = new ArrayList();
			
			foreach(IGeoFence fence in this) {
				if(box.Intersects(fence.BoundingBox)) {
					matchingObjects.Add(fence);
				}
			}
			
			IGeoFence[] returnObjects = new IGeoFence[matchingObjects.Count];
			matchingObjects.CopyTo(returnObjects);
			return returnObjects;
		}
		
		/// <summary>
		/// Determines whether a given latitude longitude falls inside a set of geo-fences.
		/// If the point lies within any of the fences, true is returned, otherwise false
		/// is returned.
		/// </summary>
		/// <param name="point">The point to check</param>
		/// <returns>True if the point is contained in any fence, otherwise False</returns>
		public bool Contains(LatLon point) {
			// Stops at the first match; an empty collection contains nothing.
			foreach(IGeoFence fence in this) {
				if(fence.Contains(point)) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>The bounding box used to represent this geofence</summary>
		public BoundingBox BoundingBox {
			get {
				// An empty collection yields a default-constructed box.
				BoundingBox totalBoundingBox = new BoundingBox();
				foreach(IGeoFence fence in this) {
					totalBoundingBox.Add(fence.BoundingBox);
				}
				return totalBoundingBox;
			}
		}
	}
}

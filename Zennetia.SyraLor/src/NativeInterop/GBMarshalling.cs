/*
 * Wraps pointers to native label records so managed code can read and overwrite each label's name,
 * screen points and map coordinates. LabelAdapter reads the type tag from a label-info record and
 * picks one of three IRouteDataSource wrappers, then forwards its Name, Points and LatLons
 * properties to that wrapper. Line and point labels hold counted arrays reached through further
 * pointers, while a poly label holds one point and one packed 64-bit location. Reads and writes go
 * straight to native memory, so the pointers must stay valid while a wrapper is used.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Mapping;

namespace NativeInterop
{
	#region Native Label Helpers

	interface IRouteDataSource
	{
		string GetName();
		List<NativePoint> GetPoints();
		List<LatLon> GetLocations();
		void SetPoints(List<NativePoint> points);
		void SetLocations(List<LatLon> latlonPoints);
	}

	/// <summary>
	/// Points and lat/lons live in separate native arrays whose num_points fields give their
	/// lengths.
	/// </summary>
	unsafe class LineLabel : IRouteDataSource
	{
		GBMarshalHelper.NativeLineLabel* mNative;
		public LineLabel(GBMarshalHelper.NativeLineLabel* native)
		{
			mNative = native;
		}
		public unsafe List<NativePoint> GetPoints()
		{
			var returnPoints = new List<NativePoint>();
			// Elements are copied out, so edits to the returned list reach native memory only
			// through SetPoints.
			for (int i = 0; i < (*(mNative->points)).num_points; i++)
				returnPoints.Add((*(mNative->points)).points[i]);
			return returnPoints;
		}
		public unsafe void SetPoints(List<NativePoint> points)
		{
			// Overwrites X and Y in place for the first points.Count entries and leaves num_points
			// unchanged, so a shorter list keeps the trailing native points.
			for (int i = 0; i < points.Count; i++) {
				(*(mNative->points)).points[i].X = points[i].X;
				(*(mNative->points)).points[i].Y = points[i].Y;
			}
		}
		public unsafe void SetLocations(List<LatLon> latlonPoints)
		{
			// The flag is set so that GetLocations returns the written coordinates instead of
			// null.
			mNative->hasMapLocation = true;
			for (int i = 0; i < latlonPoints.Count; i++) {
				(*(mNative->latLonPoints)).points[i].x = latlonPoints[i].x;
				(*(mNative->latLonPoints)).points[i].y = latlonPoints[i].y;
			}
		}
		public unsafe string GetName()
		{
			return StringUtil.ReadGBString((*(mNative)).name);
		}
		public unsafe List<LatLon> GetLocations()
		{
			// Null, rather than an empty list, means the label has no map location.
			if (!mNative->hasMapLocation)
				return null;
			var returnPoints = new List<LatLon>();
			for (int i = 0; i < (mNative->latLonPoints->num_points); i++)
				returnPoints.Add((*(mNative->latLonPoints)).points[i]);
			return returnPoints;
		}
		public unsafe GBMarshalHelper.NativeLineLabel* GetNativeLabel(IntPtr noNeed)
		{
			return mNative;
		}
	}

	unsafe class PointLabel : IRouteDataSource
	{
		GBMarshalHelper.NativePointLabel* mNative;
		public PointLabel(GBMarshalHelper.NativePointLabel* native)
		{
			mNative = native;
		}
		public unsafe GBMarshalHelper.NativePointLabel* GetNativeLabel(IntPtr noNeed)
		{
			return mNative;
		}
		public unsafe void SetPoints(List<NativePoint> points)
		{
			for (int i = 0; i < points.Count; i++) {
				(*(mNative->points)).points[i].X = points[i].X;
				(*(mNative->points)).points[i].Y = points[i].Y;
			}
		}
		public unsafe void SetLocations(List<LatLon> latlonPoints)
		{
			mNative->hasMapLocation = true;
			for (int i = 0; i < latlonPoints.Count; i++) {
				(*(mNative->latLonPoints)).points[i].x = latlonPoints[i].x;
				(*(mNative->latLonPoints)).points[i].y = latlonPoints[i].y;
			}
		}
		public unsafe string GetName()
		{
			return StringUtil.ReadGBString((*(mNative)).name);
		}
		public unsafe List<NativePoint> GetPoints()
		{
			var returnPoints = new List<NativePoint>();
			for (int i = 0; i < (*(mNative->points)).num_points; i++)
				returnPoints.Add((*(mNative->points)).points[i]);
			return returnPoints;
		}
		public unsafe List<LatLon> GetLocations()
		{
			if (!mNative->hasMapLocation)
				return null;
			var returnPoints = new List<LatLon>();
			for (int i = 0; i < (long)(*(mNative->latLonPoints)).num_points; i++)
				returnPoints.Add((*(mNative->latLonPoints)).points[i]);
			return returnPoints;
		}
	}
	/// <summary>
	/// A polygon label carries one screen point in loc and one map location in ll_loc.
	/// </summary>
	unsafe class PolyLabel : IRouteDataSource
	{
		GBMarshalHelper.NativePolyLabel* mNative;
		public PolyLabel(GBMarshalHelper.NativePolyLabel* native)
		{
			mNative = native;
		}
		public unsafe GBMarshalHelper.NativePolyLabel* GetNativeLabel(IntPtr noNeed)
		{
			return mNative;
		}
		public unsafe void SetPoints(List<NativePoint> points)
		{
			// Only the first element is stored, and a list of two or more throws before anything
			// is written.
			if (points.Count > 1)
				throw new ArgumentOutOfRangeException("A polygon label can only have one point.");
			mNative->loc.X = points[0].X;
			mNative->loc.Y = points[0].Y;
		}
		public unsafe void SetLocations(List<LatLon> latlonPoints)
		{
			if (latlonPoints.Count > 1)
				throw new ArgumentOutOfRangeException("A polygon label can only have one latlon location.");
			mNative->hasLatLons = true;
			// The location is stored in packed 64-bit form, and GetLocations unpacks it again
			// through the LatLon constructor.
			mNative->ll_loc = latlonPoints[0].AsInt64;
		}
		public unsafe string GetName()
		{
			// The name is looked up by string id rather than read from a stored string: a
			// gb_string that carries only the label's id is resolved by StringUtil.
			return StringUtil.GBStringToString(
				new GBMarshalHelper.gb_string {
					stringId = (*(mNative)).id
				}
			);
		}
		public unsafe List<NativePoint> GetPoints()
		{
			return new List<NativePoint> { mNative->loc };
		}

		public unsafe List<LatLon> GetLocations()
		{
			if (!mNative->hasLatLons)
				return null;
			return new List<LatLon> { new LatLon(mNative->ll_loc) };
		}
	}

	/// <summary>
	/// The wrapper is chosen once, in the constructor, from the type tag read at that moment.
	/// </summary>
	unsafe class LabelAdapter
	{
		LabelType mLabelType;
		IRouteDataSource mHelper;
		GBMarshalHelper.NativeLabelInfo* mNative;
		public unsafe LabelAdapter(GBMarshalHelper.NativeLabelInfo* native)
		{
			mNative = native;
			mLabelType = native->labelType;
			switch (mLabelType) {
				case LabelType.Poly:
					mHelper = new PolyLabel(native->polyLabel);
					break;
				case LabelType.Line:
					mHelper = new LineLabel(native->lineLabel);
					break;
				case LabelType.Point:
					mHelper = new PointLabel(native->pointLabel);
					break;
				default:
					// Any tag other than Poly, Line or Point stops construction, so a built
					// adapter always has a wrapper.
					throw new Exception("UnexpectedLabelType");
			}
		}
		public unsafe GBMarshalHelper.NativeLabelInfo* GetNativeLabel(IntPtr ptrToPointer)
		{
			return mNative;
		}
		public string Name {
			get { return mHelper.GetName(); }
		}

		public List<NativePoint> Points {
			get { return mHelper.GetPoints(); }
			set { mHelper.SetPoints(value); }
		}

		/// <summary>
		/// Setting marks the native label as having a map location, and getting returns null when
		/// none is stored.
		/// </summary>
		public List<LatLon> LatLons {
			get { return mHelper.GetLocations(); }
			set { mHelper.SetLocations(value); }
		}
	}
	#endregion
}

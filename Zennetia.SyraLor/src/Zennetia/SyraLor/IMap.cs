namespace Zennetia.SyraLor
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    
    /// <summary>
    ///<para>A map that can be drawn, zoomed, rotated and panned, and that converts between
    ///    screen coordinates and LatLons.</para>
    ///</summary>
    /// <seealso cref="T:Zennetia.SyraLor.IMapRenderer" />
    /// <seealso cref="T:Zennetia.SyraLor.MapControl" />
    public interface IMap
    {
        
        /// <summary>
        ///<para>The perspective to be used when drawing the maps.</para>
        ///</summary>
        MapPerspective Perspective {
            // Changing the perspective affects how later calls to GetMap draw the map.
            get;
            set;
        }
        
        /// <summary>
        ///Synchronsiously draws and returns an image of the map as it was set up at the
        ///time the method was called.
        ///</summary>
        /// <sample>IMap-GetMapBitmap.cs</sample>
        System.Drawing.Image GetMap();
        
        /// <summary>
        ///Attempts to draw the map additionally providing asynchronous rendering
        ///and returning false if it is already busy. A Graphic must be passed into the
        ///output parameter since the delegate only receives this function's return value
        /// null is still a valid value for Graphic&amp; however.
        ///</summary>
        /// <sample>mapping-4-1.cs</sample>
        System.Drawing.Image GetMap(bool isAsync, MapProgress progressDelegate, out bool done);
        
        /// <summary>
        ///Determines whether the map is busy rendering data specified using this syntax.
        ///<code>
        /// if(!map.Busy){
        ///        map.Assets = user.Vehicles;
        ///        imageHolder.Image = map.GetMap();
        /// }
        ///</code>
        ///</summary>
        /// <returns>
        ///Returns bool isBusy determining whether the map is busy rendering.
        ///</returns>
        /// <sample>mapping-4-1.cs</sample>
        bool Busy {
            // Check Busy before changing map state, since an asynchronous render may be running.
            get;
        }
        
        /// <summary>
        ///<para>Cancel the asynchronous GetMap and PanMap calls.</para>
        ///</summary>
        /// <sample>mapping-4-1.cs</sample>
        void CancelAsync();
        
        /// <summary>
        ///Converts the latitude and longitude to map x and y coords, x and y are output parameters.
        ///Parameters: 
        /// x - the x-coordinate which is output as an x position in pixels left or right along the map
        /// y - the y-coordinate which is output as a y position in pixels up or down along the map
        /// loc - the map location or object which is to be convertted into x,y coordinates
        ///</summary>
        void LatLontoXY(out int x, out int y, LatLon loc);
        
        /// <summary>
        ///Converts the map x and y coordinates to latitude and longitude
        ///</summary>
        /// <returns>A LatLon coordinates equating to the provided x and y coordinates</returns>
        /// <sample>mapping-5-2.cs</sample>
        LatLon XYtoLatLon(int x, int y);
        
        /// <summary>
        ///Convert the XY pixel coordinates specified to LatLons and then retun fit bounds around them
        ///</summary>
        /// <sample>mapping-4-1.cs</sample>
        BoundingBox XYtoBoundingBox(int x1, int y1, int x2, int y2);
        
        /// <summary>
        ///<para>Returns a bounding box for the latlon's currently visible within the control.
        ///    This differs from the MapBoundary in that it only reflects what LatLons are currently
        ///    visible on screen.</para>
        ///</summary>
        BoundingBox GetBoundingBox();
        
        /// <summary>
        ///Gets/Sets The rotation of the map in degrees. EG. West would be 270.00 or -90.00
        ///</summary>
        double Heading {
            // Degrees, with negatives allowed; for example 270.00 and -90.00 both mean west.
            get;
            set;
        }
        
        /// <summary>
        ///<para>Includes road labels on the map.</para>
        ///</summary>
        bool RenderLabels {
            get;
            set;
        }
        
        /// <summary>
        ///Specifies the Center position on the map.
        ///</summary>
        LatLon Center {
            // The latitude and longitude at the middle of the rendered map.
            get;
            set;
        }
        
        /// <summary>
        ///Specifies the Size of the map.
        ///</summary>
        System.Drawing.Size Size {
            // The pixel size of the rendered image; XY conversions are made relative to it.
            get;
            set;
        }
        
        /// <summary>
        ///indicates whether the map boundary relies on Projections files or actually has its own map where it can transfer between maps.
        ///</summary>
        bool Projected {
            get;
            set;
        }
        
        /// <summary>
        ///A function which allows the user to check if a LatLon is visible on the
        ///current map control.
        ///</summary>
        /// <param name="aPoint">The LatLon point to ask the current control if it is visible </param>
        /// <returns>True if LatLon is visible, otherwise False</returns>
        /// <sample>PointGeoFence.cs</sample>
        bool Contains(LatLon aPoint);
        
        /// <summary>
        ///<para>Centers and zooms the map to a bounding box.</para>
        ///</summary>
        /// <param name="abox">The area to center and zoom the map to.</param>
        /// <param name="buffer">the additional percentage amount around the bbox to include on the map</param>
        /// <sample>mapping-4-1.cs</sample>
        void ZoomToBoundingBox(BoundingBox abox, int buffer);
        
        /// <summary>
        ///<para>Centers and zooms the map to a bounding box.</para>
        ///</summary>
        /// <param name="abox">The area to center and zoom the map to.</param>
        /// <sample>mapping-4-1.cs</sample>
        void ZoomToBoundingBox(BoundingBox abox, MapBuffer buffer);
        
        /// <summary>
        ///Specifies the Zoom level of the map.
        ///</summary>
        double Zoom {
            // Expected to stay between MinZoom and MaxZoom.
            get;
            set;
        }
        
        /// <summary>
        ///<para>Returns the size of the map pixel in miles.</para>
        ///</summary>
        double PixelSizeMiles {
            // Depends on Zoom, so it changes whenever the zoom changes.
            get;
        }
        
        /// <summary>
        ///<para>Returns the size of the map pixel in meters.</para>
        ///</summary>
        double PixelSizeMeters {
            get;
        }
        
        /// <summary>
        ///<para>Returns the size of the map as a percentage scaled to the display rez of the physical display running the app.</para>
        ///</summary>
        int DisplayScale {
            // A percentage, so 100 means the display is not scaled.
            get;
        }
        
        /// <summary>
        ///<para>Returns [map width in miles] * [display scale %]</para>
        ///</summary>
        double MapScale {
            // Example: a map 2 miles wide at a display scale of 150 gives 300.
            get;
        }
        
        /// <summary>
        ///This method allows you to pass in an IMap implementation specific property
        ///IMapControl implementations can be passed a StreetMapper.
        ///</summary>
        /// <param name="name">The name of the property eg. StreetMapper</param>
        /// <param name="prop_value">The property object eg. a StreetMapper instance</param>
        /// <returns>returns true if the property was set</returns>
        bool SetProperty(string name, object prop_value);
        
        /// <summary>
        ///<para>This IMapRenderer controls the Rendering of the map.</para>
        ///</summary>
        IMapRenderer Renderer {
            // The renderer does the drawing that GetMap returns.
            get;
            set;
        }
        
        /// <summary>
        ///<para>Draws an aerial image on the map.</para>
        ///</summary>
        bool Satellite {
            get;
            set;
        }
        
        /// <summary>
        ///<para>Specifies the layer for aerial image if one was set.</para>
        ///</summary>
        string SatelliteLayerName {
            // Only applies when Satellite is true.
            get;
            set;
        }
        
        /// <summary>
        ///Specifies whether the map is drawn in a high quality setting with
        ///anti-aliasing or low quality.
        ///</summary>
        MapQuality MapQuality {
            // The high setting draws with anti-aliasing.
            get;
            set;
        }
        
        /// <summary>
        ///Specifies the MapStyle of the map.
        ///</summary>
        MapStyle Style {
            get;
            set;
        }
        
        /// <summary>
        ///Specify the MapStyle name of the map.
        ///</summary>
        string StyleName {
            // Selects a style by name, as an alternative to setting Style directly.
            get;
            set;
        }
        
        /// <summary>
        ///Minimum Zoom level for Map Control
        ///</summary>
        double MinZoom {
            // Lower bound for Zoom.
            get;
            set;
        }
        
        /// <summary>
        ///Maximum Zoom level for Map Control
        ///</summary>
        double MaxZoom {
            // Upper bound for Zoom.
            get;
            set;
        }
    }
}

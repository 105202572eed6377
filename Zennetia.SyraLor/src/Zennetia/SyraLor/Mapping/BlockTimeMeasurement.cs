/*
 * Declares the rendering stages and the managed mirrors of native mapper and timing structures.
 * RenderingStage numbers the stages 0 to 12, and each NativeBlockTimeMeasurement tags its query,
 * filter and render times with one of them. NativeMapper and NativeVectorMapper share dimensions,
 * a VM interface and VM, an allocator, render parameters, perspective lines, a used flag and a
 * clip border. Only the raster one holds device-context, bitmap and label pointers, and only the
 * vector one holds a vector tile.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Mapping
{
    /// <summary>
    /// Represents a Rendering Stage.
    /// </summary>
    [MakeNativeEnum("renderingStage.h", "RenderingStage", "Render")]
    public enum RenderingStage
    {
        Unknown = 0,
        Polygons = 1,
        Streets = 2,
        Lines = 3,
        Points = 4,
        CustomPolygons = 5,
        CustomPoints = 6,
        CustomLines = 7,
        Prelabelling = 8,
        Labels = 9,
        Postlabelling = 10,
        AuxiliaryLayers = 11,
        FlattenOverlays = 12,
    }    
    /// <summary>
    /// Three label geometries, point, line and polygon, numbered 0 to 2.
    /// </summary>
    [MakeNativeEnum("LabelType.h", "label_type", "LABELTYPE_")]
    internal enum LabelType
    {
        Point = 0,
        Line = 1,
        Poly = 2
    }
    /// <summary>
    /// Fields follow the order of native gbmap_t. Reordering or retyping any field would shift the
    /// offset of every field after it.
    /// </summary>
    [MakeNativeStruct("mapper_gen.h","gbmap_t")]
    internal struct NativeMapper
    {
        public int width;
        public int height;
        [CustomNativeType("HDC")]
        public IntPtr offdc;
        [CustomNativeType("HBITMAP")]
        public IntPtr bmp;
        [CustomNativeType("void*")]
        public IntPtr offbits;
        [CustomNativeType("MapFeature*")]
        public IntPtr labels;
        [CustomNativeType("map_arrow_t*")]
        public IntPtr arrows;
        [CustomNativeType("Mask*")]
        public IntPtr mask;
        [CustomNativeType("Mask*")]
        public IntPtr overlay;
        [CustomNativeType("RasterVMInterface*")]
        public IntPtr vmInt;
        [CustomNativeType("MdlVm*")]
        public IntPtr m_vm;
        [CustomNativeType("HGDIOBJ")]
        public IntPtr old;
        
        public int engine;
        [CustomNativeType("Allocator*")]
        public IntPtr allocator;
        [CustomNativeType("RenderParams*")]
        public IntPtr renderParameters;
        public int perspectiveLines;
        [CustomNativeType("bool")]
        public bool isUsed;
        public int clipBorderPixels;
        [CustomNativeType("bool")]
        public bool isTileMapper;
        /// <summary>
        /// Points to another gbmap_t, so auxiliary mappers can be chained off this one.
        /// </summary>
        [CustomNativeType("gbmap_t*")]
        public IntPtr m_NextAuxiliaryMapper;
    }
	
    /// <summary>
    /// Follows the same ordering rule against gbvectormap_t. It has extent and extentBuffer where
    /// the raster mapper has device-context and bitmap handles.
    /// </summary>
    [MakeNativeStruct("vector_mapper_gen.h","gbvectormap_t")]
    internal struct NativeVectorMapper
    {
        public int width;
        public int height;
        public int extent;
        public int extentBuffer;
        [CustomNativeType("mapping::vector::VectorVMInterface*")]
        public IntPtr vmInt;
        [CustomNativeType("MdlVm*")]
        public IntPtr m_vm;
        [CustomNativeType("Allocator*")]
        public IntPtr allocator;
        [CustomNativeType("RenderParams*")]
        public IntPtr renderParameters;
        public int perspectiveLines;
        [CustomNativeType("bool")]
        public bool isUsed;
        public int clipBorderPixels;
        [CustomNativeType("vector_tile::Tile*")]
        public IntPtr vectorTile;
    }

    /// <summary>
    /// Time measurement of a rendering stage.
    /// </summary>
    [MakeNativeStruct("blockTimeMeasurement.h", "BlockTimeMeasurement")]
    internal struct NativeBlockTimeMeasurement
    {
        /// <summary>
        /// CustomNativeName ties each field to its native name, such as lineno for LineNo.
        /// </summary>
        [CustomNativeName("stage")]
        internal RenderingStage Stage;

        [CustomNativeName("lineno")]
        internal int LineNo;

        [CustomNativeName("queryTime")]
        internal uint QueryTime;

        [CustomNativeName("filterTime")]
        internal uint FilterTime;

        [CustomNativeName("renderTime")]
        internal uint RenderTime;

        /// <summary>
        /// Raw native pointer to the next BlockTimeMeasurement, so the records form a linked list
        /// outside managed memory.
        /// </summary>
        [CustomNativeName("next")]
        [CustomNativeType("BlockTimeMeasurement*")]
        internal IntPtr Next;
    }

}

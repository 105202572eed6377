/*
 * Groups map and label engine choices, each with its own feature flags, plus a pixel format, and
 * tests those flags.
 */
using System.Drawing.Imaging;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Traffic;

namespace NativeInterop
{
    // Internal class created to aid in the passing of decent sets of render properties
    // and allow them to be treated as a group.
    internal class RenderOptions
    {
        /// <summary>
        /// Only the constructor assigns these values, so an instance keeps them as given.
        /// </summary>
        internal RenderOptions(Choice mapEngine, FeatureFlags mapFlags,
                                            Choice labelEngine, FeatureFlags labelFlags,
                                            PixelFormat pixelFormat)
        {
            MapEngine = mapEngine;
            MapFlags = mapFlags;
            LabelEngine = labelEngine;
            LabelFlags = labelFlags;
            PixelFormat = pixelFormat;
        }

        internal Choice MapEngine { get; private set; }

        internal FeatureFlags MapFlags { get; private set; }

        internal Choice LabelEngine { get; private set; }

        internal FeatureFlags LabelFlags { get; private set; }

        internal PixelFormat PixelFormat { get; private set; }

        /// <summary>
        /// True when any bit of flag is also set in LabelFlags, so a combined flag needs just one
        /// matching bit, and a zero flag gives false.
        /// </summary>
        internal bool HasLabelFlag(FeatureFlags flag)
        {
            return (LabelFlags & flag) != 0;
        }

        /// <summary>
        /// Same any-bit test, made against MapFlags.
        /// </summary>
        internal bool HasMapFlag(FeatureFlags flag)
        {
            return (MapFlags & flag) != 0;
        }
    }

}

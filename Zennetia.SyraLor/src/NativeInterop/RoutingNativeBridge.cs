/*
 * Static helpers around native routing entry points: sending a list of custom access keys,
 * querying link details, counting street links in a rectangle, and a free list of pool entries.
 * For access keys, the uint values are copied into an HGlobal block of 4-byte slots. A stack
 * struct points to that block, and the block is freed in a finally clause once the native call
 * returns. The pool's head and counter are static state shared by all threads, so every change to
 * them happens under poolLock.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Internal;


namespace NativeInterop
{
    internal class RoutingNativeBridge
    {
        /// <summary>
        /// Head of a singly linked free list; entryCount counts entries ever created by RentEntry,
        /// not the ones currently free.
        /// </summary>
        private static PoolEntry freeEntries;
        private static int entryCount;
        private static object poolLock = new object();

        /// <summary>
        /// Sequential layout keeps the fields in declared order for native code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 38)]
        private struct NativeRouteRequest
        {
            /// <summary>
            /// Query extents.
            /// </summary>
            public Rectangle Bounds;

            public FeatureInfo Feature;

            public ushort Flags;
            public uint StartIndex;
            public uint EndIndex;
            public uint Length2;
        }

        private class PoolEntry
        {
            public PoolEntry Next;
            /// <summary>
            /// Starts at zero; ReturnEntry stores the request pointer here.
            /// </summary>
            public IntPtr Handle = new IntPtr(0);
        }

        [MakeNativeStruct("CustomRoutingAccessKeyList_gen.h", "CustomRoutingAccessKeyList")]
        public struct CustomRoutingAccessKeyList
        {
            /// <summary>
            /// Points to Length consecutive 32-bit keys.
            /// </summary>
            [CustomNativeType("const uint32*")]
            public IntPtr AccessKeys;
            public int Length;
        }

        internal enum AccessKeyMode
        {
            Default = 0,
            Avoid = 1,
            Prefer = 2
        }

        /// <summary>
        /// cs_keys lives on the stack, so its address is valid only during this call; null or empty
        /// keys give a zero pointer with Length 0, and the finally clause frees the block even if
        /// the native call throws.
        /// </summary>
        internal static unsafe void InvokeWithAccessKeys(IntPtr handle, uint[] keys)
        {
            CustomRoutingAccessKeyList cs_keys = default(CustomRoutingAccessKeyList);
            IntPtr ptr = PinKeyList(keys, ref cs_keys);
            try {
                NativeRouting2.RoutingSetCustomRoutingAccessKeys(handle, &cs_keys);
            } finally {
                // A zero pointer means there was nothing to copy or the copy failed, so there is
                // nothing to free.
                if (ptr != IntPtr.Zero) NativeMemory.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Each key is written at offset i*4, so 3 keys take 12 bytes at offsets 0, 4 and 8. The
        /// int cast keeps the bit pattern of values above int.MaxValue.
        /// </summary>
        private static IntPtr PinKeyList(uint[] keys, ref CustomRoutingAccessKeyList routingAccessKeyList)
        {
            var length = keys == null ? 0 : keys.Length;
            var ptr = length == 0 ? IntPtr.Zero : NativeMemory.AllocHGlobal(length*4);
            try
            {
                for (var i = 0; i < length; i++)
                    Marshal.WriteInt32(ptr, i * 4, (int)keys[i]);
            
                routingAccessKeyList = new CustomRoutingAccessKeyList {AccessKeys = ptr, Length = length };
                return ptr;
            }
            catch
            {
                // If a write fails, the block is freed and zero is returned, and the caller's
                // struct keeps whatever it held before.
                if (length > 0)
                    NativeMemory.FreeHGlobal(ptr);
                return IntPtr.Zero;
            }
        }


        internal static bool QueryLinkInfo(FeatureInfo street, uint linkNo, ref GBMarshalHelper.gb_address address, uint[] points, ref int pointCount, uint maxPoints)
        {
            // A nonzero native result becomes true; pointCount is passed by reference for the
            // native side.
            return NativeRouting2.SyraLorQueryLinkInfo(street, linkNo, ref address, points, ref pointCount, maxPoints) != 0;
        }

        /// <summary>
        /// The point buffer holds x,y pairs, so the point limit passed is half its length; e.g. 6 entries give
        /// 3. An odd trailing entry is not counted, and null means 0.
        /// </summary>
        internal static bool QueryLinkInfo(FeatureInfo street, uint linkNo, ref GBMarshalHelper.gb_address address, uint[] points, ref int pointCount)
        {
            uint maxPoints = 0;
            if (points != null)
                maxPoints = (uint)points.Length / 2u;

            return QueryLinkInfo(street, linkNo, ref address, points, ref pointCount, maxPoints);
        }

        private static PoolEntry RentEntry()
        {
            // Pops the head of the free list, or creates a new entry when the list is empty. A
            // reused entry still carries the Handle it was returned with.
            lock (poolLock)
            {
                if (freeEntries != null)
                {
                    PoolEntry entry = freeEntries;
                    freeEntries = entry.Next;
                    return entry;
                }
                entryCount++;
                return new PoolEntry();
            }
        }

        private static unsafe void ReturnEntry(PoolEntry entry, NativeRouteRequest* request)
        {
            lock (poolLock)
            {
                // Pushes the entry on the head, so the next RentEntry gets it back first.
                entry.Handle = new IntPtr((void*)request);
                entry.Next = freeEntries;
                freeEntries = entry;
            }
        }

        #region Retrieving data

        internal static int CountFeaturesInRectangle(Rectangle extents, RouteLinkResultCallback callback)
        {
            // Passes the extents by reference with a zero user-data pointer and returns the native
            // result unchanged.
            int retval = NativeRouting2.InflatingBoxesQueryStreetLinksWithinRectangle(ref extents, callback, IntPtr.Zero);
            return retval;
        }
        #endregion
    }
}

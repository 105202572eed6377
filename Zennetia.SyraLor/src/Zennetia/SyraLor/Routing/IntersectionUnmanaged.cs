using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Zennetia.SyraLor.Internal;
using NativeInterop;
namespace Zennetia.SyraLor.Routing
{
#pragma warning disable 0169, 0649 // members were never used 

   [StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
   [MakeNativeStruct("intersectionunmanaged.h","MarshalIntersection","MarshalIntersection")]
   [Unobfuscated]
   internal unsafe partial struct IntersectionUnmanaged {
      
      // isWaypoint
      public int isWaypoint;
      
      // isEndPoint
      public int isEndPoint;
      
      // isRealIntersection
      public int isRealIntersection;
      
      // location
      public LatLon location;
      
      // type
      public IntersectionClass type;
      
      // links
      [CustomNativeType("Link*")]
      public NativeFeatureRecord* links;
      
      // native
      [CustomNativeType("Intersection*")]
      public IntPtr native;
   }

#pragma warning restore 0169, 0649 // members were never used 

}

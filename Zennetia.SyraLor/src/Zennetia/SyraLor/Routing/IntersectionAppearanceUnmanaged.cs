using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace Zennetia.SyraLor.Routing
{
   using Internal;

#pragma warning disable 0169, 0649 // members were never used 

   [StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
   [MakeNativeStruct("intersectionappearanceunmanaged_gen.h","MarshalIntersectionAppearance","MarshalIntersectionAppearance")]
   internal unsafe partial struct IntersectionAppearanceUnmanaged {
      
      // cost
      [CustomNativeType("SyraLor::Routing::LinkCost")]
      public LinkCost cost;
      
      // route
      [CustomNativeType("IntersectionAppearance*")]
      public IntPtr route;
      
      // inter
      [CustomNativeType("Intersection*")]
      public IntPtr inter;
      
      // ptr
      [CustomNativeType("IntersectionAppearance*")]
      public IntPtr ptr;
   }

#pragma warning restore 0169, 0649 // members were never used 

}

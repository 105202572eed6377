using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Zennetia.SyraLor.Internal;
using NativeInterop;
namespace Zennetia.SyraLor.Routing
{
#pragma warning disable 0169, 0649 // members were never used 

   [StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
   [MakeNativeStruct("routing/RouteStopFull.h","RouteStopFull","RouteStopFull")]
   internal unsafe partial struct RouteStopFullUnmanaged {
      
      // Location
      public LatLon Location;
      
      // Costs
      [CustomNativeType("double*")]
      public IntPtr Costs;
      
      // Distances
      [CustomNativeType("double*")]
      public IntPtr Distances;
      
      // Times
      [CustomNativeType("double*")]
      public IntPtr Times;
      
      // NumCosts
      public int NumCosts;
      
      // Heading
      [DefaultString("1001.0f")]
      public float Heading;
      
      // IsWaypoint
      public int IsWaypoint;
      
      // TimeSincePreviousStop
      public int TimeSincePreviousStop;
      
      // Speed
      public float Speed;
      
      // DirectToNext
      public int DirectToNext;
      
      // NumApproaches
      [DefaultString("0")]
      public uint NumApproaches;
      
      // Approaches
      [CustomNativeType("AccessPath**")]
      [DefaultString("NULL")]
      public IntPtr Approaches;
      
      // NumDepartures
      [DefaultString("0")]
      public uint NumDepartures;
      
      // Departures
      [CustomNativeType("AccessPath**")]
      [DefaultString("NULL")]
      public IntPtr Departures;
   }

#pragma warning restore 0169, 0649 // members were never used 

}

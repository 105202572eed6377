using System.IO;

namespace Zennetia.SyraLor.Traffic
{
   /// <summary>
   /// Called by TrafficSource classes to give the user a chance to manipulate the input and output streams.
   /// Allows setting up gzip compression
   /// </summary>
   public delegate Stream HandleDataDelegate( Stream input );
}

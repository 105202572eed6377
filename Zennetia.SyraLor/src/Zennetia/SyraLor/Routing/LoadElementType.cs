using Zennetia.SyraLor.Serialization;
using Zennetia.SyraLor.Serialization;
using Zennetia.SyraLor.Serialization;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Internal;
using System;

namespace Zennetia.SyraLor.Routing
{
	/// <summary>
	/// The Load Element Type is the basic unit for trucking loads
	/// </summary>
   [JSONSerializable]
   public struct LoadElementType
   {
      /// <summary>
      /// The type of the load.
      /// </summary>
      [Serialize]
      public LoadType LoadType;

      /// <summary>
      /// The weight of the element.
      /// </summary>
      [Serialize]
      public uint LoadWeight;
   }
}

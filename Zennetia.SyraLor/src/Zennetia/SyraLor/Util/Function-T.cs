using System;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.Util
{
	/// <summary>
	/// Delegate returning a value of type T
	/// </summary>
	public delegate T Function<T>();
}

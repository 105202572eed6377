using System;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.Util
{
	/// <summary>
	/// Delegate taking one argument and returning a value of type T
	/// </summary>
	public delegate T Function<T, T1>( T1 arg1 );
}

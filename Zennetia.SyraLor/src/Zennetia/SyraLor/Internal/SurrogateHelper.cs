/*
 * Helpers for creating objects and reading optional entries during serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace Zennetia.SyraLor.Internal
{
	public static class SurrogateHelper
	{

		public static Object CreateInstance(Type t)
		{
			// Finds a parameterless constructor of any visibility; a type without one yields null
			// instead of an exception.
			ConstructorInfo ci = t.GetConstructor
				(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy,
				null, new Type[0], null);
			
			Object returnValue = null;
			if (ci != null)
				returnValue = ci.Invoke(null);

			return returnValue;
		}

		public static void TryGetOptionalValue<T>(SerializationInfo info, string name, ref T value)
		{
			try
			{
				// A missing entry raises SerializationException, which is swallowed so value keeps
				// what the caller passed in.
				value = (T) info.GetValue(name, typeof(T));
			}
			catch (SerializationException)
			{
			}
		}
	}
}

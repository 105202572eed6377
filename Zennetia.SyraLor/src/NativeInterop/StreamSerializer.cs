/*
 * Writes an object to a stream as standard JSON, with the formatter's client version set to the
 * executing assembly's version, and reads an object back, checking it against the caller's type.
 * Both methods check the stream first and build a new formatter on each call, so calls share no
 * state.
 */
using System;
using System.IO;
using System.Reflection;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Exceptions;

namespace NativeInterop
{
	internal class StreamSerializer
	{
		public static void SerializeToStream(Stream stream, object value)
		{
			if (stream == null || !stream.CanWrite)
			{
				throw new SerializationException ("Stream is null or cannot be written to");
			}

			InternalJSONFormatter formatter = new InternalJSONFormatter();

			// Output client version
			formatter.ClientVersion = Assembly.GetExecutingAssembly().GetName().Version;

			formatter.Serialize(stream, value, InternalJSONFormatter.JSONFormat.StandardJSON);
		}

		public static T DeserializeFromStream<T>(Stream stream)
		{
			if (stream == null || !stream.CanRead) {
				throw new SerializationException ("Stream is null or cannot be read from");
			}

			InternalJSONFormatter formatter = new InternalJSONFormatter ();
			Object obj = formatter.Deserialize (stream);

			// A null result also fails this `is` check, so a stream that holds null throws instead
			// of returning default(T).
			if (!(obj is T)) {
				throw new SerializationException("Stream did not contain an object of the correct type.");
			}

			return (T)obj;
		}
	}
}

/*
 * Exception for validation failures, with constructors for a message, a message with a property
 * name, and a message with an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Zalnetec.Library;

[Serializable]
public class ValidationException : Exception
{
	public ValidationException() : base() { }

	/// <summary>
	/// The property name is accepted but not used here; only the three-argument constructor puts it
	/// into the message.
	/// </summary>
	public ValidationException( string message, string property ) : base( message ) { }

	/// <summary>
	/// For example, property "Name" gives "Fehler in der Eigenschaft 'Name':\n" followed by the
	/// message.
	/// </summary>
	public ValidationException( string message, string property, Exception inner )
		: base( "Fehler in der Eigenschaft '" + property + "':\n" + message, inner ) { }

	public ValidationException( string message ) : base( message ) { }

	protected ValidationException( SerializationInfo info, StreamingContext context ) : base() { }
}

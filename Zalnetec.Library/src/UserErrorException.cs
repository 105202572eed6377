/*
 * Exception that carries only a message, with no inner exception or extra data.
 */
using System;

namespace Zalnetec.Library;

public class UserErrorException : Exception
{
	public UserErrorException( string message )
		: base( message )
	{ }
}

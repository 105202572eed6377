/*
 * Exception with no message or data, used to signal that the user cancelled an operation.
 */
using System;

namespace Zalnetec.Library;

public class UserCancelledException : Exception
{
	public UserCancelledException() : base()
	{ }
}

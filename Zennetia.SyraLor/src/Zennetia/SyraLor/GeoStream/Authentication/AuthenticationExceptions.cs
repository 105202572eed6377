using System;
using System.Net;

namespace Zennetia.SyraLor.GeoStream.Authentication
{
	/// <summary>
	/// Base of the authentication failures; the type name travels in the X-Authentication header.
	/// </summary>
	public class AuthenticationException : Exception
	{
		public AuthenticationException(string message) : base(message) { }

		/// <summary>
		/// The value of the X-Authentication header: the type name, then any detail after a comma.
		/// </summary>
		public virtual string HeaderValue { get { return GetType().Name; } }
	}

	public class AuthenticationRequiredException : AuthenticationException
	{
		public AuthenticationRequiredException() : base("Authentication required") { }
	}

	public class AuthenticationTokenExpiredException : AuthenticationException
	{
		public AuthenticationTokenExpiredException() : base("Authentication token expired") { }
	}

	public class NoSuchUserException : AuthenticationException
	{
		public NoSuchUserException(string username) : base("No such user: " + username) { }
	}

	public class NoSuchUserIdException : AuthenticationException
	{
		public NoSuchUserIdException(ulong id) : base("Unknown User ID: " + id) { }
	}

	public class UnauthorizedException : AuthenticationException
	{
		public UnauthorizedException() : base("Unauthorized") { }
	}

	public class UnauthorizedIpException : AuthenticationException
	{
		readonly IPAddress address;

		public UnauthorizedIpException(IPAddress address) : base("Unauthorized IP address: " + address)
		{
			this.address = address;
		}

		public override string HeaderValue { get { return GetType().Name + "," + address; } }
	}

	public class RequestedValidTimeTooLongException : AuthenticationException
	{
		readonly uint maxSeconds;

		public RequestedValidTimeTooLongException(uint maxSeconds) : base("Requested valid time is longer than " + maxSeconds + " seconds")
		{
			this.maxSeconds = maxSeconds;
		}

		public override string HeaderValue { get { return GetType().Name + "," + maxSeconds; } }
	}
}

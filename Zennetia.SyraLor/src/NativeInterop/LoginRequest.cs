using System;
using Zennetia.SyraLor.GeoStream.Authentication;

namespace NativeInterop
{
	/// <summary>
	/// A pending login: who asked, the randomness sent with the login token, and the access the
	/// login grants once the credentials match.
	/// </summary>
	internal class LoginRequest
	{
		public LoginRequest(string username, Guid randomness, ActivityRecord grant)
		{
			Username = username;
			Randomness = randomness;
			Grant = grant;
		}

		public string Username { get; private set; }

		public Guid Randomness { get; private set; }

		public ActivityRecord Grant { get; private set; }

		/// <summary>
		/// Checks the supplied credentials against those made from the user's password; a wrong
		/// answer or an unknown user is refused.
		/// </summary>
		internal ActivityRecord Verify(string suppliedCredentials, LoginHandler handler)
		{
			AuthenticatedUser user;
			if (!ServerAuthenticator.Users.TryGetValue(Username, out user))
				throw new NoSuchUserException(Username);
			if (handler(Username, user.PasswordHash, Randomness) != suppliedCredentials)
				throw new UnauthorizedException();
			return Grant;
		}
	}
}

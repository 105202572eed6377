using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Authentication
{
	/// <summary>
	/// A line of the friends file: requests from Origin count as User without a token.
	/// </summary>
	internal class FriendEntry
	{
		public FriendEntry(IPRange origin, AuthenticatedUser user)
		{
			Origin = origin;
			User = user;
		}

		public IPRange Origin { get; private set; }

		public AuthenticatedUser User { get; private set; }
	}
}

using System;

namespace Zennetia.SyraLor.GeoStream.Authentication
{
	/// <summary>
	/// Handed to a client asking to log in: the login id and the random value its credentials must
	/// be hashed with. The text form is "randomness,id".
	/// </summary>
	public class LoginToken
	{
		public LoginToken(uint id)
		{
			Id = id;
			Randomness = Guid.NewGuid();
		}

		public uint Id { get; private set; }

		public Guid Randomness { get; private set; }

		public override string ToString()
		{
			return Randomness + "," + Id;
		}
	}
}

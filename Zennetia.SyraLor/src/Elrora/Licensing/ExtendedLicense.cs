namespace Elrora.Licensing
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;

	/// <summary>
	/// A licence: its values (features, organisation, version limits) and its limits (trial,
	/// beta). Licences come only from the licence provider; this code makes none.
	/// </summary>
	internal class ExtendedLicense : License
	{
		internal const int SupportedLicenseVersion = 2;

		private readonly string _key;
		private readonly List<Limit> _limits = new List<Limit>();

		internal ExtendedLicense(string key, int version, string organization, LicenseValuesCollection values, IEnumerable<Limit> limits)
		{
			_key = key;
			Version = version;
			Organization = organization;
			Values = values ?? new LicenseValuesCollection();
			Values._license = this;
			if (limits != null)
				_limits.AddRange(limits);
		}

		public override string LicenseKey
		{
			get { return _key; }
		}

		internal int Version { get; private set; }

		internal string Organization { get; private set; }

		internal LicenseValuesCollection Values { get; private set; }

		internal bool IsTrial
		{
			get { return GetLimit(typeof(TrialLimit)) != null; }
		}

		/// <summary>
		/// The limit of the given type this licence carries, or null.
		/// </summary>
		internal Limit GetLimit(Type limitType)
		{
			foreach (var limit in _limits)
				if (limitType.IsInstanceOfType(limit))
					return limit;
			return null;
		}

		public override void Dispose()
		{
		}
	}

	/// <summary>
	/// A restriction a licence carries.
	/// </summary>
	internal abstract class Limit
	{
	}

	/// <summary>
	/// A trial licence, usable until <see cref="Ends"/>.
	/// </summary>
	internal class TrialLimit : Limit
	{
		internal TrialLimit(DateTime ends)
		{
			Ends = ends;
		}

		internal DateTime Ends { get; private set; }
	}

	/// <summary>
	/// A licence for beta versions.
	/// </summary>
	internal class BetaLimit : Limit
	{
	}
}

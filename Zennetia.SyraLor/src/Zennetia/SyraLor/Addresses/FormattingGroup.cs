using System;
using System.Collections.Generic;
using System.Collections;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Addresses
{
	[Unobfuscated]
	[JSONSerializable]
	internal abstract class FormattingGroup
	{
		/// <summary>
		/// Sets keep each country and culture once, so adding the same one twice changes nothing.
		/// </summary>
		protected Set<Country> DependentCountries = new Set<Country>();
		protected Set<string> DependentCultures = new Set<string>();

		protected FormattingGroup()
		{
		}

		protected FormattingGroup(string name)
		{
			Name = name;
		}

		protected FormattingGroup(string name, IEnumerable<Country> countries,
								IEnumerable<string> cultures)
			: this(name)
		{
			AddCountries(countries);
			AddCultures(cultures);
		}

		/// <summary>
		/// Get/Set the name of the group.
		/// </summary>
		[Serialize]
		public string Name
		{
			get; internal set;
		}

		/// <summary>
		/// Gets/sets the list of countries associated with this address format.
		/// </summary>
		[Serialize]
		public List<Country> Countries
		{
			// Returns a copy, so adding to the returned list does not change the group; use
			// AddCountry instead.
			get
			{
				return new List<Country>(DependentCountries);
			}
			set
			{
				// Replaces the whole set, dropping duplicates from the incoming list.
				DependentCountries = new Set<Country>(value);
			}
		}

		/// <summary>
		/// Adds a country to the countries list.
		/// </summary>
		/// <param name="country"></param>
		public void AddCountry(Country country)
		{
			DependentCountries.Add(country);
		}

		public void AddCountries(IEnumerable<Country> countries)
		{
			DependentCountries.AddRange(countries);
		}

		public bool IncludesCountry(Country country)
		{
			return DependentCountries.Contains(country);
		}

		/// <summary>
		/// Get/set the cultures that this group has been created for.
		/// </summary>
		[Serialize]
		public List<string> Cultures
		{
			// Returns a copy; changes to the list are not seen by the group.
			get
			{
				return new List<string>(DependentCultures);
			}
			set
			{
				// Replaces the whole set, dropping duplicates from the incoming list.
				DependentCultures = new Set<string>(value);
			}
		}

		public void AddCulture(string culture)
		{
			DependentCultures.Add(culture);
		}

		public void AddCultures(IEnumerable<string> cultures)
		{
			DependentCultures.AddRange(cultures);
		}
	}
}

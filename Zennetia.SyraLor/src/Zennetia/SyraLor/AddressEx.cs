/*
 * Holds an address in flat fields, built either from plain values or from a native gb_address
 * record. The record form keeps the raw record and the Address converted from it, and copies
 * number, city, region and country, but leaves Names and CatName unset. PostalCode then falls back
 * to that Address.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Internal;
using NativeInterop;

namespace Zennetia.SyraLor
{
    [JSONSerializable]
	internal class AddressEx
	{
        internal GBMarshalHelper.gb_address m_gba; 
        [Serialize]
        internal Address m_addr;

		public int Number;
		public NameDesc[] Names;

		public string CatName;
		public string City;
		public string Region;
        string _postalcode;
		public Country Country;

        internal AddressEx(int number, string[] streetnames, string city, string region, string postalcode, Country country)
        {
            Number = number;

            var list = new List<AddressEx.NameDesc>();

            // CatName starts with the number and a space unless the number is -1, then the first
            // street name even if blank. Each later non-blank name is appended as "/[name]", so 12
            // with Main St and Oak Ave gives "12 Main St/[Oak Ave]". streetnames needs at least
            // one entry.
            CatName = (number != -1 ? number + " " : "") + streetnames[0];

            for(int i=0; i < streetnames.Length; i++)
            {
                // Empty or single-space names are left out of Names and, past the first, out of
                // CatName.
                if (streetnames[i] == "" || streetnames[i] == " ") 
                    continue;

                var desc = new NameDesc();
                desc.Name = streetnames[i];
                // Every name gets heading NONE and zero highway type and position.
                desc.Heading = HeadingEnum.NONE;
				desc.HighwayType = 0;
				desc.CurrentPosition = 0;
                list.Add(desc);

                if (i != 0)
                    CatName += "/[" + streetnames[i] + "]";
            }

            Names = list.ToArray();
            City = city;
            Region = region;
            PostalCode = postalcode;
            Country = country;
        }

		internal AddressEx(GBMarshalHelper.gb_address gba)
		{
			m_gba = gba;
			m_addr = GBMarshalHelper.gb_addressToAddress(m_gba);

			Number = m_addr.Number;
			City = m_addr.City;
			Region = m_addr.Region;
			Country = m_addr.Country;
		}

        internal AddressEx() { }

        public string PostalCode
        {
            get
            {
                // Only a null own value defers to the wrapped Address, whose getter may run its
                // suffix lookup; an empty string set here is returned as is.
                if (m_addr != null && _postalcode == null)
                    return m_addr.PostalCode;
                else
                    return _postalcode;
            }
            set
            {
                _postalcode = value;
            }
        }

        [Unobfuscated]
        internal class NameDesc
		{
			public string Name;
            public HeadingEnum Heading;
			public int HighwayType;
			public int CurrentPosition;

			public NameDesc() { }

			public override string ToString()
			{
				return String.Format("{0} {1}", Name, Heading);
			}
		}

		/// <summary>
		///  North, South, West, or East
		/// </summary>
        [MakeNativeEnum("Heading_gen.h", "heading_e", "Heading_")]
        internal enum HeadingEnum
		{
			NONE = 0,
			NORTH = 1,
			SOUTH = 2,
			WEST = 3,
			EAST = 4
		}
	}
}
